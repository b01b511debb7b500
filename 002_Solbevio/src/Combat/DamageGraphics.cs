/*
 * Shows a floating damage or heal number. SetDamage or SetHeal writes the amount into a
 * TextMeshPro label and takes its color and scale from the shared settings asset. Animate then
 * starts a coroutine that moves the object along a randomized elliptical arc and fades the label
 * over the last 40% of the run. When the run ends, the object hands itself to InstantiatorManager
 * to be destroyed. ResetInstance stops any running coroutine and clears Animating.
 */
using System.Collections;
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.SO;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.Combat
{
    public class DamageGraphics : MonoBehaviour, IInstance
    {
        #region Fields

        [Header("Info")]
        [field:SerializeField, ReadOnly]
        public bool Animating { get; private set; }

        /// <summary>
        /// Holds the shown amount for both damage and heal, so p_addValue accumulates onto it: 12
        /// then 8 added shows 20.
        /// </summary>
        public int    totalDamage { get; private set; }
        public float  timer       { get; private set; }

        [Header("Animation")]
        [SerializeField] private AnimationCurve               m_animationCurve     = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [Header("Settings"), SerializeField] private GeneralGameSettingsConfig m_settings;
        [FormerlySerializedAs("_animationDuration"), SerializeField] private float  m_animationDuration;
        [FormerlySerializedAs("_animRadiusX"), SerializeField] private float  m_animRadiusX;
        [FormerlySerializedAs("_animRadiusY"), SerializeField] private float  m_animRadiusY;
        [FormerlySerializedAs("_animAngle"), SerializeField] private float  m_animAngle;
        [FormerlySerializedAs("_animOffsetX"), SerializeField] private float  m_animOffsetX;
        [Header("Localization"),SerializeField] private LocalizedString m_criticalText;
        [Header("References"),SerializeField]    private TextMeshPro     m_damageTMP;
        [SerializeField]    private LocalizedString m_newFullHealText;

        /// <summary>
        /// Radii chosen anew for each animation run.
        /// </summary>
        private Vector2 l_offsetRand;
        #endregion

        #region Public Methods

        /// <summary>
        /// A critical hit ignores p_strength and uses the critical color and size. Any strength
        /// other than WEAK or STRONG falls through to the default settings.
        /// </summary>
        public void SetDamage(int p_totalDamage, AttackStrength p_strength, bool p_critical = false, bool p_addValue = false)
        {
            // Sets damage amount
            if (!p_addValue)
                this.totalDamage = p_totalDamage;
            else
                totalDamage += p_totalDamage;

            // Sets control
            if (p_critical)
            {
                // The localized critical label sits on its own line above the number at 60% size.
                m_damageTMP.text  =  $"<size=60%>{m_criticalText}</size>\n" + totalDamage.ToString("0");
                m_damageTMP.color =  m_settings.DamagePopUpCriticalColor;
                m_damageTMP.transform.localScale = m_settings.DamagePopUpCriticalSize;
            }
            else
            {
                m_damageTMP.text = totalDamage.ToString("0");
                if (p_strength == AttackStrength.WEAK)
                {
                    m_damageTMP.color = m_settings.DamagePopUpWeakColor;
                    m_damageTMP.transform.localScale = m_settings.DamagePopUpWeakSize;
                }
                else if (p_strength == AttackStrength.STRONG)
                {
                    m_damageTMP.color = m_settings.DamagePopUpStrongColor;
                    m_damageTMP.transform.localScale = m_settings.DamagePopUpStrongSize;
                }
                else
                {
                    m_damageTMP.color = m_settings.DamagePopUpDefaultColor;
                    m_damageTMP.transform.localScale = m_settings.DamagePopUpDefaultSize;
                }
            }
        }

        public void SetHeal(int p_amount, bool p_addValue = false)
        {
            // Sets heal amount
            if (!p_addValue)
                totalDamage  = p_amount;
            else
                totalDamage += p_amount;

            // Amounts of 1000 or more show the localized m_newFullHealText instead of the number.
            m_damageTMP.text = totalDamage < 1000
                                   ? totalDamage.ToString()
                                   : (string)m_newFullHealText;

            m_damageTMP.color = m_settings.HealPopUpColor;
            m_damageTMP.transform.localScale = m_settings.HealPopUpSize;
        }

        public void Animate(int p_side)
        {
            // StartCoroutine cannot run on an inactive object, so nothing happens then: no
            // animation and no self-destroy.
            if (gameObject.activeInHierarchy) StartCoroutine(AnimateRoutine(p_side));
        }

        #endregion

        #region Private Methods

        private IEnumerator AnimateRoutine(int p_side)
        {
            Animating = true;

            // Any side of zero or more becomes 1.
            p_side = p_side < 0 ? -1 : 1;

            float  l_stepToStartFade = 0.6f; // 60%
            // The start point is read once from the label and shifted by m_animOffsetX toward the
            // side. The loop then moves this object's own transform, not the label's.
            Vector3 l_initialPosition = m_damageTMP.transform.position + new Vector3(m_animOffsetX * p_side, 0f, 0f);

            // Each radius is picked between half and 1.5 times its setting. For example, a radius
            // of 2 gives a value from 1 to 3.
            l_offsetRand.x = Random.Range(m_animRadiusX * 0.5f, m_animRadiusX * 1.5f);
            l_offsetRand.y = Random.Range(m_animRadiusY * 0.5f, m_animRadiusY * 1.5f);
            timer          = 0f;

            while (timer < m_animationDuration)
            {
                timer += Time.deltaTime;

                // The clamp holds the value at 1 when the timer overshoots on the last frame. With
                // a duration of 0 or less, the loop never runs.
                float l_normalizedTime = Mathf.Clamp01(timer / m_animationDuration);
                float l_animCurveValue = m_animationCurve.Evaluate(l_normalizedTime);

                // Calculate offset
                Vector3 l_offset = new Vector3();
                // With m_animAngle at 90 and side 1, the offset runs from (-rx, 0) at curve value
                // 0 to (0, ry) at curve value 1.
                float   l_angle  = m_animAngle * l_animCurveValue * Mathf.Deg2Rad;
                l_offset.x = l_offsetRand.x * Mathf.Cos(l_angle) * -p_side;
                l_offset.y = l_offsetRand.y * Mathf.Sin(l_angle);

                // Modify transform
                transform.position = l_initialPosition + l_offset;

                // If main step ended, start Fade effect
                if (l_normalizedTime > l_stepToStartFade)
                {
                    //Transform 0.6 - 1 to 0 - 1
                    float l_normalizedFadeStep = (l_normalizedTime - l_stepToStartFade) *
                                                 (1 / (1 - l_stepToStartFade));
                    // The fade step maps 0.6–1 onto 0–1. At a normalized time of 0.8, the step is
                    // 0.2 × 2.5 = 0.5, so alpha is 0.5.
                    Color l_color = m_damageTMP.color;
                    l_color.a            = 1 - l_normalizedFadeStep;
                    m_damageTMP.color = l_color;
                }

                yield return null;
            }

            Animating = false;
            // Runs only after a full run. A stopped coroutine skips this line.
            Singleton<InstantiatorManager>.Instance.Destroy(this, gameObject);
        }

        public void ResetInstance()
        {
            // Position and alpha stay where the interrupted run left them. The next SetDamage or
            // SetHeal sets a fresh color.
            StopAllCoroutines();
            Animating = false;
        }

        public GameObject GetPrefab() => gameObject;
        #endregion
    }
}
