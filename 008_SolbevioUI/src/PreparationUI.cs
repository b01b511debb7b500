/*
 * Shows a modal with an icon, a title and a description for one PreparationUIType, and moves the
 * window in and out as game time stops and starts. Time-scale events drive the window's ENTRY and
 * LEAVE animations, and completion checks correct the state if time changed again in the meantime.
 * SetupPreparationUI fills and shows the body. The description switches between a keyboard variant
 * and a gamepad variant, both when the body is set up and when the control scheme changes while
 * the window is active. m_currentPreparationUIType decides whether a new request may replace the
 * current message.
 */
using I2.Loc;
using NaughtyAttributes;
using Solbevio.GameMechanics;
using Solbevio.InputSystem;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class PreparationUI : UIWindow
    {
        #region FIELDS
        #region SERIALIZABLE

        [Header("State")]

        [SerializeField]
        private PreparationUIType m_currentPreparationUIType;

        [Header("Icons")]

        [SerializeField]
        private Sprite m_houseIcon;

        [SerializeField]
        private Sprite m_solbevioIcon;

        [SerializeField]
        private Sprite m_compassIcon;

        [Header("Components")]

        [SerializeField]
        private CanvasGroup m_bodyCanvasGroup;

        [SerializeField]
        private TMPro.TextMeshProUGUI m_titleText;

        [SerializeField]
        private TMPro.TextMeshProUGUI m_descriptionText;

        [SerializeField]
        private Image m_iconImage;

        [Header("Localized texts")]

        [SerializeField]
        private LocalizedString m_descriptionLocalizedText;

        [SerializeField]
        private LocalizedString m_routeDiscoveredTitleLocalizedText;

        [SerializeField]
        private LocalizedString m_startAdventureTitleLocalizedText;

        [SerializeField]
        private LocalizedString m_returnToHubTitleLocalizedText;

        [SerializeField]
        private LocalizedString m_gameOverTitleLocalizedText;

        [SerializeField]
        private LocalizedString m_sootRiftTitleLocalizedText;

        [SerializeField]
        private LocalizedString m_noAPLeftLocalizedText;

        [SerializeField]
        private LocalizedString m_rockSlideLocalizedText;

        [Header("Gamepad")]

        [SerializeField]
        private LocalizedString m_descriptionGamepadLocalizedText;

        /// <summary>
        /// Input actions passed along with the gamepad description so its text can be set up for
        /// those inputs.
        /// </summary>
        [SerializeField]
        private InputActionReference[] m_descriptionGamepadInput;

        [Header("Animations")]

        [SerializeField]
        private UIAnimationBehaviour m_descriptionModalEntryAnimation;

        #endregion

        /// <summary>
        /// Scratch string reused for the gamepad description, which is rewritten by ref.
        /// </summary>
        private string l_descText;

        [SerializeField]
        private PreparationUIType m_debugPreparationUIType;

        #endregion

        #region METHODS

        #region BUILT-IN CALLBACK

        private void Awake()
        {
            // The subscription is made once in Awake, so time-scale changes are still handled
            // while this component is disabled.
            GameTime.Instance.onTimeScaleChange += HandleTimeScaleChanged;
        }

        void OnEnable()
        {
            // The control-scheme listener is added in OnEnable and removed in OnDisable, so it
            // fires only while the component is enabled.
            InputManager.ON_CHANGE_CONTROL_SCHEME.AddListener(HandleChangeInputMode);
        }

        void OnDisable()
        {
            InputManager.ON_CHANGE_CONTROL_SCHEME.RemoveListener(HandleChangeInputMode);
        }

        private void HandleTimeScaleChanged(float p_timeScale, bool p_updatePreparationUI)
        {
            // Time-scale changes raised with p_updatePreparationUI false leave this window
            // untouched.
            if (!p_updatePreparationUI)
            {
                return;
            }

            // Stops coroutines on the animation behaviour, so a transition started by an earlier
            // change is cut off before the new one begins.
            EnableDisableAnimations.StopAllCoroutines();

            if (p_timeScale == 0)
            {
                // Time stopped: play ENTRY. When it completes, if the game is loaded, time is
                // running again and the state is still ENTRY, play LEAVE so the window does not
                // stay up over running time.
                EnableDisableAnimations.PlayAnimations(UIAnimationType.ENTRY, delegate
                {
                    if (IsSaveLoading.IS_GAME_LOADED && GameTime.TimeScale > 0f && EnableDisableAnimations.m_currentState.Equals(UIAnimationType.ENTRY))
                    {
                        EnableDisableAnimations.PlayAnimations(UIAnimationType.LEAVE);
                    }
                });
            }
            else
            {
                // Time running: play LEAVE and hide the body when it ends. If by then the game is
                // loaded, time is stopped again and the state is still LEAVE, play ENTRY so a
                // pause that came during the exit is not lost.
                EnableDisableAnimations.PlayAnimations(UIAnimationType.LEAVE, delegate
                {
                    SetBodyVisibilityState(false);

                    if (IsSaveLoading.IS_GAME_LOADED && GameTime.TimeScale == 0 && EnableDisableAnimations.m_currentState.Equals(UIAnimationType.LEAVE))
                    {
                        EnableDisableAnimations.PlayAnimations(UIAnimationType.ENTRY);
                    }
                });
            }
        }

        private void HandleChangeInputMode(InputModeGlobal.InputMode p_mode)
        {
            // IsActive comes from UIWindow. An inactive window keeps its current text and picks
            // the right variant on the next SetupPreparationUI.
            if (!IsActive)
            {
                return;
            }

            if (p_mode == InputModeGlobal.InputMode.GAMEPAD)
            {
                // The localized string converts to current-language text, which
                // CheckAndSetupTextWithInputs then rewrites in place for
                // m_descriptionGamepadInput.
                l_descText = m_descriptionGamepadLocalizedText;
                InputSpriteMatcher.Instance.GetInputSpriteMatcherConfig.CheckAndSetupTextWithInputs(m_descriptionGamepadInput, ref l_descText);
                m_descriptionText.text = l_descText;
            }
            else
            {
                m_descriptionText.text = m_descriptionLocalizedText;
            }
        }

        #endregion

        #region GENERAL

        public void SetupPreparationUI(PreparationUIType p_preparationUIType)
        {
            // Re-requesting the same type while the body is shown does nothing. Pause also cannot replace GameOver,
            // ReturnToHub, NoAPLeft or RockSlide, so those messages survive a pause request.
            if ((m_currentPreparationUIType.Equals(p_preparationUIType) && m_bodyCanvasGroup.alpha > 0f)
            || (m_currentPreparationUIType.Equals(PreparationUIType.GameOver) && p_preparationUIType.Equals(PreparationUIType.Pause))
            || (m_currentPreparationUIType.Equals(PreparationUIType.ReturnToHub) && p_preparationUIType.Equals(PreparationUIType.Pause))
            || (m_currentPreparationUIType.Equals(PreparationUIType.NoAPLeft) && p_preparationUIType.Equals(PreparationUIType.Pause))
            || (m_currentPreparationUIType.Equals(PreparationUIType.RockSlide) && p_preparationUIType.Equals(PreparationUIType.Pause)))
            {
                return;
            }

            // When a real message replaces Pause while the window animation is in ENTRY, the
            // description modal plays its own entry, because the window itself is already in.
            if (EnableDisableAnimations.m_currentState.Equals(UIAnimationType.ENTRY) && m_currentPreparationUIType == PreparationUIType.Pause && p_preparationUIType != PreparationUIType.Pause)
            {
                m_descriptionModalEntryAnimation.PlayAnimations(UIAnimationType.ENTRY);
            }

            m_currentPreparationUIType = p_preparationUIType;

            // The body is shown for every request that gets this far; the Pause case hides it
            // again below.
            SetBodyVisibilityState(true);

            if (InputManager.InGamepadMode)
            {
                l_descText = m_descriptionGamepadLocalizedText;
                InputSpriteMatcher.Instance.GetInputSpriteMatcherConfig.CheckAndSetupTextWithInputs(m_descriptionGamepadInput, ref l_descText);
                m_descriptionText.text = l_descText;
            }
            else
            {
                m_descriptionText.text = m_descriptionLocalizedText;
            }

            // Each case sets the icon and title, and RouteDiscovered also autofills the backpack
            // through ExploreUI; a value without a case keeps the previous icon and title.
            // Example: Pause after GameOver returns early, while Pause after StartAdventure hides
            // the body and leaves the StartAdventure texts in place.
            switch (m_currentPreparationUIType)
            {
                default:
                    break;

                case PreparationUIType.RouteDiscovered:
                    m_iconImage.sprite = m_compassIcon;
                    m_titleText.text = m_routeDiscoveredTitleLocalizedText;
                    UIManager.Instance.ExploreUI.AutofillBackpackWithSolbevios();
                    break;

                case PreparationUIType.StartAdventure:
                    m_iconImage.sprite = m_compassIcon;
                    m_titleText.text = m_startAdventureTitleLocalizedText;
                    break;

                case PreparationUIType.ReturnToHub:
                    m_iconImage.sprite = m_houseIcon;
                    m_titleText.text = m_returnToHubTitleLocalizedText;
                    break;

                case PreparationUIType.GameOver:
                    m_iconImage.sprite = m_solbevioIcon;
                    m_titleText.text = m_gameOverTitleLocalizedText;
                    break;

                case PreparationUIType.SootRift:
                    m_iconImage.sprite = m_compassIcon;
                    m_titleText.text = m_sootRiftTitleLocalizedText;
                    break;

                case PreparationUIType.NoAPLeft:
                    m_iconImage.sprite = m_houseIcon;
                    m_titleText.text = m_noAPLeftLocalizedText;
                    break;

                case PreparationUIType.RockSlide:
                    m_iconImage.sprite = m_houseIcon;
                    m_titleText.text = m_rockSlideLocalizedText;
                    break;

                case PreparationUIType.Pause:
                    SetBodyVisibilityState(false);
                    break;
            }
        }

        public void SetBodyVisibilityState(bool p_bodyVisible)
        {
            // Alpha and raycast blocking change together, so a hidden body neither shows nor
            // catches clicks; the window's own canvas group is left as it is.
            m_bodyCanvasGroup.alpha = p_bodyVisible ? 1f : 0f;
            m_bodyCanvasGroup.blocksRaycasts = p_bodyVisible;
        }

        #endregion

        #region DEBUG

        /// <summary>
        /// NaughtyAttributes shows this method as an inspector button for previewing
        /// m_debugPreparationUIType.
        /// </summary>
        [NaughtyAttributes.Button]
        private void DebugPreparationUIType()
        {
            SetupPreparationUI(m_debugPreparationUIType);
        }

        #endregion

        #endregion
    }
}
