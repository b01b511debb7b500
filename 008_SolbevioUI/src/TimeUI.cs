/*
 * Drives the clock widget: a fill image tracks how much of the current day has passed, sun or moon
 * art follows the day/night cycle, and an icon shows pause, play or fast speed. Awake subscribes
 * to GameTime and DayNightCycle events, then applies the Day state and the current time scale.
 * Because Awake runs before OnEnable, m_timeFill is already chosen when the UpdateTime coroutine
 * starts reading it each frame. Show and Hide toggle the whole object, and the HideShow methods
 * toggle sub-panels.
 */
using UnityEngine;
using Solbevio.Utilities;
using Solbevio.GameMechanics;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using System;

namespace Solbevio.UI
{
    public class TimeUI : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private GameObject m_sunMoonParent;
        [SerializeField] private GameObject m_timeSpeedParent;
        [SerializeField] private TextMeshProUGUI m_currentDayTMP;
        [SerializeField] private GameObject m_pauseFrameGO;

        [Header("Day Night Cycle")]
        [SerializeField] private GameObject m_sun;
        [SerializeField] private GameObject m_moon;
        [SerializeField] private Image m_sunFill;
        [SerializeField] private Image m_moonFill;
        [SerializeField] private Color m_sunTimerColor;
        [SerializeField] private Color m_moonTimerColor;

        [Header("Time state")]
        [SerializeField] private Image m_timeStateImage;
        [SerializeField] private Sprite m_playSprite;
        [SerializeField] private Sprite m_pauseSprite;
        [SerializeField] private Sprite m_fastSprite;

        [Header("Animations")]
        [SerializeField] private UIAnimationBehaviour m_timeChangeAnimation;
        [SerializeField] private UIAnimationBehaviour m_dayNightChangeAnimation;

        /// <summary>
        /// The fill image UpdateTime writes to: the sun fill by day and the moon fill otherwise.
        /// </summary>
        private Image m_timeFill;
        private Coroutine m_updateTimeRoutine;

        private bool l_isPaused;
        private bool l_isInDefaultSpeed;
        private bool l_isSpedUp;

        private void Awake()
        {
            GameTime.Instance.onStartDay += Refresh;
            GameTime.Instance.onTimeScaleChange += ChangeTimeScaleTo;

            if (DayNightCycle.Instance != null)
            {
                DayNightCycle.Instance.OnDayNightCycleChanged += HandleDayNightCycleChanged;
            }
            // Applied even when no DayNightCycle exists, so m_timeFill is set before the coroutine
            // first reads it.
            HandleDayNightCycleChanged(DayNightCycleState.Day);

            ChangeTimeScaleTo(GameTime.TimeScale);
        }

        private void OnEnable() => m_updateTimeRoutine = StartCoroutine(UpdateTime());

        private void OnDisable()
        {
            if (m_updateTimeRoutine != null)
            {
                StopCoroutine(m_updateTimeRoutine);
                m_updateTimeRoutine = null;
            }
        }

        private void HandleDayNightCycleChanged(DayNightCycleState p_newCycleState)
        {
            // The fill target switches at once. The sun/moon swap and the timer tint happen inside
            // the callback given to the ENTRY animation, which then starts the LEAVE animation.
            m_timeFill = p_newCycleState.Equals(DayNightCycleState.Day) ? m_sunFill : m_moonFill;
            m_dayNightChangeAnimation.PlayAnimations(UIAnimationType.ENTRY, () => 
            { 
                if (p_newCycleState.Equals(DayNightCycleState.Day))
                {
                    m_sun.SetActive(true);
                    m_moon.SetActive(false);
                    m_timeStateImage.color = m_sunTimerColor;
                }
                else
                {
                    m_sun.SetActive(false);
                    m_moon.SetActive(true);
                    m_timeStateImage.color = m_moonTimerColor;
                }
                m_dayNightChangeAnimation.PlayAnimations(UIAnimationType.LEAVE, null);
            });
        }

        public void Refresh(bool p_loaded = false)
        {
            m_currentDayTMP.text = GameTime.Instance.CurrentDay.ToString();
            ChangeTimeScaleTo(GameTime.TimeScale);
        }

        private IEnumerator UpdateTime()
        {
            while (true)
            {
                // Fraction of the current day elapsed, written every frame while the object is
                // enabled.
                m_timeFill.fillAmount = GameTime.Instance.ElapsedSecondsInDay / GameTime.Instance.SecondsInDay;
                yield return null;
            }
        }

        public void ChangeTimeScaleTo(float p_timeScale, bool p_updatePreparationUI = true)
        {
            // For 0 only the paused flag holds, and for 1 only the default-speed flag. Every other
            // value, such as 2, is shown with the fast sprite.
            l_isPaused = p_timeScale == 0;
            l_isInDefaultSpeed = p_timeScale == 1;
            l_isSpedUp = p_timeScale > 1;

            m_pauseFrameGO.SetActive(l_isPaused);

            if (l_isPaused)
            {
                m_timeStateImage.sprite = m_pauseSprite;
            }
            else
            {
                m_timeStateImage.sprite = l_isInDefaultSpeed ? m_playSprite : m_fastSprite;
            }

            if(p_updatePreparationUI && l_isPaused && UIManager.Instance != null)
            {
                // The preparation UI is set to its Pause layout when time is paused and
                // p_updatePreparationUI is set.
                UIManager.Instance.PreparationUI.SetupPreparationUI(PreparationUIType.Pause);
            }
            // The ENTRY animation plays on every call, including the calls from Awake and Refresh.
            m_timeChangeAnimation.PlayAnimations(UIAnimationType.ENTRY, null);
        }

        public void Show()
        {
            this.gameObject.SetActive(true);
            // Puts the day/night animation at its ENTRY initial state and the speed animation at
            // its LEAVE initial state.
            m_dayNightChangeAnimation.SetAnimationsToInitial(UIAnimationType.ENTRY);
            m_timeChangeAnimation.SetAnimationsToInitial(UIAnimationType.LEAVE);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Uses activeInHierarchy, so a panel that is inactive only because an ancestor is inactive
        /// counts as hidden and gets switched on.
        /// </summary>
        public void HideShowSun() => m_sunMoonParent.SetActive(!m_sunMoonParent.activeInHierarchy);

        public void HideShowTimeSpeed() => m_timeSpeedParent.SetActive(!m_timeSpeedParent.activeInHierarchy);
    }
}
