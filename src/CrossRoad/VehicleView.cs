/*
 * Owns a vehicle's visual states and switches it between its normal look, its nitro look and a
 * wrecked state. Vehicle calls NormalView on spawn, NitroView through SetNitro and Explosion on a
 * crash. Explosion spawns a particle effect, swaps the normal model for the destroyedCar debris,
 * pushes the debris apart, disables the collider and drops the root Rigidbody, and a coroutine
 * removes all box colliders 5 s later. Bounds come from the first MeshRenderer under normalModel,
 * looked up on first use and cached.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameCore;
using GameCore.Extensions;
using UnityEngine;
using Extension = GameCore.Extensions.Methods;
using Random = UnityEngine.Random;

namespace CrossRoad
{
    public class VehicleView : MonoBehaviour
    {
        public GameObject destroyedCar;
        public GameObject normalModel;
        public ParticleSystem nitroStreak;
        public GameObject forceField;
        public Material normalMaterial;
        public Material nitroMaterial;

        private bool nitroActivated;

        public GameObject explosion;
        public bool dontChangeMaterials;

        public float explosionRadius = 20f;
        public float explosionForce = 150f;

        private MeshRenderer mr;

        public Bounds bounds => MR.bounds;

        /// <summary>
        /// Same centre with x and z sizes swapped for a car turned 90 degrees, e.g. 2x1.5x4 becomes
        /// 4x1.5x2.
        /// </summary>
        public Bounds boundsHorizontal => new Bounds(MR.bounds.center, new Vector3(bounds.size.z, bounds.size.y, bounds.size.x));

        public MeshRenderer MR
        {
            get
            {
                if (mr == null)
                {
                    mr = normalModel.GetComponentInChildren<MeshRenderer>();
                }
                return mr;
            }
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }

        public void NormalView()
        {
            normalModel.SetActive(true);
            if (destroyedCar != null) destroyedCar.SetActive(false);

            NitroView(false);
        }

        public void Explosion(float duration = 6f)
        {
            normalModel.SetActive(true);
            NitroView(false);

            GameObject explosionParticle;
            if (explosion != null)
            {
                explosionParticle = Instantiate(explosion);
            }
            else
            {
                explosionParticle = Instantiate(GameManager.Particles.carExplosionParticle);
                // The default particle gets a random scale between 1 and 3.5 times its original
                // size.
                explosionParticle.transform.localScale = Vector3.one * Random.Range(1f, 3.5f);
            }

            var position = transform.position;
            // The effect is placed just above ground level at the car's x and z.
            position.y = 0.05f;
            
            explosionParticle.transform.position = position;

            normalModel.SetActive(false);

            if (destroyedCar != null)
            {
                destroyedCar.SetActive(true);

                var rigidbodies = destroyedCar.GetComponentsInChildren<Rigidbody>();

                foreach (var r in rigidbodies)
                {
                    // Each debris piece gets a random force between half and all of
                    // explosionForce, pushing out from the car's position.
                    r.AddExplosionForce(Random.Range(explosionForce * 0.5f, explosionForce), transform.position, explosionRadius);
                }
            }

            normalModel.GetComponentInChildren<BoxCollider>(true).enabled = false;
            Destroy(GetComponent<Rigidbody>());

            StopCoroutine(DestroyCoro());
            StartCoroutine(DestroyCoro());
        }

        /// <summary>
        /// Acts only while the nitro look is on, so the force field cannot be shown on a car
        /// without nitro.
        /// </summary>
        public void ForceFieldState(bool turnOn = false)
        {
            if (nitroActivated && forceField != null)
            {
                forceField.SetActive(turnOn);
            }
        }

        public void NitroView(bool on, bool forceFieldOn = false)
        {
            // Cars flagged dontChangeMaterials skip every change here, including the streak, the
            // force field and the nitroActivated flag.
            if (dontChangeMaterials)
            {
                return;
            }

            if (on)
            {
                if (forceField != null && forceFieldOn)
                {
                    forceField.SetActive(true);
                }
                
                // The nitro material is applied only when a streak effect exists, while turning
                // nitro off always restores the normal material.
                if (nitroStreak != null)
                {
                    nitroStreak.gameObject.SetActive(true);
                    normalModel.SetMaterial(nitroMaterial, false);
                    nitroStreak.Play();
                }

                nitroActivated = true;
            }
            else
            {
                if (forceField != null)
                {
                    forceField.SetActive(false);
                }

                normalModel.SetMaterial(normalMaterial, false);
                if (nitroStreak != null) nitroStreak.gameObject.SetActive(false);

                nitroActivated = false;
            }
        }
        
        /// <summary>
        /// Waits 5 s and then destroys every BoxCollider on this object and its children, debris
        /// included.
        /// </summary>
        public IEnumerator DestroyCoro()
        {
            yield return new WaitForSeconds(5);
            gameObject.GetComponentsInChildren<BoxCollider>().ToList().ForEach(x => Destroy(x));
        }
    }
}
