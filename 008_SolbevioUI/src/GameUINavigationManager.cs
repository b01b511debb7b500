/*
 * Switches keyboard, mouse and UI-navigation inputs as UI screens open and close and as the player
 * changes control scheme, and on gamepad gives focus to the topmost open screen. OnEnable
 * subscribes to the input manager's scheme-change event and to the UI manager's open-any and
 * close-every events. AnyUIOpened and EveryUIClosed set the shared m_anyUIOpened flag that
 * HandleControlSchemeChange reads. EveryUIClosed ends with RefreshNavigation, which reruns the
 * scheme handler with the current mode unless the map UI is active.
 */
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using Solbevio.InputSystem;
namespace Solbevio.UI
{
    public class GameUINavigationManager : Singleton<GameUINavigationManager>
    {
        private RecipesUI RecipesUI => UIManager.Instance.RecipesUI;
        private StoresUI StoresUI => UIManager.Instance.StoresUI;
        private DialogUI DialogUI => UIManager.Instance.DialogUI;
        private DialogUI PopUpUI => UIManager.Instance.PopUpUI;
        private ExploreUI ExploreUI => UIManager.Instance.ExploreUI;
        private InspectCardUI InspectCardUI => UIManager.Instance.InspectCardUI;
        private CaptureUI CaptureUI => UIManager.Instance.CaptureCardUI;
        private EvolutionUI EvolutionUI => UIManager.Instance.EvolutionCardUI;
        private KnockedOutUI KnockedOutUI => UIManager.Instance.KnockedOutUI;
        private StackPcUI StackPcUI => UIManager.Instance.StackPcUI;
        private PauseUI PauseUI => UIManager.Instance.PauseUI;
        private OptionsUI OptionsUI => UIManager.Instance.OptionsUI;
        private Stackpedia Stackpedia => UIManager.Instance.Stackpedia;
        private Prompt Prompt => Prompt.Instance;
        /// <summary>
        /// Set by AnyUIOpened and cleared by EveryUIClosed; in gamepad mode it decides whether
        /// keyboard and mouse commands are blocked.
        /// </summary>
        private bool m_anyUIOpened;

        private void OnEnable()
        {
            InputManager.ON_CHANGE_CONTROL_SCHEME.AddListener(HandleControlSchemeChange);
            UIManager.Instance.OnOpenAnyUI += AnyUIOpened;
            UIManager.Instance.OnCloseEveryUI += EveryUIClosed;
        }
        private void OnDisable()
        {
            InputManager.ON_CHANGE_CONTROL_SCHEME.RemoveListener(HandleControlSchemeChange);
            // Unsubscribes from the UI manager only while its instance is non-null, since the
            // event access below would otherwise dereference null.
            if (UIManager.Instance != null)
            {
                UIManager.Instance.OnOpenAnyUI -= AnyUIOpened;
                UIManager.Instance.OnCloseEveryUI -= EveryUIClosed;
            }
        }

        public bool GetAnyUIOpened => m_anyUIOpened;
        void AnyUIOpened()
        {
            // On gamepad, keyboard and mouse commands are turned off while a UI is open, and UI
            // navigation is turned on only if it is not already enabled.
            if (InputManager.InGamepadMode)
            {
                InputManager.DisableKeyboardCommands();
                InputManager.DisableMouseCommands();
                if (!InputManager.IsEnableUINavigation)
                {
                    InputManager.EnableUINavigationInputs();
                }
            }
            else
            {
                InputManager.EnableKeyboardCommands();
                InputManager.EnableMouseCommands();
            }
            m_anyUIOpened = true;
        }
        void EveryUIClosed()
        {
            m_anyUIOpened = false;
            // While the preparation UI is still active, inputs are restored through the
            // return-to-hub path instead of plain keyboard and mouse.
            if (UIManager.Instance.PreparationUI.IsActive)
            {
                InputManager.EnableInputsPrepareToReturnToHUB(true);
            }
            else
            {
                InputManager.EnableKeyboardCommands();
                InputManager.EnableMouseCommands();
            }
            if (InputManager.IsEnableUINavigation)
            {
                InputManager.DisableUINavigationInputs();
            }
            // Clearing the selection drops the focus left on the closed UI before
            // RefreshNavigation reapplies the current scheme.
            EventSystem.current.SetSelectedGameObject(null);
            RefreshNavigation();
        }
        public void RefreshNavigation()
        {
            // While the map UI is active and enabled, no scheme handling runs, so its input state
            // is left as it is.
            if (!UIManager.Instance.MapUI.isActiveAndEnabled)
            {
                HandleControlSchemeChange(InputManager.CurrentInputMode);
            }
        }

        private void HandleControlSchemeChange(InputModeGlobal.InputMode p_mode)
        {
            if (p_mode == InputModeGlobal.InputMode.GAMEPAD)
            {
                // Gamepad with no UI open keeps keyboard and mouse enabled and selects nothing;
                // with a UI open they are disabled and the checks below pick what to focus.
                if (m_anyUIOpened)
                {
                    InputManager.DisableKeyboardCommands();
                    InputManager.DisableMouseCommands();
                }
                else
                {
                    InputManager.EnableKeyboardCommands();
                    InputManager.EnableMouseCommands();
                    return;
                }

                // While a tutorial is displaying, the input switches above still apply but focus
                // is not moved.
                if (Utilities.Tutorial.DISPLAYING) return;

                // Screens are checked from prompt down to dialogs, and the first active one gets
                // navigation and focus. Knocked-out, evolution, capture, dialog and pop-up screens
                // only end the search and leave navigation untouched.
                if (Prompt.Showing)
                {
                    InputManager.EnableUINavigationInputs();
                    Prompt.ConfirmButton.Select();
                    return;
                }
                if (Stackpedia.Open)
                {
                    InputManager.EnableUINavigationInputs();
                    Stackpedia.SelectFirstEntry();
                    return;
                }
                if (OptionsUI.IsActive)
                {
                    InputManager.EnableUINavigationInputs();
                    OptionsUI.m_mainSelectable?.Select();
                    return;
                }
                if (PauseUI.IsActive)
                {
                    InputManager.EnableUINavigationInputs();
                    PauseUI.m_mainSelectable?.Select();
                    return;
                }
                if (StackPcUI.IsOpen)
                {
                    InputManager.EnableUINavigationInputs();
                    StackPcUI.SelectFirstSlot();
                    return;
                }
                if (KnockedOutUI.IsActive || EvolutionUI.IsActive || CaptureUI.IsActive)
                {
                    return;
                }
                if (InspectCardUI.IsActive)
                {
                    InputManager.EnableUINavigationInputs();
                    InspectCardUI.ManageNavigationSelection(null);
                    return;
                }
                if (DialogUI.IsActive || PopUpUI.IsActive)
                {
                    return;
                }
            }
            else if (m_anyUIOpened)
            {
                // Leaving gamepad while a UI is open re-enables the keyboard and mouse commands
                // that gamepad mode had disabled.
                InputManager.EnableKeyboardCommands();
                InputManager.EnableMouseCommands();
            }
        }
    }
}
