/*
 * Pause menu window with six buttons, whose click listeners are added in Awake and pass each
 * action to UIManager or to the shared Prompt dialog. Opening options, leaving to the menu or
 * quitting first greys out the buttons through SetAllButtonsState, and the cancel path of a prompt
 * restores them. m_canSave is shared between SetSaveButtonState and SetAllButtonsState, so the
 * save button stays disabled while saving is disallowed, even when the rest of the menu is
 * re-enabled.
 */
using I2.Loc;
using Solbevio.GameMechanics;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class PauseUI : UIWindow
    {
        #region FIELDS
        #region SERIALIZABLE

        [Header("Design")]

        [SerializeField]
        private Color m_canClickButtonTextColor;

        [SerializeField]
        private Color m_cannotClickButtonTextColor;

        [Header("Buttons")]

        [SerializeField]
        private Button m_resumeButton;

        [SerializeField]
        private Button m_stackpediaButton;

        [SerializeField]
        private Button m_saveButton;

        [SerializeField]
        private Button m_optionsButton;

        [SerializeField]
        private Button m_mainMenuButton;

        [SerializeField]
        private Button m_quitButton;

        [Header("Animations")]

        [SerializeField]
        private UIAnimationBehaviour m_savingAnimations;

        [SerializeField]
        private UIHoverAnimation m_resumeButtonHoverAnimation;

        [SerializeField]
        private UIHoverAnimation m_stackpediaButtonHoverAnimation;

        [SerializeField]
        private UIHoverAnimation m_saveButtonHoverAnimation;

        [SerializeField]
        private UIHoverAnimation m_optionsButtonHoverAnimation;

        [SerializeField]
        private UIHoverAnimation m_mainMenuButtonHoverAnimation;

        [SerializeField]
        private UIHoverAnimation m_quitButtonHoverAnimation;

        [Header("Texts")]

        [SerializeField]
        private TMPro.TextMeshProUGUI m_resumeButtonText;

        [SerializeField]
        private TMPro.TextMeshProUGUI m_stackpediaButtonText;

        [SerializeField]
        private TMPro.TextMeshProUGUI m_saveButtonText;

        [SerializeField]
        private TMPro.TextMeshProUGUI m_optionsButtonText;

        [SerializeField]
        private TMPro.TextMeshProUGUI m_mainMenuButtonText;

        [SerializeField]
        private TMPro.TextMeshProUGUI m_quitButtonText;

        [SerializeField]
        private TMPro.TextMeshProUGUI m_pauseTitleText;

        [Header("Localized texts")]

        [SerializeField]
        Localize m_quitGameButtonLocalize;

        [SerializeField]
        LocalizedString m_resumeButtonLocalizedText;

        [SerializeField]
        LocalizedString m_stackpediaButtonLocalizedText;

        [SerializeField]
        LocalizedString m_saveButtonLocalizedText;

        [SerializeField]
        LocalizedString m_optionsButtonLocalizedText;

        [SerializeField]
        LocalizedString m_mainMenuButtonLocalizedText;

        [SerializeField]
        LocalizedString m_quitButtonLocalizedText;

        [SerializeField]
        LocalizedString m_confirmBackToMenuLocalizedText;

        [SerializeField]
        LocalizedString m_confirmClosingGameLocalizedText;

        [SerializeField]
        LocalizedString m_pauseTitleLocalizedText;

        #endregion

        private Color l_tempColor;

        private bool m_canSave = true;

        #endregion

        #region METHODS

        #region BUILT-IN CALLBACK

        /// <summary>
        /// Toggles clicks on the whole window through the canvas group inherited from UIWindow,
        /// without touching button colours or hover animations.
        /// </summary>
        internal void SetCanvasInteractableState(bool p_state)
        {
            m_canvasGroup.interactable = p_state;
        }

        /// <summary>
        /// true plays the saving animations' ENTRY, false their LEAVE.
        /// </summary>
        internal void TriggerSavingAnimationState(bool p_state)
        {
            m_savingAnimations.PlayAnimations(p_state ? UIAnimationType.ENTRY : UIAnimationType.LEAVE);
        }

        private async void Awake()
        {
            m_resumeButton.onClick.AddListener
            (delegate ()
            {
                UIManager.Instance.HideOnGameMenu();
            });

            m_stackpediaButton.onClick.AddListener
            (delegate ()
            {
                UIManager.Instance.OpenStackpedia();
            });

            m_saveButton.onClick.AddListener
            (delegate ()
            {
                UIManager.Instance.GameMenuSave();
            });

            m_optionsButton.onClick.AddListener
            (delegate ()
            {
                // Greys out the menu before the options window is shown, so the pause buttons
                // cannot be clicked behind it.
                SetAllButtonsState(false);
                UIManager.Instance.OptionsUI.Show(true);
            });

            m_mainMenuButton.onClick.AddListener
            (delegate ()
            {
                SetAllButtonsState(false);
                // Text, yes/no labels and both callbacks are set before Show because Prompt is a
                // single shared instance that keeps whatever the previous caller set.
                Prompt.Instance.SetText(m_confirmBackToMenuLocalizedText);
                Prompt.Instance.SetAnswerTextsToYesNo();
                Prompt.Instance.SetCallbacks(delegate
                {
                    // On yes, the screen fades over 0.2 seconds, and only in the fade's completion
                    // callback is the menu-open flag cleared and SCN_Menu loaded in Single mode,
                    // which unloads every currently loaded scene.
                    UIScreenFade.Instance.Show(0.2f, delegate
                    {
                        IsMenuOpen.MENU_OPEN = false;
                        SceneManager.LoadScene("SCN_Menu", LoadSceneMode.Single);
                    });
                },
                delegate
                {
                    // On no, the menu is re-enabled and the prompt is hidden with
                    // p_resumeGameAfter false, so Prompt does not call GameTime.Resume while the
                    // pause menu is still open.
                    SetAllButtonsState(true);
                    Prompt.Instance.Hide(false);
                });
                Prompt.Instance.Show();
            });

            m_quitButton.onClick.AddListener
            (delegate ()
            {
                SetAllButtonsState(false);
                Prompt.Instance.SetText(m_confirmClosingGameLocalizedText);
                Prompt.Instance.SetAnswerTextsToYesNo();
                Prompt.Instance.SetCallbacks(delegate
                {
                    // Both prompt buttons are disabled once yes is chosen, so neither can be
                    // clicked again; quitting is requested only from the callback passed to
                    // GameMenuSave.
                    Prompt.Instance.SetConfirmButtonActive(false);
                    Prompt.Instance.SetCancelButtonActive(false);
                    UIManager.Instance.GameMenuSave(delegate
                    {
                        UIManager.Instance.GameMenuQuit();
                    });
                },
                delegate
                {
                    SetAllButtonsState(true);
                    Prompt.Instance.Hide(false);
                });
                Prompt.Instance.Show();
            });
        }

        #endregion

        #region GENERAL

        public void SetAllButtonsState(bool p_state)
        {
            // l_tempColor holds the colour shared by every button except save.
            l_tempColor = p_state ? m_canClickButtonTextColor : m_cannotClickButtonTextColor;

            // Selecting resume when the menu is re-enabled gives keyboard and gamepad navigation a
            // starting point.
            if (p_state) { m_resumeButton.Select(); }

            m_resumeButtonText.color = l_tempColor;
            m_stackpediaButtonText.color = l_tempColor;
            // Save combines both flags: with m_canSave false and p_state true, its text colour,
            // interactable state and hover animation all stay in the disabled form.
            m_saveButtonText.color = m_canSave && p_state ? m_canClickButtonTextColor : m_cannotClickButtonTextColor;
            m_optionsButtonText.color = l_tempColor;
            m_mainMenuButtonText.color = l_tempColor;
            m_quitButtonText.color = l_tempColor;

            m_resumeButton.interactable = p_state;
            m_stackpediaButton.interactable = p_state;
            m_saveButton.interactable = m_canSave && p_state;
            m_optionsButton.interactable = p_state;
            m_mainMenuButton.interactable = p_state;
            m_quitButton.interactable = p_state;

            m_resumeButtonHoverAnimation.enabled = p_state;
            m_stackpediaButtonHoverAnimation.enabled = p_state;
            m_saveButtonHoverAnimation.enabled = m_canSave && p_state;
            m_optionsButtonHoverAnimation.enabled = p_state;
            m_mainMenuButtonHoverAnimation.enabled = p_state;
            m_quitButtonHoverAnimation.enabled = p_state;
        }

        public void SetSaveButtonState(bool p_state)
        {
            // Stores the flag for later SetAllButtonsState calls and applies it immediately to the
            // save button alone, whatever state the other buttons are in.
            m_canSave = p_state;
            m_saveButtonText.color = p_state ? m_canClickButtonTextColor : m_cannotClickButtonTextColor;
            m_saveButton.interactable = p_state;
            m_saveButtonHoverAnimation.enabled = p_state;
        }

        public void SetQuitGameLocalizedText(LocalizedString p_localizedString)
        {
            // Only the term of the given string is passed, so the Localize component resolves the
            // text itself for the current language.
            m_quitGameButtonLocalize.SetTerm(p_localizedString.mTerm);
        }

        #endregion

        #endregion
    }
}
