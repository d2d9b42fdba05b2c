/*
 * Holds inspector-assigned particle objects for car explosions, cistern explosions and wins.
 */
using UnityEngine;

namespace CrossRoad {
    public class ParticleContainer : MonoBehaviour {
        public GameObject carExplosionParticle;
        public GameObject cisternExplosionParticle;
        public GameObject winParticle;
    }
}
