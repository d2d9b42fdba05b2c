using UnityEngine;

namespace CrossRoad {
	/// <summary>
	/// Trigger handler is empty; entering the gate has no effect.
	/// </summary>
	public class NitroGate : MonoBehaviour {
        void OnTriggerEnter (Collider other) {
        }
    }
}
