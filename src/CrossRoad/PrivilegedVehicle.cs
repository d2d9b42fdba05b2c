/*
 * Drives a special vehicle that has no physics along a two-leg route: it approaches a stop
 * position, then leaves toward an end position and destroys itself near it. StartVehicle parents
 * the object under the city, strips its physics and vehicle behaviours through OnlyModel.Clear,
 * places it at the start and arms movement. Update then raycasts forward for cars on the
 * VehicleEnemy layer each frame, and brakes or halts behind them. Movement steps are applied per
 * frame rather than scaled by frame time, so speedFinal reads as units per frame.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CrossRoad
{
    public class PrivilegedVehicle : MonoBehaviour
    {
        private Vector3 stopPosition;
        private Vector3 startPosition;
        private Vector3 endPosition;
        private Vector3 target;
        
        private bool move;
        private bool finishing;
        private RaycastHit hit;
        private RaycastHit hit2;
        /// <summary>
        /// Absolute time (seconds since level load) before which the vehicle holds still after a
        /// blocker clears.
        /// </summary>
        private float delay;
        private float z;
        public float speedFinal;
        /// <summary>
        /// Holds an absolute time once finishing starts, and marks the end of the one-second slow
        /// pull-away.
        /// </summary>
        private float drivingSlowlyDuration = 1f;
        public float speed = 1f;
        
        public bool isEnemy;
        private float distanceToEnemy;

        public void StartVehicle(City city, Vector3 startPosition, Vector3 targetPosition, Vector3 endPosition)
        {
            StartCoroutine(StartVehicleCoro(city, startPosition, targetPosition, endPosition));
        }

        private IEnumerator StartVehicleCoro(City city, Vector3 startPosition, Vector3 stopPosition,
            Vector3 endPosition)
        {
            this.startPosition = startPosition;
            this.stopPosition = stopPosition;
            this.endPosition = endPosition;

            transform.parent = city.transform;

            transform.GetComponent<OnlyModel>().Clear();

            transform.position = startPosition;

            // The first leg heads for the stop position, and the target switches to the end
            // position in Update.
            target = stopPosition;

            move = true;
            finishing = false;

            yield return new WaitForSeconds(3.1f);
        }

        private void Update()
        {
            if (move)
            {
                // Two parallel probes 15 units long along world forward, the second shifted 5
                // units along x, so a car in either lane half is seen.
                hit = RaycastHelper.RayCast(transform.position, Vector3.forward, LayerMask.GetMask("VehicleEnemy"), 15f);
                hit2 = RaycastHelper.RayCast(transform.position + Vector3.right * 5, Vector3.forward, LayerMask.GetMask("VehicleEnemy"), 15f);

                // Reset to the maximum so that Mathf.Min keeps the nearer of the two hit points.
                z = float.MaxValue;
                
                if (hit.transform != null || hit2.transform != null)
                {
                    if (hit.transform != null)
                    {
                        z = hit.point.z;
                    }

                    if (hit2.transform != null)
                    {
                        z = Mathf.Min(z, hit2.point.z);
                    }
                    
                    // Only the z gap counts, because the probes point along world z.
                    distanceToEnemy = Mathf.Abs(z - transform.position.z);
                    isEnemy = true;
                }
                else
                {
                    // The 0.1 s pause is set only on the frame the path changes from blocked to
                    // clear, not on every clear frame.
                    if (isEnemy)
                    {
                        delay = Time.timeSinceLevelLoad + 0.1f;
                    }
                    
                    isEnemy = false;
                }

                if (delay < Time.timeSinceLevelLoad)
                {
                    if (finishing)
                    {
                        if (drivingSlowlyDuration > Time.timeSinceLevelLoad)
                        {
                            speedFinal = Mathf.Lerp(speedFinal, 0.2f, Time.deltaTime * 5f);

                            transform.position = Vector3.MoveTowards(transform.position, endPosition,
                                speedFinal);
                            startPosition = transform.position;
                        }
                        else
                        {
                            speedFinal = Mathf.Clamp(speedFinal, 0.2f, 3f);
                            speedFinal += Time.deltaTime;

                            transform.position = Vector3.MoveTowards(transform.position, endPosition,
                                speedFinal);
                        }
                    }
                    else
                    {
                        // Fraction of the first leg still left, e.g. start z 0, stop z 100, now at
                        // z 75 gives 0.25, shrinking toward 0 at the stop.
                        speed = Mathf.Abs(transform.position.z - stopPosition.z) / Mathf.Abs(startPosition.z - stopPosition.z);
                        if (isEnemy)
                        {
                            speedFinal = Mathf.Lerp(speedFinal, 0f, Time.deltaTime * 10f);

                            // Closer than 7 units to the blocker, the eased braking is cut to a
                            // full stop.
                            if (distanceToEnemy < 7)
                            {
                                speedFinal = 0;
                            }
                        }
                        else
                        {
                            // Eases toward the remaining fraction but never below 0.2, so the car
                            // keeps creeping up to the stop instead of stalling.
                            speedFinal = Mathf.Lerp(speedFinal, Mathf.Max(speed, 0.2f), Time.deltaTime * 6f);
                        }

                        // The step is doubled, e.g. 0.2 becomes 0.4 units this frame.
                        transform.position = Vector3.MoveTowards(transform.position, target, speedFinal * 2);
                    }
                }
                
                // Reaching within 0.5 of the stop switches to the second leg and starts the
                // one-second slow phase.
                if (!finishing && Vector3.Distance(transform.position, stopPosition) < 0.5f)
                {
                    startPosition = transform.position;
                    target = endPosition;
                    finishing = true;

                    drivingSlowlyDuration = Time.timeSinceLevelLoad + 1f;
                }
                
                // The object is removed once within 10 units of the end, so it never has to land
                // exactly on it.
                if (finishing && Vector3.Distance(transform.position, endPosition) < 10)
                {
                    move = false;
                    Destroy(gameObject);
                }
            }
        }
    }
}
