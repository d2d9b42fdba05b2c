/*
 * Holds references to a green and a red light object and has no behaviour of its own.
 */
using UnityEngine;

namespace CrossRoad
{
    public class TrafficLights : MonoBehaviour
    {
        public GameObject green;
        public GameObject red;
    }
}
