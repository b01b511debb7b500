/*
 * Shows a hover hint for a stack of cards: a localized title, a list of the cards and, while a
 * task is running, the seconds left on it. Show stores the progress and speed references together
 * with the total time. The update loop then recomputes the remaining time every frame while the
 * hint is visible.
 */
using Solbevio.Adaptors;
using Solbevio.SO;
using Solbevio.Utilities;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.UI
{
    public class HoverHintStack : HoverHint
    {
        #region Private Variables
        [FormerlySerializedAs("_stackTaskTimeGroup")]
        [Header("References")]
        [SerializeField] private GameObject m_stackTaskTimeGroup;
        [SerializeField] private TextMeshProUGUI m_stackTaskTitleTMP;
        [FormerlySerializedAs("_stackTaskTimeTMP")]
        [SerializeField] private TextMeshProUGUI m_stackTaskTimeTMP;
        [FormerlySerializedAs("_stackCardListTMP")]
        [SerializeField] private TextMeshProUGUI m_stackCardListTMP;
        [FormerlySerializedAs("stackTitleText")]
        [SerializeField] private LocalizedString m_stackTitleText;

        //References
        private FloatReference m_taskProgressReference;
        private FloatReference m_taskSpeedMultiplierReference;
        /// <summary>
        /// Total task time, in the same units as the progress value.
        /// </summary>
        private float m_taskTotalTime;
        #endregion

        #region Local Variables

        private string l_remainingTime;
        #endregion

        #region Protected and Private Methods
        protected override IEnumerator UpdateCoroutine()
        {
            StartCoroutine(base.UpdateCoroutine());
            while (true)
            {
                if (m_canvasGroup.alpha > 0)
                {
                    if (m_taskProgressReference != null)
                    {
                        UpdateStackTaskTime();
                    }
                }

                yield return null;
            }
        }
        private void UpdateStackTaskTime()
        {
            // Remaining time is what is left of the total divided by the speed multiplier; for
            // example, total 10, progress 4 and multiplier 2 give 3.0s. The multiplier is read
            // whenever a progress reference is set, so the two are expected together.
            l_remainingTime = ((m_taskTotalTime - m_taskProgressReference.value) / m_taskSpeedMultiplierReference.value).ToString("0.0");
            m_stackTaskTimeTMP.text = $"{l_remainingTime}s";
        }

        #endregion
        #region Public Methods
        public void Show(List<CardDataConfig> cards, FloatReference taskProgressReference,
             FloatReference speedMultiplierReference, float taskTotalTime, RouteCatalogueConfig p_routes)
        {
            m_stackTaskTitleTMP.text = m_stackTitleText;
            m_taskProgressReference = taskProgressReference;
            m_taskSpeedMultiplierReference = speedMultiplierReference;
            m_taskTotalTime = taskTotalTime;
            // The time group shows only when a progress reference is given, which matches the
            // update loop's check.
            m_stackTaskTimeGroup.SetActive(taskProgressReference != null);

            // The card list text is built by ListedCards from the cards and the routes catalogue.
            m_stackCardListTMP.text = ListedCards(cards.ToArray(), p_routes);
            m_canvasGroup.alpha = 1;
        }

        #endregion
    }
}
