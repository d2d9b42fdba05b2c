/*
 * Keeps run progress in PlayerPrefs and decides when enough cars have passed to move to the next
 * city. Setters write straight to storage. Score also refreshes scoreText and counts assignments
 * in LevelScore, and Chunk mirrors itself into the static ChunkLocal, which CheckNextChunk reads.
 * NextChunk snapshots the score so ResetChunk can roll it back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CrossRoad {
    public class LevelManager : MonoBehaviour {
        public static LevelManager Ins = null;
        public Text scoreText = null;
        public int startingLevel = -1;
        public int LevelScore;
        public int StartLevelScore;
        public int ChunkCarPassed {
            get {
                return PlayerPrefs.GetInt("ChunkCarPassed", 0);
            }
            set {
                PlayerPrefs.SetInt("ChunkCarPassed", value);
            }
        }
        /// <summary>
        /// Values of 10 or more are stored as 0, so assigning 10 reads back as 0.
        /// </summary>
        public int DeadSequence {
            get {
                return PlayerPrefs.GetInt("DeadSequence", 0);
            }
            set {
                PlayerPrefs.SetInt("DeadSequence", value);
                if (value >= 10) {
                    PlayerPrefs.SetInt("DeadSequence", 0);
                }
            }
        }
        /// <summary>
        /// Every assignment increments LevelScore, even when the value is unchanged.
        /// </summary>
        public int Score {
            get {
                return PlayerPrefs.GetInt("Score", 0);
            }
            set {
                PlayerPrefs.SetInt("Score", value);
                scoreText.text = string.Empty + value;
                LevelScore++;
            }
        }
        public int BestScore {
            get {
                return PlayerPrefs.GetInt("BestScore", 0);
            }
            set {
                PlayerPrefs.SetInt("BestScore", value);
            }
        }
        public static int Chunk {
            get {
                return PlayerPrefs.GetInt("Chunk", 0);
            }
            set {
                PlayerPrefs.SetInt("Chunk", value);
                ChunkLocal = Chunk;
            }
        }
        public int Level {
            get {
                return PlayerPrefs.GetInt("Level", 0);
            }
            set {
                PlayerPrefs.SetInt("Level", value);
            }
        }
        public static int ChunkLocal;
        /// <summary>
        /// Uses the stored Level, not the argument. Below 2 needs 15 cars, 2 to 49 needs 20, and 50
        /// or more needs 25.
        /// </summary>
        public int ChunkCarPassedTarget(int level) {
            if (Level < 2) {
                return 15;
            } else if (Level >= 2 && Level < 50) {
                return 20;
            }
            return 25;
        }
        /// <summary>
        /// Uses the same 15/20/25 bands, keyed on ChunkLocal. For example, ChunkLocal 3 with 20
        /// cars passed moves to the next city.
        /// </summary>
        public void CheckNextChunk() {
            if (ChunkLocal < 2 && ChunkCarPassed >= 15) {
                GameManager.Ins.MoveToNextCity();
            } else if (ChunkLocal >= 2 && ChunkLocal < 50 && ChunkCarPassed >= 20) {
                GameManager.Ins.MoveToNextCity();
            } else if (ChunkLocal >= 50 && ChunkCarPassed >= 25) {
                GameManager.Ins.MoveToNextCity();
            }
        }
        /// <summary>
        /// Clamped to 0..1. For example, Level 3 with 10 cars passed gives 10/20 = 0.5.
        /// </summary>
        public float LevelProgress() {
            return Mathf.Clamp01((float) ChunkCarPassed / ChunkCarPassedTarget(Level));
        }
        private void Awake() {
            if (startingLevel > 0) {
                Chunk = startingLevel;
            }
            Ins = this;
            Chunk = Chunk;
            ChunkLocal = Chunk;
        }
        private void Start() {
            // Reassigning Score pushes the saved value into scoreText. LevelScore is zeroed
            // afterwards because that setter incremented it.
            Score = Score;
            LevelScore = 0;
        }
        public void NextChunk() {
            LevelScore = 0;
            StartLevelScore = Score;
            ChunkCarPassed = 0;
        }
        public void ResetChunk() {
            Ins.Score = Ins.StartLevelScore;
        }

        void OnApplicationPause(bool pauseStatus) {
        }
    }
}
