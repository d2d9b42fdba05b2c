/*
 * Merges Unity's pause and focus callbacks into one static pause state.
 */
using UnityEngine;

namespace Utils {
    public class ApplicationPauseHelper : MonoBehaviour
    {     
        public static event ApplicationPausedDelegate ApplicationPausedEvent;
        public static bool IsApplicationPaused { get; private set;}
        public delegate void ApplicationPausedDelegate(bool paused);

        private void OnApplicationPause( bool paused ) {
            SetPauseState(paused);
        }

        private void OnApplicationFocus( bool hasFocus ) {
            SetPauseState(!hasFocus);
        }

        /// <summary>
        /// The event fires only on an actual change, so losing focus and then pausing, which both
        /// mean paused, raises it once.
        /// </summary>
        private void SetPauseState(bool paused) {
            if (IsApplicationPaused != paused) {
                IsApplicationPaused = paused;
                if (ApplicationPausedEvent != null)
                    ApplicationPausedEvent(paused);
            }
        }
    }
}
