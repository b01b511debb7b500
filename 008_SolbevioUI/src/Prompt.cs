/*
 * Singleton yes/no dialog: callers set its text, answer labels, callbacks and optional cost, then
 * call Show, which force-pauses game time and plays the appear animation. Confirm and Cancel only
 * invoke the stored callbacks, so those callbacks must call Hide themselves. Hide resets the
 * prompt only after its leave animation completes, so Showing and PROMPT_ENABLED stay true until
 * then.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Solbevio.GameMechanics;
using Solbevio.Utilities;
using Solbevio.InputSystem;
using TMPro;

namespace Solbevio.UI
{
    public class Prompt : Singleton<Prompt>
    {
        #region FIELDS
        #region SERIALIZABLE

        [Header("References")]
        [FormerlySerializedAs("_confirmButton")] [SerializeField]
        private Button m_confirmButton;
        public Button ConfirmButton => m_confirmButton;
        [SerializeField]
        private CanvasGroup m_confirmBTNCanvasGroup;
        [FormerlySerializedAs("_confirmButton")] [SerializeField]
        private Button m_cancelButton;
        [SerializeField]
        private CanvasGroup m_cancelBTNCanvasGroup;
        [FormerlySerializedAs("_textTMP")] [SerializeField]
        private TextMeshProUGUI m_textTMP;
        [FormerlySerializedAs("_confirmButtonTMP")] [SerializeField]
        private TextMeshProUGUI m_confirmButtonTMP;
        [FormerlySerializedAs("_cancelButtonTMP")] [SerializeField]
        private TextMeshProUGUI m_cancelButtonTMP;
        [FormerlySerializedAs("_confirmCostGroup")] [SerializeField]
        private GameObject m_confirmCostGroup;
        [FormerlySerializedAs("_confirmCostIcon")] [SerializeField]
        private Image m_confirmCostIcon;
        [FormerlySerializedAs("_confirmCostTMP")] [SerializeField]
        private TextMeshProUGUI m_confirmCostTMP;
        [FormerlySerializedAs("_canvasGroup")]
        [SerializeField]
        private CanvasGroup m_canvasGroup;

        [Header("Animations")]

        [SerializeField]
        private UIAnimationBehaviour m_appearAnim;

        [Header("Localized strings")]

        [FormerlySerializedAs("m_newYes")] [SerializeField]
        private Adaptors.LocalizedString m_yes;

        [FormerlySerializedAs("m_newNo")] [SerializeField]
        private Adaptors.LocalizedString m_no;

        [FormerlySerializedAs("m_newConfirm")] [SerializeField]
        private Adaptors.LocalizedString m_confirm;

        [FormerlySerializedAs("m_newCancel")] [SerializeField]
        private Adaptors.LocalizedString m_cancel;

        [Header("Configs")]

        [SerializeField]
        private bool m_hideOnAwake = true;

        #endregion

        public bool Showing { get; private set; }

        public Action onConfirm;
        public Action onCancel;

        #endregion

        #region METHODS

        #region BUILT-IN CALLBACK

        protected override void OnAwake()
        {
            base.OnAwake();
            // With m_hideOnAwake set, the prompt starts hidden through Hide(true).
            if (m_hideOnAwake)
            {
                Hide(true);
            }
        }

        #endregion

        #region GENERAL

        public void Show()
        {
            IsPauseEnabled.PROMPT_ENABLED = true;
            Showing = true;

            GameTime.ForcePause(true);

            m_appearAnim.PlayEnteryAnimations();

            // In gamepad mode the confirm button takes focus so the prompt can be answered without
            // a pointer.
            if (InputManager.InGamepadMode)
            {
                m_confirmButton.Select();
            }

            // The null-conditional calls skip the notification when there is no UIManager or no
            // listener.
            UIManager.Instance?.OnOpenAnyUI?.Invoke();
        }

        public void Hide(bool p_resumeGameAfter = true)
        {
            // Returns when the appear animation already reports LEAVE, so repeated calls neither
            // start another leave nor queue the reset twice.
            if (m_appearAnim.m_currentState == UIAnimationType.LEAVE)
            {
                return;
            }

            // All reset work waits for the leave animation to finish. Pass p_resumeGameAfter false
            // when another paused screen stays open; otherwise GameTime.Resume runs here.
            m_appearAnim.PlayAnimations(UIAnimationType.LEAVE, delegate
            {
                IsPauseEnabled.PROMPT_ENABLED = false;
                SetConfirmButtonActive(true);
                RemoveConfirmCost();
                Showing = false;

                if (p_resumeGameAfter)
                {
                    GameTime.Resume();
                }

                // The closed-UI check and the navigation refresh run last, after Showing is false,
                // and are skipped for any manager that does not exist.
                UIManager.Instance?.CheckIfEveryUIClosed();
                GameUINavigationManager.Instance?.RefreshNavigation();
                MenuNavigationManager.Instance?.RefreshNavigation();
            });
        }

        public void SetText(string p_question)
        {
            m_textTMP.text = p_question;
        }

        public void SetTexts(string p_question, string p_confirmText, string p_cancelText)
        {
            m_textTMP.text = p_question;
            m_confirmButtonTMP.text = p_confirmText;
            m_cancelButtonTMP.text = p_cancelText;
        }

        public void SetAnswerTextsToYesNo()
        {
            m_confirmButtonTMP.text = m_yes;
            m_cancelButtonTMP.text = m_no;
        }

        public void SetAnswerTextsToConfirmCancel()
        {
            m_confirmButtonTMP.text = m_confirm;
            m_cancelButtonTMP.text = m_cancel;
        }

        public void SetCallbacks(Action p_confirm, Action p_cancel)
        {
            // Assigning null before adding replaces earlier handlers instead of piling them up. A
            // null argument leaves the action empty, and Confirm or Cancel then does nothing.
            onConfirm = null;
            onConfirm += p_confirm;

            onCancel = null;
            onCancel += p_cancel;
        }

        /// <summary>
        /// Sets the confirm button enabled and its graphic raycast target state.
        /// </summary>
        public void SetConfirmButtonActive(bool p_active)
        {
            // When inactive, the button shows at half alpha, stops blocking raycasts and is not
            // interactable.
            m_confirmBTNCanvasGroup.alpha = p_active ? 1 : 0.5f;
            m_confirmBTNCanvasGroup.blocksRaycasts = p_active;
            m_confirmButton.interactable = p_active;
        }

        public void SetCancelButtonActive(bool p_active)
        {
            // Same scheme as the confirm button.
            m_cancelBTNCanvasGroup.alpha = p_active ? 1 : 0.5f;
            m_cancelBTNCanvasGroup.blocksRaycasts = p_active;
            m_cancelButton.interactable = p_active;
        }

        public void SetConfirmCost(Sprite p_icon, int p_cost)
        {
            m_confirmCostIcon.sprite = p_icon;
            // The cost is shown with a leading minus, so 3 becomes "-3". It stays visible until
            // Hide's completion removes it.
            m_confirmCostTMP.text = $"-{p_cost}";
            m_confirmCostGroup.SetActive(true);
        }

        private void RemoveConfirmCost()
        {
            m_confirmCostGroup.SetActive(false);
        }

        /// <summary>
        /// Runs the stored confirm callback, if any, without hiding the prompt.
        /// </summary>
        public void Confirm()
        {
            onConfirm?.Invoke();
        }

        public void Cancel()
        {
            onCancel?.Invoke();
        }

        #endregion

        #endregion
    }
}
