/*
 * Shared holder of vehicle prefabs that hands out prefabs chosen by weighted random tiers; Ins is
 * set in Awake, so callers must run after it. Player cars use a lighter mix early on, traffic
 * draws occasional cisterns under a cooldown, and trams and privileged cars come from their own
 * fields.
 */
using System.Collections.Generic;
using GameCore.Extensions;
using UnityEngine;
using Extension = GameCore.Extensions.Methods;

namespace CrossRoad
{
    public class VehiclesContainer : MonoBehaviour
    {
        public static VehiclesContainer Ins;
        
        public GameObject standardCar;
        
        public GameObject tramPrefab;
        public GameObject cisternePrefab;

        public List<GameObject> cars;

        public List<GameObject> tier1;
        public List<GameObject> tier2;
        public List<GameObject> tier3;
        public List<GameObject> tier4;
        public List<GameObject> privilegedCars;
        
        
        /// <summary>
        /// Time since level load before which no cistern is handed out; it starts at 0, so one is
        /// possible from the start.
        /// </summary>
        private float nitroInterval;

        private void Awake()
        {
            Ins = this;
        }

        /// <summary>
        /// Shared scratch roll, overwritten on each pick.
        /// </summary>
        private float rnd;

        public GameObject GetPlayerCar()
        {
            rnd = Random.value;

            // Before local chunk 8 the split is 70% tier 1 and 30% tier 2; later it is 40/30/20/10
            // across tiers 1 to 4.
            if (LevelManager.ChunkLocal < 8)
            {
                if (rnd < 0.7f)
                {
                    return tier1.PickRandom();
                }
                else return tier2.PickRandom();
            }
            else
            {
                if (rnd < 0.4f)
                {
                    return tier1.PickRandom();
                }
                else if (rnd < 0.7f)
                {
                    return tier2.PickRandom();
                }
                else if (rnd < 0.9f)
                {
                    return tier3.PickRandom();
                }
                else return tier4.PickRandom();
            }
        }
        
        public GameObject GetTram()
        {
            return tramPrefab;
        }

        public GameObject GetRndCar(bool tram = false)
        {
            if (tram)
            {
                return GetTram();
            }
            
            // A cistern comes out on about 4% of calls once the cooldown has passed, and the next
            // one is then held back for 4 to 10 s.
            if (Random.value < 0.04f && nitroInterval <= Time.timeSinceLevelLoad)
            {
                nitroInterval = Time.timeSinceLevelLoad + Random.Range(4f, 10f);
                return cisternePrefab;
            }

            rnd = Random.value;

            if (rnd < 0.4f)
            {
                return tier1.PickRandom();
            }
            else if (rnd < 0.7f)
            {
                return tier2.PickRandom();
            }
            else if (rnd < 0.9f)
            {
                return tier3.PickRandom();
            }
            else return tier4.PickRandom();
        }

        public GameObject GetPrivilegedCar()
        {
            return privilegedCars.PickRandom();
        }
    }
}
