// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.EventSystems,
// UnityEngine.SceneManagement): sound, camera, particles, UI labels and images, the event
// system and scene events. Nothing is drawn or heard: a sound prints a line.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            if (!AudioListener.pause)
            {
                Console.WriteLine("sound: " + name);
            }
        }

        public void Stop() => isPlaying = false;
    }

    public class AudioListener : Behaviour
    {
        public static bool pause;
    }

    public class Camera : Behaviour
    {
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera");

        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }

    public class ParticleSystem : Component
    {
        public void Play()
        {
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Image : MonoBehaviour
    {
        public float fillAmount = 1;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;

        void Awake() => current = this;

        /// <summary>Whether the host has the pointer over a UI element this frame.</summary>
        public bool IsPointerOverGameObject(int pointerId = -1) => Input.pointerOverUI;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }
        public string path => "Assets/Scenes/" + name + ".unity";
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => Engine.activeScene.IsValid() ? 1 : 0;
        public static Scene GetActiveScene() => Engine.activeScene;
        public static Scene GetSceneAt(int index) => Engine.activeScene;

        internal static void Unloaded(Scene old) => sceneUnloaded?.Invoke(old);

        internal static void Changed(Scene old, Scene now)
        {
            activeSceneChanged?.Invoke(old, now);
            sceneLoaded?.Invoke(now, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}
