/*
 * Shows a tutorial dialog or pop-up window and steps the player through each entry of a
 * DialogConfig one at a time. StartDialog resets the window, makes its canvas groups visible and
 * interactive, and starts the RunDialog coroutine. For each entry, RunDialog sets the text, blocks
 * and highlights through the public events, then waits for a click that OnContinueInput turns into
 * m_canContinue. Skip sets m_skip, which the coroutine polls to hurry through the remaining
 * entries. At the end the window animates out, hides its canvas groups, clears IsActive and the
 * global IsInDialog.IN_DIALOG flag, and raises OnEndDialog.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FMODUnity;
using LZTween;
using NaughtyAttributes;
using Solbevio.Audio;
using System;
using I2.Loc;
using UnityEngine.Assertions;
using Solbevio.InputSystem;
using Solbevio.SO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using Solbevio.Utilities;

namespace Solbevio.UI
{
    /// <summary>
    /// One component serves both window styles chosen by m_type: DIALOG drives a speaking character
    /// image and name, and POP_UP moves m_contentPanel to a preset position.
    /// </summary>
    public class DialogUI : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private CanvasGroup m_canvasGroup;
        [SerializeField] private CanvasGroup m_bgCanvasGroup;
        [SerializeField, ShowIf("m_type", TutorialWindowType.DIALOG)] private Localize m_nameLocalize;
        [SerializeField] private TextMeshProUGUI m_dialogTMP;
        [SerializeField] private TextMeshProUGUI m_gamepadInputsText;
        [SerializeField] private InputActionReference[] m_gamepadInputsActions;
        [SerializeField] private LocalizedString m_gamepadInputsDescription;
        [SerializeField] private UIAnimationBehaviour m_appearDisappearAnim;
        [SerializeField] private UIAnimationBehaviour m_nextDialogAnim;
        [SerializeField, ShowIf("m_type", TutorialWindowType.DIALOG)] private Image m_image;
        [SerializeField, ShowIf("m_type", TutorialWindowType.POP_UP)] private RectTransform m_contentPanel;
        /// <summary>
        /// Searched in order by GetPosition, so the first entry with a matching positionID wins.
        /// </summary>
        [SerializeField, ShowIf("m_type", TutorialWindowType.POP_UP)] private List<InstructionPosition> m_instructionPositions;

        [SerializeField] private Button m_skipButton;
        [SerializeField] private UIAnimationBehaviour m_skipButtonAnimation;
        [SerializeField] private ReverseMaskUI m_reverseMask;
        public ReverseMaskUI ReverseMask => m_reverseMask;

        [SerializeField] private EventReference m_appearSound;
        [SerializeField] private EventReference m_disappearSound;
        [SerializeField] private EventReference m_nextSound;

        [Header("Dialogue Anim")]
        [SerializeField, ShowIf("m_type", TutorialWindowType.DIALOG)] private float m_charDialogueAnimDuration;
        /// <summary>
        /// Used as a per-second Lerp factor to ease the character animation timer to rest once the
        /// typewriter stops writing.
        /// </summary>
        [SerializeField, ShowIf("m_type", TutorialWindowType.DIALOG)] private float m_charDialogueAnimFinishSlowDown = 0.25f;
        [SerializeField, ShowIf("m_type", TutorialWindowType.DIALOG)] private AnimationCurve m_charDialogueAnimSizeXCurve;
        [SerializeField, ShowIf("m_type", TutorialWindowType.DIALOG)] private AnimationCurve m_charDialogueAnimSizeYCurve;
        [SerializeField, ShowIf("m_type", TutorialWindowType.DIALOG)] private float m_charDialogueAnimRotation;
        [SerializeField, ShowIf("m_type", TutorialWindowType.DIALOG)] private AnimationCurve m_charDialogueAnimRotationCurve;
        /// <summary>
        /// Captured in OnEnable and restored by StartDialog, so the bobbing animation always scales
        /// relative to this value.
        /// </summary>
        private Vector3 m_charImageScaleDefault;
        /// <summary>
        /// Set by Skip and polled by RunDialog; it is cleared at the start of each dialog and again
        /// after the last entry.
        /// </summary>
        private bool m_skip;

        [SerializeField] private Utilities.UITypewriterEffect m_typewriteAnim;

        [Header("Audio")]
        [SerializeField] bool m_is3DAudio;
        [SerializeField] bool m_isCanvasOverlay;
        [SerializeField] RectTransform m_3dSoundOrigin;
        Vector3 l_soundPos;
        /// <summary>
        /// On an overlay canvas the rect position is in screen space, so it is converted through
        /// Camera.main; otherwise only z is flattened to 0.
        /// </summary>
        protected Vector3 SoundPos
        {
            get
            {
                l_soundPos = m_3dSoundOrigin == null ? transform.position : m_3dSoundOrigin.position;
                if (m_isCanvasOverlay)
                {
                    l_soundPos = Camera.main.ScreenToWorldPoint(l_soundPos);
                }
                else
                {
                    l_soundPos.z = 0f;
                }
                return l_soundPos;
            }
        }

        public bool IsActive { get; private set; } = false;
        
        [Header("Settings")]
        [SerializeField] private TutorialWindowType m_type;
        /// <summary>
        /// Set true only by OnContinueInput and reset before each entry, so one click advances at
        /// most one step.
        /// </summary>
        bool m_canContinue;

        /// <summary>
        /// The default image scale is read again on every enable, so it takes whatever scale the
        /// image has at that moment.
        /// </summary>
        private void OnEnable()
        {
            InputManager.ON_SKIP_DIALOG_SPECIAL.AddListener(Skip);
            m_skipButton.onClick.AddListener(Skip);

            if (m_type == TutorialWindowType.DIALOG)
            {
                m_charImageScaleDefault = m_image.rectTransform.localScale;
            }
        }
        private void OnDisable()
        {
            InputManager.ON_SKIP_DIALOG_SPECIAL.RemoveListener(Skip);
            m_skipButton.onClick.RemoveListener(Skip);
        }

        /// <summary>
        /// The Button attribute lets Skip be triggered from the inspector as well as by input and
        /// the skip button. Calls outside a dialog are ignored.
        /// </summary>
        [Button]
        void Skip()
        {
            if (!IsInDialog.IN_DIALOG)
                return;

            m_skip = true;
        }

        /// <summary>
        /// Without an animation component the button is just toggled active. With one, a LEAVE or
        /// ENTRY animation is played only if it is not already the current state, so repeated calls
        /// do not restart it.
        /// </summary>
        void SetSkipButtonHidden(bool p_hide)
        {
            m_skipButton.interactable = !p_hide;
            if (m_skipButtonAnimation == null)
            {   
                m_skipButton.gameObject.SetActive(!p_hide);
                return;
            }

            if (p_hide && m_skipButtonAnimation.m_currentState != UIAnimationType.LEAVE)
            {
                m_skipButtonAnimation.PlayAnimations(UIAnimationType.LEAVE);
            }
            else if (!p_hide && m_skipButtonAnimation.m_currentState != UIAnimationType.ENTRY)
            {
                m_skipButtonAnimation.PlayAnimations(UIAnimationType.ENTRY);
            }
        }

        /// <summary>
        /// An empty dialog list returns before any state changes. p_param is only used as a
        /// string.Format argument for entries that request it.
        /// </summary>
        public void StartDialog(DialogConfig p_dialogConfig, TutorialInstructionPosition p_position = TutorialInstructionPosition.CENTER, int p_param = int.MinValue)
        {
            if (p_dialogConfig.Dialogs.Count == 0)
                return;
                
            m_skip = false;

            if(m_image)
            {
                m_image.rectTransform.localScale = m_charImageScaleDefault;
                m_image.rectTransform.rotation = Quaternion.identity;
            }

            m_canvasGroup.alpha = 1;
            m_canvasGroup.interactable = true;
            m_canvasGroup.blocksRaycasts = true;
            m_bgCanvasGroup.blocksRaycasts = true;
            StartCoroutine(RunDialog(p_dialogConfig, p_position, p_param));
        }
        /// <summary>
        /// Same setup as the other overload, except that the reverse mask is first sized to
        /// p_cardBounds so the highlighted card area is cut out.
        /// </summary>
        public void StartDialog(DialogConfig p_dialogConfig, Bounds p_cardBounds, TutorialInstructionPosition p_position = TutorialInstructionPosition.CENTER, int p_param = int.MinValue)
        {
            if (p_dialogConfig.Dialogs.Count == 0)
                return;
                
            ReverseMask.SetImageSize(p_cardBounds);

            m_skip = false;

            if(m_image)
            {
                m_image.rectTransform.localScale = m_charImageScaleDefault;
                m_image.rectTransform.rotation = Quaternion.identity;
            }

            m_canvasGroup.alpha = 1;
            m_canvasGroup.interactable = true;
            m_canvasGroup.blocksRaycasts = true;
            m_bgCanvasGroup.blocksRaycasts = true;
            StartCoroutine(RunDialog(p_dialogConfig, p_position, p_param));
        }

        /// <summary>
        /// Falls back to Vector2.zero when no preset matches p_position.
        /// </summary>
        Vector2 GetPosition(TutorialInstructionPosition p_position)
        {
            for (int i = 0; i < m_instructionPositions.Count; i++)
            {
                if (m_instructionPositions[i].positionID == p_position)
                    return m_instructionPositions[i].position;
            }
            return Vector2.zero;
        }

        void SetPosition(TutorialInstructionPosition p_position)
        {
            if (m_type != TutorialWindowType.POP_UP) return;
            m_contentPanel.localPosition = GetPosition(p_position);
        }

        /// <summary>
        /// SetNativeSize resizes the image to each sprite's own pixel size, because speakers can
        /// change between entries.
        /// </summary>
        void SetCharacter(DialogConfig p_dialogConfig, int p_id)
        {
            if (m_type != TutorialWindowType.DIALOG) return;
            m_nameLocalize.SetTerm(p_dialogConfig.Character.NewCardName.mTerm);
            m_image.sprite = p_dialogConfig.GetCharacterPerDialog(p_id);
            m_image.SetNativeSize();
        }

        public System.Action OnStartDialog;

        public System.Action<BlockElements> OnSetBlock;
        public System.Action<TutorialWindowType, HighlightType, CardDataConfig, CardTag> OnSetHighlight;
        public System.Action<TutorialWindowType, HighlightType, CardDataConfig, CardTag> OnTryUndoHighlight;

        public System.Action OnEndDialog;
        /// <summary>
        /// Static, so every listener is told to drop a held draggable whichever DialogUI raises it.
        /// </summary>
        public static System.Action OnTryReleaseDraggable;

        Vector3 l_tempCharScale;

        /// <summary>
        /// These fields keep their values across coroutine frames. l_time drives the character
        /// animation within an entry, and l_randSpeed varies its pace.
        /// </summary>
        string l_currentDialog;
        float l_time;
        float l_randSpeed;
        IEnumerator RunDialog(DialogConfig p_dialogConfig, TutorialInstructionPosition p_position, int p_param)
        {
            float l_curveTime;
            float l_currTimeSnapshot = 0;
            float l_snapshotDuration;

            bool l_hasChanged = false;

            // Only reset once per dialog, so the character animation phase carries over from one
            // entry to the next.
            l_time = 0;

            while (UIManager.Instance.InspectCardUI.IsActive) yield return null;
            
            // Set after the wait for card inspection, so IsActive stays false while the dialog is
            // queued behind an inspection.
            IsActive = true;
            // The initial transforms are reset before the ENTRY animation so it always plays from
            // its starting pose.
            m_appearDisappearAnim.SetInitialTransforms();

            IsInDialog.IN_DIALOG = true;
            
            OnStartDialog?.Invoke();
            if (m_type == TutorialWindowType.DIALOG)
            {
                // The first speaker is set before the window appears, so the entry animation
                // already shows the right character.
                SetCharacter(p_dialogConfig, 0);
            }
            else if (m_type == TutorialWindowType.POP_UP)
            {
                SetPosition(p_position);
            }

            AudioManager.Instance.Play(m_appearSound);

            SetSkipButtonHidden(false);
            yield return m_appearDisappearAnim.PlayAnimations(UIAnimationType.ENTRY, () => { });

            for (int i = 0; i < p_dialogConfig.Dialogs.Count; i++)
            {
                if (m_type == TutorialWindowType.DIALOG)
                {
                    SetCharacter(p_dialogConfig, i);
                }

                // A dragged card is released and any open inspection is closed at each entry, so
                // neither stays active under the dialog.
                if (HeldDraggableGlobal.HELD_DRAGGABLE)
                    OnTryReleaseDraggable?.Invoke();
                    
                if (UIManager.Instance.InspectCardUI.IsActive)
                    UIManager.Instance.InspectCardUI.FinishCardInspect(false);

                m_canContinue = false;
                SetSkipButtonHidden(p_dialogConfig.Dialogs[i].hideSkipButton);
                // The gamepad text is used only when the entry has one and
                // Tutorial.GAMEPAD_TUTORIAL is set. The chosen text is then rewritten in place by
                // the input sprite matcher.
                l_currentDialog = p_dialogConfig.Dialogs[i].hasGamepadTutorial && Tutorial.GAMEPAD_TUTORIAL ? p_dialogConfig.Dialogs[i].dialogGamepad : p_dialogConfig.Dialogs[i].dialog;
                Singleton<InputSpriteMatcher>.Instance.GetInputSpriteMatcherConfig.CheckAndSetupTextWithInputs(p_dialogConfig.Dialogs[i].hasSpecificButton, ref l_currentDialog);

                // For example, an entry text with a {0} placeholder and p_param 3 becomes 3 in
                // that spot. Without an explicit argument it would show int.MinValue.
                if (p_dialogConfig.Dialogs[i].hasParam && p_dialogConfig.Dialogs[i].showSolbeviosCapturedParam)
                    l_currentDialog = string.Format(l_currentDialog, p_param);

                m_dialogTMP.text = l_currentDialog;


                if (p_dialogConfig.Dialogs[i].hasBlocks)
                {
                    OnSetBlock?.Invoke(p_dialogConfig.Dialogs[i].blocks);
                }                

                // In gamepad mode a gamepad-specific highlight takes precedence. An entry with no
                // highlight, or a skipped entry, sends NONE so a previous highlight is cleared.
                if (!m_skip)
                {
                    if (InputModeGlobal.CURRENT_INPUT_MODE == InputModeGlobal.InputMode.GAMEPAD && p_dialogConfig.Dialogs[i].hasHighlightGamepad)
                    {
                        OnSetHighlight?.Invoke(m_type, p_dialogConfig.Dialogs[i].highlightGamepad, p_dialogConfig.Dialogs[i].highlightCard, p_dialogConfig.Dialogs[i].highlightCardTag);
                    }
                    else if (p_dialogConfig.Dialogs[i].hasHighlight)
                    {
                        OnSetHighlight?.Invoke(m_type, p_dialogConfig.Dialogs[i].highlight, p_dialogConfig.Dialogs[i].highlightCard, p_dialogConfig.Dialogs[i].highlightCardTag);
                    }
                    else
                    {
                        OnSetHighlight?.Invoke(m_type, HighlightType.NONE, null, CardTag.None);
                    }
                }
                else
                {
                    OnSetHighlight?.Invoke(m_type, HighlightType.NONE, null, CardTag.None);
                }

                // Waits for the highlight animation, but a skip breaks out at once.
                while (Tutorial.ANIMATING_HIGHLIGHT && !m_skip) 
                    yield return null;

                // While skipping, each remaining entry still updates its character, text and
                // blocks, but it never waits for input.
                if (m_skip)
                    continue;

                // OnContinueInput unregisters itself on the first accepted click, so each
                // registration yields one continue.
                InputManager.EnableSpecialInputs();
                InputManager.ON_MOUSE_LEFT_CLICK_SPECIAL.AddListener(OnContinueInput);

                l_snapshotDuration = 0.3f;
                l_currTimeSnapshot = 0f;
                // The speed factor lies between 0.95 and 1.05, so the character's bobbing pace
                // varies slightly between entries.
                l_randSpeed = UnityEngine.Random.Range(0.95f, 1.05f);

                l_hasChanged = false;  

                while ((!m_canContinue && !m_skip))
                {
                    if (UIManager.Instance.InspectCardUI.IsActive)
                        UIManager.Instance.InspectCardUI.FinishCardInspect(false);

                    if (m_type == TutorialWindowType.DIALOG)
                    {
                        // The timer wraps within one animation cycle. For example, a duration of
                        // 0.5 and an l_time of 1.2 give a curve time of 0.2, which evaluates each
                        // curve at 0.4.
                        l_curveTime = l_time % m_charDialogueAnimDuration;

                        l_tempCharScale.x = m_charImageScaleDefault.x * m_charDialogueAnimSizeXCurve.Evaluate(l_curveTime / m_charDialogueAnimDuration);
                        l_tempCharScale.y = m_charImageScaleDefault.y * m_charDialogueAnimSizeYCurve.Evaluate(l_curveTime / m_charDialogueAnimDuration);
                        l_tempCharScale.z = m_charImageScaleDefault.z;
                        
                        m_image.rectTransform.localScale = l_tempCharScale;        
                        // LerpUnclamped lets curve values outside 0 to 1 overshoot or reverse the
                        // m_charDialogueAnimRotation angle.
                        m_image.rectTransform.rotation = Quaternion.LerpUnclamped(Quaternion.identity, Quaternion.Euler(0, 0, m_charDialogueAnimRotation), m_charDialogueAnimRotationCurve.Evaluate(l_curveTime / m_charDialogueAnimDuration));

                        // While the typewriter is writing, time advances at the random speed and
                        // the snapshot follows it, so the character moves only while text appears.
                        if (m_typewriteAnim.IsAnimating && m_typewriteAnim.IsWriting)
                        {
                            if (!l_hasChanged)
                            {
                                l_hasChanged = true;
                            }
                            l_time += Time.deltaTime * l_randSpeed;
                            l_currTimeSnapshot = l_time;               
                        }
                        else if (l_time - l_currTimeSnapshot < l_snapshotDuration)
                        {
                            l_time = Mathf.Lerp(l_time, l_currTimeSnapshot + l_snapshotDuration, (m_typewriteAnim.IsAnimating ? m_charDialogueAnimFinishSlowDown * 1.2f : m_charDialogueAnimFinishSlowDown) * Time.deltaTime);

                            // A new random speed is picked once per pause, so the next burst of
                            // writing moves at a different pace.
                            if (l_hasChanged)
                            {
                                l_hasChanged = false;
                                l_randSpeed = UnityEngine.Random.Range(0.95f, 1.05f);
                            }
                        }

                    }                
                    yield return null;
                }

                //if there's an input pressed while the text is still being wrote, stop it and show the entire text
                if (m_typewriteAnim.IsAnimating)
                {
                    m_typewriteAnim.SkipWriteText();
                    // The click that ended the loop already unregistered OnContinueInput, so it is
                    // registered again and m_canContinue is reset. The first click completes the
                    // text and a second one advances.
                    if (!m_skip)
                    {
                        InputManager.EnableSpecialInputs();
                        InputManager.ON_MOUSE_LEFT_CLICK_SPECIAL.AddListener(OnContinueInput);

                        m_canContinue = false;
                    }
                }

                // Leaves only when a click has arrived and the typewriter has finished, or when a
                // skip happens.
                while (!m_canContinue || m_typewriteAnim.IsAnimating)
                {
                    if (m_skip)
                        break;

                    yield return null;
                }

                // A skip during the wait leaves OnContinueInput registered and special inputs on,
                // so both are undone here.
                if (m_skip && !m_canContinue)
                {
                    InputManager.ON_MOUSE_LEFT_CLICK_SPECIAL.RemoveListener(OnContinueInput);
                    InputManager.DisableSpecialInputs();
                }

                // In gamepad mode the gamepad highlight is sent again through OnSetHighlight.
                // Otherwise a pointer highlight is passed to OnTryUndoHighlight.
                if (InputModeGlobal.CURRENT_INPUT_MODE == InputModeGlobal.InputMode.GAMEPAD && p_dialogConfig.Dialogs[i].hasHighlightGamepad)
                {
                    OnSetHighlight?.Invoke(m_type, p_dialogConfig.Dialogs[i].highlightGamepad, p_dialogConfig.Dialogs[i].highlightCard, p_dialogConfig.Dialogs[i].highlightCardTag);
                }
                else if (p_dialogConfig.Dialogs[i].hasHighlight)
                {
                    OnTryUndoHighlight?.Invoke(m_type, p_dialogConfig.Dialogs[i].highlight, p_dialogConfig.Dialogs[i].highlightCard, p_dialogConfig.Dialogs[i].highlightCardTag);
                }

                // This compares text, so any entry whose text equals the last entry's text also
                // skips the next-dialog animation, as does the final entry.
                if (!m_skip && p_dialogConfig.Dialogs[i].dialog != p_dialogConfig.Dialogs[p_dialogConfig.Dialogs.Count-1].dialog)
                    m_nextDialogAnim.PlayEnteryAnimations();
            }

            // m_skip is cleared so the next StartDialog runs normally, and the highlight is reset
            // to NONE.
            m_skip = false;
            OnSetHighlight?.Invoke(m_type, HighlightType.NONE, null, CardTag.None);

            SetSkipButtonHidden(false);

            AudioManager.Instance.Play(m_disappearSound);
            // The leave animation is polled through Animating, and the canvas is hidden only after
            // it finishes.
            m_appearDisappearAnim.PlayLeaveAnimations();
            while (m_appearDisappearAnim.Animating)
                yield return null;

            m_canvasGroup.alpha = 0f;
            m_canvasGroup.interactable = false;
            m_canvasGroup.blocksRaycasts = false;
            m_bgCanvasGroup.blocksRaycasts = false;

            IsActive = false;

            // IN_DIALOG is cleared before OnEndDialog fires, so listeners see the dialog as over
            // and Skip calls are ignored from then on.
            IsInDialog.IN_DIALOG = false;

            OnEndDialog?.Invoke();
        }

        void OnContinueInput()
        {
            // Clicks while the pause menu is open are ignored, and the listener stays registered
            // so a later click still counts.
            if (Singleton<UIManager>.Instance.PauseUI.IsActive) return;

            AudioManager.Instance.Play(m_nextSound, SoundPos);
            InputManager.ON_MOUSE_LEFT_CLICK_SPECIAL.RemoveListener(OnContinueInput);

            InputManager.DisableSpecialInputs();
            m_canContinue = true;
        }
    }
}
