/*
 * Keeps the camera at a fixed offset from a target. Awake stores the starting position as that
 * offset. SetTarget jumps to the new position at once, while MoveTo eases there with a smooth-step
 * coroutine. Update then writes the base position, plus a random shake while shaking is on.
 */
using System.Collections;
using UnityEngine;

namespace CrossRoad
{
    /// Keeps the scene offset from the current city; pans between cities and shakes during nitro.
    public class CameraFollow : MonoBehaviour
    {
        public static CameraFollow Ins;

        const float ShakeAmount = 0.2f;
        Vector3 offset;
        Vector3 position;
        bool shaking;

        void Awake()
        {
            Ins = this;
            offset = transform.position;
            position = offset;
        }

        public void SetTarget(Vector3 target)
        {
            // Stops any running pan first, so the pan cannot overwrite the jump on its next step.
            StopAllCoroutines();
            position = target + offset;
            transform.position = position;
        }

        public void MoveTo(Vector3 target, float time)
        {
            StopAllCoroutines();
            StartCoroutine(MoveCoro(target + offset, time));
        }

        public void Shaking(bool on)
        {
            shaking = on;
            transform.position = position;
        }

        IEnumerator MoveCoro(Vector3 to, float time)
        {
            var from = position;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                position = Vector3.Lerp(from, to, Mathf.SmoothStep(0, 1, t / time));
                yield return null;
            }
            position = to;
        }

        void Update()
        {
            // The shake is up to 0.2 either way, on x and y only.
            var shake = shaking ? new Vector3(Random.Range(-ShakeAmount, ShakeAmount), Random.Range(-ShakeAmount, ShakeAmount), 0) : Vector3.zero;
            transform.position = position + shake;
        }
    }
}
