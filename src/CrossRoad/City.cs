/*
 * Represents one city segment of the road: its player lanes, enemy lanes, light and end transforms
 * and score gate. Scoring counts up to cityData.ScoreToPass and then asks GameManager to move on
 * to the next city. Starting traffic first blends each enemy LaneData between its two sections by
 * the current chunk, then pairs enemyLanes[i] with enemyLanesData[i] by index. StartTraffic also
 * shows the score gate and StopTraffic hides it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CrossRoad
{
    public class City : MonoBehaviour
    {
        public Locations location;
        public int level;
        public int score;
        public CityData cityData;

        public List<LaneInfo> playerLanes;
        public List<Lane> enemyLanes;
        public Transform lights;
        public Transform end;
        public Transform privileged;

        public GameObject scoreGate;
        public GameObject nitroGate;
        
        public float gapTime;
        public Vector2 randomGapSegment = new Vector2(4, 10);
        public float randomGapDuration = 2.5f;

        private bool trafficStarted;
        public List<float> gaps = new List<float>();

        public Vector3 LightPos => lights.transform.position;
        /// <summary>
        /// Midpoint between the city origin and its end marker; with the origin at (0,0,0) and the
        /// end at (0,0,40) this gives (0,0,20), where the win confetti appears.
        /// </summary>
        public Vector3 Center => (end.position + transform.position) / 2;

        /// <summary>
        /// The index is not read; every caller gets the same gapTime, which Update can push
        /// forward.
        /// </summary>
        public float GetGap(int index)
        {
            return gapTime;
        }
        
        public void PlayerLights(bool green = false)
        {
            for (var i = 0; i < playerLanes.Count; i++)
            {
                playerLanes[i].Lights(green);
            }
        }

        public void AddScore()
        {
            score++;
            // Calls after the threshold has been reached reach MoveToNextCity again, which returns
            // early while a transition is already running.
            if (score >= cityData.ScoreToPass)
            {
                GameManager.Ins.MoveToNextCity();
            }
            
        }

        /// <summary>
        /// The argument is not read; every call sets all player lanes to red.
        /// </summary>
        public void BlockOnRedLight(bool block)
        {
            PlayerLights();
        }

        /// <summary>
        /// Same as StartTraffic but leaves the score gate alone; GameManager uses it partway
        /// through a transition and shows the gate later.
        /// </summary>
        public void StartEnemyTraffic()
        {
            // Chunk 8 gives 0, chunk 93 gives 0.5 and chunk 178 gives 1; Mathf.Lerp clamps, so
            // earlier chunks use section 1 values and later ones use section 2.
            var time = (LevelManager.Chunk - 8) / 170f;
            InterpolateParameters(time);
            // The loop follows the data count, so enemyLanes needs at least that many entries; any
            // extra lanes stay idle.
            for (var i = 0; i < cityData.enemyLanesData.Count; i++)
            {
                enemyLanes[i].StartTraffic(cityData.enemyLanesData[i]);
            }
        }
        
        public void StartTraffic()
        {
            var time = (LevelManager.Chunk - 8) / 170f;
            InterpolateParameters(time);
            for (var i = 0; i < cityData.enemyLanesData.Count; i++)
            {
                enemyLanes[i].StartTraffic(cityData.enemyLanesData[i]);
            }
            scoreGate.SetActive(true);
        }

        public void StopTraffic()
        {
            for (var i = 0; i < cityData.enemyLanesData.Count; i++)
            {
                enemyLanes[i].FinishTraffic();
            }
            scoreGate.SetActive(false);
        }

        public void BlockRoads(bool block)
        {
            foreach (Lane enemyLane in enemyLanes)
            {
                enemyLane.BlockRoad(block);
            }
        }

        public void ShowWinConfetti()
        {
            GameCore.GameObjectUtility.Clone(GameManager.Particles.winParticle, Center);
            AudioManager.Instance.Sound(AudioManager.Sounds.fanfar);
        }

        public string GetLogsParameters()
        {
            string s = "City: " + level + "\n\n";
            for (int i = 0; i < enemyLanes.Count; i++)
            {
                s += enemyLanes[i].laneData.GetLogs();
            }

            return s;
        }

        /// <summary>
        /// Writes into the shared LaneData objects in cityData, setting both the interval vector
        /// and the min/max fields that LaneSpawnCars reads when it rolls spacing.
        /// </summary>
        public void InterpolateParameters(float time)
        {
            foreach (LaneData lane in cityData.enemyLanesData)
            {
                lane.interval.x = lane.minInterval = Mathf.Lerp(lane.intervalSection1.x, lane.intervalSection2.x, time);
                lane.interval.y = lane.maxInterval = Mathf.Lerp(lane.intervalSection1.y, lane.intervalSection2.y, time);
                lane.Speed = Mathf.Lerp(lane.SpeedSection.x, lane.SpeedSection.y, time);
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                // Pushes the shared gap moment six seconds past the current level time.
                gapTime = Time.timeSinceLevelLoad + 6;
            }
        }
    }
}
