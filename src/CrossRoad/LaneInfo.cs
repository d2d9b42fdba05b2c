/*
 * Marks a player lane's start, end and light positions, and switches its light objects so that
 * exactly one of green and red is shown.
 */
using UnityEngine;

namespace CrossRoad
{
    public class LaneInfo : MonoBehaviour
    {
        public GameObject start;
        public GameObject end;
        public GameObject lightPoint;
        public GameObject greenLight;
        public GameObject redLight;
        
        public Vector3 StartPos => start.transform.position;
        public Vector3 EndPos => end.transform.position;
        /// <summary>
        /// False when no light point is assigned.
        /// </summary>
        public bool IsLight => lightPoint != null;
        public Vector3 LightPos => lightPoint.transform.position;
        public void Lights(bool green = false)
        {
            greenLight.SetActive(green);
            redLight.SetActive(!green);
        }
    }
}
