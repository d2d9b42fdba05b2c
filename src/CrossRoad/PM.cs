/*
 * Persistent singleton that fronts PluginManager for ads and local notifications. Awake makes the
 * first instance survive scene loads and subscribes it to ad callbacks. Later copies skip that and
 * destroy themselves in Start. Interstitials are gated by remote config flags and counters. A
 * finished or failed ad triggers re-caching of the GAME variant, and only a successful rewarded
 * video is forwarded through VideoWatched.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CrossRoad {
    public class PM : MonoBehaviour {
        public static PM Instance = null;

        public static event Action VideoWatched;

        public static int GamesAdsCounter = 0;
        public static int DeadsAdsCounter = 0;

        private bool test;

        /// <summary>
        /// A missing or unparsable remote value yields false. Boolean.TryParse accepts true or
        /// false in any letter case.
        /// </summary>
        public static bool GetRemoteParameterBool(string key) {
            string value = PluginManager.GetRemoteParameter(key);
            bool val = false;
            Boolean.TryParse(value, out val);
            return val;
        }

        /// <summary>
        /// A missing or unparsable value yields 0, which the ad methods below treat as ads
        /// disabled.
        /// </summary>
        public static int GetRemoteParameterInt(string key) {
            string value = PluginManager.GetRemoteParameter(key);
            int val = 0;
            Int32.TryParse(value, out val);
            return val;
        }

        /// <summary>
        /// A copy created after the first instance is destroyed here. Its Awake left Instance alone
        /// and subscribed to nothing.
        /// </summary>
        void Start() {
            if (Instance == this) {
            } else {
                Destroy( gameObject );
            }
        }

        
		// Use this for initialization
		void Awake ()
		{
            if (Instance == null) {
                DontDestroyOnLoad( gameObject );
                Instance = this;

                
                PluginManager.VideoWatchedWithSuccessEvent += PluginManager_VideoWatchedWithSuccessEvent;
                PluginManager.FailWhileWathchingVideoEvent += PluginManager_FailWhileWathchingVideoEvent;
                PluginManager.VideoWatchingCancelledEvent += PluginManager_VideoWatchingCancelledEvent;
                PluginManager.EndOfAdEvent += PluginManager_EndOfAdEvent;
                PluginManager.AdFailEvent += PluginManager_AdFailEvent;
            }
		}

        private void PluginManager_AdFailEvent() {
            CacheAds();
            Debug.Log("PluginManager_AdFailEvent");
        }

        private void PluginManager_EndOfAdEvent() {
            CacheAds();
            Debug.Log("PluginManager_EndOfAdEvent");
        }

        private void PluginManager_VideoWatchingCancelledEvent() {
            Debug.Log("PluginManager_VideoWatchingCancelledEvent");
        }

        private void PluginManager_FailWhileWathchingVideoEvent() {
            Debug.Log("PluginManager_FailWhileWathchingVideoEvent"); 
        }

        /// <summary>
        /// The int argument is ignored, so listeners only learn that a video completed.
        /// </summary>
        private void PluginManager_VideoWatchedWithSuccessEvent(int obj) {
            Debug.Log("PluginManager_VideoWatchedWithSuccessEvent");
            if (VideoWatched != null) VideoWatched();
        }

        public void TryShowVideo() {
            if (PluginManager.IsAnyVideoAdAvaileable("GAME")) {
                PluginManager.ShowVideoForCoin("GAME");
            } else {
                PluginManager.ShowPopup("Video", "No video ads.", "OK" );
            }
        }

        /// <summary>
        /// Called after each ad end or failure so that a GAME interstitial is ready for the next
        /// show.
        /// </summary>
        public void CacheAds() {
            PluginManager.CacheAdWithVariant( "GAME" );
            PluginManager.IsAnyVideoAdAvaileable( "GAME" );
        }

        /// <summary>
        /// Shows only when interstitials are enabled remotely and the counter is a multiple of the
        /// configured period, then resets the counter. With period 3, it shows at 3, and also at 0.
        /// </summary>
        public void TryShowGameAds() {
            if (!GetRemoteParameterBool("ENABLE_INTERESTITIALS")) return;

            int gamesAdsEvery = GetRemoteParameterInt("GAME_GAMES_ADS_COUNTER");
            if (gamesAdsEvery > 0 && GamesAdsCounter % gamesAdsEvery == 0) {
                Debug.LogError("TryShowGameAds " + GamesAdsCounter);
                GamesAdsCounter = 0;
                PluginManager.ShowCachedAdWithVariant( "GAME" );
            }
        }

        /// <summary>
        /// Uses the same gating as TryShowGameAds, with the dead counter and GAME_DEAD_ADS_COUNTER.
        /// </summary>
        public void TryShowDeadAds() {
            if (!GetRemoteParameterBool("ENABLE_INTERESTITIALS")) return;

            int deadAdsEvery = GetRemoteParameterInt("GAME_DEAD_ADS_COUNTER");
            if (deadAdsEvery > 0 && DeadsAdsCounter % deadAdsEvery == 0) {
                Debug.LogError("TryShowDeadAds " + DeadsAdsCounter);
                DeadsAdsCounter = 0;
                PluginManager.ShowCachedAdWithVariant( "GAME" );
            }
        }


/// <summary>
/// With test set, reminders are scheduled seconds ahead. Otherwise they are scheduled one and two
/// days ahead.
/// </summary>
public void RegisterNotification() {
    if(test) {
        LevelWinNotificationSeconds();
    } else {
        LevelWinNotification();
    }
}


        /// <summary>
        /// Stores the Unix time of the first reminder, in whole seconds, and schedules the same
        /// message 24 and 48 hours from local now.
        /// </summary>
        public void LevelWinNotification() {
            TimeSpan now = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0));       //get unix timestamp    
            
            PluginManager.RegisterPush();
			PlayerPrefs.SetInt("SheduledLocalNotificationTime", (int)now.Add(new TimeSpan(24, 0 ,0)).TotalSeconds); //register next date scheduled local notification

            string lines = "Don't you wanna crash something today? It's time to hit the road... And everything on it!";

            Debug.LogError("Notification registered " + DateTime.Now.AddHours(24));
            PluginManager.ScheduleGameNotification(lines, DateTime.Now.AddHours(24));
            PluginManager.ScheduleGameNotification(lines, DateTime.Now.AddHours(48));
        }


        /// <summary>
        /// Same as LevelWinNotification on a short scale: the stored time is now plus 60 seconds,
        /// and the reminders come at 60 and 120 seconds.
        /// </summary>
        public void LevelWinNotificationSeconds() {
            TimeSpan now = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0));       //get unix timestamp    
                
            PluginManager.RegisterPush();
			PlayerPrefs.SetInt("SheduledLocalNotificationTime", (int)now.Add(new TimeSpan(0, 0 ,60)).TotalSeconds); //register next date scheduled local notification

            string lines = "Don't you wanna crash something today? It's time to hit the road... And everything on it!";

            Debug.LogError("Notification registered " + DateTime.Now.AddSeconds(60));
            PluginManager.ScheduleGameNotification(lines, DateTime.Now.AddSeconds(60));
            PluginManager.ScheduleGameNotification(lines, DateTime.Now.AddSeconds(120));
        }
    }
}
