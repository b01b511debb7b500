/*
 * Fills a mission tooltip with the mission title, description, progress against the target score,
 * optional flavour text and, when a remaining-time reference is supplied, a live countdown. Show
 * writes the static text once, stores the time reference and makes the canvas group opaque. The
 * overridden UpdateCoroutine keeps the base routine running and then rewrites the countdown every
 * frame while the hint is fully visible and a reference is held.
 */
using Solbevio.SO;
using Solbevio.Utilities;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.UI
{
    public class HoverHintMission : HoverHint
    {
        [Header("References")]
        [FormerlySerializedAs("_missionTitleTMP")]
        [SerializeField] private TextMeshProUGUI m_missionTitleTMP;

        [FormerlySerializedAs("_missionDescriptionTMP")]
        [SerializeField] private TextMeshProUGUI m_missionDescriptionTMP;

        [FormerlySerializedAs("_missionTimeTMP")]
        [SerializeField] private TextMeshProUGUI m_missionTimeTMP;
        
        [FormerlySerializedAs("_missionTimeGroup")]
        [SerializeField] private GameObject m_missionTimeGroup;

        [SerializeField] private TextMeshProUGUI m_progressTMP;
        [SerializeField] private TextMeshProUGUI m_flavourText;

        /// <summary>
        /// Set by Show and read every frame by UpdateCoroutine; null means the mission has no
        /// timer.
        /// </summary>
        private FloatReference m_missionRemainingTimeReference;

        protected override IEnumerator UpdateCoroutine()
        {
            // The base routine is started as a separate coroutine, so it runs alongside this loop
            // rather than being replaced by the override.
            base.StartCoroutine(base.UpdateCoroutine());

            while (true)
            {
                // Approximately avoids an exact float comparison on alpha; the countdown is
                // refreshed only while the hint is shown.
                if (Mathf.Approximately(m_canvasGroup.alpha, 1) && m_missionRemainingTimeReference != null)
                {
                    UpdateMissionTime();
                }

                yield return null;
            }
        }

        private void UpdateMissionTime()
        {
            // For example, 12.34 remaining gives "12.3s".
            m_missionTimeTMP.text = m_missionRemainingTimeReference.value.ToString("0.0") + "s";
        }

        public void Show(MissionDataConfig p_missionDataConfig, FloatReference p_missionRemainingTimeReference, FloatReference p_missionProgressReference)
        {
            m_missionTitleTMP.text = p_missionDataConfig.newMissionName;
            m_missionRemainingTimeReference = p_missionRemainingTimeReference;
            // With no time reference the whole timer group is hidden, and the coroutine also skips
            // its update.
            m_missionTimeGroup.SetActive(p_missionRemainingTimeReference != null);
            m_missionDescriptionTMP.text = p_missionDataConfig.GetMissionDescription();
            // For example, progress 3 and target 10 give "3/10". The progress is read once per
            // Show and is not refreshed afterwards.
            m_progressTMP.text = $"{p_missionProgressReference.value}/{p_missionDataConfig.targetScore}";
            m_canvasGroup.alpha = 1;
        }
        
        public void SetFlavourTextState(bool p_state, string p_flavourText)
        {
            // The flavour field is optional; the call does nothing when it is unassigned.
            if(m_flavourText == null) return;
            
            m_flavourText.text = p_flavourText;
            m_flavourText.gameObject.SetActive(p_state);
        }
    }
}
