/*
 * Wraps one enemy lane. StartTraffic stores the lane data and direction and hands spawning to
 * LaneSpawnCars, unless the lane is disabled for early chunks or has a negative speed.
 * FinishTraffic stops spawning and halves every car's speed. While the lane is blocked, Update
 * queues each car that has not yet passed x = ±10: the first one moves to the stop point and each
 * later one moves behind the car before it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CrossRoad
{
    public class Lane : MonoBehaviour
    {
        [Header("Inspector")]
        public LaneSpawnCars spawnCar;
        public Transform start;
        public Transform end;
        public bool tram;
        public City city;
        
        [Header("Important")]
        public LaneData laneData;
        
        [Header("Variables")]
        public bool trafficStarted;
        public bool lowLevelDisable;
        public bool laneBlocked;
        public Vector3 laneDirection;
        private Vector3 position;
        public List<Vehicle> blockedCars;
        private bool block;
        /// <summary>
        /// Travelling toward +x gives x = -10, otherwise x = 10; y and z come from the lane start.
        /// </summary>
        private Vector3 StopPoint => new Vector3(laneDirection.x > 0f ? -10f : 10f, start.position.y, start.position.z);
        
        public void StartTraffic(LaneData laneData)
        {
            if (trafficStarted)
            {
                return;
            }

            // Nothing here clears lowLevelDisable, so once set the lane stays idle on later
            // starts.
            if (LevelManager.Chunk < laneData.tillLevelDisable || laneData.Speed < 0)
            {
                lowLevelDisable = true;
            }
            
            this.laneData = laneData;
            trafficStarted = true;
            laneDirection = (end.position - start.position).normalized;
            if (!lowLevelDisable)
            {
                spawnCar.StartSpawning(laneData, city, start, end, laneDirection);
            }
        }

        public void FinishTraffic()
        {
            trafficStarted = false;
            spawnCar.StopSpawning();
            SlowMotion();
        }

        /// <summary>
        /// Runs on every FinishTraffic, so two calls in a row leave a speed of 1 at 0.25.
        /// </summary>
        private void SlowMotion()
        {
            foreach (var car in spawnCar.cars)
            {
                car.Speed /= 2;
            }
        }

        public void BlockRoad(bool blocked)
        {
            laneBlocked = blocked;
            if (!laneBlocked)
            {
                // Lifting the block clears each car's downturn flag.
                spawnCar.cars.ForEach(x => x.downturn = false);
            }
        }

        void Update()
        {
            if (!laneBlocked)
            {
                return;
            }
            
            // Works on a snapshot of the car list for this frame.
            var carsCopy = spawnCar.cars.ToList();
            if (laneDirection.x > 0f)
            {
                blockedCars = carsCopy.Where(x => x.transform.position.x < -10).ToList(); 
            }
            else
            {
                blockedCars = carsCopy.Where(x => x.transform.position.x > 10).ToList(); 
            }

            // Index 0 goes to the stop point and each later car queues behind the one before it,
            // so the order of spawnCar.cars decides who leads the queue.
            for (var i = 0; i < blockedCars.Count; i++)
            {
                if (i == 0)
                {
                    blockedCars[i].MoveToward(Vehicle.AdjacentPositions(StopPoint, blockedCars[i], 0, true), true);
                    continue;
                }
                
                blockedCars[i].MoveToward(Vehicle.AdjacentPositions(blockedCars[i - 1], blockedCars[i], 1, true), true);
            }
        }
    }
}
