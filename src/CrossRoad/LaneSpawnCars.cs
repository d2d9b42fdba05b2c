/*
 * Spawns and tracks the enemy vehicles on one lane. StartSpawning stores the lane's geometry and
 * data, rolls the spacing, and InitSpawns fills the lane with cars at random non-overlapping
 * positions. After that, Update spawns a new car at the start whenever the newest car has moved
 * far enough away. Each spawn rolls a new spacing from the interval range, and lastCar tracks the
 * newest car so the next spacing check measures from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CrossRoad
{
    public class LaneSpawnCars : MonoBehaviour, ICarController
    {
        [Header("Inspector")]
        public bool tram;
        
        [Header("Important")]
        public Transform start;
        [Header("Important")]
        public Transform end;
        public LaneData laneData;
        public City city;
        
        [Header("Variables")]
        public float interval;
        public float distance;
        public float timeToCenter;
        public float minDistance;
        public bool trafficStarted;
        private bool canSpawn;
        public Vector3 laneDirection;
        private Vehicle carToSpawn;
        public List<Vehicle> cars = new List<Vehicle>();
        public Vehicle lastCar;
        private float randomGapDelay;
        private float nextDelay;
        private int gapIndex;
        private float gapTime;

        public bool debug;
        public float gapDelay;
        public float gapDuration;
        public float car1BoundsDelay;
        public float car2BoundsDelay;
        public float timeGap;
        private bool isGap;

        public void RemoveCar(Vehicle car)
        {
            // The direction is recomputed first so SortCars orders the cars along the current
            // start-to-end line.
            laneDirection = (end.position - start.position).normalized;
            if (lastCar == car)
            {
                lastCar = null;
            }
            cars.Remove(car);
            SortCars();
        }

        public void AddCar(Vehicle car)
        {
            cars.Add(car);
            SortCars();
        }

        /// <summary>
        /// Sorts by ascending x and reverses for +x travel, so the car furthest along comes first:
        /// with x at -5, 3 and 8 moving toward +x, the order is 8, 3, -5.
        /// </summary>
        void SortCars()
        {
            cars = cars.OrderBy(x => x.transform.position.x).ToList();
            if (laneDirection.x > 0f)
            {
                cars.Reverse();
            }
        }
        
        public void StartSpawning(LaneData laneData, City city, Transform start, Transform end, Vector3 direction)
        {
            if (trafficStarted)
            {
                return;
            }

            this.city = city;
            this.start = start;
            this.end = end;
            laneDirection = direction;

            nextDelay = Time.timeSinceLevelLoad + Random.Range(laneData.randomGapSegment.x, laneData.randomGapSegment.y);
            this.laneData = laneData;
            trafficStarted = true;
            direction = (end.position - start.position).normalized;
            distance = Vector3.Distance(end.position, start.position);
            CalculateMinDistance();
            InitSpawns();
        }

        public void StopSpawning()
        {
            trafficStarted = false;
        }

        void InitSpawns()
        {
            carToSpawn = VehiclesContainer.Ins.GetRndCar(tram).GetComponent<Vehicle>();
            var iterations = 0;
            var canCreate = false;
            
            // Runs 11 attempts (iterations 0 to 10). Each one picks a new random car and a random
            // point between start and end, and is skipped if it overlaps any car already in the
            // list within minDistance.
            do
            {
                canCreate = true;
                carToSpawn = VehiclesContainer.Ins.GetRndCar(tram).GetComponent<Vehicle>();
                var startPos = Vector3.Lerp(start.position, end.position, Random.value);
                
                foreach(Vehicle car in cars)
                {
                    if (Vehicle.AreOverlapping(car.bounds90, carToSpawn.bounds90, startPos, minDistance))
                    {
                        canCreate = false;
                        break;
                    }        
                }
  
                if (canCreate)
                {
                    Spawn(startPos, carToSpawn);
                }
                
                iterations += 1;

            } while (iterations <= 10);

            // This ordering is the reverse of SortCars, and the cars are then renamed by their
            // index in it.
            if (laneDirection.x > 0f)
            {
                cars = cars.OrderBy(x => x.transform.position.x).ToList();
            }
            else
            {
                cars = cars.OrderBy(x => x.transform.position.x).Reverse().ToList();
            }

            var index = 0;
            foreach(Vehicle car in cars)
            {
                car.gameObject.name = (index++).ToString();
            }
            
            carToSpawn = VehiclesContainer.Ins.GetRndCar(tram).GetComponent<Vehicle>();
            lastCar = cars.First();
        }

        private void CalculateMinDistance()
        {
            interval = Random.Range(laneData.minInterval, laneData.maxInterval);
            // Spacing grows with both interval and speed: an interval of 1 at speed 0.5 gives 30,
            // while 0.05 gives 1.5, which the floor raises to 3.
            minDistance = interval * laneData.Speed * 60;
            minDistance = Mathf.Max(3, minDistance);
            // With start.x at -30 and speed 0.5: 32.7 / 45 ≈ 0.73.
            timeToCenter = Mathf.Abs(start.position.x - 2.7f) / (laneData.Speed * 1.5f * 60);
        }

        void Spawn(Vector3 start, Vehicle carPref)
        {
            // Each spawn re-rolls the interval, so gaps vary from car to car.
            CalculateMinDistance();
            // The clone starts far away at x 10000 and is parented to this lane before Spawn is
            // given the real start position.
            var car = GameCore.GameObjectUtility.Clone(carPref.gameObject, transform, new Vector3(10000, 0, 0)).GetComponent<Vehicle>();
            car.transform.parent = transform;
            car.Spawn(this, start, laneDirection, laneData.Speed, "VehicleEnemy", false);
            car.DestroyAfterDistance(300);
            car.MoveToward(start + laneDirection.normalized * distance, false);
            // Later spacing checks in Update measure from this newest car.
            lastCar = car;
        }

        float GapTime()
        {
            gapTime = city.GetGap(gapIndex);
            return gapTime;
        }

        void Update()
        {
            // Spawning waits while either delay timestamp is still ahead of the level time.
            if (!trafficStarted || gapDelay >= Time.timeSinceLevelLoad || randomGapDelay >= Time.timeSinceLevelLoad)
            {
                return;
            }

            isGap = false;
            // Spawns when there is no newest car, or when the next car placed at the start would
            // not overlap it within minDistance. The next car is picked at once so its bounds are
            // known for the following check.
            if (lastCar == null || !Vehicle.AreOverlapping(lastCar.bounds, carToSpawn.bounds90, this.start.position, minDistance))
            {
                Spawn(start.position, carToSpawn);
                carToSpawn = VehiclesContainer.Ins.GetRndCar(tram).GetComponent<Vehicle>();
            }
        }
    }
}
