/*
 * Drives the action-point bar: a slider whose fill colour follows the remaining points. ShowAPBar
 * activates the slider, takes its maximum from the config, paints it and moves the hint button to
 * its exploration position; HideAPBar reverses both. SetCurrentAPPoints repaints with the cached
 * maximum, which Save and Load persist under one key.
 */
using NaughtyAttributes;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class APBarUI : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField]
        private APConfig m_config = null;

        [SerializeField]
        private Slider m_apBarSlider = null;

        [SerializeField]
        private Image m_appBarFillImage = null;

        [SerializeField]
        private ActionButtonsUI m_actionButtonsUI = null;

        [SerializeField]
        private ExploreUI m_exploreUI = null;

        [Header("Color Settings")]
        [SerializeField]
        private Gradient m_barColorGradient;

        [SerializeField]
        private AnimationCurve m_colorCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        [Header("Lost ap point")]
        [SerializeField]
        private UIAnimationBehaviour m_lostApPointAnimation;

        /// <summary>
        /// Cached slider maximum; it stays 0 until ShowAPBar or Load sets it, and UpdateVisuals
        /// checks it for that case.
        /// </summary>
        private float m_currentMaxValue = 0f;

        public bool Showing => m_apBarSlider.gameObject.activeSelf;

        public float SliderValue => m_apBarSlider.value;

        public void ShowAPBar(float p_remainingPoints)
        {
            m_apBarSlider.gameObject.SetActive(true);
            // A config size of 0 or less falls back to 1, so the division in UpdateVisuals never
            // divides by zero once the bar is shown.
            m_currentMaxValue = m_config.APBarSize > 0f ? m_config.APBarSize : 1f;
            m_apBarSlider.maxValue = m_currentMaxValue;

            UpdateVisuals(p_remainingPoints);

            m_actionButtonsUI.SetupHintButtonExplorationPosition();
        }

        public void HideAPBar()
        {
            m_apBarSlider.gameObject.SetActive(false);
            m_actionButtonsUI.SetupHintButtonStandardPosition();
        }

        public void SetCurrentAPPoints(float p_points)
        {
            UpdateVisuals(p_points);
        }

        private void UpdateVisuals(float p_points)
        {
            // Reached when points are set before the bar was ever shown (or Load restored 0); the
            // bar then shows empty with the gradient's start colour.
            if (m_currentMaxValue <= 0)
            {
                m_apBarSlider.value = 0f;
                m_appBarFillImage.color = m_barColorGradient.Evaluate(0f);
                return;
            }

            // Example: maximum 10 and 12 points gives slider 10 and normalized 1; with -3 points
            // both become 0. With the default linear curve, 4 points colours the fill at gradient
            // position 0.4.
            float clampedValue = Mathf.Clamp(p_points, 0f, m_currentMaxValue);
            m_apBarSlider.value = clampedValue;

            // Normalisierter Wert (0 = leer, 1 = voll)
            float normalized = clampedValue / m_currentMaxValue;

            // Kurven-Korrektur
            float curved = m_colorCurve.Evaluate(normalized);

            // Farbe suchen
            m_appBarFillImage.color = m_barColorGradient.Evaluate(curved);
        }

        [Button]
        public void TriggerLostApAnimation()
        {
            // Plays the local lost-point animation and the explore screen's blink animation, the
            // latter reached through the UIManager singleton rather than the serialized
            // m_exploreUI.
            m_lostApPointAnimation.PlayAnimations(UIAnimationType.ENTRY, null);
            UIManager.Instance.ExploreUI.ApBlinkAnimation.PlayAnimations(UIAnimationType.ENTRY, null);
        }

        public void HideShowApBar()
        {
            // Toggles the slider's parent, not the slider, so Showing is unaffected; because it
            // reads activeInHierarchy, an inactive ancestor makes the parent read as inactive and
            // it is switched on.
            m_apBarSlider.transform.parent.gameObject.SetActive(!m_apBarSlider.transform.parent.gameObject.activeInHierarchy);
        }

        public void Save()
        {
            // Only the cached maximum is stored; the slider's value and colour are not.
            SaveHandlerManager.Instance.Save("AP_BAR_MAX_VALUE", m_currentMaxValue);
        }

        public IEnumerator Load()
        {
            SaveHandlerManager.Instance.Load("AP_BAR_MAX_VALUE", ref m_currentMaxValue);
            yield return null;
        }
    }
}
