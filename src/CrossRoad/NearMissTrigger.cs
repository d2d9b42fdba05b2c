/*
 * Forwards trigger contacts from objects on the named layer to the vehicle's near-miss check.
 */
using UnityEngine;

namespace CrossRoad {
    public class NearMissTrigger : MonoBehaviour {
        public Vehicle vehicle;
        public string triggerLayer = "VehicleEnemy";
        private void OnTriggerEnter(Collider other) {
            // NameToLayer returns -1 for an unknown name, which no object's layer equals.
            if (other.gameObject.layer == LayerMask.NameToLayer(triggerLayer)) {
                vehicle.TryNearMiss(other.gameObject);
            }
        }
    }
}
