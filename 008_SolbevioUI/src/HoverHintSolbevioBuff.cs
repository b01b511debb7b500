/*
 * Shows one status effect: its name, the time left, its value formatted by operation type, and an
 * icon for the affected attribute, tinted as a buff or a debuff. SetEffect fills the texts and the
 * remaining time. While the object is enabled, a coroutine counts that time down each frame and
 * pauses while GameTime.TimeScale is near zero. UpdateTime rewrites the timer text and hides the
 * GameObject at zero. Because enabling runs UpdateTime at once, the remaining time must be above
 * zero by then, or the hint hides immediately.
 */
using System.Collections;
using Solbevio.GameMechanics;
using Solbevio.SO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI {
    public class HoverHintSolbevioBuff : MonoBehaviour {
        [Header("Design")]
        [SerializeField] Color m_buffColor;
        [SerializeField] Color m_debuffColor;

        [Header("References")]
        [SerializeField] TextMeshProUGUI m_buffTMP;
        [SerializeField] TextMeshProUGUI m_timeTMP;
        [SerializeField] TextMeshProUGUI m_effectTMP;
        [SerializeField] Image m_effectIcon;
        
        [Header("Assets")]
        [SerializeField] Sprite m_healthSprite;
        [SerializeField] Sprite m_attackSprite;
        [SerializeField] Sprite m_combatSpeedSprite;
        [SerializeField] Sprite m_defenseSprite;
        [SerializeField] Sprite m_taskSpeedSprite;
        [SerializeField] Sprite m_criticalChanceSprite;

        private float m_remainingTime;
        private string l_remainingTime;
        private Coroutine m_updateTimeRoutine;

        /// <summary>
        /// StartCoroutine runs the coroutine up to its first yield right away, so UpdateTime is
        /// called during OnEnable.
        /// </summary>
        private void OnEnable() => m_updateTimeRoutine = StartCoroutine(UpdateTimeCoroutine());

        /// <summary>
        /// Stopping the routine here lets OnEnable start a fresh one later, so only one countdown
        /// runs at a time.
        /// </summary>
        private void OnDisable() {
            if(m_updateTimeRoutine != null) {
                StopCoroutine(m_updateTimeRoutine);
                m_updateTimeRoutine = null;
            }
        }

        private IEnumerator UpdateTimeCoroutine() {
            UpdateTime();
            
            while(true) {
                // The decrement below uses Time.deltaTime, so only this GameTime.TimeScale check
                // pauses the countdown.
                if(Mathf.Approximately(0f, GameTime.TimeScale)) {
                    yield return null;
                    continue;
                }
                
                // Once the time reaches zero, UpdateTime has already hidden the object, which ends
                // this loop through OnDisable.
                if(m_remainingTime > 0f) {
                    m_remainingTime -= Time.deltaTime;
                    UpdateTime();
                }

                yield return null;
            }
        }

        private void UpdateTime(){
            l_remainingTime = m_remainingTime.ToString("0.0");
            m_timeTMP.text = $"{l_remainingTime}s";

            // The value is clamped so the hidden hint keeps zero rather than a negative remainder.
            if(m_remainingTime <= 0f) {
                m_remainingTime = 0f;
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The countdown coroutine is not restarted here; the running one reads the new
        /// m_remainingTime on its next frame. Operations outside the four cases keep the previous
        /// value text and colors.
        /// </summary>
        public void SetEffect(string p_name, float p_remainingTime, Attribute p_attribute, float p_baseValue, float p_value, StatusEffectConfig.StatusEffectOperation p_operation) {
            m_buffTMP.text = p_name;
            m_remainingTime = p_remainingTime;

            switch(p_operation) {
                case StatusEffectConfig.StatusEffectOperation.ADD_VALUE:
                    SetIconAndColor(p_value > 0);

                    // Critical chance and defense are held as fractions and shown as percents:
                    // 0.15 becomes "+15%", while an attack of -3 shows as "-3". A value of 0 shows
                    // "0" in the debuff color.
                    bool l_isPercentage = p_attribute == Attribute.Critical_Chance || p_attribute == Attribute.Defense;
                    float l_adjustedValue = l_isPercentage ? p_value * 100f : p_value;
                    string l_suffix = l_isPercentage ? "%" : "";

                    m_effectTMP.text = l_adjustedValue > 0 ? $"+{l_adjustedValue:0}{l_suffix}" : $"{l_adjustedValue:0}{l_suffix}";
                    break;
                case StatusEffectConfig.StatusEffectOperation.MULTIPLY_VALUE:
                    SetIconAndColor(p_value > 0);

                    // Example: 1.5 shows as "x1.50".
                    m_effectTMP.text = $"x{p_value:0.00}";
                    break;
                case StatusEffectConfig.StatusEffectOperation.HIT_PERCENTAGE:
                    // Here 1 is the neutral point: 1.25 counts as a buff and shows as "125.00%".
                    SetIconAndColor(p_value > 1);
                    
                    m_effectTMP.text = $"{p_value * 100f:0.00}%";
                    break;
                case StatusEffectConfig.StatusEffectOperation.SET_VALUE:
                    // The effect counts as a buff only when it sets the attribute above its base:
                    // 10 over a base of 8 shows "=10" in the buff color.
                    SetIconAndColor(p_value > p_baseValue);
                    
                    m_effectTMP.text = $"={p_value:0}";
                    break;
            }

            // Health and Current_Health share one sprite; an attribute that matches none of these
            // branches keeps the sprite from the previous use.
            if(p_attribute == Attribute.Health || p_attribute == Attribute.Current_Health) {
                m_effectIcon.sprite = m_healthSprite;
            }
            else if(p_attribute == Attribute.Attack) {
                m_effectIcon.sprite = m_attackSprite;
            }
            else if(p_attribute == Attribute.CombatSpeed) {
                m_effectIcon.sprite = m_combatSpeedSprite;
            }
            else if(p_attribute == Attribute.TaskSpeed) {
                m_effectIcon.sprite = m_taskSpeedSprite;
            }
            else if(p_attribute == Attribute.Defense) {
                m_effectIcon.sprite = m_defenseSprite;
            }
            else if(p_attribute == Attribute.Critical_Chance) {
                m_effectIcon.sprite = m_criticalChanceSprite;
            }
        }
        
        /// <summary>
        /// The same color goes to the name, the icon and the value text so the whole hint reads as
        /// one buff or debuff.
        /// </summary>
        private void SetIconAndColor(bool p_buff) {
            m_buffTMP.color = p_buff? m_buffColor : m_debuffColor;
            m_effectIcon.color = p_buff? m_buffColor : m_debuffColor;
            m_effectTMP.color = p_buff? m_buffColor : m_debuffColor;
        }
    }
}
