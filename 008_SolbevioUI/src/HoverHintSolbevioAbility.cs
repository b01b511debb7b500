/*
 * Shows an ability's name, icon and a countdown that falls by GameTime.DeltaTime each frame, then
 * hides its GameObject once the given duration has passed. Setup starts the countdown coroutine
 * and fills the name and icon. OnDisable stops every coroutine on this component, so a hint that
 * is hidden and shown again keeps its old text until Setup is called again.
 */
using System.Collections;
using Solbevio.GameMechanics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI {
    public class HoverHintSolbevioAbility : MonoBehaviour {
        [Header("References")]
        [SerializeField] TextMeshProUGUI m_abilityNameTMP;
        [SerializeField] TextMeshProUGUI m_timeTMP;
        [SerializeField] Image m_abilityIcon;

        private float m_remainingTime;
        private string l_remainingTime;

        private void OnDisable() {
            StopAllCoroutines();
        }

        public void Setup(Sprite p_icon, string p_text, float p_time) {
            StartCoroutine(ManageCooldown(p_time));
            m_abilityNameTMP.text = p_text;
            m_abilityIcon.sprite = p_icon;
        }

        private IEnumerator ManageCooldown(float p_time) {
            float timePassed = 0f;

            // Example: p_time 3 and a steady delta of 0.5 show "2.5s", "2.0s" and so on down to
            // "0.0s", and the next check ends the loop and hides the object; a p_time of 0 or less
            // hides it at once.
            while (timePassed < p_time) {
                timePassed += GameTime.DeltaTime;

                m_remainingTime = p_time - timePassed;
                // The "0.0" format keeps one decimal, so 2.46 seconds shows as "2.5s".
                l_remainingTime = m_remainingTime.ToString("0.0");
                m_timeTMP.text = $"{l_remainingTime}s";

                yield return null;
            }

            gameObject.SetActive(false);
        }
        
        private void UpdateTime(){
            l_remainingTime = m_remainingTime.ToString("0.0");
            m_timeTMP.text = $"{l_remainingTime}s";

            if(m_remainingTime <= 0f) {
                m_remainingTime = 0f;
                gameObject.SetActive(false);
            }
        }
    }
}
