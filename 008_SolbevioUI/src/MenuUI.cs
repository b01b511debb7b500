/*
 * Drives the main menu window. Awake blocks input on the menu's CanvasGroup, stops music, wires
 * every button once and fills the localized texts. OnEnable fades the screen, locks Load when no
 * save slot has data and subscribes to control-scheme changes, which OnDisable removes.
 * TriggerMenuAnimations resets and replays the menu animation list, and it restores interaction
 * only when that list finishes. New Game and Load both open the save slots with a confirm callback
 * that hides them and calls StartGame. StartGame, Quit and GoToCredits each play the transition
 * animation and act in its completion callback.
 */
using FMODUnity;
using LZTween;
using NaughtyAttributes;
using Solbevio.Audio;
using Solbevio.GameMechanics;
using Solbevio.InputSystem;
using Solbevio.Save;
using Solbevio.Utilities;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Solbevio.UI
{
    /// <summary>
    /// A class to handle all <see cref="MenuUI"/> behaviours.
    /// </summary>
    public class MenuUI : UIWindow
    {
        [Header("Design")]
        [SerializeField] private Color m_blockedButtonColor;
        [SerializeField] private string m_steamUrl;
        [SerializeField] private string m_discordUrl;

        [Header("Buttons")]
        [SerializeField] private Button m_newGameButton;
        [SerializeField] private Button m_loadGameButton;
        [SerializeField] private Button m_optionsButton;
        [SerializeField] private Button m_quitButton;
        [SerializeField] private Button m_steamButton;
        [SerializeField] private Button m_discordButton;

        [Header("Localized texts")]
        [SerializeField] private LocalizedString m_newGameButtonLocalizedText;
        [SerializeField] private LocalizedString m_loadGameButtonLocalizedText;
        [SerializeField] private LocalizedString m_optionsButtonLocalizedText;
        [SerializeField] private LocalizedString m_quitButtonLocalizedText;
        [SerializeField] private LocalizedString m_versionLocalizedText;
        [SerializeField] private LocalizedString m_signText1LocalizedText;
        [SerializeField] private LocalizedString m_signText2LocalizedText;
        [SerializeField] private LocalizedString m_overrideSaveLocalizedText;

        [Header("Components")]
        [SerializeField] private TextMeshProUGUI m_newGameButtonText;
        [SerializeField] private TextMeshProUGUI m_loadGameButtonText;
        [SerializeField] private TextMeshProUGUI m_optionsButtonText;
        [SerializeField] private TextMeshProUGUI m_quitButtonText;
        [SerializeField] private TextMeshProUGUI m_versionText;
        [SerializeField] private TextMeshProUGUI m_signText1Text;
        [SerializeField] private TextMeshProUGUI m_signText2Text;
        [SerializeField] private OptionsUI m_optionsUI;
        [SerializeField] private SaveSlotsUI m_saveSlotsUI;

        [Header("Animations")]
        [SerializeField] private ExecuteInOrderAnim m_logoAnimation;
        [SerializeField] private ExecuteInOrderAnim m_newGameButtonSwingAnimations;
        [SerializeField] private ExecuteInOrderAnim m_loadGameButtonSwingAnimations;
        [SerializeField] private ExecuteInOrderAnim m_optionsButtonSwingAnimations;
        [SerializeField] private ExecuteInOrderAnim m_quitButtonSwingAnimations;

        [SerializeField] private UIAnimationBehaviour m_newGameButtonSwingAnimation;
        [SerializeField] private UIAnimationBehaviour m_loadGameButtonSwingAnimation;
        [SerializeField] private UIAnimationBehaviour m_optionsGameButtonSwingAnimation;
        [SerializeField] private UIAnimationBehaviour m_quitGameButtonSwingAnimation;
        [SerializeField] private UIAnimationBehaviour m_labelAnimations;
        [SerializeField] private UIAnimationBehaviour m_socialMediaAnimations;
        [SerializeField] private ExecuteInOrderAnim m_menuAnimations;
        [SerializeField] private UIAnimationBehaviour m_menuTransitionAnimation;
        [SerializeField] private ExecuteInOrderAnim m_menuDisableAnimations;
        [SerializeField] private UIAnimationBehaviour m_leftSideAnimations;

        /* AUDIO */
        [Header("Audio")]
        [SerializeField] private EventReference m_clickAudio;
        [SerializeField] private EventReference m_logoAppearSFX;

        /* HEADER */
        [Header("Logo")]
        [SerializeField] private UISelectLogoAnim m_logoAnimManager;

        /// <summary>
        /// Fetched in Awake. Its interactable and blocksRaycasts flags stay false until the menu
        /// animation list completes.
        /// </summary>
        private CanvasGroup m_menuCanvasGroup;

        /// <summary>
        /// See <see cref="MonoBehaviour.Awake"/>.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            m_menuCanvasGroup = GetComponent<CanvasGroup>();

            // Both flags are turned off so that clicks and navigation do nothing before
            // TriggerMenuAnimations finishes.
            m_menuCanvasGroup.interactable = false;
            m_menuCanvasGroup.blocksRaycasts = false;

            // Runs before the listeners are set, so leftover music fades out as soon as the menu
            // loads.
            StopAllMusic();
            // Awake runs once per instance, so these listeners are not added again when the menu
            // is re-enabled.
            SetupButtonListeners();
            SetupLocalizedTexts();

            // Clears any selection carried over, so no button starts highlighted.
            EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// See <see cref="MonoBehaviour.OnDisable"/>.
        /// </summary>
        private void OnDisable()
        {
            // Pairs with the AddListener in OnEnable, so a disabled menu ignores scheme changes.
            InputManager.ON_CHANGE_CONTROL_SCHEME.RemoveListener(HandleOnFocusPanelControlScheme);
        }

        /// <summary>
        /// See <see cref="MonoBehaviour.OnEnable"/>.
        /// </summary>
        private void OnEnable()
        {
            Singleton<UIScreenFade>.Instance.FadeOut(0.5f);

            // Checked on every enable. This path only ever locks the button and never unlocks it.
            if (HasNoSave())
            {
                m_loadGameButton.interactable = false;
                m_loadGameButtonText.color = m_blockedButtonColor;
            }

            InputManager.ON_CHANGE_CONTROL_SCHEME.AddListener(HandleOnFocusPanelControlScheme);
        }

        /// <summary>
        /// Checks if theres no save available.
        /// </summary>
        public bool HasNoSave()
        {
            // True only when the manager exists and slots 0, 1 and 2 are all empty. A missing
            // manager gives false, so Load stays usable.
            if (Singleton<SaveHandlerManager>.Instance != null &&
                !Singleton<SaveHandlerManager>.Instance.HasSave(0) &&
                !Singleton<SaveHandlerManager>.Instance.HasSave(1) &&
                !Singleton<SaveHandlerManager>.Instance.HasSave(2))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Implementation of <see cref="UIWindow.HandleOnFocusPanelControlScheme"/>
        /// </summary>
        protected override void HandleOnFocusPanelControlScheme(InputModeGlobal.InputMode p_mode)
        {
            // New Game is selected only in gamepad mode, while the menu accepts input and the save
            // slots are closed. Every other case, including a switch to mouse mode, selects the
            // save slots' main selectable.
            if (p_mode == InputModeGlobal.InputMode.GAMEPAD && m_menuCanvasGroup.interactable && !m_saveSlotsUI.IsActive)
            {
                m_newGameButton.Select();
            }
            else
            {
                m_saveSlotsUI.m_mainSelectable.Select();
            }
        }

        /// <summary>
        /// Uses <see cref="ExecuteInOrderAnim"/> to make the final sequence play.
        /// </summary>
        public void TriggerMenuAnimations()
        {
            // Reset EventSystem
            EventSystem.current.SetSelectedGameObject(null);

            m_menuCanvasGroup.interactable = false;
            m_menuCanvasGroup.blocksRaycasts = false;

            // Texts are rebuilt here as well as in Awake, so a language change made in options
            // shows when the menu replays.
            SetupLocalizedTexts();
            ResetAnimations();

            // Input comes back only in the callback, so the buttons cannot be used while the entry
            // sequence plays.
            m_menuAnimations.PlayList(() =>
            {
               m_menuCanvasGroup.interactable = true;
               m_menuCanvasGroup.blocksRaycasts = true;

               if (InputManager.InGamepadMode)
               {
                   m_newGameButton.Select();
               }
            });
        }

        /// <summary>
        /// Does nothing outside gamepad mode, so a mouse user gets no selected button.
        /// </summary>
        public void SelectNewGameButton()
        {
            if (InputManager.InGamepadMode)
            {
                m_newGameButton.Select();
            }
        }

        /// <summary>
        /// Plays the menu transition and loads the credits scene.
        /// </summary>
        public void GoToCredits()
        {
            // This uses the base window's m_canvasGroup rather than m_menuCanvasGroup, and it
            // blocks clicks during the transition.
            m_canvasGroup.blocksRaycasts = false;

            // The static flag is set before the scene load, so it already holds when the credits
            // scene starts.
            CreditValues.FROM_MENU = true;

            // Reset event system.
            EventSystem.current.SetSelectedGameObject(null);

            // The scene loads only after the transition's entry animation completes.
            m_menuTransitionAnimation.PlayAnimations(UIAnimationType.ENTRY, () =>
            {
                SceneManager.LoadScene("SCN_Credits");
            });
        }

        public void PlayMenuAnimAudio()
        {
            Singleton<AudioManager>.Instance.Play(m_logoAppearSFX, SoundPos, true);
        }

        /// <summary>
        /// Use the localization service from game and applies the strings into the texts.
        /// </summary>
        private void SetupLocalizedTexts()
        {
            // Each assignment converts the LocalizedString to its text for the current language.
            m_newGameButtonText.text = m_newGameButtonLocalizedText;
            m_loadGameButtonText.text = m_loadGameButtonLocalizedText;
            m_optionsButtonText.text = m_optionsButtonLocalizedText;
            m_quitButtonText.text = m_quitButtonLocalizedText;
            m_signText1Text.text = m_signText1LocalizedText;
            m_signText2Text.text = m_signText2LocalizedText;
            // Keeps only the part of the version before the first hyphen; for example "1.4.2-rc1"
            // becomes "1.4.2". A version with no hyphen is shown whole.
            m_versionText.text = $"{m_versionLocalizedText} {Application.version.Split('-')[0]}";
        }

        /// <summary>
        /// Sets all <see cref="MenuUI"/> buttons listeners and operations.
        /// </summary>
        private void SetupButtonListeners()
        {
            // When the player backs out of the save slots, focus returns to New Game, but only in
            // gamepad mode.
            m_saveSlotsUI.onReturnToMenu += delegate ()
            {
                if (InputManager.InGamepadMode)
                {
                    m_newGameButton.Select();
                }
            };

            m_newGameButton.onClick.AddListener(delegate ()
            {
                Singleton<AudioManager>.Instance.Play(m_clickAudio, true);
                m_newGameButtonSwingAnimations.PlayList();
                // The only difference from the Load handler is the true passed to Show. The
                // confirm callback hides the slots before starting the game.
                m_saveSlotsUI.Show(true, () =>
                {
                    m_saveSlotsUI.Hide();
                    StartGame();
                });
            });


            m_loadGameButton.onClick.AddListener(delegate ()
            {
                Singleton<AudioManager>.Instance.Play(m_clickAudio, true);
                m_loadGameButtonSwingAnimations.PlayList();
                m_saveSlotsUI.Show(false, () =>
                {
                    m_saveSlotsUI.Hide();
                    StartGame();
                });
            });

            m_optionsButton.onClick.AddListener(delegate ()
            {
                Singleton<AudioManager>.Instance.Play(m_clickAudio, true);
                // The callbacks are nested so the options window opens only after the button swing
                // and then the menu's disable animations have both finished.
                m_optionsButtonSwingAnimations.PlayListCoroutine(() =>
                {
                    m_menuDisableAnimations.PlayListCoroutine(() =>
                    {
                        m_optionsUI.Show(true, null);
                    });
                });
            });

            m_quitButton.onClick.AddListener(delegate ()
            {
                Singleton<AudioManager>.Instance.Play(m_clickAudio, true);

                // The buttons are locked before any animation starts, so a second click cannot
                // fire during the transition.
                SetAllMenuButtonsInteractableState(false);

                m_quitButtonSwingAnimations.PlayList();

                // The application quits only after the transition's entry animation completes.
                m_menuTransitionAnimation.PlayAnimations(UIAnimationType.ENTRY, () =>
                {
                     CloseGame();
                });
            });


            // Each link button opens its serialized address in the system's default browser, with
            // no click sound and no button locking.
            m_discordButton.onClick.AddListener(delegate ()
            {
                OpenExternalURL(m_discordUrl);
            });

            m_steamButton.onClick.AddListener(delegate ()
            {
                OpenExternalURL(m_steamUrl);
            });
        }

        /// <summary>
        /// Controls the <see cref="UIScreenFade"/>, <see cref="IsSolbevioSelected"/>,
        /// <see cref="GameTime.Initialized"/> and loads the game.
        /// </summary>
        private void StartGame()
        {
            // Both static flags are cleared before the Game scene loads, so it starts with no
            // selection and with game time uninitialized.
            IsSolbevioSelected.SELECTED = false;
            GameTime.Initialized = false;

            SetAllMenuButtonsInteractableState(false);

            // The sequence runs transition animation, then autosave text on, then a 0.2 s screen
            // fade, and only then the scene load.
            m_menuTransitionAnimation.PlayAnimations(UIAnimationType.ENTRY, () =>
            {
                Singleton<UIScreenFade>.Instance.SetActiveAutoSaveText(true);
                Singleton<UIScreenFade>.Instance.Show(0.2f, () =>
                {
                    SceneManager.LoadScene("Game");
                });
            });
        }

        /// <summary>
        /// To be called when the <see cref="MenuUI"/> wants to exit the game.
        /// </summary>
        private void CloseGame()
        {
            Application.Quit();
        }

        /// <summary>
        /// Opens the given URL to an external link on default browser.
        /// </summary>
        private void OpenExternalURL(string p_urlToOpen)
        {
            Application.OpenURL(p_urlToOpen);
        }

        /// <summary>
        /// Use <see cref="NaughtyAttributes.ButtonAttribute"/>.
        /// </summary>
        [Button]
        public void ResetAnimations()
        {
            // Three groups are reset to their ENTRY starting pose, but the left side is reset to
            // its LEAVE pose.
            m_labelAnimations.SetAnimationsToInitial(UIAnimationType.ENTRY);
            m_socialMediaAnimations.SetAnimationsToInitial(UIAnimationType.ENTRY);
            m_menuTransitionAnimation.SetAnimationsToInitial(UIAnimationType.ENTRY);
            m_leftSideAnimations.SetAnimationsToInitial(UIAnimationType.LEAVE);
            m_logoAnimManager.ResetAnims();
        }


        /// <summary>
        /// Toggles the menu buttons from being interactable to being disabled.
        /// </summary>
        private void SetAllMenuButtonsInteractableState(bool p_state)
        {
            // The social link buttons are not affected and stay clickable.
            m_newGameButton.interactable = p_state;
            m_loadGameButton.interactable = p_state;
            m_optionsButton.interactable = p_state;
            m_quitButton.interactable = p_state;
        }

        /// <summary>
        /// Use <see cref="NaughtyAttributes.ButtonAttribute"/>.
        /// </summary>
        [Button]
        private void DebugLogoAnimation()
        {
            m_logoAnimation.PlayList();
        }

        // --- audio ---
        private void StopAllMusic()
        {
            // ALLOWFADEOUT lets each event on the music bus fade out instead of cutting off.
            FMODUnity.RuntimeManager.GetBus("bus:/Music").stopAllEvents(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }
}
