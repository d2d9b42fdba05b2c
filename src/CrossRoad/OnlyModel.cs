/*
 * Strips a vehicle object down to its model when it carries a Vehicle component, destroying the
 * near-miss trigger object, every BoxCollider and Rigidbody on it or its children, and the
 * VehicleView, VehicleCollisions and Vehicle behaviours.
 */
using UnityEngine;

namespace CrossRoad
{
    public class OnlyModel : MonoBehaviour
    {
        public void Clear()
        {
            var vehicle = gameObject.GetComponent<Vehicle>();
            // Without a Vehicle component the object is left untouched.
            if (vehicle != null)
            {
                Destroy(vehicle.nearMissTrigger.gameObject);
                foreach (var boxCollider in gameObject.GetComponentsInChildren<BoxCollider>())
                {
                    Destroy(boxCollider);
                }
                
                foreach (var rigidbody in gameObject.GetComponentsInChildren<Rigidbody>())
                {
                    Destroy(rigidbody);
                }

                Destroy(gameObject.GetComponent<VehicleView>());
                Destroy(gameObject.GetComponent<VehicleCollisions>());
                Destroy(vehicle);
            }
        }
    }
}
