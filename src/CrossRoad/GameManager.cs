/*
 * Drives the level flow, from the first city through every move to the next. Start spawns the
 * current city and a second one at its end, runs traffic only in the first, and raises the chunk
 * and city events. When a city's score is reached, MoveToNextCityCoro runs a timed transition: it
 * stops the old city, promotes the pre-spawned one, spawns a further one at its end, may show a
 * location popup, moves the camera, restarts traffic and destroys the old city. The
 * movingToNextCity, blockPlayerGreenLight and NexChunkTransition flags gate repeat transitions and
 * player input while this runs. It also handles game over, continuing and restarting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameCore.Extensions;
using GameCore;

namespace CrossRoad
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// True from the start of a transition until the player's green light is allowed again.
        /// </summary>
        public static bool NexChunkTransition;
        public GameObject testCity;
        public List<GameObject> citiesPrefabs;
        public City CurrentCity;
        public City LastSpawnedCity;
        public City PrevCity;
        public List<City> cities;
        public ParticleContainer particles;
        public int SpawnedCitiesAmount;
        public LaneInfo lane;
        public PlayerTraffic playerTraffic;
        public int cityID;
        public static event System.Action<Locations> OnLocationsChanged;
        public static event System.Action<int> OnLevelPassed;
        public static event Action OnContinue;
        public static event Action<int> OnNextChunkImmediately;
        public static event Action<int> OnNextLevelTransition;
        public static event Action<City> OnCityChanged;
        /// <summary>
        /// Stops a second transition from starting while one is already running.
        /// </summary>
        private bool movingToNextCity;
        /// <summary>
        /// While set, GreenLight forces red instead.
        /// </summary>
        private bool blockPlayerGreenLight;

        public static ParticleContainer Particles => Ins.particles;

        public static bool IsGameOver;
        public static GameManager Ins = null;
        
        public Locations location;
        
        /// <summary>
        /// Static fields outlive a scene reload, so Restart relies on Awake to reset them for the
        /// new scene.
        /// </summary>
        void Awake()
        {
            Ins = this;
            IsGameOver = false;
            cities = new List<City>();
            NexChunkTransition = false;
            
            Input.multiTouchEnabled = false;
        }
        
        void Start()
        {
            ShowLevel(LevelManager.Chunk);
        }
        
        public void GreenLight()
        {
            if (blockPlayerGreenLight)
            {
                RedLight();
                return;
            }
            
            Ins.CurrentCity.PlayerLights(true);
            playerTraffic.GreenLights();
        }
        
        public void RedLight()
        {
            Ins.CurrentCity.PlayerLights(false);
            playerTraffic.RedLights();
        }
        
        private void ShowLevel(int lvl)
        {
            // In a fresh scene LastSpawnedCity is null, so this city spawns at the origin;
            // assigning LastSpawnedCity first makes the next spawn chain onto its end.
            LastSpawnedCity = CurrentCity = SpawnCity(LevelManager.Chunk);
            CurrentCity.StartTraffic();
            location = CurrentCity.location;
            OnLocationsChanged?.Invoke(CurrentCity.location);
            playerTraffic.NewTraffic(CurrentCity.playerLanes, CurrentCity.cityData.playerLanesData);
            playerTraffic.SpawningEnabled = true;
            // The next city is built in advance at the current city's end, with traffic stopped
            // and its score gate hidden, so it is ready before the camera moves.
            LastSpawnedCity = SpawnCity(LevelManager.Chunk + 1);
            LastSpawnedCity.StopTraffic();
            LevelManager.Ins.NextChunk();
            OnCityChanged?.Invoke(CurrentCity);
            OnNextChunkImmediately?.Invoke(LevelManager.Chunk);
            OnNextLevelTransition?.Invoke(LevelManager.Chunk);
            CameraFollow.Ins.SetTarget(CurrentCity.transform.position);
            // The popup appears only while the key is absent, so once until the prefs are cleared.
            if (!PlayerPrefs.HasKey("TRAFFIC_BLOCK_START_LEVEL"))
            {
                PlayerPrefs.SetInt("TRAFFIC_BLOCK_START_LEVEL", 5);
                GamePanel.Instance.ShowStartLevelPopup(location);
            }
        }

        public void MoveToNextCity()
        {
            if (movingToNextCity)
            {
                return;
            }
            StopCoroutine(MoveToNextCityCoro());
            StartCoroutine(MoveToNextCityCoro());
        }

        /// <summary>
        /// Timeline with animTime 5: the camera starts moving at 0 s, enemy traffic starts at 1 s,
        /// input is unblocked at 2.5 s, spawning resumes at 3.75 s and the old city is destroyed at
        /// 5 s. A location change adds 3.1 s before the camera moves and 2 s after the score gate
        /// is shown.
        /// </summary>
        IEnumerator MoveToNextCityCoro()
        {
            NexChunkTransition = true;
            var animTime = 5f;
            blockPlayerGreenLight = true;
            movingToNextCity = true;
            CurrentCity.ShowWinConfetti();

            CurrentCity.BlockOnRedLight(true);
            PrevCity = CurrentCity;
            CurrentCity.StopTraffic();
            CurrentCity = LastSpawnedCity;
            var newCity = LastSpawnedCity;
            // Incremented before spawning, so the pre-spawned city uses the new chunk plus one,
            // two beyond the city being left.
            LevelManager.Chunk++;
            location = CurrentCity.location;
            OnNextChunkImmediately?.Invoke(LevelManager.Chunk);
            
            var isNewLevel = false;
            LastSpawnedCity = SpawnCity(LevelManager.Chunk > 0 ? LevelManager.Chunk + 1 : 0);
            LastSpawnedCity.StopTraffic();
            
            // A location change counts as a new level and adds the popup and the delayed location
            // event.
            if (CurrentCity.location != PrevCity.location)
            {
                isNewLevel = true;
                float delay = 2.5f;
                yield return new WaitForSeconds(0.6f);
                GamePanel.Instance.ShowChangeLevelPopup(delay);
                yield return new WaitForSeconds(0.3f);
                OnLocationsChanged?.Invoke(CurrentCity.location);
                yield return new WaitForSeconds(delay - 0.3f);
            }
            
            playerTraffic.NewTraffic(CurrentCity.playerLanes, CurrentCity.cityData.playerLanesData);
            // Player cars stop spawning while the camera moves, and the new lanes receive cars
            // only from 482 on.
            playerTraffic.SpawningEnabled = false;
            
            CameraFollow.Ins.MoveTo(newCity.transform.position, animTime);
            yield return new WaitForSeconds(1);
            LevelManager.Ins.NextChunk();
            newCity.StartEnemyTraffic();
            yield return new WaitForSeconds(animTime * 0.5f - 1);
            OnNextLevelTransition?.Invoke(LevelManager.Chunk);
            
            // Within the same location input returns at this point; a new location waits until
            // after the start popup.
            if (!isNewLevel)
            {
                blockPlayerGreenLight = false;
                NexChunkTransition = false;
            }

            newCity.scoreGate.SetActive(true);
            yield return new WaitForSeconds(animTime * 0.25f);

            if (isNewLevel)
            {
                GamePanel.Instance.ShowStartLevelPopup(location);
                yield return new WaitForSeconds(2);
                blockPlayerGreenLight = false;
                NexChunkTransition = false;
            }

            playerTraffic.SpawningEnabled = true;
            // Lane.StartTraffic returns early for lanes that are already running, so this mainly
            // re-applies the interpolation and shows the score gate.
            newCity.StartTraffic();
            PrevCity.StopTraffic();
            yield return new WaitForSeconds(animTime * 0.25f);
            LevelManager.Ins.Level++;
            Destroy(PrevCity.gameObject);
            OnCityChanged?.Invoke(CurrentCity);
            // Passes Chunk - 1 to the listeners.
            OnLevelPassed?.Invoke(LevelManager.Chunk - 1);
            movingToNextCity = false;
            blockPlayerGreenLight = false;
        }
        
        
        public GameObject GetCity(int lvl)
        {
            if (testCity != null)
            {
                return testCity;
            }

            // The prefabs cycle: with 3 prefabs, level 7 uses index 1. A testCity set in the
            // inspector overrides this for every level.
            return citiesPrefabs[lvl % citiesPrefabs.Count];
        }
        
        /// <summary>
        /// Each city is placed at the previous spawn's end marker, so cities line up end to end.
        /// </summary>
        City SpawnCity(int level = 0)
        {
            var spawnPos = Vector3.zero;
            if (LastSpawnedCity != null)
            {
                spawnPos = LastSpawnedCity.end.position;    
            }
            var cityGo = GetCity(level);
            var city = GameCore.GameObjectUtility.Clone(cityGo, null, spawnPos).GetComponent<City>();
            city.name = "city " + level;
            city.level = level;
            cities.Add(city);
            SpawnedCitiesAmount++;
            return city;
        }
        
        /// <summary>
        /// Resets the static state and nitro currency, then reloads the current scene.
        /// </summary>
        public void Restart()
        {
            PM.GamesAdsCounter++;
            PM.Instance.TryShowGameAds();
            
            IsGameOver = false;
            PlayerTraffic.NitroCurrency = 0;
            Application.LoadLevel(Application.loadedLevelName);
        }
        
        /// <summary>
        /// Only the first call takes effect until ContinueGame or Restart clears the flag; the UI
        /// switches to game over after one second.
        /// </summary>
        public void GameOver()
        {
            if (IsGameOver)
            {
                return;
            }
            StartCoroutine(GameOverCoro());
            IsGameOver = true;
            PM.DeadsAdsCounter++;
        }

        private IEnumerator GameOverCoro()
        {
            yield return new WaitForSeconds(1);
            UI.Instance.SetState(UI.States.GameOver);
        }

        public void ContinueGame()
        {
            IsGameOver = false;
        }

        public void ActivatePrivilegedCar()
        {
            PlayerTraffic.Ins.ActivatePrivilegedCar();
        }

        public void NextCity()
        {
            if (movingToNextCity)
            {
                return;
            }
            MoveToNextCity();
        }
    }
}
