/*
 * Clones a prefab at a position, either without a parent or under a given one. The prefab's own
 * rotation is kept unless a rotation is passed. Every overload ends in the single Instantiate
 * call.
 */
using UnityEngine;

namespace GameCore
{
    public static class GameObjectUtility
    {
        public static GameObject Clone(GameObject prefab, Vector3 position)
        {
            return Clone(prefab, null, position, prefab.transform.rotation);
        }

        public static GameObject Clone(GameObject prefab, Transform parent, Vector3 position)
        {
            return Clone(prefab, parent, position, prefab.transform.rotation);
        }

        public static GameObject Clone(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
        {
            return Object.Instantiate(prefab, position, rotation, parent);
        }
    }
}
