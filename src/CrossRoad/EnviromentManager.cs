/*
 * Swaps shared materials and light objects when the location or the nitro state changes. It
 * subscribes to static GameManager and PlayerTraffic events in Awake and unsubscribes in
 * OnDestroy. The last location is kept so that turning nitro off can restore the location's water
 * texture. Changing the materials' mainTexture affects every renderer that uses those materials.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CrossRoad
{
    public class EnviromentManager : MonoBehaviour
    {
        [System.Serializable]
        public class TextureContainer
        {
            public Locations location;
            public Texture texture;
        }
        
        public Texture nitroTexture;
        public Material cityMaterial;
        public Texture cityNormalTexture;
        public Texture cityNitroTexture;
        public List<TextureContainer> waterTextures;
        public Material waterMaterial;
        public GameObject lightNormal;
        public GameObject lightNitro;

        public Locations currentLocation;
        
        /// <summary>
        /// Static events would otherwise keep calling into this object after it is destroyed, for
        /// example after a scene reload.
        /// </summary>
        private void OnDestroy()
        {
            PlayerTraffic.OnNitroStateChanged -= PlayerTraffic_OnNitroStateChanged;
            GameManager.OnLocationsChanged -= GameManager_OnLocationsChanged;
        }

        private void Awake()
        {
            PlayerTraffic.OnNitroStateChanged += PlayerTraffic_OnNitroStateChanged;
            GameManager.OnLocationsChanged += GameManager_OnLocationsChanged;
        }

        private void GameManager_OnLocationsChanged(Locations location)
        {
            currentLocation = location;
            // Find returns null when the location has no entry, and .texture then throws. While nitro
            // is on the nitro water stays; turning nitro off restores the location's.
            if (!lightNitro.activeSelf)
            {
                waterMaterial.mainTexture = waterTextures.Find(x => x.location == currentLocation).texture;
            }
        }

        private void PlayerTraffic_OnNitroStateChanged(bool nitroOn)
        {
            // The city texture follows nitro directly, while the water texture also depends on the
            // location.
            cityMaterial.mainTexture = nitroOn ? cityNitroTexture : cityNormalTexture;
            if (nitroOn)
            {
                waterMaterial.mainTexture = nitroTexture;
            }
            else
            {
                waterMaterial.mainTexture = waterTextures.Find(x => x.location == currentLocation).texture;
            }
            // Exactly one of the two light objects stays active, and lightNitro's active state is
            // what the location handler checks.
            lightNormal.SetActive(!nitroOn);
            lightNitro.SetActive(nitroOn);
        }
    }
}
