/*
 * Runs an action after a delay, using a hidden component that is added to the object once and then
 * reused. Stop cancels every action still waiting on that object.
 */
using System;
using System.Collections;
using UnityEngine;

namespace GameCore
{
    /// Delayed actions run by a hidden component on the object, so they end with it.
    public static class Host
    {
        public static void Execute(GameObject go, float delay, Action action)
        {
            var host = go.GetComponent<HostBehaviour>();
            if (host == null)
            {
                host = go.AddComponent<HostBehaviour>();
            }
            host.StartCoroutine(Run(delay, action));
        }

        public static void Stop(GameObject go)
        {
            var host = go.GetComponent<HostBehaviour>();
            if (host != null)
            {
                host.StopAllCoroutines();
            }
        }

        static IEnumerator Run(float delay, Action action)
        {
            // The delay counts in scaled game time.
            yield return new WaitForSeconds(delay);
            action();
        }

        class HostBehaviour : MonoBehaviour
        {
        }
    }
}
