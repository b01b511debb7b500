using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using Solbevio.InputSystem;
namespace Solbevio.UI
{
    /// <summary>
    /// Picks the selected control in the main menu when the gamepad becomes the input scheme.
    /// </summary>
    public class MenuNavigationManager : Singleton<MenuNavigationManager>
    {
        [SerializeField] private MenuUI m_menuUI;
        [SerializeField] private SaveSlotsUI m_saveSlotsUI;
        [SerializeField] private OptionsUI m_optionsUI;
        [SerializeField] private Prompt m_promptUI;

        private void OnEnable()
        {
            InputManager.ON_CHANGE_CONTROL_SCHEME.AddListener(HandleControlSchemeChange);
        }
        private void OnDisable()
        {
            InputManager.ON_CHANGE_CONTROL_SCHEME.RemoveListener(HandleControlSchemeChange);
        }

        public void RefreshNavigation()
        {
            HandleControlSchemeChange(InputManager.CurrentInputMode);
        }

        private void HandleControlSchemeChange(InputModeGlobal.InputMode p_mode)
        {
            if (p_mode == InputModeGlobal.InputMode.GAMEPAD)
            {
                // Enabled before any branch, so every menu state, including a showing prompt, gets
                // gamepad navigation.
                InputManager.EnableUINavigationInputs();

                // A prompt sits above everything, then save slots and options above the main menu,
                // so they are checked in that order; otherwise the main menu's control is selected.
                if (m_promptUI.Showing)
                {
                    // A prompt selects its confirm button so the gamepad can answer it.
                    m_promptUI.ConfirmButton.Select();
                    return;
                }
                if (m_saveSlotsUI.IsActive)
                {
                    m_saveSlotsUI.m_mainSelectable?.Select();
                    return;
                }
                if (m_optionsUI.IsActive)
                {
                    m_optionsUI.m_mainSelectable?.Select();
                    return;
                }
                m_menuUI.m_mainSelectable?.Select();
            }
        }
    }
}
