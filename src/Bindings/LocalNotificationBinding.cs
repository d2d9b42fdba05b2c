/*
 * Clears pending game notifications at start and on every resume, schedules new ones through PM
 * whenever the app pauses, and registers for push when a level is passed.
 */
using CrossRoad;
using UnityEngine;

namespace Bindings {
    public class LocalNotificationBinding : MonoBehaviour {

        void OnDestroy() {
            Utils.ApplicationPauseHelper.ApplicationPausedEvent -= ApplicationPaused;
            GameManager.OnLevelPassed -= GameManager_OnLevelPassed;
        }

        void Start() {
            ClearNotifications();
            // Removing the handler before adding it keeps it from being attached twice.
            GameManager.OnLevelPassed -= GameManager_OnLevelPassed;
            GameManager.OnLevelPassed += GameManager_OnLevelPassed;
            Utils.ApplicationPauseHelper.ApplicationPausedEvent += ApplicationPaused;
        }

        static public bool test = true;
        void GameManager_OnLevelPassed( int level ) {
            Debug.LogError("OnLevelPassed");
            // The handler removes itself, so push registration runs only for the first level
            // passed after Start.
            GameManager.OnLevelPassed -= GameManager_OnLevelPassed;
            PluginManager.RegisterPush();
        }

        void ApplicationPaused( bool paused ) {
            Debug.LogError("ApplicationPaused " + paused);
            
            if(paused) {
                CrossRoad.PM.Instance.RegisterNotification();
            } else {
                ClearNotifications();
            }
        }
        
        void ClearNotifications() {
            Debug.LogError("ClearNotifications");
            PluginManager.ClearGameNotifications();
        }
    }
}
