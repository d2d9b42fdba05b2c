/*
 * Runs the player's single lane of traffic. It spawns cars at the lane start when there is room
 * and keeps them split into cars before and after the light. On red, it queues the waiting cars
 * behind the light with even gaps. It also owns the nitro meter, clamped to 0..10 in PlayerPrefs.
 * A full meter starts nitro mode: one coroutine drains the meter while another keeps cars and
 * effects in nitro until it empties. A further coroutine sends privileged cars through the city
 * and blocks its roads while they are near.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using GameCore;
using UnityEngine;
using UnityEngine.UI;

namespace CrossRoad {
    public class PlayerTraffic : MonoBehaviour, ICarController {

        /// <summary>
        /// Holds every car this controller drives. carsBefore and carsAfter partition it around the
        /// light, and DivideCars rebuilds them.
        /// </summary>
        public List<Vehicle> cars = new List<Vehicle>();
        public PlayerLaneData laneData = null;
        public LaneInfo lane = null;

        public Vehicle lastSpawnedCar;
        public Vehicle carToSpawn = null;

        public bool trafficStarted = false;

        /// <summary>
        /// interval comes from laneData via CalculateMinDistance. Update will not spawn before
        /// level time nextSpawnTime.
        /// </summary>
        public float interval = 0f;
        public float minDistance = 0f;
        public float nextSpawnTime = 0;

        /// <summary>
        /// While set, Update forces RedLights every frame and GreenLights returns at once.
        /// </summary>
        public bool BlockOnRed = false;

        public Vector3 direction;

        public bool SpawningEnabled = false;

        public static PlayerTraffic Ins = null;

        public static event Action<int, bool> OnNitroAdded;
        public static event Action<int> OnNitroTaken;
        public static event Action<bool> OnNitroStateChanged;
        public static event Action<Vehicle> OnNearMiss;

        /// <summary>
        /// These statics outlive this object, so Awake resets them. SpawnNitroCars puts each newly
        /// spawned car into nitro.
        /// </summary>
        public static bool NitroActivated = false;
        public static bool SpawnNitroCars = false;

        /// <summary>
        /// The getter reads PlayerPrefs directly. Writes clamp to 0..10 and also update
        /// nitroCurrencyLocal, so 8 plus 5 stores 10.
        /// </summary>
        public static int NitroCurrency {
            get {
                return PlayerPrefs.GetInt("NitroCurrency", 0);
            }
            set {
                nitroCurrencyLocal = Mathf.Clamp(value, 0, 10);
                PlayerPrefs.SetInt("NitroCurrency", nitroCurrencyLocal);
            }
        }

        public static int nitroCurrencyLocal;
        /// <summary>
        /// Reads the cached copy, so it is true only at exactly 10.
        /// </summary>
        public static bool NitroAvailable {
            get {
                return nitroCurrencyLocal == 10;
            }
        }


        private int counter;

        bool turnedGreen = false;
        List<Vehicle> carsAfter = new List<Vehicle>();
        List<Vehicle> carsBefore = new List<Vehicle>();



        /// <summary>
        /// Earliest level time at which the cars-start sound may play again.
        /// </summary>
        private float releaseCarSoundDelay = 0f;
        private bool allowSpawn = false;


        private Coroutine nitroCoro;
        private Coroutine reduceCoro;
        public float minCarDistance = 8f;

        private Coroutine privilegedCoro;
        public List<Transform> privilegedCars = new List<Transform>();
        
        void OnDestroy() {
            GameManager.OnNextChunkImmediately -= GameManager_OnNextChunkImmediately;
            GameManager.OnNextLevelTransition -= GameManager_OnNextLevelTransition;
        }

        void Awake() {
            NitroActivated = false;
            SpawnNitroCars = false;
            cars = new List<Vehicle>();
            carsBefore = new List<Vehicle>();
            Ins = this;
        
            // Reassigning copies the saved value into nitroCurrencyLocal, which the nitro checks
            // and the nitro coroutine read.
            NitroCurrency = NitroCurrency;

            GameManager.OnNextChunkImmediately += GameManager_OnNextChunkImmediately;
            GameManager.OnNextLevelTransition += GameManager_OnNextLevelTransition;
        }

        private void GameManager_OnNextChunkImmediately( int level ) {
        }

        /// <summary>
        /// During nitro, cars still before the light get nitro again for the level change. Only the
        /// first of them gets true as the second SetNitro argument.
        /// </summary>
        void GameManager_OnNextLevelTransition( int obj ) {
            if (NitroActivated) {
                DivideCars();   //divid cars before going to next level
                for (int i = 0; i < carsBefore.Count; i++) {    //set nitro for cars before to smooth transition from nitro to normal level
                    carsBefore[i].SetNitro(true, (i == 0));
                }
            }
        }

        void Start() {
            if (OnNitroStateChanged != null) OnNitroStateChanged( false );
        }

        /// <summary>
        /// Discards cars waiting before the old light and uses only the first lane and data entry.
        /// The remaining cars are re-split against the new light, adopted by this controller, and
        /// given the new lane start as their start position.
        /// </summary>
        public void NewTraffic( List<LaneInfo> playerLanes, List<PlayerLaneData> data ) {
            DestroyCarsBeforeLight();
            lane = playerLanes[ 0 ];
            laneData = data[ 0 ];
            DivideCars();
            carToSpawn = VehiclesContainer.Ins.GetPlayerCar().GetComponent<Vehicle>();
            trafficStarted = true;

            CalculateMinDistance();

            cars.ForEach( x => x.controller = this );   //assign cars to this controller

            foreach (var car in cars) {     //create hierarchy and set cars position to start
                car.transform.parent = transform;
                car.startPosition = lane.start.transform.position;
            }
        }

        public void NearMiss( Vehicle vehicle ) {
            if (OnNearMiss != null) OnNearMiss( vehicle );
        }

        /// <summary>
        /// NitroCurrency clamps the sum. Listeners learn whether the meter is full, and a full
        /// meter starts nitro unless the game is over.
        /// </summary>
        public void AddNitro( int amount ) {
            NitroCurrency += amount;
            if (OnNitroAdded != null) OnNitroAdded( amount, NitroCurrency >= 10 );

            if (NitroCurrency >= 10 && !GameManager.IsGameOver) {
                ActivateNitro();
            }
        }

        /// <summary>
        /// Spends only when the whole amount is there. Otherwise nothing changes and it returns
        /// false.
        /// </summary>
        public bool TryGetNitro( int amount ) {
            if (NitroCurrency >= amount) {
                NitroCurrency -= amount;
                if (OnNitroTaken != null) OnNitroTaken( amount );
                return true;
            } else
                return false;
        }

        /// <summary>
        /// Removes the car from all three lists and clears lastSpawnedCar if it matches, so no
        /// stale reference is kept.
        /// </summary>
        public void RemoveCar( Vehicle car ) {      //some car is too far, remove it from controller
            carsBefore.Remove( car );
            cars.Remove( car );
            carsAfter.Remove( car );
            if (car == lastSpawnedCar)
                lastSpawnedCar = null;
        }

        /// <summary>
        /// A car whose z is beyond the light point goes to carsAfter; otherwise it goes to
        /// carsBefore.
        /// </summary>
        public void AddCar( Vehicle car ) {     //add entering car into cars
            cars.Add( car );
            if (lane.lightPoint.transform.position.z < car.transform.position.z) {
                carsAfter.Add( car );
            } else {
                carsBefore.Add( car );
            }
        }

        public void StopTraffic() {     //stop spawning cars
            trafficStarted = false;
        }

        /// <summary>
        /// Clones the player car at the origin; Vehicle.Spawn then places it at the lane start,
        /// heading toward the lane end. The next prefab is picked at once because Update checks its
        /// bounds for room. The spawn timer restarts from now.
        /// </summary>
        public void Spawn() {
            CalculateMinDistance();

            GameObject carObject = VehiclesContainer.Ins.GetPlayerCar();
            Vehicle car = GameCore.GameObjectUtility.Clone( carObject, null, new Vector3(), new Quaternion() ).GetComponent<Vehicle>();
            car.transform.parent = transform;       //create hierarchy

            direction = (lane.end.transform.position - lane.start.transform.position).normalized;
            car.Spawn( this, lane.start.transform.position, direction, laneData.Speed, "Vehicle", true );  //set starting position

            car.DestroyAfterDistance( 300f );   //destroy after some time

            lastSpawnedCar = car;
            carToSpawn = VehiclesContainer.Ins.GetPlayerCar().GetComponent<Vehicle>();
            nextSpawnTime = Time.timeSinceLevelLoad + interval;

            car.name = string.Empty + ( counter++ );

            car.SetNitro( SpawnNitroCars, false );  //true = enable nitro
        }

        /// <summary>
        /// minDistance is interval × speed × 60, with a floor of 3. For example, interval 0.5 and
        /// speed 0.05 give 1.5, which is raised to 3.
        /// </summary>
        private void CalculateMinDistance() {   //caluclate how long car need to get named distance
            interval = laneData.Interval;
            minDistance = interval * laneData.Speed * 60;       //max(3, interval * speed * 60)
            minDistance = Mathf.Max( 3, minDistance );
        }

        public void Stop() {
            GameCore.Host.Stop( gameObject );       //stop spawning
            trafficStarted = false;
        }

        /// <summary>
        /// Releases all cars toward the lane end and re-splits them. The start sound needs at least
        /// one car before the light and plays at most once per 0.2 seconds.
        /// </summary>
        public void GreenLights() {
            if (BlockOnRed) return;
            cars.ForEach( x => x.StopMoving = false );
            cars.ForEach( x => x.MoveToward( lane.end.transform.position ) );
            DivideCars();

            if (carsBefore.Count > 0 && releaseCarSoundDelay < Time.timeSinceLevelLoad) {   //prevent sounds repetition
                AudioManager.Instance.Sound( AudioManager.Sounds.carsStart );
                releaseCarSoundDelay = Time.timeSinceLevelLoad + 0.2f;
            }
        }

        public void RedLights() {
            turnedGreen = false;
            carsBefore.ForEach( x => x.StopMoving = true );     //stop all cars (so that the last car reaching the trafficlight can move again) 
            carsBefore = carsBefore.OrderBy( x => x.transform.position.z ).Reverse().ToList();  //closest car first
            Vector3 target = new Vector3( 0, 0, 0 );
            if (carsBefore.Count > 0) {
                carsBefore[ 0 ].StopMoving = false;
                // The front car stops half its length short of the light. For example, a light at
                // z 100 and a 4-long car give a target of 98.
                target = new Vector3( lane.start.transform.position.x, 0, lane.lightPoint.transform.position.z - carsBefore[ 0 ].bounds.size.z / 2 );     //closest car
                carsBefore[ 0 ].MoveToward( target, true );
                // Only the front car has its field state forced on; the others are forced off.
                carsBefore[ 0 ].view.ForceFieldState( true );
                for (int i = 1; i < carsBefore.Count; i++) {        //remaining cars, goal is to keep the same distance between two neigbhour cars, when red ligth occurs 
                    carsBefore[ i ].view.ForceFieldState( false );
                    // Each target comes from the previous car's target, so the loop must run front
                    // to back. With 4-long cars and minCarDistance 8, 98 is followed by 86.
                    target = new Vector3( lane.start.transform.position.x, 0, carsBefore[ i - 1 ].target.z - carsBefore[ i - 1 ].bounds.size.z / 2 - carsBefore[ i ].bounds.size.z / 2 - minCarDistance );
                    carsBefore[ i ].MoveToward( target, true );
                    carsBefore[ i ].StopMoving = false;
                }
            }
        }

        /// <summary>
        /// A car whose up.z is past the light's z goes to carsAfter, and every other car goes to
        /// carsBefore. Each car therefore lands in exactly one list.
        /// </summary>
        void DivideCars() {     //divide cars into two parts and store it in carsAfter and carsBefore 
            carsAfter.Clear(); carsBefore.Clear();
            foreach (var car in cars) {         
                if (car.up.z > lane.LightPos.z) carsAfter.Add( car );

            }
            foreach (var car in cars) {
                if (!carsAfter.Contains( car )) carsBefore.Add( car );
            }
        }

        /// <summary>
        /// Cars are stopped and leave cars now, but are destroyed only after 3 seconds. carsBefore
        /// is cleared after the loop because removing from it during foreach would throw.
        /// </summary>
        public void DestroyCarsBeforeLight() {
            foreach (var car in carsBefore) {
                cars.Remove( car );
                car.StopMoving = true;
                car.DestroyAfterTime( 3 );
            }
            carsBefore.Clear();
        }

        /// <summary>
        /// Acts only with a full meter. Running coroutines are stopped first, so a repeat call
        /// restarts nitro instead of draining twice. time / 10 is the drain step, so the default 4
        /// gives 0.4 seconds per unit.
        /// </summary>
        public void ActivateNitro(float time = 4f) {
            if(NitroCurrency >= 10) {
                if(nitroCoro != null) {
                    StopCoroutine( nitroCoro );
                    nitroCoro = null;
                }

                if(reduceCoro != null) {
                    StopCoroutine( reduceCoro );
                    reduceCoro = null;
                }
                nitroCoro = StartCoroutine( ActivateNitroCoro( time ) );
                reduceCoro = StartCoroutine( ReduceNitroCoro( time ) );
            }
        }

        /// <summary>
        /// Polls every 0.3 seconds until the cached meter reaches 0. It then switches the effects
        /// off and, 0.3 seconds later, clears nitro from every car.
        /// </summary>
        System.Collections.IEnumerator ActivateNitroCoro( float time ) {
            if (OnNitroStateChanged != null) OnNitroStateChanged( true );
            AudioManager.Instance.Sound( AudioManager.Sounds.rampage );
            NitroActivated = true;
            for (int i = 0; i < cars.Count; i++) {
                cars[ i ].SetNitro( true, ( i == 0 ) );
            }

            CameraFollow.Ins.Shaking( true );
            SpawnNitroCars = true;
            do {
                yield return new WaitForSeconds( 0.3f );
            } while (nitroCurrencyLocal > 0);

            SpawnNitroCars = false;
            CameraFollow.Ins.Shaking( false );
            if (OnNitroStateChanged != null) OnNitroStateChanged( false );
            AudioManager.Instance.StopSound( AudioManager.Sounds.rampage );
            yield return new WaitForSeconds( 0.3f );
            DivideCars();
            cars.ForEach( x => x.SetNitro( false ) );
            NitroActivated = false;
        }

        /// <summary>
        /// After 0.3 seconds, removes one unit per step until the meter is empty, so ten units at
        /// 0.4 seconds take about 4 seconds. During a next-chunk transition, steps pass without a
        /// decrement.
        /// </summary>
        System.Collections.IEnumerator ReduceNitroCoro( float time ) {
            var interval = time / 10f;
            yield return new WaitForSeconds( 0.3f );
            do {
                if (!GameManager.NexChunkTransition) {
                    NitroCurrency--;
                }
                yield return new WaitForSeconds( interval );
            } while (NitroCurrency > 0);
        }

        /// <summary>
        /// Restarting keeps a single road-blocking loop. Cars already listed stay in privilegedCars
        /// and are watched by the new loop.
        /// </summary>
        public void ActivatePrivilegedCar() {   //transform one random car into popo car
            if (privilegedCoro != null) {
                StopCoroutine( privilegedCoro );
                privilegedCoro = null;
            }
            privilegedCoro = StartCoroutine( ActivatePrivilegedCarCoro() );
        }

        System.Collections.IEnumerator ActivatePrivilegedCarCoro() {
            GameObject carObject = VehiclesContainer.Ins.GetPrivilegedCar();     //get new vehicle
            GameObject car = GameCore.GameObjectUtility.Clone( carObject, null, new Vector3(), new Quaternion() );  //clone from container
            PrivilegedVehicle script = car.AddComponent<PrivilegedVehicle>();       //add component
            City city = GameManager.Ins.CurrentCity;
            // The path runs from 100 units before city.privileged to 150 units past it along world
            // forward.
            script.StartVehicle( city, city.privileged.position - Vector3.forward * 100, city.privileged.position, city.privileged.position + Vector3.forward * 150 );      //sets vehicle movement path
            privilegedCars.Add( car.transform );         //add car to list
            blockRoads = false;
            yield return new WaitForSeconds( 0.5f );
            city.BlockRoads( true );        //block roads on traffic
            yield return new WaitForSeconds( 0.5f );
            // Every 0.1 seconds, roads stay blocked while any listed car is within 50 units of the
            // point or has not yet passed it in z. The loop ends once every listed car is
            // destroyed.
            do {
                blockRoads = false;

                for (int i = 0; i < privilegedCars.Count; i++) {
                    // Destroyed Unity objects compare equal to null.
                    if (privilegedCars[ i ] == null) {      //destroyed
                        // Decrementing i keeps the element that shifts into this slot from being
                        // skipped.
                        privilegedCars.RemoveAt( i-- );
                        continue;
                    }
                    if (Vector3.Distance( privilegedCars[ i ].transform.position, city.privileged.transform.position ) < 50 || privilegedCars[ i ].transform.position.z < city.privileged.transform.position.z) {     //enabled traffic near the car
                        blockRoads = true;
                    }
                }
                city.BlockRoads( blockRoads );
                yield return new WaitForSeconds( 0.1f );
            } while (privilegedCars.Count > 0);             //end when car is destroyed
            yield return new WaitForSeconds( 0.3f );        //pause
            city.BlockRoads( false );
        }

        /// <summary>
        /// Scratch flag for ActivatePrivilegedCarCoro, reset at the start of each pass.
        /// </summary>
        private bool blockRoads = false;
        /// <summary>
        /// Adding 10 fills the meter, and ActivateNitro then restarts both coroutines if AddNitro
        /// already started them.
        /// </summary>
        public void StartNitro() {
            Ins.AddNitro( 10 );
            ActivateNitro();
        }

        /// <summary>
        /// A spawn needs all of these: traffic started, no car overlapping the next car's bounds at
        /// the lane start (margin 4), no car still behind the start z, the interval elapsed, and
        /// SpawningEnabled.
        /// </summary>
        private void Update() {
            if (BlockOnRed || GameManager.IsGameOver) {
                RedLights();
                return;
            }
            if (trafficStarted) {
                allowSpawn = true;

                foreach (var car in cars) {     //check if is safe to spaw new car (distance between peer new car is constant)
                    if (Vehicle.AreOverlapping( car.bounds, carToSpawn.bounds, lane.StartPos, 4 ) || car.Position.z < lane.StartPos.z) {
                        allowSpawn = false;
                        break;
                    }
                }

                if (allowSpawn && nextSpawnTime < Time.timeSinceLevelLoad && SpawningEnabled) {     //spawn new cars
                    Spawn();
                }
            }
        }
    }
}
