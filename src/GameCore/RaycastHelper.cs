/*
 * Casts a ray against the given layers. A miss returns a default hit, whose collider is null.
 */
using UnityEngine;

namespace GameCore
{
    public static class RaycastHelper
    {
        public static RaycastHit RayCast(Vector3 origin, Vector3 direction, int layerMask, float distance)
        {
            RaycastHit hit;
            return Physics.Raycast(origin, direction, out hit, distance, layerMask) ? hit : default(RaycastHit);
        }
    }
}
