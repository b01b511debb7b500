/*
 * Runs the compass explore button as a small state machine over ExploreButtonState.
 * ChangeExploreButtonState is the entry point: on an inactive object it only stores the requested
 * state and requirement flag, which OnEnable applies later; otherwise it restarts a coroutine.
 * That coroutine records the previous state, raises OnChangeState when the state really changes,
 * waits for the compass open/close animation, then applies the requirement flag (shiny effect,
 * hover hints, opening or closing the cover with sounds) and the visuals of the new state. The
 * gamepad methods forward to the explore screen held by UIManager, and SetStates overwrites both
 * state fields without any visual update.
 */
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.Utilities;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Solbevio.VFX.Animation;

namespace Solbevio.UI
{
    public class ExploreButtonUI : MonoBehaviour
    {
        /// <summary>
        /// Decides whether the compass cover opens, whether the shiny effect object is active and
        /// whether the hover hints show.
        /// </summary>
        [SerializeField]
        private bool m_metAllRequirements = false;

        [SerializeField]
        private bool m_openingCompass = false;

        [Header("Components")]
        [SerializeField]
        private GameObject m_buttonGroup = null;

        [SerializeField]
        private GameObject m_apPoints = null;

        [SerializeField]
        private Button m_exploreButton = null;

        [SerializeField]
        private Image m_pointer = null;

        [SerializeField]
        private Image m_flagImage = null;

        [SerializeField]
        private Image m_coverImage = null;

        [SerializeField]
        private Sprite m_coverClosedSprite = null;

        [SerializeField]
        private LocalizedString m_buttonName = null;

        [SerializeField]
        private LocalizedString m_confirmButtonName = null;

        [SerializeField]
        private LocalizedString m_keepExploring = null;

        [SerializeField]
        private CanvasGroup m_closeExploreCanvasGroup = null;

        [Header("Explore / Go - Visuals")]
        [SerializeField]
        private TextMeshProUGUI m_exploreButtonTMP = null;

        [SerializeField]
        private TMP_FontAsset m_goFontAsset = null;

        [SerializeField]
        private TMP_FontAsset m_exploreFontAsset = null;

        [SerializeField]
        private Sprite m_flagExploreSprite = null;

        [SerializeField]
        private Sprite m_flagGoSprite = null;

        [Header("Hover hints")]
        [SerializeField]
        private HoverPopupTarget m_exploreButtonHoverHint = null;

        [SerializeField]
        private HoverPopupTarget m_coverHoverHint = null;

        [Header("Animations")]
        [SerializeField]
        public UIAnimationBehaviour hoverUnhoverCompassAnimation = null;

        [SerializeField]
        public UIAnimationBehaviour openCloseCompassAnimation = null;

        [SerializeField]
        public UIAnimationBehaviour cannotUseCompassAnimation = null;

        [SerializeField]
        public AnimShaderBehavior compassShinyAnimation = null;

        [Header("References")]
        [SerializeField]
        private ExploreUI m_exploreUI;

        [SerializeField]
        private UIAudioPlayer m_audioPlayer = null;

        [Header("State")]
        [SerializeField]
        private ExploreButtonState m_state = ExploreButtonState.EXPLORE;

        //---------------------------------------------------
        // Events
        //---------------------------------------------------
        private ExploreButtonState m_lastState;

        /// <summary>
        /// Raised with the new state, before the animation wait, and only when it differs from the
        /// previous one.
        /// </summary>
        public Action<ExploreButtonState> OnChangeState;

        //---------------------------------------------------
        // Coroutines
        //---------------------------------------------------
        private Coroutine l_changeStateCoroutine;

        //---------------------------------------------------
        // Local fields
        //---------------------------------------------------
        private bool l_changedState;

        //---------------------------------------------------
        // Getter
        //---------------------------------------------------
        public bool MetAllRequirement => m_metAllRequirements;

        public ExploreButtonState State => m_state;

        public ExploreButtonState LastState => m_lastState;

        //---------------------------------------------------
        // Methods
        //---------------------------------------------------
        private void OnEnable()
        {
            // Applies whatever state and flag were stored while the object was inactive.
            ChangeExploreButtonState(m_state, m_metAllRequirements);
        }

        //---------------------------------------------------
        // Explore / Go
        //---------------------------------------------------
        public void ExploreWithGamepad()
        {
            UIManager.Instance.ExploreUI.ExploreWithGamepad();
        }

        public void ReturnToHUBWithGamepad()
        {
            UIManager.Instance.ExploreUI.ReturnToHUBWithGamepad();
        }

        public void ChangeExploreButtonState(ExploreButtonState p_state, bool p_metAllRequirements, ExploreButtonState p_lastState = ExploreButtonState.NONE)
        {
            // Unity cannot start coroutines on an inactive object, so the request is only stored
            // and applied by OnEnable.
            if (!gameObject.activeInHierarchy)
            {
                m_state = p_state;
                m_metAllRequirements = p_metAllRequirements;

                return;
            }

            // The latest request wins: a stopped change never reaches its visual updates.
            if (l_changeStateCoroutine != null)
                StopCoroutine(l_changeStateCoroutine);

            l_changeStateCoroutine = StartCoroutine(ChangeExploreButtonStateCoroutine(p_state, p_metAllRequirements, p_lastState));
        }

        private IEnumerator ChangeExploreButtonStateCoroutine(ExploreButtonState p_state, bool p_metAllRequirements, ExploreButtonState p_lastState = ExploreButtonState.NONE)
        {
            // Example: CONFIRM followed by REQUIREMENT_NOT_MET leaves m_lastState at CONFIRM,
            // selecting the first branch below.
            if (p_state != ExploreButtonState.REQUIREMENT_NOT_MET)
                m_lastState = p_state;

            // True whenever the previous state differs from the new one.
            l_changedState = m_state != p_state;
            m_state = p_state;

            // Notify about the change, then wait for the compass animation
            if (l_changedState)
            {
                OnChangeState?.Invoke(m_state);
            }
            // Waits frame by frame so the cover's current animation state, read below, has settled
            // before deciding to open or close it.
            while (openCloseCompassAnimation.Animating)
            {
                yield return null;
            }

            m_metAllRequirements = p_metAllRequirements;
            compassShinyAnimation.gameObject.SetActive(m_metAllRequirements);

            // Hints appear only while requirements are unmet and SOOT_RIFT is false.
            m_exploreButtonHoverHint.Enable(!p_metAllRequirements && !IsExploring.SOOT_RIFT);
            m_coverHoverHint.Enable(!p_metAllRequirements && !IsExploring.SOOT_RIFT);

            // Each animation plays only when the cover is in the opposite state, so repeated calls
            // do not replay sounds. Example: requirements met but state DISABLED closes an open
            // cover.
            bool playCompassCoverAnimationOpen = m_metAllRequirements && (m_state != ExploreButtonState.DISABLED);
            if (playCompassCoverAnimationOpen && openCloseCompassAnimation.m_currentState.Equals(UIAnimationType.LEAVE))
            {
                AudioManager.Instance.Play(SFX.CompassOpen, m_audioPlayer.SoundPos);
                m_audioPlayer.SetClickSound(SFX.CompassClickOpen);
                openCloseCompassAnimation.PlayAnimations(UIAnimationType.ENTRY);
            }
            else if (!playCompassCoverAnimationOpen && openCloseCompassAnimation.m_currentState.Equals(UIAnimationType.ENTRY))
            {
                AudioManager.Instance.Play(SFX.CompassClose, m_audioPlayer.SoundPos);
                m_audioPlayer.SetClickSound(SFX.CompassClickClosed);
                openCloseCompassAnimation.PlayAnimations(UIAnimationType.LEAVE);
            }

            switch (m_state)
            {
                // DISABLED leaves interactable and the button group untouched; the label reads
                // keep-exploring while an exploration runs.
                case ExploreButtonState.DISABLED:
                    m_pointer.enabled = true;

                    m_apPoints.SetActive(false);

                    m_closeExploreCanvasGroup.alpha = 0f;

                    m_flagImage.sprite = m_flagExploreSprite;

                    m_exploreButtonTMP.font = m_exploreFontAsset;
                    if (IsExploring.EXPLORING)
                        m_exploreButtonTMP.text = m_keepExploring;
                    else
                        m_exploreButtonTMP.text = m_buttonName;
                    break;

                case ExploreButtonState.EXPLORE:
                    m_closeExploreCanvasGroup.alpha = 0f;

                    m_pointer.enabled = true;
                    m_exploreButton.interactable = true;
                    m_exploreButtonTMP.text = m_buttonName;
                    m_buttonGroup.SetActive(true);

                    m_flagImage.sprite = m_flagExploreSprite;

                    m_exploreButtonTMP.font = m_exploreFontAsset;
                    // AP cost is hidden once an exploration is already running.
                    if (m_exploreUI.IsAlreadyExploring)
                        m_apPoints.SetActive(false);
                    else
                        m_apPoints.SetActive(true);
                    break;

                case ExploreButtonState.CONFIRM:
                    m_closeExploreCanvasGroup.alpha = 1f;

                    m_pointer.enabled = true;
                    m_exploreButton.interactable = true;
                    m_exploreButtonTMP.text = m_confirmButtonName;
                    m_buttonGroup.SetActive(true);

                    m_flagImage.sprite = m_flagGoSprite;

                    m_exploreButtonTMP.font = m_goFontAsset;
                    // Plays one flash, entry then leave on completion; the shiny object is active
                    // only if requirements were met.
                    compassShinyAnimation.PlayAnimations(ShaderAnimationType.ENTRY, () =>
                    {
                        compassShinyAnimation.PlayAnimations(ShaderAnimationType.LEAVE, null);
                    });

                    break;

                case ExploreButtonState.REQUIREMENT_NOT_MET:
                    // Coming back from CONFIRM restores the explore look, switches the preparation
                    // screen to Pause and retracts the close button, cover and hover animations if
                    // they are showing.
                    if (m_lastState == ExploreButtonState.CONFIRM)
                    {
                        m_pointer.enabled = true;
                        m_exploreButton.interactable = true;
                        m_exploreButtonTMP.text = m_buttonName;
                        m_buttonGroup.SetActive(true);

                        m_flagImage.sprite = m_flagExploreSprite;

                        m_exploreButtonTMP.font = m_exploreFontAsset;

                        UIManager.Instance.PreparationUI.SetupPreparationUI(PreparationUIType.Pause);

                        if (m_exploreUI.CloseExploreButtonAnimation.m_currentState.Equals(UIAnimationType.ENTRY))
                        {
                            m_exploreUI.CloseExploreButtonAnimation.PlayLeaveAnimations();
                        }

                        if (openCloseCompassAnimation.m_currentState.Equals(UIAnimationType.ENTRY))
                        {
                            openCloseCompassAnimation.PlayAnimations(UIAnimationType.LEAVE);
                        }

                        if (hoverUnhoverCompassAnimation.m_currentState.Equals(UIAnimationType.ENTRY))
                        {
                            hoverUnhoverCompassAnimation.PlayAnimations(UIAnimationType.LEAVE);
                        }
                    }
                    else
                    {
                        m_pointer.enabled = true;
                        m_exploreButton.interactable = true;
                        m_exploreButtonTMP.text = m_buttonName;

                        m_exploreButtonTMP.font = m_exploreFontAsset;
                        m_buttonGroup.SetActive(true);

                        m_flagImage.sprite = m_flagExploreSprite;
                    }
                    break;
            }

            yield return null;
            l_changeStateCoroutine = null;
        }

        /// <summary>
        /// Writes both fields directly: no coroutine, event or visuals; they take effect on the
        /// next OnEnable or state change.
        /// </summary>
        public void SetStates(ExploreButtonState p_state, ExploreButtonState p_lastState)
        {
            m_state = p_state;
            m_lastState = p_lastState;
        }
    }
}
