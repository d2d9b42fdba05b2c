/*
 * Adds extension helpers that pick a random list element and assign one material to every renderer
 * under an object; PickRandom just forwards to RandomElement.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.Extensions
{
    public static class Methods
    {
        public static T RandomElement<T>(this IList<T> list)
        {
            // The integer Random.Range excludes its upper bound, so a count of 3 gives index 0 to
            // 2. An empty list gives index 0, and the indexer throws.
            return list[Random.Range(0, list.Count)];
        }

        public static T PickRandom<T>(this IList<T> list)
        {
            return list.RandomElement();
        }

        /// Sets the material on every renderer of the object and its children; shared swaps the shared material.
        public static void SetMaterial(this GameObject go, Material material, bool shared)
        {
            foreach (var renderer in go.GetComponentsInChildren<Renderer>())
            {
                if (shared)
                {
                    renderer.sharedMaterial = material;
                }
                else
                {
                    // Assigning to material gives this renderer its own material instance, so
                    // other renderers sharing the old material are left unchanged.
                    renderer.material = material;
                }
            }
        }
    }
}
