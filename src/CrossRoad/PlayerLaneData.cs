/*
 * Serializable speed and spawn interval for a single player lane.
 */
namespace CrossRoad
{
    [System.Serializable]
    public class PlayerLaneData
    {
        public float Speed;
        public float Interval;
    }
}
