using Solbevio.SO;
using UnityEngine;

namespace Solbevio.Combat
{
    /// <summary>
    /// Class that holds particles to be played when a specified element attacks.
    /// </summary>
    [System.Serializable]
    public class ElementParticles
    {
        /// <summary>
        /// Element attacking type.
        /// </summary>
        public Element element;
        
        /// <summary>
        /// Particles to be played when the specified element attacks the enemy that's weak to it.
        /// </summary>
        public ParticleSystem weakParticle;
        
        /// <summary>
        /// Particles to be played when the specified element attacks the enemy that's neutral of it.
        /// </summary>
        public ParticleSystem normalParticle;

        /// <summary>
        /// Particles to be played when the specified element attacks the enemy that's strong to it.
        /// </summary>
        public ParticleSystem strongParticle;
    }
}
