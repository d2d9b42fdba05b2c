/*
 * Holds per-lane tuning: interval ranges for two sections that City blends into minInterval and
 * maxInterval, a speed range blended into Speed, gap ranges, and the chunk below which the lane
 * stays idle.
 */
using UnityEngine;

namespace CrossRoad
{
    [System.Serializable]
    public class LaneData
    {
        public int ID;
        public Vector2 intervalSection1;
        public Vector2 intervalSection2;
        public Vector2 intervalSection3;
        public Vector2 interval;
        [HideInInspector]
        public float minInterval;
        [HideInInspector]
        public float maxInterval;
        public float Speed = 0.5f;
        
        public Vector2 randomGapSegment = new Vector2(4, 10);
        public Vector2 randomGapDuration = new Vector2(0.5f, 1.5f);
        public Vector2 SpeedSection;
        /// <summary>
        /// Lane.StartTraffic leaves the lane idle while LevelManager.Chunk is below this value.
        /// </summary>
        public int tillLevelDisable;

        public string GetLogs()
        {
            string s = "Enemy, ID: " + ID + " ,MinInterval: " + minInterval + " ,MaxInterval: " + maxInterval + " ,Speed: " + Speed + "\n\n";
            return s;
        }
    }
}
