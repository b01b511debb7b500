/*
 * Drives a rock-slide warning meter: a shader-filled image whose fill eases from its current point
 * value toward a target, plus a Perlin-noise shake of a warning icon once the points pass a
 * threshold. ShowRockSlideWarning sets the meter to a value at once, SetRockSlidePoints animates
 * it toward new values through the AddRockSlidePoints coroutine, and HideRockSlideWarning stops
 * the shake and restores the icon. The points, target, direction flag and coroutine handles are
 * shared fields. One fill coroutine and one shake coroutine run at a time, and these methods
 * start, restart or stop them.
 */
using System.Collections;
using NaughtyAttributes;
using Solbevio.SO;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class RouteMechanicsUI : MonoBehaviour
    {
        [SerializeField]
        private RouteMechanicsConfig m_config;

        [SerializeField]
        private float m_addPointSpeed = 0.1f;

        [SerializeField]
        private GameObject m_rockSlideParent;

        [SerializeField]
        private Image m_rockSlideFill;

        [SerializeField]
        private Transform m_warningIMG;

        [SerializeField]
        private AnimationCurve m_fillCurve;

        [SerializeField]
        private ObjectAnimationBehaviour m_ShakeDuringRockSlide;

        /// <summary>
        /// Material property names written on every animated frame: the fill fraction and a time
        /// value that keeps growing for scrolling.
        /// </summary>
        private string m_rockSlideShaderFillName = "_Lerp";
        private string m_rockSlideShaderMoveSpeedName = "_MoveSpeed";

        /// <summary>
        /// Direction captured by the running fill coroutine; SetRockSlidePoints compares it with
        /// the new direction to decide whether to restart.
        /// </summary>
        private bool m_increasing;

        private bool m_rechingLimit;

        [Header("Shake Reaching Limit")]
        [SerializeField]
        private float m_percentToActiveShakeReachingLimit = 85f;

        [SerializeField]
        private float m_shakeReachingLimitIntensity = 1f;

        [SerializeField]
        private float m_shakeReachingLimitSpeed = 1f;
        private Coroutine m_shakeReachingLimitCoroutine;

        private Coroutine m_addRockSlidePoints;


        [Space]
        [SerializeField]
        private float m_debugCurrentPoint = 5f;

        private Vector3 m_initialPosition;

        private float m_currentPoints;

        private float m_targetPoints;

        /// <summary>
        /// Seconds accumulated only while the fill animates and never reset, so the scroll
        /// continues from where it stopped on the next show.
        /// </summary>
        private float m_moveRockSlide;

        private void Awake()
        {
            // Captured once so the shake can offset from it and HideRockSlideWarning can put the
            // icon back.
            m_initialPosition = m_warningIMG.localPosition;
            m_rockSlideFill.material.SetFloat(m_rockSlideShaderFillName, 0f);
            m_rockSlideFill.material.SetFloat(m_rockSlideShaderMoveSpeedName, 0f);
        }

        public void ShowRockSlideWarning(float p_currentPoints)
        {
            m_rockSlideParent.SetActive(true);

            // Current and target are set equal, so the meter jumps to this value without
            // animating; a fill coroutine still running sees them equal on its next check and
            // exits.
            m_currentPoints = p_currentPoints;
            m_targetPoints = m_currentPoints;

            m_rockSlideFill.material.SetFloat(m_rockSlideShaderFillName, m_currentPoints / m_config.RockSlidePointsToActivate);
            m_rockSlideFill.material.SetFloat(m_rockSlideShaderMoveSpeedName, m_moveRockSlide);

            // Only starts the shake; lower values never stop it here.
            if (m_targetPoints >= m_percentToActiveShakeReachingLimit)
            {
                m_rechingLimit = true;
                ActiveShakeReachingLimit(m_rechingLimit);
            }
        }

        public void HideRockSlideWarning()
        {
            m_rechingLimit = false;
            ActiveShakeReachingLimit(m_rechingLimit);
            m_rockSlideParent.gameObject.SetActive(false);
            // Undoes the last shake offset.
            m_warningIMG.localPosition = m_initialPosition;
        }

        public void SetRockSlidePoints(float p_points)
        {
            // Zero leaves the previous target in place, but the restart check below still runs
            // against that target.
            if (p_points != 0)
            {
                m_targetPoints = p_points;
            }

            bool l_increasing = m_currentPoints < m_targetPoints;

            // A coroutine moving in the same direction keeps running, reads the new m_targetPoints
            // next frame and still eases from its original start point. A reversal restarts it so
            // the start point and direction are captured again. Example: current 6 rising to 8,
            // then a new target of 3 flips the direction, so the animation restarts from 6 going
            // down.
            if (m_addRockSlidePoints == null)
            {
                m_addRockSlidePoints = StartCoroutine(AddRockSlidePoints());
            }
            else if (m_increasing && !l_increasing)
            {
                StopCoroutine(m_addRockSlidePoints);
                m_addRockSlidePoints = StartCoroutine(AddRockSlidePoints());
            }
            else if (!m_increasing && l_increasing)
            {
                StopCoroutine(m_addRockSlidePoints);
                m_addRockSlidePoints = StartCoroutine(AddRockSlidePoints());
            }

            // As in ShowRockSlideWarning, this only turns the shake on; only HideRockSlideWarning
            // or ActiveShakeReachingLimit(false) stops it.
            if (m_targetPoints >= m_percentToActiveShakeReachingLimit)
            {
                m_rechingLimit = true;
                ActiveShakeReachingLimit(m_rechingLimit);
            }
        }

        public void ActiveShakeDuringRockSlide()
        {
            m_ShakeDuringRockSlide.PlayEnteryAnimations();
        }

        /// <summary>
        /// Starting is idempotent; any call with false stops the shake.
        /// </summary>
        public void ActiveShakeReachingLimit(bool p_active)
        {
            if (p_active && m_shakeReachingLimitCoroutine == null)
            {
                m_shakeReachingLimitCoroutine = StartCoroutine(ShakeReachingLimit());
            }
            else if (!p_active && m_shakeReachingLimitCoroutine != null)
            {
                StopCoroutine(m_shakeReachingLimitCoroutine);
                m_shakeReachingLimitCoroutine = null;
            }
        }

        /// <summary>
        /// Progress state of the fill coroutine, kept as fields; each restart overwrites them.
        /// </summary>
        private float l_tempPointsLerp;
        private float l_initialpoints;
        private float l_tempPoints;
        private IEnumerator AddRockSlidePoints()
        {
            // l_tempPoints moves linearly at m_addPointSpeed and is turned into a 0-1 fraction of
            // the distance from the start point. That fraction goes through m_fillCurve and is
            // lerped back into m_currentPoints. Example rising from 4 to 10 at 2 points per
            // second: after 1.5 seconds l_tempPoints is 7 and the fraction is 0.5, so with a
            // linear curve m_currentPoints is 7.
            m_increasing = m_currentPoints < m_targetPoints;

            l_initialpoints = m_currentPoints;
            l_tempPoints = m_currentPoints;

            while (m_currentPoints != m_targetPoints)
            {
                if (m_increasing)
                {
                    // When the next step would pass the target, the value snaps to it, which also
                    // ends the loop after this frame's material update.
                    if (l_tempPoints + m_addPointSpeed * Time.deltaTime > m_targetPoints)
                    {
                        m_currentPoints = m_targetPoints;
                    }
                    else
                    {
                        l_tempPoints += m_addPointSpeed * Time.deltaTime;
                    }

                    l_tempPointsLerp = (l_tempPoints - l_initialpoints) / (m_targetPoints - l_initialpoints);
                }
                else
                {
                    if (l_tempPoints - m_addPointSpeed * Time.deltaTime < m_targetPoints)
                    {
                        m_currentPoints = m_targetPoints;
                    }
                    else
                    {
                        l_tempPoints -= m_addPointSpeed * Time.deltaTime;
                    }

                    // Fraction while falling, e.g. from 10 to 4 with l_tempPoints at 7: 1 - 3/6 =
                    // 0.5.
                    l_tempPointsLerp = 1 - ((l_tempPoints - m_targetPoints) / (l_initialpoints - m_targetPoints));
                }

                // Skipped after a snap, so the curve cannot pull the value off the target.
                if (m_currentPoints != m_targetPoints)
                {
                    m_currentPoints = Mathf.Lerp(l_initialpoints, m_targetPoints, m_fillCurve.Evaluate(l_tempPointsLerp));
                }

                // Fill as a fraction of the activation threshold, e.g. 7 points of 10 gives 0.7.
                m_rockSlideFill.material.SetFloat(m_rockSlideShaderFillName, m_currentPoints / m_config.RockSlidePointsToActivate);
                m_moveRockSlide += Time.deltaTime;
                m_rockSlideFill.material.SetFloat(m_rockSlideShaderMoveSpeedName, m_moveRockSlide);
                yield return null;
            }

            // Clearing the handle lets the next SetRockSlidePoints start a new coroutine.
            m_addRockSlidePoints = null;
        }

        private Vector3 l_currentPosition;

        private Vector3 l_shakeOffset;

        private Vector2 l_perlinSeed;

        private float l_noiseX;
        private float l_noiseY;
        private float l_noiseZ;

        private float l_timeInput;
        private IEnumerator ShakeReachingLimit()
        {
            // A random offset into the noise field on each start, so each shake follows a
            // different path.
            l_perlinSeed = new Vector2(Random.value * 100f, Random.value * 100f);

            while (true)
            {
                l_timeInput = Time.time * m_shakeReachingLimitSpeed;
                // Each axis samples the noise along a different line through time and is remapped
                // from about 0..1 to -1..1, then scaled by the intensity; the loop runs until the
                // coroutine is stopped.
                l_noiseX = Mathf.PerlinNoise(l_perlinSeed.x + l_timeInput, l_perlinSeed.y) * 2f - 1f;
                l_noiseY = Mathf.PerlinNoise(l_perlinSeed.x, l_perlinSeed.y + l_timeInput) * 2f - 1f;
                l_noiseZ = Mathf.PerlinNoise(l_perlinSeed.x - l_timeInput, l_perlinSeed.y - l_timeInput) * 2f - 1f;

                l_shakeOffset.Set(l_noiseX, l_noiseY, l_noiseZ);
                l_shakeOffset *= m_shakeReachingLimitIntensity;

                m_warningIMG.localPosition = m_initialPosition + l_shakeOffset;

                yield return null;
            }
        }

        [Button]
        public void DEBUGActiveShakeReachingLimit()
        {
            // Toggles the shake regardless of the points, without touching m_rechingLimit.
            if (m_shakeReachingLimitCoroutine == null)
            {
                m_shakeReachingLimitCoroutine = StartCoroutine(ShakeReachingLimit());
            }
            else
            {
                StopCoroutine(m_shakeReachingLimitCoroutine);
                m_shakeReachingLimitCoroutine = null;
            }
        }

        [Button]
        public void DEBUGChangeCurrentPoints()
        {
            SetRockSlidePoints(m_debugCurrentPoint);
        }

    }
}
