/*
 * Holds per-city settings: the score needed to pass, plus player and enemy lane data matched to
 * lanes by index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CrossRoad
{
    [System.Serializable]
    public class CityData
    {
        public int ScoreToPass;
        public List<PlayerLaneData> playerLanesData;
        public List<LaneData> enemyLanesData;
    }
}
