/*
 * Forwards physics collisions with objects on the Vehicle or VehicleEnemy layers to the linked
 * Vehicle's Collision handler; contacts with objects on any other layer are ignored.
 */
using UnityEngine;

namespace CrossRoad
{
    public class VehicleCollisions : MonoBehaviour
    {
        public Vehicle car;

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.layer == LayerMask.NameToLayer("VehicleEnemy") || collision.gameObject.layer == LayerMask.NameToLayer("Vehicle"))
            {
                car.Collision(collision.gameObject);
            }
        }
    }
}
