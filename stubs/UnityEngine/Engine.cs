// Stand-in for the Unity engine (UnityEngine): the player loop, scene loading, cloning and the
// engine's static services (Time, Input, PlayerPrefs, Application, ...). Plain code written for
// this project; it is not Unity's code. `Engine` is the host's side: the start and the tests
// register and load scenes and play frames through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float DeltaTime = 1f / 60f;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
        internal static bool live;
        internal static double time, levelLoadTime;
        internal static int frame;
        internal static Scene activeScene;
        static string pendingLoad;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Loads a registered scene now; Application.LoadLevel loads at the end of the frame.</summary>
        public static void LoadScene(string name)
        {
            var old = activeScene;
            live = false;
            foreach (var root in roots.Where(r => !r.keepOnLoad).ToList())
            {
                DestroyNow(root);
            }
            if (old.IsValid())
            {
                SceneManager.Unloaded(old);
            }
            levelLoadTime = time;
            activeScene = new Scene(name, scenes.Keys.ToList().IndexOf(name));
            scenes[name]();
            live = true;
            foreach (var b in behaviours.ToList())
            {
                if (b.gameObject.activeInHierarchy)
                {
                    Awaken(b);
                }
            }
            SceneManager.Changed(old, activeScene);
        }

        internal static void RequestLoad(string name) => pendingLoad = name;

        /// <summary>
        /// One frame of 1/60 s: physics enter events, Start, the host's UI action, Update, tweens,
        /// coroutines and Invoke, end-of-frame destroys, then a pending scene load.
        /// </summary>
        public static void Frame(Action ui = null)
        {
            frame++;
            time += DeltaTime;
            // No FixedUpdate or LateUpdate is sent here, and physics steps once per frame; Unity
            // runs physics in fixed steps at their own rate and sends both messages.
            Physics.Step();
            foreach (var b in Alive())
            {
                if (!b.started)
                {
                    b.started = true;
                    // A Start that returns IEnumerator is only invoked here, so its body never
                    // runs; Unity runs such a Start as a coroutine.
                    Send(b, "Start");
                }
            }
            ui?.Invoke();
            foreach (var b in Alive())
            {
                if (b.started)
                {
                    Send(b, "Update");
                }
            }
            DG.Tweening.TweenRunner.Step(DeltaTime);
            foreach (var b in behaviours.ToList())
            {
                foreach (var c in b.coroutines.ToList())
                {
                    if (!b.destroyed && b.gameObject.activeInHierarchy && !c.done && c.Ready)
                    {
                        Guard(() => c.Step(b));
                    }
                }
                foreach (var call in b.invokes.Where(i => time >= i.time - 1e-6).ToList())
                {
                    b.invokes.Remove(call);
                    Send(b, call.method);
                }
            }
            while (toDestroy.Count > 0)
            {
                var batch = toDestroy.ToList();
                toDestroy.Clear();
                batch.ForEach(DestroyNow);
            }
            if (pendingLoad != null)
            {
                var name = pendingLoad;
                pendingLoad = null;
                LoadScene(name);
            }
            Input.EndFrame();
        }

        static IEnumerable<MonoBehaviour> Alive() =>
            behaviours.ToList().Where(b => !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy);

        /// <summary>The app goes to the background (true) or comes back (false).</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (var b in behaviours.ToList().Where(b => b.awoken))
            {
                Send(b, "OnApplicationPause", paused);
                Send(b, "OnApplicationFocus", !paused);
            }
        }

        /// <summary>Clears all engine state, for a fresh start.</summary>
        public static void Reset()
        {
            roots.Clear();
            behaviours.Clear();
            toDestroy.Clear();
            scenes.Clear();
            live = false;
            time = levelLoadTime = 0;
            frame = 0;
            activeScene = default;
            pendingLoad = null;
            Input.Reset();
            PlayerPrefs.UseFile(null);
            SceneManager.Reset();
            Physics.Reset();
            AudioListener.pause = false;
            QualitySettings.SetQualityLevel(0);
            Application.targetFrameRate = -1;
            SystemInfo.Reset();
            DG.Tweening.TweenRunner.Clear();
            global::PluginManager.Reset();
        }

        internal static void Send(MonoBehaviour b, string message, params object[] args)
        {
            var type = b.GetType();
            if (!methods.TryGetValue((type, message), out var m))
            {
                for (var t = type; m == null && t != null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length == args.Length);
                }
                methods[(type, message)] = m;
            }
            if (m != null && !b.destroyed)
            {
                Guard(() => m.Invoke(b, args));
            }
        }

        /// <summary>Like the engine's console, an exception in game code is logged and the frame goes on.</summary>
        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
                Console.WriteLine(inner.GetType().Name + ": " + inner.Message + " " + inner.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
            }
        }

        internal static void Awaken(MonoBehaviour b)
        {
            if (!b.awoken && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.awoken = true;
                Send(b, "Awake");
                if (b.enabled)
                {
                    Send(b, "OnEnable");
                }
            }
        }

        internal static void Awaken(Component c)
        {
            if (c is MonoBehaviour b)
            {
                Awaken(b);
            }
        }

        /// <summary>An activated object: Awake on first activation, else OnEnable.</summary>
        internal static void Wake(GameObject go)
        {
            if (!live)
            {
                return;
            }
            foreach (var b in go.GetComponentsInChildren<MonoBehaviour>())
            {
                if (!b.awoken)
                {
                    Awaken(b);
                }
                else if (b.enabled)
                {
                    Send(b, "OnEnable");
                }
            }
        }

        internal static GameObject Root(Object obj)
        {
            var t = obj is Component c ? c.transform : ((GameObject)obj).transform;
            while (t.parent != null)
            {
                t = t.parent;
            }
            return t.gameObject;
        }

        internal static void Destroy(Object obj)
        {
            if (obj != null && !toDestroy.Contains(obj))
            {
                toDestroy.Add(obj);
            }
        }

        static void DestroyNow(Object obj)
        {
            // Destroying a Transform is ignored here, while Unity refuses it with an error.
            if (obj == null || obj is Transform)
            {
                return;
            }
            if (obj is GameObject go)
            {
                var all = go.GetComponentsInChildren<Component>(true);
                // Only OnDestroy is sent here; Unity first sends OnDisable to enabled behaviours
                // on active objects.
                foreach (var b in all.OfType<MonoBehaviour>().Where(x => x.awoken))
                {
                    Send(b, "OnDestroy");
                }
                go.transform.parent = null;
                roots.Remove(go);
                foreach (var c in all)
                {
                    c.destroyed = c.gameObject.destroyed = true;
                    behaviours.Remove(c as MonoBehaviour);
                }
                return;
            }
            if (obj is MonoBehaviour mb && mb.awoken)
            {
                Send(mb, "OnDestroy");
            }
            var comp = (Component)obj;
            comp.destroyed = true;
            comp.gameObject.components.Remove(comp);
            behaviours.Remove(comp as MonoBehaviour);
        }

        /// <summary>
        /// Copies the hierarchy with its components. Fields are copied as the engine serializes
        /// them: references inside the hierarchy point at the copy's counterparts, others stay.
        /// </summary>
        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            var source = original is Component oc ? oc.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            var copy = CopyHierarchy(source, map);
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
            {
                CopyFields(pair.Key, pair.Value, typeof(Component), map);
            }
            copy.name = source.name + "(Clone)";
            if (parent != null)
            {
                var local = copy.transform.localPosition;
                copy.transform.parent = parent;
                copy.transform.localPosition = local;
                copy.transform.localRotation = source.transform.localRotation;
            }
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation.Value;
            }
            if (live && copy.activeInHierarchy)
            {
                Wake(copy);
            }
            return (T)(original is GameObject ? copy : map[original]);
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            go.layer = source.layer;
            go.tag = source.tag;
            if (!source.activeSelf)
            {
                go.SetActive(false);
            }
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                CopyHierarchy(child.gameObject, map).transform.parent = go.transform;
            }
            return go;
        }

        static void CopyFields(object from, object to, Type stopAt, Dictionary<Object, Object> map)
        {
            var type = from.GetType();
            if (!fields.TryGetValue(type, out var list))
            {
                var found = new List<FieldInfo>();
                for (var t = type; t != stopAt && t != null; t = t.BaseType)
                {
                    // Any struct is copied whole here, private fields too, and arrays of arrays
                    // pass the check. Unity copies only structs marked Serializable, only their
                    // serialized fields, and no nested arrays. Unity also fills a null field of a
                    // Serializable class with a new instance, where this stub keeps null.
                    found.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsInitOnly && !f.Attributes.HasFlag(FieldAttributes.NotSerialized)
                                    && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType)));
                }
                fields[type] = list = found.ToArray();
            }
            foreach (var f in list)
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static bool Serializable(Type t) =>
            t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (t.IsArray && Serializable(t.GetElementType()))
            || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]))
            || (t.IsClass && !t.IsGenericType && t.Attributes.HasFlag(TypeAttributes.Serializable) && !typeof(Delegate).IsAssignableFrom(t));

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                case string _:
                case ValueType _:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array a:
                    var array = (Array)a.Clone();
                    for (var i = 0; i < a.Length; i++)
                    {
                        array.SetValue(CopyValue(a.GetValue(i), map), i);
                    }
                    return array;
                case IList l:
                    var list = (IList)Activator.CreateInstance(l.GetType());
                    foreach (var item in l)
                    {
                        list.Add(CopyValue(item, map));
                    }
                    return list;
                default:
                    var copy = Activator.CreateInstance(value.GetType(), true);
                    CopyFields(value, copy, typeof(object), map);
                    return copy;
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Both are fixed at one sixtieth of a second here, while Unity measures them from real
        /// frame times.
        /// </summary>
        public static float deltaTime => Engine.DeltaTime;
        public static float smoothDeltaTime => Engine.DeltaTime;
        public static float time => (float)Engine.time;
        public static float timeSinceLevelLoad => (float)(Engine.time - Engine.levelLoadTime);
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only three keys exist here, numbered 0 to 2, unlike Unity's KeyCode, whose values follow
        /// key codes (Escape is 27).
        /// </summary>
        None,
        Escape,
        DownArrow,
    }

    /// <summary>Answers what the host set for the frame.</summary>
    public static class Input
    {
        public static bool multiTouchEnabled = true;
        public static bool pointerHeld;
        public static bool pointerOverUI;
        /// <summary>
        /// This is always the screen centre, (540, 960, 0), wherever the pointer is; Unity gives
        /// the pointer's real position.
        /// </summary>
        public static Vector3 mousePosition => new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        static bool wasHeld;
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        /// <summary>The key counts as pressed down during the next frame.</summary>
        public static void PressKey(KeyCode key) => keys.Add(key);
        /// <summary>
        /// Only button 0 can be held here; Unity also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && pointerHeld;
        public static bool GetMouseButtonDown(int button) => GetMouseButton(button) && !wasHeld;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);

        internal static void EndFrame()
        {
            wasHeld = pointerHeld;
            keys.Clear();
        }

        internal static void Reset()
        {
            pointerHeld = pointerOverUI = wasHeld = false;
            keys.Clear();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed here, where Unity reports the real screen or window size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class Application
    {
        /// <summary>
        /// This value is only stored: frames advance when the host calls Engine.Frame, not at any
        /// rate.
        /// </summary>
        public static int targetFrameRate = -1;
        public static string loadedLevelName => Engine.activeScene.name;
        public static void LoadLevel(string name) => Engine.RequestLoad(name);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// These are plain settable fields here, filled from the host machine by Reset. In Unity
        /// they are read-only properties that the device reports.
        /// </summary>
        public static string deviceName;
        public static int systemMemorySize;

        internal static void Reset()
        {
            deviceName = Environment.MachineName;
            systemMemorySize = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        }

        static SystemInfo() => Reset();
    }

    public static class QualitySettings
    {
        static int level;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = index;
    }

    public struct LayerMask
    {
        /// <summary>
        /// Only these ten layer slots have names here, while Unity reads up to 32 from the
        /// project's settings.
        /// </summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Vehicle", "VehicleEnemy" };

        public static int NameToLayer(string name) => Array.IndexOf(names, name);
        public static int GetMask(params string[] layers) => layers.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json writes public fields and public properties. Unity's JsonUtility writes
        /// only the fields Unity serializes, private ones marked SerializeField included, and no
        /// properties.
        /// </summary>
        public static string ToJson(object obj) =>
            System.Text.Json.JsonSerializer.Serialize(obj, obj.GetType(), new System.Text.Json.JsonSerializerOptions { IncludeFields = true });
    }

    /// <summary>In memory; where the host names a file, read from it and written to it on each change.</summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Only int values exist in this stub; Unity's PlayerPrefs also holds floats and strings
        /// and writes to disk on Save or quit rather than on each change.
        /// </summary>
        static readonly Dictionary<string, int> values = new Dictionary<string, int>();
        static string file;

        public static void UseFile(string path)
        {
            values.Clear();
            file = path;
            if (path == null || !File.Exists(path))
            {
                return;
            }
            foreach (var parts in File.ReadAllLines(path).Select(l => l.Split('\t')).Where(p => p.Length == 2))
            {
                values[parts[0]] = int.Parse(parts[1], CultureInfo.InvariantCulture);
            }
        }

        static void Save()
        {
            if (file != null)
            {
                File.WriteAllLines(file, values.Select(p => p.Key + "\t" + p.Value.ToString(CultureInfo.InvariantCulture)));
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            values[key] = value;
            Save();
        }

        public static bool HasKey(string key) => values.ContainsKey(key);

        public static void DeleteAll()
        {
            values.Clear();
            Save();
        }
    }
}
