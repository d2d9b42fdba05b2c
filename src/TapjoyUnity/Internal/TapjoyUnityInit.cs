/*
 * Connects the Tapjoy plugin to the Unity runtime on the first Awake of any instance. It installs
 * the Android API binding, forwards scene-manager events to UnityDependency, and supplies scene
 * queries and JSON conversion as delegates. A static flag ensures this runs only once even when
 * more instances wake or scenes reload.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TapjoyUnity.Internal.UnityCompat;

namespace TapjoyUnity.Internal
{
    public sealed class TapjoyUnityInit : MonoBehaviour
    {
        void Awake()
        {
            if (!initialized)
            {
                initialized = true;

                ApiBindingAndroid.Install();

                SceneManager.activeSceneChanged += (oldScene, newScene) =>
                {
                    UnityDependency.OnActiveSceneChanged(Wrap(oldScene), Wrap(newScene));
                };

                SceneManager.sceneLoaded += (scene, mode) =>
                {
                    UnityDependency.OnSceneLoaded(Wrap(scene), (int)mode);
                };

                SceneManager.sceneUnloaded += (scene) =>
                {
                    UnityDependency.OnSceneUnloaded(Wrap(scene));
                };

                UnityDependency.sceneCount = () => SceneManager.sceneCount;
                UnityDependency.GetActiveScene = () => Wrap(SceneManager.GetActiveScene());
                UnityDependency.GetSceneAt = (index) => Wrap(SceneManager.GetSceneAt(index));
                UnityDependency.ToJson = JsonUtility.ToJson;
            }
        }

        /// <summary>
        /// Copies the scene's validity, build index, name and path into a SceneCompat value that
        /// UnityDependency receives in place of Unity's Scene.
        /// </summary>
        private static SceneCompat Wrap(Scene scene)
        {
            return new SceneCompat(scene, scene.IsValid(), scene.buildIndex, scene.name, scene.path);
        }

        /// <summary>
        /// Static, so it persists across scenes and makes every later Awake skip setup.
        /// </summary>
        private static bool initialized = false;
    }
}
