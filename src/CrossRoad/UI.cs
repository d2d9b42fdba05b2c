/*
 * Switches between the Game and GameOver states by showing one panel, hiding the other and setting
 * PluginManager's game state. In the Game state, Update waits for a first click or tap that is not
 * over a UI element. It then marks the game as InGame and raises OnGameStarded once. Escape
 * restarts through GameManager at most once per 0.3 seconds.
 */
using DG.Tweening;
using System;
using GameCore;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CrossRoad
{
    public class UI : MonoBehaviour
    {
        private static States currentState;
        public static UI Instance;
        public Panel gamePanel, gameoverPanel;

        bool touchesBlocked;
        bool readyToStart = false;
        /// <summary>
        /// Time since level load before which Escape is ignored.
        /// </summary>
        float escDelay;
        public enum States
        {
            Game,
            GameOver,
        }

        public static event Action OnGameStarded;

        private void OnDestroy()
        {
            GameManager.OnContinue -= GameManager_Continue;

            PluginManager.DisableAllTouchesEvent -= PluginManager_DisableAllTouchesEvent;
            PluginManager.EnableAllTouchesEvent -= PluginManager_EnableAllTouchesEvent;
        }

        private void Awake()
        {
            Instance = this;

            GameManager.OnContinue += GameManager_Continue;

            PluginManager.DisableAllTouchesEvent += PluginManager_DisableAllTouchesEvent;
            PluginManager.EnableAllTouchesEvent += PluginManager_EnableAllTouchesEvent;
        }

        private void PluginManager_EnableAllTouchesEvent()
        {
        }

        private void PluginManager_DisableAllTouchesEvent()
        {
        }

        private void GameManager_Continue()
        {
            
        }

        private void Start()
        {
            gameoverPanel.gameObject.SetActive(false);

            SetState(States.Game);

            // HideInstant sets the game-over panel's parts to scale zero and deactivates it at
            // once, without waiting for Hide's 0.2 second tweens.
            gameoverPanel.HideInstant();
            PluginManager.SetGameState(PMGameState.Menu);

            PluginManager.StartPluginManager();
        }

        public void SetState(States state)
        {
            currentState = state;
            switch (state)
            {
                case States.Game:
                    gamePanel.Show();
                    gameoverPanel.Hide();
                    PluginManager.SetGameState(PMGameState.Menu);
                    PM.Instance.CacheAds();
                    // Arms the click-to-start check in Update; GameOver disarms it, so clicks on
                    // that screen do not start a run.
                    readyToStart = true;
                    break;
                case States.GameOver:
                    gamePanel.Hide();
                    gameoverPanel.Show();
                    PluginManager.SetGameState(PMGameState.Menu);
                    PM.Instance.CacheAds();
                    PM.Instance.TryShowDeadAds();
                    readyToStart = false;
                    break;
            }
        }

        public void Restart()
        {
        }

        private void Update()
        {
            if (readyToStart)
            {
                // The first check covers the mouse pointer and the second covers touch id 0, so a
                // press on a button with either input is not taken as a start.
                if (!EventSystem.current.IsPointerOverGameObject())
                {
                    if (!EventSystem.current.IsPointerOverGameObject(0))
                    {
                        if (Input.GetMouseButtonDown(0))
                        {
                            // Cleared before the event is raised, so the event fires only once per
                            // Game state.
                            readyToStart = false;
                            PluginManager.SetGameState(PMGameState.InGame);
                            if (OnGameStarded != null) OnGameStarded.Invoke();
                        }
                    }
                }
            }

            if (Input.GetKeyDown(KeyCode.Escape) && escDelay < Time.timeSinceLevelLoad)
            {
                // A press at 5.0 seconds sets the limit to 5.3, and presses before then are
                // ignored.
                escDelay = Time.timeSinceLevelLoad + 0.3f;
                GameManager.Ins.Restart();
            }
        }
    }
}
