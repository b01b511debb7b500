/*
 * Drives a particle system's emission rate from rock-slide points. While enabled it listens to the
 * route mechanics manager's point-change event and maps the points onto a configured min/max rate
 * range. The emission module is cached before subscribing so the handler can write to it.
 */
using UnityEngine;
using Solbevio.Utilities;
using Solbevio.SO;
using Solbevio.Boards;
using Solbevio.Audio;

namespace Solbevio.Cards
{
    public class FallingRocksVFXBehavior : MonoBehaviour
    {
        [SerializeField] RouteMechanicsConfig m_config;
        [SerializeField] ParticleSystem m_particles;
        [SerializeField] Vector2 m_minMaxParticlesDiration;

        ParticleSystem.EmissionModule m_particlesEmnissionModule;

        void OnEnable()
        {
            m_particlesEmnissionModule = m_particles.emission;

            // The subscription is skipped if no manager instance exists at enable time.
            if(RouteMechanicsManager.Instance != null)
            {
                RouteMechanicsManager.Instance.OnChangeRockSlidePoints += ChangeRockSlide;
            }
        }

        void OnDisable()
        {
            if (RouteMechanicsManager.Instance != null)
            {
                RouteMechanicsManager.Instance.OnChangeRockSlidePoints -= ChangeRockSlide;
            }
        }

        void ChangeRockSlide(float p_points)
        {
            // The interpolation factor is points divided by the activation threshold, and
            // Mathf.Lerp clamps it to 0..1. With a range of 5..50 and a threshold of 10, 4 points
            // gives 23 and 15 points stays at 50.
            m_particlesEmnissionModule.rateOverTime = Mathf.Lerp(m_minMaxParticlesDiration.x, m_minMaxParticlesDiration.y, p_points / m_config.RockSlidePointsToActivate);
        }
    }
}
