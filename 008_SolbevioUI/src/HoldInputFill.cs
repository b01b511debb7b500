/*
 * Drives an Image's fillAmount while a chosen input is held. The press event starts a coroutine
 * that fills toward 1 and raises OnFillComplete, and the release event starts one that drains
 * toward 0. Subscriptions to the InputManager press/release pair and to the control-scheme event
 * are added in OnEnable and removed in OnDisable. Only one coroutine runs at a time, tracked in
 * m_fillCoroutine, and each new one resumes from the current fillAmount. Input is ignored unless
 * the gamepad or keyboard-mouse flag enables the current input mode.
 */
using NaughtyAttributes;
using Solbevio.InputSystem;
using Solbevio.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class HoldInputFill : MonoBehaviour
    {
        /// <summary>
        /// Selects which InputManager press/release event pair GetEvents maps to; UIReturn has no
        /// case of its own and is served by the default branch.
        /// </summary>
        public enum HoldInputSource
        {
            UIReturn,
            UIClick,
            MouseLeftClick,
            MouseMiddleClick,
            MouseRightClick,
            MouseLeftClickSpecial,
            PickUpAll,
            SkipDialog,
            TimeAccelerate,
            UISubimit,
            SellCard,
            Explore,
            UIMiddleClick
        }

        [SerializeField]
        private HoldInputSource m_inputSource;

        [SerializeField]
        private Image m_fillImage;

        /// <summary>
        /// Seconds for a full 0-to-1 fill; a partial fill takes only the remaining fraction of this
        /// time.
        /// </summary>
        [SerializeField]
        private float m_fillDuration = 1f;

        /// <summary>
        /// Seconds to drain from full to empty; it is scaled the same way by the current fill.
        /// </summary>
        [SerializeField]
        private float m_emptyDuration = 0.3f;

        /// <summary>
        /// Wait before filling starts, applied on every press, including a re-press during
        /// draining.
        /// </summary>
        [SerializeField]
        private float m_startDelay = 0f;

        /// <summary>
        /// When true, the image snaps back to 0 right after OnFillComplete has been raised.
        /// </summary>
        [SerializeField]
        private bool m_resetOnComplete = false;

        [SerializeField]
        private bool m_activeOnGamepad = true;

        [SerializeField]
        private bool m_activeOnKeyboardMouse = false;

        public UnityEvent OnFillComplete;

        /// <summary>
        /// Handle of the single running fill or drain coroutine; null when none is running.
        /// </summary>
        private Coroutine m_fillCoroutine;

        private void OnEnable()
        {
            Subscribe(m_inputSource, HandleOnPress, HandleOnRelease);
            InputManager.ON_CHANGE_CONTROL_SCHEME.AddListener(HandleOnChangeControlScheme);
            // Each enable starts from an empty image with no leftover coroutine.
            ClearFill();
        }

        private void OnDisable()
        {
            Unsubscribe(m_inputSource, HandleOnPress, HandleOnRelease);
            InputManager.ON_CHANGE_CONTROL_SCHEME.RemoveListener(HandleOnChangeControlScheme);
            ClearFill();
        }

        /// <summary>
        /// Subscribe and Unsubscribe must receive the same source and delegates, since
        /// RemoveListener detaches only what AddListener attached; both resolve the pair through
        /// GetEvents.
        /// </summary>
        private static void Subscribe(HoldInputSource p_source, UnityAction p_press, UnityAction p_release)
        {
            GetEvents(p_source, out UnityEvent l_pressEvent, out UnityEvent l_releaseEvent);
            l_pressEvent.AddListener(p_press);
            l_releaseEvent.AddListener(p_release);
        }

        private static void Unsubscribe(HoldInputSource p_source, UnityAction p_press, UnityAction p_release)
        {
            GetEvents(p_source, out UnityEvent l_pressEvent, out UnityEvent l_releaseEvent);
            l_pressEvent.RemoveListener(p_press);
            l_releaseEvent.RemoveListener(p_release);
        }

        private static void GetEvents(HoldInputSource p_source, out UnityEvent p_press, out UnityEvent p_release)
        {
            switch (p_source)
            {
                case HoldInputSource.UIClick:
                    p_press = InputManager.ON_UI_CLICK_DOWN;
                    p_release = InputManager.ON_UI_CLICK_UP;
                    break;
                case HoldInputSource.MouseLeftClick:
                    p_press = InputManager.ON_MOUSE_LEFT_CLICK;
                    p_release = InputManager.ON_MOUSE_LEFT_RELEASE;
                    break;
                case HoldInputSource.MouseMiddleClick:
                    p_press = InputManager.ON_MOUSE_MIDDLE_CLICK;
                    p_release = InputManager.ON_MOUSE_MIDDLE_RELEASE;
                    break;
                case HoldInputSource.MouseRightClick:
                    p_press = InputManager.ON_MOUSE_RIGHT_CLICK;
                    p_release = InputManager.ON_MOUSE_RIGHT_RELEASE;
                    break;
                case HoldInputSource.MouseLeftClickSpecial:
                    p_press = InputManager.ON_MOUSE_LEFT_CLICK_SPECIAL;
                    p_release = InputManager.ON_MOUSE_LEFT_RELEASE_SPECIAL;
                    break;
                case HoldInputSource.PickUpAll:
                    p_press = InputManager.ON_PICKUP_ALL_INPUT;
                    p_release = InputManager.ON_PICKUP_ALL_RELEASED_INPUT;
                    break;
                case HoldInputSource.SkipDialog:
                    p_press = InputManager.ON_SKIP_DIALOG_SPECIAL_STARTED;
                    p_release = InputManager.ON_SKIP_DIALOG_SPECIAL_RELEASED;
                    break;
                case HoldInputSource.TimeAccelerate:
                    p_press = InputManager.ON_TIME_ACCELERATED_STARTED;
                    p_release = InputManager.ON_TIME_ACCELERATED_RELEASED;
                    break;
                case HoldInputSource.UISubimit:
                    p_press = InputManager.ON_UI_SUBIMIT;
                    p_release = InputManager.ON_UI_SUBIMIT_RELEASE;
                    break;
                case HoldInputSource.SellCard:
                    p_press = InputManager.ON_SELL_SHORTCUT;
                    p_release = InputManager.ON_SELL_SHORTCUT_RELEASE;
                    break;
                case HoldInputSource.Explore:
                    p_press = InputManager.ON_EXPLORE;
                    p_release = InputManager.ON_EXPLORE_RELEASE;
                    break;
                case HoldInputSource.UIMiddleClick:
                    p_press = InputManager.ON_UI_MIDDLE_CLICK;
                    p_release = InputManager.ON_UI_MIDDLE_RELEASE;
                    break;
                // Any value without its own case, UIReturn included, falls back to the UI return
                // pair.
                default:
                    p_press = InputManager.ON_UI_RETURN;
                    p_release = InputManager.ON_UI_RETURN_RELEASED;
                    break;
            }
        }

        /// <summary>
        /// Switching to a scheme this component is disabled for wipes any progress, since press and
        /// release events are ignored in that scheme and could not drain it.
        /// </summary>
        private void HandleOnChangeControlScheme(InputModeGlobal.InputMode p_mode)
        {
            if (!IsActiveForMode(p_mode))
            {
                ClearFill();
            }
        }

        private void HandleOnPress()
        {
            if (!IsActiveForMode(InputModeGlobal.CURRENT_INPUT_MODE))
            {
                return;
            }

            // Interromper coroutines em andamento
            if (m_fillCoroutine != null)
            {
                StopCoroutine(m_fillCoroutine);
            }

            // A new fill starts from whatever fillAmount the interrupted drain left, so a quick
            // re-press picks up from the image's current level.
            m_fillCoroutine = StartCoroutine(FillCoroutine());
        }

        private void HandleOnRelease()
        {
            if (!IsActiveForMode(InputModeGlobal.CURRENT_INPUT_MODE))
            {
                return;
            }

            // Interromper coroutines em andamento
            if (m_fillCoroutine != null)
            {
                StopCoroutine(m_fillCoroutine);
            }

            // Draining likewise starts from the current level, so releasing mid-fill empties only
            // what has been filled.
            m_fillCoroutine = StartCoroutine(EmptyCoroutine());
        }

        /// <summary>
        /// Unknown modes count as inactive; with the default flags, only gamepad input drives the
        /// fill.
        /// </summary>
        private bool IsActiveForMode(InputModeGlobal.InputMode p_mode)
        {
            return p_mode switch
            {
                InputModeGlobal.InputMode.GAMEPAD => m_activeOnGamepad,
                InputModeGlobal.InputMode.KEYBOARD_MOUSE => m_activeOnKeyboardMouse,
                _ => false,
            };
        }

        private void ClearFill()
        {
            // Stops any running fill or drain, then zeroes the image if one is assigned.
            if (m_fillCoroutine != null)
            {
                StopCoroutine(m_fillCoroutine);
            }

            m_fillCoroutine = null;

            if (m_fillImage != null)
            {
                m_fillImage.fillAmount = 0f;
            }
        }

        private IEnumerator FillCoroutine()
        {
            if (m_startDelay > 0)
            {
                yield return new WaitForSeconds(m_startDelay);
            }

            float l_startFill = m_fillImage.fillAmount; // Pega o valor atual
            float l_remainingFill = 1f - l_startFill;   // Falta preencher
            // Time scales with what is left: from a fill of 0.4 with m_fillDuration 1,
            // l_remainingFill is 0.6 and the fill lasts 0.6 seconds, the same rate as a fill from
            // empty.
            float l_duration = l_remainingFill * m_fillDuration; // Ajusta tempo

            // Already full, or a zero fill duration: completion fires at once without animating.
            if (l_duration <= 0)
            {
                OnFillComplete?.Invoke();
                yield break;
            }

            float l_elapsed = 0f;
            while (l_elapsed < l_duration)
            {
                l_elapsed += Time.deltaTime;
                float l_t = Mathf.Clamp01(l_elapsed / l_duration);
                float l_fillAmount = Mathf.Lerp(l_startFill, 1f, l_t);
                m_fillImage.fillAmount = l_fillAmount;
                yield return null;
            }

            // Snapped to exactly 1 because the loop exits on elapsed time, not on the fill value;
            // the handle is cleared before the event, so listeners see no running coroutine.
            m_fillImage.fillAmount = 1f;
            m_fillCoroutine = null;
            OnFillComplete?.Invoke();

            // The reset comes after the event, so listeners still see a full image.
            if (m_resetOnComplete)
            {
                m_fillImage.fillAmount = 0f;
            }
        }

        private IEnumerator EmptyCoroutine()
        {
            float l_startFill = m_fillImage.fillAmount; // Pega o valor atual
            // Drain time is proportional to the current fill: at 0.5 with m_emptyDuration 0.3, the
            // drain lasts 0.15 seconds.
            float l_duration = l_startFill * m_emptyDuration; // Ajusta tempo

            // There is nothing to drain when the image is already empty.
            if (l_duration <= 0)
            {
                yield break;
            }

            float l_elapsed = 0f;
            while (l_elapsed < l_duration)
            {
                l_elapsed += Time.deltaTime;
                float l_t = Mathf.Clamp01(l_elapsed / l_duration);
                float l_fillAmount = Mathf.Lerp(l_startFill, 0f, l_t);
                m_fillImage.fillAmount = l_fillAmount;
                yield return null;
            }

            m_fillImage.fillAmount = 0f;
            m_fillCoroutine = null;
        }

        /// <summary>
        /// Inspector buttons that run the press and release handlers, which still apply the
        /// input-mode check.
        /// </summary>
        [Button]
        private void DebugStartFill()
        {
            HandleOnPress();
        }

        [Button]
        private void DebugReleaseFill()
        {
            HandleOnRelease();
        }
    }
}
