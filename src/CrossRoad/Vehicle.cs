/*
 * Moves a car in a straight line from its spawn point and handles what happens when it crosses
 * gates, nearly misses another car or crashes. Spawn must come first: it stores the
 * ICarController, speed, start, direction and layer, resets the VehicleView and registers the car
 * with controller.AddCar. Update then steps the car each frame unless it is stopped or damaged,
 * and can switch to easing toward a target set by MoveToward. VehicleCollisions calls Collision,
 * which for a car without nitro ends the run for the player, explodes the car, unregisters it and
 * destroys it after 7 s. Static helpers test spacing and compute placements beside other cars.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore;
using GameCore.Extensions;
using TMPro;
using UnityEngine;
using Extension = GameCore.Extensions.Methods;
using Random = UnityEngine.Random;

namespace CrossRoad
{
    public class Vehicle : MonoBehaviour
    {
        public float Speed = 0.5f;
        public float destroyDistance = 300;
        public bool StopMoving;
        public Vector3 startPosition;

        public Rigidbody rigidbody;
        public Vector3 direction;
        public bool ScoringAllowed = true;
        public ICarController controller;
        public Vector3 target;
        public VehicleView view;
        public bool nitroEnabled;

        public bool isDamaged;
        public bool downturn;
        public bool destroyAfterDistance;
        public float distancePerFrame;
        public bool isPlayer;
        public GameObject arrow;
        public NearMissTrigger nearMissTrigger;
        public int nitroBonus;
        public GameObject nearMissOther;
        public Vector3 nearMissPosition;
        public bool nitroGatePassed;

        /// <summary>
        /// World-space bounds of the model's mesh renderer, with bounds90 giving the same box with
        /// x and z sizes swapped.
        /// </summary>
        public Bounds bounds => view.bounds;

        public Bounds bounds90 => view.boundsHorizontal;

        /// <summary>
        /// Front and back points lie along world z only, whatever the driving direction.
        /// </summary>
        public Vector3 up => transform.position + new Vector3(0, 0, bounds.extents.z);

        public Vector3 back => transform.position - new Vector3(0, 0, bounds.extents.z);
        
        public Vector3 center => transform.position;

        public Vector3 Position
        {
            get => transform.position;
            // Writes are ignored while the car is stopped or damaged, so a crashed car cannot be
            // repositioned through this property.
            set
            {
                if (!StopMoving && !isDamaged)
                    transform.position = value;
            }
        }

        public void SetNitro(bool enabled, bool forceFieldOn = false)
        {
            nitroEnabled = enabled;

            view.NitroView(enabled, forceFieldOn);
        }

        /// <summary>
        /// Does nothing while nitro is active; otherwise it records the other car and the midpoint
        /// between the two, and hands a 0.2 s delayed action to Host.Execute that adds 2 nitro if
        /// nitro is still off and then reports the near miss.
        /// </summary>
        public void TryNearMiss(GameObject other)
        {
            if (!PlayerTraffic.NitroActivated)
            {
                nearMissOther = other;
                nearMissPosition = (transform.position + other.transform.position) / 2f;

                Host.Execute(gameObject, 0.2f, () =>
                {
                    if (!PlayerTraffic.NitroActivated)
                    {
                        PlayerTraffic.Ins.AddNitro(2);
                    }

                    PlayerTraffic.Ins.NearMiss(this);
                });
            }
        }

        /// <summary>
        /// Runs once per nitro run: nitroGatePassed blocks repeats, and the car is unregistered
        /// from its controller and its near-miss trigger is hidden.
        /// </summary>
        public void PassedNitroGate()
        {
            if (nitroEnabled && !nitroGatePassed)
            {
                if (nearMissTrigger != null)
                {
                    nearMissTrigger.gameObject.SetActive(false);
                }

                controller.RemoveCar(this);

                nitroGatePassed = true;
            }
        }

        /// <summary>
        /// Counts the car for score and chunk progress and resets the consecutive-death counter; a
        /// car with nitro scores only once because ScoringAllowed is cleared.
        /// </summary>
        public void PassedScoreGate ()
        {
            if (ScoringAllowed && !GameManager.IsGameOver)
            {
                LevelManager.Ins.Score++;
                LevelManager.Ins.ChunkCarPassed++;
                LevelManager.Ins.CheckNextChunk();
                LevelManager.Ins.DeadSequence = 0;

                if (nitroEnabled)
                {
                    ScoringAllowed = false;
                }
            }
        }

        public void Collision(GameObject other)
        {
            // Hits from objects on the car's own model layer, set in Spawn, are ignored.
            if (other.layer == view.normalModel.layer)
            {
                return;
            }
            
            // With nitro on the car survives the hit; only the player sound and the hiding of the
            // near-miss trigger below still run.
            if (!nitroEnabled)
            {
                Host.Stop(gameObject);

                // A player hitting an object tagged Cistern is wrecked without triggering game
                // over.
                if (isPlayer && other.tag != "Cistern")
                {
                    GameManager.Ins.GameOver();
                    LevelManager.Ins.DeadSequence++;
                }

                if (nitroBonus > 0 && !GameManager.IsGameOver)
                {
                    PlayerTraffic.Ins.AddNitro(nitroBonus);
                }

                isDamaged = true;
                if (arrow != null) arrow.SetActive(false);
                controller.RemoveCar(this);
                GetComponent<VehicleView>().Explosion();
                // The wreck stays in the scene for 7 s so the explosion can play out.
                DestroyAfterTime(7f);
            }

            if (isPlayer)
            {
                AudioManager.Instance.Sound(AudioManager.Sounds.collision1);
                AudioManager.Instance.Sound(AudioManager.Sounds.explosion1);
            }
            
            if (nearMissTrigger != null)
            {
                nearMissTrigger.gameObject.SetActive(false);
            }
        }

        public void Spawn(ICarController controller, Vector3 startPosition, Vector3 direction, float speed = 0.5f,
            string layer = "Vehicle", bool isPlayer = false)
        {
            this.isPlayer = isPlayer;
            if (nearMissTrigger != null)
            {
                // The near-miss trigger is active only on the player car and is widened to 9 on x.
                nearMissTrigger.gameObject.SetActive(isPlayer);
                nearMissTrigger.transform.localScale = new Vector3(9, nearMissTrigger.transform.localScale.y, nearMissTrigger.transform.localScale.z);
            }

            this.controller = controller;
            Speed = speed;
            // The start point is kept because Move aims at a point measured from it and
            // DestroyAfterDistance measures from it.
            this.startPosition = transform.position = startPosition;
            transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
            this.direction = direction;
            // Root and model share one layer, which is what Collision compares against.
            gameObject.layer = view.normalModel.layer = LayerMask.NameToLayer(layer);
            view.NormalView();
            
            controller.AddCar(this);
        }

        public void MoveToward(Vector3 position, bool downturn = false)
        {
            target = position;
            this.downturn = downturn;
        }

        /// <summary>
        /// Aims at a point 1000 units out along direction from the start; at 60 fps with Speed 0.5
        /// the step is 0.5 units a frame, about 30 units a second.
        /// </summary>
        private void Move()
        {
            Vector3 previousPosition = transform.position;
            transform.position = Vector3.MoveTowards(transform.position, startPosition + direction * 1000,
                Time.smoothDeltaTime * 60 * Speed);
            // Actual distance moved this frame, which is smaller than the step once the far point
            // is reached.
            distancePerFrame = Vector3.Distance(transform.position, previousPosition);
        }

        /// <summary>
        /// Eases toward the target by a fraction of the remaining gap, e.g. at 60 fps with Speed
        /// 0.5 about 0.071 of it per frame.
        /// </summary>
        private void Downturn()
        {
            transform.position =
                Vector3.Lerp(transform.position, target, Time.smoothDeltaTime * 60 * Speed / 7);
        }
        
        /// <summary>
        /// Grows the second box by minDist on every side around a proposed centre, e.g. size 2x1x4
        /// with minDist 2 becomes 6x5x8, and tests it against the first box.
        /// </summary>
        public static bool AreOverlapping(Bounds v1Bound, Bounds v2Bounds, Vector3 v2Pos, float minDist = 2f)
        {
            var v2Bound = new Bounds(v2Pos, new Vector3(v2Bounds.size.x + minDist * 2, v2Bounds.size.y + minDist * 2, v2Bounds.size.z + minDist * 2));

            return v1Bound.Intersects(v2Bound);
        }

        public void DestroyAfterTime(float delay) => StartCoroutine(DestroyAfterTimeCoro(delay));

        private IEnumerator DestroyAfterTimeCoro(float delay)
        {
            yield return new WaitForSeconds(delay);
            if (null != controller)
                controller.RemoveCar(this);
            Destroy(gameObject);
            StopAllCoroutines();
        }

        public void DestroyAfterDistance(float distance) => StartCoroutine(DestroyAfterDistanceCoro(distance));

        /// <summary>
        /// Straight-line distance from the spawn point is checked once a second, so removal can lag
        /// by up to a second.
        /// </summary>
        private IEnumerator DestroyAfterDistanceCoro(float distance)
        {
            while (true)
            {
                if (Vector3.Distance(transform.position, startPosition) >= distance)
                {
                    DestroyImmediately();
                    break;
                }
                yield return new WaitForSeconds(1);
            }
            yield return 0;
        }

        private void DestroyImmediately()
        {
            if (null != controller)
                controller.RemoveCar(this);
            Destroy(gameObject);
            StopAllCoroutines();
        }
        
        private void Update()
        {
            if (!StopMoving && !isDamaged)
            {
                // When turning down, the car keeps its straight course until it is within 7 units
                // of the target and then eases toward it.
                if (downturn)
                {
                    if (Vector3.Distance(transform.position, target) < 7f)
                    {
                        Downturn();
                    }
                    else
                    {
                        Move();
                    }
                }
                else
                {
                    Move();
                }
            }
        }
        
        /// <summary>
        /// Returns a point beside v1 on the side facing v2, spaced by both half-sizes plus
        /// distance, e.g. v1 at x 0 width 2, v2 at x 10 width 4, distance 1 gives x 4; y is set to
        /// 0 and the other axis is copied from v1.
        /// </summary>
        public static Vector3 AdjacentPositions(Vehicle v1, Vehicle v2, float distance, bool horizontal = true)
        {
            if (horizontal)
            {
                int direction = v1.transform.position.x > v2.transform.position.x ? -1 : 1;
                return new Vector3(v1.transform.position.x + direction * (v1.bounds.size.x / 2 + v2.bounds.size.x / 2 + distance), 0, v1.transform.position.z);
            }
            else
            {
                int direction = v1.transform.position.z > v2.transform.position.z ? -1 : 1;
                return new Vector3(v1.transform.position.x, 0, v1.transform.position.z + direction * (v1.bounds.size.z / 2 + v2.bounds.size.z / 2 + distance));
            }
        }
        
        /// <summary>
        /// Same idea from a bare point, offset by half of v2's size plus distance toward v2; the
        /// horizontal case takes z from v2, the vertical case keeps the point's x.
        /// </summary>
        public static Vector3 AdjacentPositions(Vector3 point, Vehicle v2, float distance, bool horizontal = true)
        {
            if (horizontal)
            {
                int direction = point.x > v2.transform.position.x ? -1 : 1;
                return new Vector3(point.x + direction * (v2.bounds.size.x / 2 + distance), 0, v2.transform.position.z);
            }
            else
            {
                int direction = point.z > v2.transform.position.z ? -1 : 1;
                return new Vector3(point.x, 0, point.z + direction * (v2.bounds.size.z / 2 + distance));
            }
        }
    }
}
