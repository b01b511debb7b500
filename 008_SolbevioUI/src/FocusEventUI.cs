/*
 * Shows a timed on-screen prompt and then waits for a special left click, or ends by itself. Show
 * sets and shows the screen text, plays the notification sound, makes the canvas group visible and
 * starts the delay coroutine. When the delay ends, the coroutine either shows the continue hint
 * and subscribes End to the special click, or calls End at once. End hides the group, unsubscribes
 * itself, disables special inputs, clears IsActive and raises onEnd.
 */
using System.Collections;
using FMODUnity;
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.InputSystem;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Solbevio.UI
{
    public class FocusEventUI : MonoBehaviour
    {
        [Header("Design")]
        [FormerlySerializedAs("_screenTextTime")]
        [SerializeField]
        protected float m_screenTextTime = 1;
        /// <summary>
        /// Seconds between Show and the moment input is accepted or End runs.
        /// </summary>
        [FormerlySerializedAs("_inputBlockTime")]
        [SerializeField]
        private float m_inputBlockTime = 1.5f;
        [FormerlySerializedAs("_clickToContinue")]
        [SerializeField]
        private bool m_clickToContinue = true;

        [Header("References"), FormerlySerializedAs("_screenText")]
        [SerializeField]
        protected LocalizedString m_screenText;
        
        [FormerlySerializedAs("_continueHintTMP")]
        [ShowIf("m_clickToContinue")]
        [SerializeField]
        protected TextMeshProUGUI m_continueHintTMP;

        [SerializeField, HideInInspector, ShowIf("m_clickToContinue")]
        public UnityEvent onEnd;

        [SerializeField]
        private EventReference m_notificationSound;

        protected CanvasGroup CanvasGroup => m_canvasGroup;
        [SerializeField]
        private CanvasGroup m_canvasGroup;
        
        public bool IsActive { get; protected set; }

        public void Show()
        {
            IsActive = true;
            // The hint stays hidden during the input block and appears only once a click can end
            // the prompt.
            m_continueHintTMP?.gameObject.SetActive(false);
            Singleton<ScreenText>.Instance.SetText(m_screenText);
            Singleton<ScreenText>.Instance.ShowForSeconds(m_screenTextTime, Vector2.zero);
            this.StartCoroutine(ActivateSpecialActionsWithDelay());
            Singleton<AudioManager>.Instance?.Play(m_notificationSound);
            CanvasGroup.alpha = 1;
        }

        public void Hide()
        {
            CanvasGroup.alpha = 0;
        }
        
        protected IEnumerator ActivateSpecialActionsWithDelay()
        {
            // WaitForSeconds runs on scaled time, so a paused time scale also holds back the click
            // listener.
            yield return new WaitForSeconds(m_inputBlockTime);

            if (m_clickToContinue)
            {
                m_continueHintTMP?.gameObject.SetActive(true);
                InputManager.EnableSpecialInputs();
                InputManager.ON_MOUSE_LEFT_CLICK_SPECIAL.AddListener(End);
            }
            else
            {
                End();
            }
        }

        public virtual void End()
        {
            Hide();
            // End unsubscribes itself, so later special clicks do not run it again.
            InputManager.ON_MOUSE_LEFT_CLICK_SPECIAL.RemoveListener(End);
            InputManager.DisableSpecialInputs();
            IsActive = false;
            onEnd?.Invoke();
        }
    }
}
