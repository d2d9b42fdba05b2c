/*
 * Drives the in-game HUD. Update feeds level progress to the progress bar each frame. Show syncs
 * the sound icons and pops in the sound button container, and UI's game-started event shrinks that
 * container away. The remaining public methods forward button presses to GameManager,
 * PlayerTraffic and AudioManager, or show one of two popups.
 */
using DG.Tweening;
using GameCore;
using UnityEngine;
using UnityEngine.UI;

namespace CrossRoad
{
    public class GamePanel : Panel
    {
        /// <summary>
        /// Set in Awake, so the last GamePanel to awake is the one other code reaches.
        /// </summary>
        public static GamePanel Instance;
        public Text score;
        public ProgressBar progressBar;

        public void ActivateNitro()
        {
            PlayerTraffic.Ins.ActivateNitro(4f);
        }

        private void Update()
        {
            // ProgressBar clamps the value and eases toward it, so passing a fresh value every
            // frame is expected.
            progressBar.SetFill(LevelManager.Ins.LevelProgress());
        }

        private void OnDestroy()
        {
            UI.OnGameStarded -= UI_OnGameStarded;
        }

        private void Awake()
        {
            Instance = this;
            UI.OnGameStarded += UI_OnGameStarded;
            changeLevelPopup.SetActive(false);
        }

        private void UI_OnGameStarded()
        {
            soundContainer.transform.DOScale(0, 0.2f).SetEase(Ease.OutBack);
        }
        
        public GameObject soundOn, soundOff;
        public GameObject soundContainer;
        public GameObject changeLevelPopup;
        public StartLevelPopup startLevelPopup;
        
        public void ShowChangeLevelPopup(float duration)
        {
            changeLevelPopup.transform.DOKill();
            // The scale is zeroed before activation, so the popup grows from nothing instead of
            // flashing at full size.
            changeLevelPopup.transform.localScale = Vector3.zero;
            changeLevelPopup.SetActive(true);
            changeLevelPopup.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutQuad);
            // Host.Stop on this object comes before Host.Execute schedules the shrink, the same
            // pairing StartLevelPopup.Show uses for its timed slide-out.
            Host.Stop(gameObject);
            Host.Execute(gameObject, duration, () => {
                changeLevelPopup.transform.DOScale(Vector3.zero, 0.2f).SetEase(Ease.OutQuad)
                    .OnComplete(() => {
                        changeLevelPopup.SetActive(false); 
                    });    
            });
        }

        public void ShowStartLevelPopup(Locations localization)
        {
            startLevelPopup.Show(localization);
        }
     
        public void Restart()
        {
            GameManager.Ins.Restart();
        }

        public void ClearAndRestart()
        {
            // DeleteAll erases every PlayerPrefs key of the app, not just game progress, before
            // restarting.
            PlayerPrefs.DeleteAll();
            GameManager.Ins.Restart();
        }

        public override void Show()
        {
            gameObject.SetActive(true);

            soundOn.SetActive(AudioManager.SoundsOn);
            soundOff.SetActive(!AudioManager.SoundsOn);

            soundContainer.transform.DOKill();
            // Snapping to zero first makes the OutBack pop start from nothing even if the
            // container was already visible.
            soundContainer.transform.DOScale(0, 0);
            soundContainer.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
            base.Show();
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
            base.Hide();
        }

        public override void HideInstant()
        {
            gameObject.SetActive(false);
            base.HideInstant();
        }

        public void Sound()
        {
            // Both icons are set from the new value, so exactly one of them shows.
            AudioManager.SoundsOn = !AudioManager.SoundsOn;
            soundOn.SetActive(AudioManager.SoundsOn);
            soundOff.SetActive(!AudioManager.SoundsOn);
        }

        public void Clear()
        {
            ClearAndRestart();
        }

        public void NextLvl()
        {
            GameManager.Ins.NextCity();
        }

        public void Privileged()
        {
            GameManager.Ins.ActivatePrivilegedCar();
        }

        public void Nitro()
        {
            PlayerTraffic.Ins.StartNitro();
        }
    }

    /// <summary>
    /// Tags an object with a Locations value; StartLevelPopup finds flag and name children by it.
    /// </summary>
    public class LocationScript : MonoBehaviour {
        public Locations location;
    }
}
