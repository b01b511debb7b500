/*
 * Fades a sprite overlay in and out to darken the scene at night. The overlay's alpha is the night
 * colour's alpha times the current night amount times one minus the stored visibility setting.
 * Each frame the night amount eases toward a target of 0 or 1. The target follows the
 * DayNightCycle, whose event this manager joins once that manager is announced through
 * CheckManagerSpawned. The visibility share is read from PlayerPrefs on wake and again whenever
 * UpdateNightStrength is called.
 */
using System;
using Solbevio.GameMechanics;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.UI
{
    /// <summary>
    /// Darkens the boards at night with an overlay. The player's night visibility setting (0 to
    /// 0.95) takes that share off the darkness.
    /// </summary>
    public class DayNightVisualManager : Singleton<DayNightVisualManager>
    {
        [SerializeField] private SpriteRenderer m_nightOverlay;
        /// <summary>
        /// Overlay colour at full night; its alpha is the strongest darkness.
        /// </summary>
        [SerializeField] private Color m_nightColor = new Color(0f, 0f, 0.2f, 0.5f);
        [SerializeField] private float m_transitionDuration = 2f;

        private float m_nightAmount;
        private float m_targetNightAmount;
        private float m_nightVisibility;

        protected override void OnAwake()
        {
            base.OnAwake();
            UpdateNightStrength();
        }

        protected override void CheckManagerSpawned(Type p_managerType, Singleton p_class)
        {
            base.CheckManagerSpawned(p_managerType, p_class);

            if (p_managerType == typeof(DayNightCycle))
            {
                DayNightCycle l_cycle = (DayNightCycle)p_class;
                l_cycle.OnDayNightCycleChanged += HandleDayNightCycleChanged;
                // Sets both values so the overlay jumps straight to the cycle's current state
                // instead of fading in from day.
                m_targetNightAmount = m_nightAmount = l_cycle.CurrentDayNightCycle == DayNightCycleState.Night ? 1f : 0f;
                ApplyOverlay();
            }
        }

        protected override void OnDestroy()
        {
            if (DayNightCycle.Instance != null)
            {
                DayNightCycle.Instance.OnDayNightCycleChanged -= HandleDayNightCycleChanged;
            }

            base.OnDestroy();
        }

        private void Update()
        {
            if (Mathf.Approximately(m_nightAmount, m_targetNightAmount))
            {
                return;
            }

            // The step is a share of the full 0-to-1 swing per second. With a 2 s duration at 60
            // frames per second, each frame moves about 0.0083, so a full change takes 2 s; a zero
            // duration snaps at once.
            m_nightAmount = m_transitionDuration > 0f
                ? Mathf.MoveTowards(m_nightAmount, m_targetNightAmount, Time.deltaTime / m_transitionDuration)
                : m_targetNightAmount;
            ApplyOverlay();
        }

        /// <summary>
        /// Reads the night visibility setting again and applies it.
        /// </summary>
        public void UpdateNightStrength()
        {
            m_nightVisibility = PlayerPrefs.GetFloat(PlayerPrefsKeys.NIGHT_VISIBILITY, 0f);
            ApplyOverlay();
        }

        private void HandleDayNightCycleChanged(DayNightCycleState p_state)
        {
            m_targetNightAmount = p_state == DayNightCycleState.Night ? 1f : 0f;
        }

        private void ApplyOverlay()
        {
            if (m_nightOverlay == null)
            {
                return;
            }

            Color l_color = m_nightColor;
            // Example: alpha 0.5, full night and visibility 0.4 give 0.5 × 1 × 0.6 = 0.3.
            l_color.a = m_nightColor.a * m_nightAmount * (1f - m_nightVisibility);
            m_nightOverlay.color = l_color;
        }
    }
}
