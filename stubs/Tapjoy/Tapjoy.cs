// Stand-in for the Tapjoy SDK's Unity glue: the binding install and the scene callbacks, which
// print the scenes they are given.
using System;
using TapjoyUnity.Internal.UnityCompat;

namespace TapjoyUnity.Internal.UnityCompat
{
    public class SceneCompat
    {
        public readonly object scene;
        public readonly bool isValid;
        public readonly int buildIndex;
        public readonly string name, path;

        public SceneCompat(object scene, bool isValid, int buildIndex, string name, string path)
        {
            this.scene = scene;
            this.isValid = isValid;
            this.buildIndex = buildIndex;
            this.name = name;
            this.path = path;
        }

        public override string ToString()
        {
            return name;
        }
    }
}

namespace TapjoyUnity.Internal
{
    public static class ApiBindingAndroid
    {
        public static void Install()
        {
            Console.WriteLine("Tapjoy ApiBindingAndroid.Install");
        }
    }

    public static class UnityDependency
    {
        public static Func<int> sceneCount;
        public static Func<SceneCompat> GetActiveScene;
        public static Func<int, SceneCompat> GetSceneAt;
        public static Func<object, string> ToJson;

        public static void OnActiveSceneChanged(SceneCompat oldScene, SceneCompat newScene)
        {
            Console.WriteLine("Tapjoy OnActiveSceneChanged " + oldScene + " -> " + newScene);
        }

        public static void OnSceneLoaded(SceneCompat scene, int mode)
        {
            Console.WriteLine("Tapjoy OnSceneLoaded " + scene + " mode " + mode);
        }

        public static void OnSceneUnloaded(SceneCompat scene)
        {
            Console.WriteLine("Tapjoy OnSceneUnloaded " + scene);
        }
    }
}
