using UnityEngine;

namespace CrossRoad {
    public class ScoreCounter : MonoBehaviour {
        public City city = null;

        /// <summary>
        /// Solid colliders on the Vehicle layer count, and the Vehicle is looked up on the
        /// collider's parent.
        /// </summary>
        void OnTriggerEnter(Collider other) {     //handle entrance collider - only capture an overall boudning box
            if (other.gameObject.layer == LayerMask.NameToLayer("Vehicle") && !other.isTrigger) {
                other.transform.parent.GetComponent<Vehicle>().PassedScoreGate();
            }
        }
    }
}
