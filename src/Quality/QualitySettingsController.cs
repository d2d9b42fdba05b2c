/*
 * Chooses a graphics quality level, stores it in PlayerPrefs per device name, applies it to
 * Unity's QualitySettings and target frame rate, and raises change events. The first instance
 * persists across scenes and later copies remove themselves. On first run, the level comes from
 * system memory; afterwards, the saved level is reapplied. The next and previous helpers step
 * cyclically through the four levels.
 */
using UnityEngine;

namespace Quality
{
    public class QualitySettingsController : MonoBehaviour
    {
        private const string PrefabPath = "Quality/QualitySettingsController";

        protected static QualitySettingsController instance = null;

        public static bool IsReady = false;

        /// <summary>
        /// LENGTH is the number of real levels and serves as the wrap point when stepping up.
        /// </summary>
        public enum QualityType : int
        {
            LOW = 0,
            MEDIUM = 1,
            HIGH = 2,
            ULTRA = 3,

            LENGTH = 4
        }

        public QualityType QualityLevelType { get; private set; }

        public delegate void QualityLevelChanged(int quality);
        public static event QualityLevelChanged OnQualityLevelChanged;
        public delegate void QualityLevelTypeChanged(QualityType quality);
        public static event QualityLevelTypeChanged OnQualityLevelTypeChanged;

        [SerializeField]
        private int DebugMemSize = -1;
        private const string QualityDataNamePrefix = "QualityDataName";

        /// <summary>
        /// The saved level is keyed per device, as QualityDataName_ followed by
        /// SystemInfo.deviceName.
        /// </summary>
        private string QualityDataName
        {
            get
            {
                return string.Format("{0}_{1}", QualityDataNamePrefix, SystemInfo.deviceName);
            }
        }

        /// <summary>
        /// Thresholds are in MB: up to 2048 gives LOW, up to 3072 MEDIUM, up to 4096 HIGH, and
        /// anything larger ULTRA. For example, 3000 MB gives MEDIUM.
        /// </summary>
        public int DefaultQualityLevel
        {
            get
            {
                int defaultQualityLevel = (int)QualityType.ULTRA;
                int systemMemorySize = SystemInfo.systemMemorySize;
                if (systemMemorySize <= 2048) // <= 2 GB
                {
                    defaultQualityLevel = (int)QualityType.LOW;
                }
                else if (systemMemorySize <= 3072) // <= 3 GB
                {
                    defaultQualityLevel = (int)QualityType.MEDIUM;
                }
                else if (systemMemorySize <= 4096) // <= 4 GB
                {
                    defaultQualityLevel = (int)QualityType.HIGH;
                }
                else
                {
                    defaultQualityLevel = (int)QualityType.ULTRA;
                }

                return defaultQualityLevel;
            }
        }

        public int QualityLevel
        {
            get
            {
                // Falls back to ULTRA when nothing is saved, though Awake uses DefaultQualityLevel
                // in that case.
                return PlayerPrefs.GetInt(QualityDataName, (int)QualityType.ULTRA);
            }

            private set
            {
                // Out-of-range input is clamped, so 7 becomes ULTRA and -1 becomes LOW. The value
                // is used directly as Unity's quality index 0..3.
                value = Mathf.Clamp(value, (int)QualityType.LOW, (int)QualityType.ULTRA);
                Debug.LogError("QualityLevel "+value);

                QualityLevelType = (QualityType)value;
                QualitySettings.SetQualityLevel(value);
                // LOW caps the frame rate at 30 and every other level at 60.
                switch (QualityLevelType)
                {
                    case QualityType.LOW:
                        Application.targetFrameRate = 30;
                        break;
                    case QualityType.MEDIUM:
                    case QualityType.HIGH:
                    case QualityType.ULTRA:
                        Application.targetFrameRate = 60;
                        break;
                }
                PlayerPrefs.SetInt(QualityDataName, value);

                if (OnQualityLevelChanged != null)
                {
                    OnQualityLevelChanged(value);
                }

                if (OnQualityLevelTypeChanged != null)
                {
                    OnQualityLevelTypeChanged(QualityLevelType);
                }
            }
        }

        void Awake()
        {
			// The first controller sets IsReady and persists. Later ones remove their whole object
			// if it has no children, otherwise just this component.
			if (IsReady) {
				if (transform.childCount == 0) {
					Destroy (gameObject);
				} else {
					Destroy (this);
				}
			} else {
				IsReady = true;
				transform.parent = null;
				DontDestroyOnLoad (this);
			}

            // A saved level is reapplied. On first run, the memory-based default is applied and
            // thereby saved.
            if (PlayerPrefs.HasKey(QualityDataName))
            {
                SetQualityLevel(QualityLevel);
            }
            else
            {
                SetQualityLevel(DefaultQualityLevel);
            }
        }

        /// <summary>
        /// Steps down one level, wrapping from LOW to ULTRA.
        /// </summary>
        public void SwitchQualityLevel()
        {
            SetPrevQualityLevel();
        }

        public void SetQualityLevel(QualityType level)
        {
            SetQualityLevel((int)level);
        }

        public void SetQualityLevel(int level)
        {
            QualityLevel = level;
        }

        /// <summary>
        /// Starts from Unity's current quality index rather than the saved value. Index 3 wraps to
        /// 0.
        /// </summary>
        public void SetNextQualityLevel()
        {
            int levelIndex = QualitySettings.GetQualityLevel();
            levelIndex++;
            if (levelIndex >= (int)QualityType.LENGTH)
            {
                levelIndex = (int)QualityType.LOW;
            }
            SetQualityLevel(levelIndex);
        }

        public void SetPrevQualityLevel()
        {
            int levelIndex = QualitySettings.GetQualityLevel();
            levelIndex--;
            if (levelIndex < 0)
            {
                levelIndex = (int)QualityType.ULTRA;
            }
            SetQualityLevel(levelIndex);
        }
    }
}
