using UnityEngine;

namespace CrossRoad {
	/// <summary>
	/// Hands a passing player car on to Vehicle.PassedNitroGate.
	/// </summary>
	public class NitroGate : MonoBehaviour {
        void OnTriggerEnter (Collider other) {
            if (other.gameObject.layer == LayerMask.NameToLayer("Vehicle") && !other.isTrigger) {
                other.transform.parent.GetComponent<Vehicle>().PassedNitroGate();
            }
        }
    }
}
