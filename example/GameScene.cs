/*
 * Builds the Game scene in code when Build runs. It creates the camera, audio, plugin and
 * environment objects, then the vehicle and particle prefabs and three crossroads prefabs, then
 * the player and game manager, and finally a canvas holding the game, game-over and nitro gauge
 * panels. Small helper methods create each piece and assign its component fields so that the
 * components point at one another. Every prefab root is parented to the holder kept in the static
 * prefabs field, so Build sets that field before any prefab helper runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bindings;
using CrossRoad;
using Quality;
using TapjoyUnity.Internal;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace CrossRoadExample
{
    /// <summary>
    /// What the game's scene file holds, built in code: every object and field that the behaviours
    /// look up, with blank placeholder objects for art. Prefabs lie under an inactive holder.
    /// </summary>
    public static class GameScene
    {
        public const string Name = "Game";
        /// <summary>
        /// Assigned at the start of each Build call. Car, Particle and City parent their roots to
        /// it, so calling them before Build would leave their roots parented to null.
        /// </summary>
        static Transform prefabs;

        /// <summary>
        /// Sets the parent first and then the local position and an identity rotation, so the
        /// position is relative to the parent, or to the world when the parent is null. An active
        /// value of false hides only this object; it is used for parts that start hidden, such as
        /// the green lamp, the wreck and the popup.
        /// </summary>
        static GameObject Make(string name, Transform parent = null, Vector3 position = default, bool active = true)
        {
            var go = new GameObject(name);
            go.transform.parent = parent;
            go.transform.localPosition = position;
            go.transform.localRotation = Quaternion.identity;
            go.SetActive(active);
            return go;
        }

        static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();

        /// <summary>
        /// Builds one vehicle prefab and links Vehicle, VehicleView, Rigidbody, VehicleCollisions
        /// and NearMissTrigger both to each other and to the child objects created here. The tag
        /// lets Build give special vehicles, such as the cistern, their own tag.
        /// </summary>
        static GameObject Car(string name, float width, float length, Material normal, Material nitro, string tag = "Untagged")
        {
            var root = Make(name, prefabs);
            root.tag = tag;
            var car = Add<Vehicle>(root);
            var view = car.view = Add<VehicleView>(root);
            car.rigidbody = Add<Rigidbody>(root);
            Add<VehicleCollisions>(root).car = car;
            var model = view.normalModel = Make("model", root.transform);
            // The same box sets both the renderer bounds and the solid collider. For the 2-by-4
            // car the box is 2 by 1.5 by 4, centred 0.5 above the root, so it spans y from -0.25
            // to 1.25.
            var box = new Bounds(new Vector3(0, 0.5f, 0), new Vector3(width, 1.5f, length));
            var renderer = Add<MeshRenderer>(model);
            renderer.localBounds = box;
            renderer.material = normal;
            var collider = Add<BoxCollider>(model);
            collider.center = box.center;
            collider.size = box.size;
            var trigger = Add<BoxCollider>(Make("near miss", root.transform));
            trigger.isTrigger = true;
            trigger.center = box.center;
            // The near-miss trigger is only 1 wide but 2 longer than the body, reaching 1 past
            // each end. The 4-long car therefore gets a 6-long trigger.
            trigger.size = new Vector3(1, 1.5f, length + 2);
            car.nearMissTrigger = Add<NearMissTrigger>(trigger.gameObject);
            car.nearMissTrigger.vehicle = car;
            // The wreck, nitro streak and force field children start inactive.
            view.destroyedCar = Make("wreck", root.transform, default, false);
            view.nitroStreak = Add<ParticleSystem>(Make("nitro streak", root.transform, default, false));
            view.forceField = Make("force field", root.transform, default, false);
            // Build passes the same two Material objects to every vehicle, so changing either
            // material shows on all of them at once.
            view.normalMaterial = normal;
            view.nitroMaterial = nitro;
            return root;
        }

        static GameObject Particle(string name)
        {
            var go = Make(name, prefabs);
            Add<ParticleSystem>(go);
            return go;
        }

        /// <summary>
        /// Creates a lane that crosses the player's road at depth z, with its ends 150 to either
        /// side along x. A direction of 1 puts the start at x -150 and the end at +150; a direction
        /// of -1 swaps them. Lane and its LaneSpawnCars get the same tram flag and the same
        /// endpoints.
        /// </summary>
        static Lane EnemyLane(City city, float z, int direction, bool tram)
        {
            var go = Make(tram ? "tram lane" : "lane " + z, city.transform, new Vector3(0, 0, z));
            var lane = Add<Lane>(go);
            var spawn = lane.spawnCar = Add<LaneSpawnCars>(go);
            lane.city = city;
            lane.tram = spawn.tram = tram;
            lane.start = spawn.start = Make("start", go.transform, new Vector3(-150 * direction, 0, 0)).transform;
            lane.end = spawn.end = Make("end", go.transform, new Vector3(150 * direction, 0, 0)).transform;
            return lane;
        }

        /// <summary>
        /// Creates a trigger slab 12 wide, 4 high and 1 deep that spans the road at depth z, with
        /// its centre raised 1.
        /// </summary>
        static GameObject Gate(City city, string name, float z)
        {
            var go = Make(name, city.transform, new Vector3(0, 1, z));
            var box = Add<BoxCollider>(go);
            box.isTrigger = true;
            box.size = new Vector3(12, 4, 1);
            return go;
        }

        /// <summary>
        /// The second section halves both interval bounds, so (5, 7) becomes (2.5, 3.5). Only one
        /// speed range is set.
        /// </summary>
        static LaneData EnemyLaneData(int id, Vector2 interval, Vector2 speed) => new LaneData
        {
            ID = id,
            intervalSection1 = interval,
            intervalSection2 = new Vector2(interval.x / 2, interval.y / 2),
            SpeedSection = speed,
        };

        /// <summary>
        /// A crossroads: the player's lane along +z with its light, two car lanes and a tram lane
        /// across it, the score and nitro gates, the police point and the level sign.
        /// </summary>
        static GameObject City(string name, Locations location)
        {
            var root = Make(name, prefabs);
            var city = Add<City>(root);
            city.location = location;
            // The city end and the player lane end both lie 400 ahead along z. The player lane
            // starts 80 behind the crossing, and its light stands 10 before it.
            city.end = Make("end", root.transform, new Vector3(0, 0, 400)).transform;
            var lane = Add<LaneInfo>(Make("player lane", root.transform));
            lane.start = Make("start", lane.transform, new Vector3(0, 0, -80));
            lane.end = Make("end", lane.transform, new Vector3(0, 0, 400));
            lane.lightPoint = Make("light", lane.transform, new Vector3(0, 0, -10));
            // Only the red lamp starts active, so Status reads the light as red until the green
            // lamp is switched on.
            lane.greenLight = Make("green", lane.lightPoint.transform, default, false);
            lane.redLight = Make("red", lane.lightPoint.transform);
            city.playerLanes = new List<LaneInfo> { lane };
            city.lights = lane.lightPoint.transform;
            // The crossing lanes sit at z 2, 9 and 17. The middle lane runs the opposite way, and
            // the last is the tram lane. They are listed in the same order as the lane data IDs 0
            // to 2 below.
            city.enemyLanes = new List<Lane> { EnemyLane(city, 2, 1, false), EnemyLane(city, 9, -1, false), EnemyLane(city, 17, 1, true) };
            city.privileged = Make("police point", root.transform, new Vector3(-5, 0, -5)).transform;
            // The score gate at z 40 and the nitro gate at z 60 both lie beyond the last crossing
            // lane at z 17.
            city.scoreGate = Gate(city, "score gate", 40);
            Add<ScoreCounter>(city.scoreGate).city = city;
            city.nitroGate = Gate(city, "nitro gate", 60);
            Add<NitroGate>(city.nitroGate);
            var sign = Add<LevelText>(Make("level sign", root.transform, new Vector3(8, 0, -20)));
            sign.level = Add<TextMeshPro>(sign.gameObject);
            sign.city = city;
            // Passing this city takes 15 points. The tram lane, with ID 2, has longer intervals of
            // 12 to 16 and slower speeds than the two car lanes.
            city.cityData = new CityData
            {
                ScoreToPass = 15,
                playerLanesData = new List<PlayerLaneData> { new PlayerLaneData { Speed = 0.3f, Interval = 0.9f } },
                enemyLanesData = new List<LaneData>
                {
                    EnemyLaneData(0, new Vector2(5, 7), new Vector2(0.25f, 0.4f)),
                    EnemyLaneData(1, new Vector2(5, 7), new Vector2(0.25f, 0.4f)),
                    EnemyLaneData(2, new Vector2(12, 16), new Vector2(0.2f, 0.3f)),
                },
            };
            return root;
        }

        /// <summary>
        /// Calls make with each index from 0 to count-1 and returns the results in that order.
        /// </summary>
        static List<T> Pool<T>(int count, Func<int, T> make) => Enumerable.Range(0, count).Select(make).ToList();

        /// <summary>
        /// Creates a container whose children each hold one AudioSource, numbered from 1, such as
        /// "explosion 1" and "explosion 2". The list that Pool returns is dropped, because the
        /// sources stay reachable as children.
        /// </summary>
        static GameObject Sounds(GameObject parent, string name, int count)
        {
            var go = Make(name, parent.transform);
            Pool(count, i => Add<AudioSource>(Make(name + " " + (i + 1), go.transform)));
            return go;
        }

        static AudioSource Sound(GameObject parent, string name) => Add<AudioSource>(Make(name, parent.transform));

        static Text Label(Transform parent, string name) => Add<Text>(Make(name, parent));

        /// <summary>
        /// Creates one child per Locations value, in enum order, each with a LocationScript set to
        /// that value.
        /// </summary>
        static Transform LocationSet(Transform parent, string name)
        {
            var set = Make(name, parent).transform;
            foreach (Locations location in Enum.GetValues(typeof(Locations)))
            {
                Add<LocationScript>(Make(name + " " + location, set)).location = location;
            }
            return set;
        }

        public static void Build()
        {
            // The holder is created inactive before Car, Particle and City run, since they parent
            // their roots to it.
            prefabs = Make("prefabs", null, default, false).transform;

            // The position is set before CameraFollow is added, because CameraFollow's Awake takes
            // the current position, (0, 60, -40), as its offset from every target. The MainCamera
            // tag is what lets Status find this camera through Camera.main.
            var camera = Make("Main Camera", null, new Vector3(0, 60, -40));
            camera.tag = "MainCamera";
            var cam = Add<Camera>(camera);
            Add<CameraFollow>(camera);
            Add<EventSystem>(Make("EventSystem"));

            var audio = Make("AudioManager");
            var audioManager = Add<AudioManager>(audio);
            // Each effect gets a container with two sources, while each single sound gets one
            // source. The listener sits on the manager's own object.
            audioManager.explosionsContainer = Sounds(audio, "explosion", 2);
            audioManager.collisionsContainer = Sounds(audio, "collision", 2);
            audioManager.carsStartContainer = Sounds(audio, "cars start", 2);
            audioManager.theme = Sound(audio, "theme");
            audioManager.rampage = Sound(audio, "rampage");
            audioManager.fanfar = Sound(audio, "fanfare");
            audioManager.plane = Sound(audio, "plane");
            audioManager.audioListener = Add<AudioListener>(audio);

            Add<PM>(Make("PluginManager"));
            Add<QualitySettingsController>(Make("QualitySettings"));
            Add<ApplicationPauseHelper>(Make("ApplicationPauseHelper"));
            Add<LocalNotificationBinding>(Make("LocalNotificationBinding"));
            Add<TapjoyUnityInit>(Make("TapjoyUnity"));

            var environment = Add<EnviromentManager>(Make("Environment"));
            environment.cityMaterial = new Material { name = "city" };
            // The city material starts with its normal texture, which is the same object stored as
            // cityNormalTexture.
            environment.cityNormalTexture = environment.cityMaterial.mainTexture = new Texture { name = "city" };
            environment.cityNitroTexture = new Texture { name = "city nitro" };
            environment.waterMaterial = new Material { name = "water" };
            environment.nitroTexture = new Texture { name = "water nitro" };
            // Creates one water texture per Locations value, named after that value. Status prints
            // the name of the water material's current texture.
            environment.waterTextures = Enum.GetValues(typeof(Locations)).Cast<Locations>().Select(l =>
                new EnviromentManager.TextureContainer { location = l, texture = new Texture { name = "water " + l } }).ToList();
            environment.lightNormal = Make("light normal", environment.transform);
            environment.lightNitro = Make("light nitro", environment.transform, default, false);

            var normal = new Material { name = "car" };
            var nitro = new Material { name = "car nitro" };
            var vehicles = Add<VehiclesContainer>(Make("VehiclesContainer"));
            // Each tier holds a single prefab, and the sizes grow from the 2-by-4 car to the
            // 2.5-by-10 truck. The police car is built apart from the tiers and only listed as a
            // privileged car.
            vehicles.tier1 = new List<GameObject> { Car("car", 2, 4, normal, nitro) };
            vehicles.tier2 = new List<GameObject> { Car("van", 2.2f, 5.5f, normal, nitro) };
            vehicles.tier3 = new List<GameObject> { Car("bus", 2.5f, 8, normal, nitro) };
            vehicles.tier4 = new List<GameObject> { Car("truck", 2.5f, 10, normal, nitro) };
            vehicles.tramPrefab = Car("tram", 2.6f, 16, normal, nitro);
            vehicles.tramPrefab.GetComponent<VehicleView>().dontChangeMaterials = true;
            vehicles.cisternePrefab = Car("cistern", 2.5f, 8, normal, nitro, "Cistern");
            vehicles.cisternePrefab.GetComponent<Vehicle>().nitroBonus = 5;
            var police = Car("police", 2.2f, 5, normal, nitro);
            Add<OnlyModel>(police);
            vehicles.privilegedCars = new List<GameObject> { police };

            var particles = Add<ParticleContainer>(Make("Particles"));
            particles.carExplosionParticle = Particle("explosion");
            particles.cisternExplosionParticle = Particle("cistern explosion");
            particles.winParticle = Particle("confetti");
            // Only the cistern's view is given an explosion prefab here.
            vehicles.cisternePrefab.GetComponent<VehicleView>().explosion = particles.cisternExplosionParticle;

            var playerTraffic = Add<PlayerTraffic>(Make("PlayerTraffic"));
            var player = Add<Player>(Make("Player"));
            player.camera = cam;
            player.playerTraffic = playerTraffic;
            var gameManager = Add<GameManager>(Make("GameManager"));
            // Builds three crossroads prefabs: the first two in America and the third in Europe.
            // None is built for Asia.
            gameManager.citiesPrefabs = new List<GameObject> { City("city A", Locations.America), City("city B", Locations.America), City("city C", Locations.Europe) };
            gameManager.particles = particles;
            gameManager.playerTraffic = playerTraffic;

            // The canvas is created with a RectTransform, which is why the cast below succeeds.
            // That same 1080-by-1920 transform is later handed to the nitro gauge as its canvas.
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(1080, 1920);
            var ui = Add<UI>(Make("UI", canvas.transform));
            var gamePanel = Add<GamePanel>(Make("GamePanel", canvas.transform));
            gamePanel.score = Label(gamePanel.transform, "score");
            Add<LevelManager>(Make("LevelManager")).scoreText = gamePanel.score;
            var bar = gamePanel.progressBar = Add<ProgressBar>(Make("progress bar", gamePanel.transform));
            bar.bar = Add<Image>(Make("bar", bar.transform));
            bar.fillBar = Add<Image>(Make("fill", bar.transform));
            // The fill starts with an x scale of 0, which Status prints as fill 0.00.
            bar.fillBar.transform.localScale = new Vector3(0, 1, 1);
            bar.fill2 = Add<Image>(Make("full", bar.transform));
            bar.lvl1 = Label(bar.transform, "level");
            bar.lvl2 = Label(bar.transform, "next level");
            gamePanel.soundContainer = Make("sound", gamePanel.transform);
            gamePanel.soundOn = Make("sound on", gamePanel.soundContainer.transform);
            gamePanel.soundOff = Make("sound off", gamePanel.soundContainer.transform);
            gamePanel.changeLevelPopup = Make("new location banner", gamePanel.transform);
            // The start-level popup starts hidden. Its two location sets each have one child per
            // Locations value.
            var popup = gamePanel.startLevelPopup = Add<StartLevelPopup>(Make("start level popup", gamePanel.transform, default, false));
            popup.flags = LocationSet(popup.transform, "flag");
            popup.names = LocationSet(popup.transform, "name");

            var gameOver = Add<GameOverPanel>(Make("GameOverPanel", canvas.transform));
            gameOver.continu = Make("continue", gameOver.transform).transform;
            gameOver.reset = Make("reset", gameOver.transform).transform;
            gameOver.score = Label(gameOver.transform, "score");
            gameOver.newbest = Make("new best", gameOver.transform).transform;
            gameOver.continueFill = Add<Image>(Make("continue fill", gameOver.continu));
            gameOver.background = Make("background", gameOver.transform);
            gameOver.levelText = Label(gameOver.transform, "level");
            ui.gamePanel = gamePanel;
            ui.gameoverPanel = gameOver;

            var gauge = Add<NitroProgress>(Make("nitro gauge", canvas.transform));
            gauge.nitroContainer = Make("container", gauge.transform).transform;
            // Creates ten gauge bars, matching the /10 in Status, which counts how many of them
            // are active.
            gauge.bars = Pool(10, i => Make("bar " + (i + 1), gauge.nitroContainer));
            gauge.glow = Make("glow", gauge.nitroContainer).transform;
            gauge.moreNitro = Make("more nitro", gauge.transform).transform;
            gauge.nitroFuel = Pool(3, i => Make("fuel " + (i + 1), gauge.transform));
            gauge.nearMissesBanners = Pool(3, i => Make("near miss " + (i + 1), gauge.transform, default, false));
            gauge.rage = Make("rage", gauge.transform).transform;
            gauge.mode = Make("mode", gauge.transform).transform;
            gauge.canvas = (RectTransform)canvas.transform;
            gauge.camera = cam;
        }
    }
}
