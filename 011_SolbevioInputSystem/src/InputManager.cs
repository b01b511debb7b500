/*
 * Turns raw device input into static UnityEvents that the rest of the game subscribes to, and
 * decides which of those events are allowed to fire. One GameplayInputs object is kept in a static
 * field. OnEnable creates it if needed, sets every permission flag to true and attaches a listener
 * to each action in the InGame, SpecialActions, UINavigation and Global maps. Each listener checks
 * its static m_canInput flag, and some also check tutorial or held-item state, before invoking its
 * event. The static Enable/Disable methods switch whole maps, single actions or those flags.
 * Start, and later the AnyKey listener, choose gamepad or keyboard/mouse mode, store it in
 * InputModeGlobal and announce it through ON_CHANGE_CONTROL_SCHEME.
 */
using System.Collections;
using System.Collections.Generic;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace Solbevio.InputSystem
{
    public class InputManager: MonoBehaviour
    {
        [SerializeField] bool m_inMenu = false;
        const string KBM_SCHEME      = "Keyboard";
        const string GAMEPAD_SCHEME  = "Gamepad";
        /// <summary>
        /// Shared by every instance and every static method. OnEnable creates it, and so does
        /// whichever null-checking static Enable/Disable call runs first, so those callers work
        /// before any InputManager is enabled. EnableInputsPrepareToReturnToHUB, EnableUIToggles
        /// and IsMouseDown do not create it, so it must already exist when they are called.
        /// </summary>
        static GameplayInputs GAMEPLAY_INPUTS;
        /// <summary>
        /// Set true by the modifier's performed phase and false by its canceled phase, but only
        /// while m_canInputCameraMove is true. If camera movement is disabled while the modifier is
        /// held, the value stays true until a release arrives after movement is enabled again.
        /// </summary>
        public static bool IsPreciseCameraModifierPressed {get; private set;}
        /// <summary>
        /// When false, Start goes straight to keyboard/mouse mode and AnyKeyInputListener never
        /// calls CheckCurrentInput, so the mode never changes at runtime.
        /// </summary>
        [SerializeField] bool m_enableGamepad = false;
        /// <summary>
        /// Holds the last value delivered by the MoveCursor action's performed phase; nothing else
        /// writes it.
        /// </summary>
        static Vector2 cursorPos;
        public static GameplayInputs GameplayInputs => GAMEPLAY_INPUTS;
        /// <summary>
        /// In gamepad mode the cursor is treated as the screen centre, whatever the stored pointer
        /// value is. On a 1920x1080 screen this returns (960, 540); otherwise it returns the last
        /// MoveCursor reading.
        /// </summary>
        public static Vector2 CursorPosition => (InGamepadMode ? new Vector2(Screen.width / 2f, Screen.height / 2f) : cursorPos);
        /// <summary>
        /// Divides by the screen size to give a 0–1 position. For example, (480, 270) on 1920x1080
        /// gives (0.25, 0.25). In gamepad mode the result is (0.5, 0.5) because CursorPosition is
        /// the centre.
        /// </summary>
        public static Vector2 CursorPosition01 => new Vector2(CursorPosition.x / Screen.width, CursorPosition.y / Screen.height);
        /// <summary>
        /// Polled each time it is read. It adds this frame's mouse scroll y (0 without a mouse) to
        /// the gamepad value kept by ZoomInputListener (−1, 0 or +1). For example, no wheel
        /// movement with the zoom axis pushed positive gives 1.
        /// </summary>
        public static float CurrentScrollValue => CurrentMouseScrollValue + m_currentGamepadScrollValue;

        /// <summary>
        /// Backed by InputModeGlobal.CURRENT_INPUT_MODE so code outside this class reads the same
        /// value. Only SetGamepadMode and SetKeyboardMouseMode write it through this setter.
        /// </summary>
        public static InputModeGlobal.InputMode CurrentInputMode 
        { 
            get => InputModeGlobal.CURRENT_INPUT_MODE; 
            private set => InputModeGlobal.CURRENT_INPUT_MODE = value;
        }

        /// <summary>
        /// Read by CursorPosition, IsMouseDown, CheckCurrentInput and EnableInGameInputs to branch
        /// between gamepad and pointer behaviour.
        /// </summary>
        public static bool InGamepadMode => CurrentInputMode == InputModeGlobal.InputMode.GAMEPAD;

        /// <summary>
        /// Keys for EnableCommand and DisableCommand. EnableCommand has a case for every value.
        /// DisableCommand has no case for SellCard or PutInBackpack and returns without changing
        /// anything for them.
        /// </summary>
        public enum Command
        {
            FastForward,
            Pause,
            RecipesToggle,
            StoresToggle,
            Zoom,
            LeftClick,
            MiddleClick,
            RightClick,
            StackPCToggle,
            SystemMenu,
            BackpackToggle,
            MoveCamera,
            MoveCameraWithoutNavegate,
            SellCard,
            PutInBackpack,
        }

        /// <summary>
        /// All events are static, so their listener lists last as long as the type is loaded and
        /// are shared by every InputManager instance. Subscribers must remove their own listeners.
        /// </summary>
        public static UnityEvent ON_SELL_SHORTCUT                       = new UnityEvent();
        public static UnityEvent ON_SELL_SHORTCUT_STARTED               = new UnityEvent();
        public static UnityEvent ON_SELL_SHORTCUT_RELEASE               = new UnityEvent();

        public static UnityEvent ON_PUT_IN_BACKPACK_SHORTCUT            = new UnityEvent();
        public static UnityEvent ON_PUT_IN_BACKPACK_SHORTCUT_STARTED    = new UnityEvent();
        public static UnityEvent ON_PUT_IN_BACKPACK_SHORTCUT_RELEASE    = new UnityEvent();

        /// <summary>
        /// ON_LEFT_CLICK_HOLD comes from the separate LeftClickHold action. Both it and
        /// ON_MOUSE_LEFT_CLICK are gated by m_canInputLeftClick and mark the left button as
        /// pressed.
        /// </summary>
        public static UnityEvent ON_LEFT_CLICK_HOLD                     = new UnityEvent();
        public static UnityEvent ON_MOUSE_LEFT_CLICK                    = new UnityEvent();
        public static UnityEvent ON_MOUSE_LEFT_RELEASE                  = new UnityEvent();

        public static UnityEvent ON_MOUSE_MIDDLE_CLICK                  = new UnityEvent();
        public static UnityEvent ON_MOUSE_MIDDLE_RELEASE                = new UnityEvent();

        public static UnityEvent ON_MOUSE_RIGHT_CLICK                   = new UnityEvent();
        public static UnityEvent ON_MOUSE_RIGHT_RELEASE                 = new UnityEvent();

        public static UnityEvent ON_TIME_ACCELERATED_STARTED            = new UnityEvent();
        public static UnityEvent ON_TIME_ACCELERATED                    = new UnityEvent();
        public static UnityEvent ON_TIME_ACCELERATED_RELEASED           = new UnityEvent();
        public static UnityEvent ON_TIME_PAUSED                         = new UnityEvent();
        public static UnityEvent ON_RECIPES_WINDOW_TOGGLED              = new UnityEvent();
        public static UnityEvent ON_STORES_WINDOW_TOGGLED               = new UnityEvent();
        public static UnityEvent ON_SYSTEM_MENU_TOGGLED                 = new UnityEvent();

        public static UnityEvent<float> ON_ZOOM                         = new UnityEvent<float>();
        public static UnityEvent<Vector2> ON_MOVE_CAMERA                = new UnityEvent<Vector2>();
        public static UnityEvent<Vector2> ON_MOVE_CAMERA_PRECISE        = new UnityEvent<Vector2>();
        /// <summary>
        /// Raised by the InGame Navigate action. It shares the m_canInputCameraMove gate with the
        /// camera-move events.
        /// </summary>
        public static UnityEvent<Vector2> ON_NAVIGATE_THROUGH_CARDS     = new UnityEvent<Vector2>();
        /// <summary>
        /// Raised both by InGame.Explore and by UINavigation.GoToExplore, because both actions use
        /// the same pair of listeners.
        /// </summary>
        public static UnityEvent ON_EXPLORE                             = new UnityEvent();
        public static UnityEvent ON_EXPLORE_RELEASE                     = new UnityEvent();

        /// <summary>
        /// The SpecialActions events check no permission flag. Only whether that map is enabled,
        /// through EnableSpecialInputs or DisableSpecialInputs, decides if they fire.
        /// </summary>
        public static UnityEvent ON_MOUSE_LEFT_CLICK_SPECIAL            = new UnityEvent();
        public static UnityEvent ON_MOUSE_LEFT_RELEASE_SPECIAL          = new UnityEvent();

        public static UnityEvent ON_SKIP_DIALOG_SPECIAL_STARTED         = new UnityEvent();
        public static UnityEvent ON_SKIP_DIALOG_SPECIAL                 = new UnityEvent();
        public static UnityEvent ON_SKIP_DIALOG_SPECIAL_RELEASED        = new UnityEvent();

        public static UnityEvent ON_OPEN_STACK_PC                       = new UnityEvent();
        public static UnityEvent ON_OPEN_BACKPACK                       = new UnityEvent();

        /// <summary>
        /// Both click events come from one listener that tells the started phase from the canceled
        /// phase.
        /// </summary>
        public static UnityEvent ON_UI_CLICK_DOWN                       = new UnityEvent();
        public static UnityEvent ON_UI_CLICK_UP                         = new UnityEvent();
        public static UnityEvent<Vector2> ON_UI_NAVIGATE                = new UnityEvent<Vector2>();
        public static UnityEvent ON_UI_RETURN                           = new UnityEvent();
        public static UnityEvent ON_UI_RETURN_RELEASED                  = new UnityEvent();
        public static UnityEvent ON_NEXT_TAB_INPUT                      = new UnityEvent();
        public static UnityEvent ON_PREVIOUS_TAB_INPUT                  = new UnityEvent();
        public static UnityEvent ON_UI_SUBIMIT                          = new UnityEvent();
        public static UnityEvent ON_UI_SUBIMIT_RELEASE                  = new UnityEvent();
        public static UnityEvent RETURN_FROM_UI_GAMEPAD                 = new UnityEvent();
        /// <summary>
        /// Reflects the last call to EnableUINavigationInputs or DisableUINavigationInputs. As a
        /// public field it can also be written from outside.
        /// </summary>
        public static bool IsEnableUINavigation = false;

        public static UnityEvent ON_PICKUP_ALL_INPUT                    = new UnityEvent();
        public static UnityEvent ON_PICKUP_ALL_RELEASED_INPUT           = new UnityEvent();
        public static UnityEvent ON_GRID_INPUT                          = new UnityEvent();

        public static UnityEvent ON_ANY_KEY_INPUT                       = new UnityEvent();

        public static UnityEvent ON_UI_MIDDLE_CLICK                     = new UnityEvent();
        public static UnityEvent ON_UI_MIDDLE_RELEASE                   = new UnityEvent();

        public static UnityEvent ON_UI_EXPLORE_STARTED                  = new UnityEvent();
        public static UnityEvent ON_UI_EXPLORE_RELEASE                  = new UnityEvent();

        /// <summary>
        /// Raised after the cursor state and CurrentInputMode have been updated, with the new mode
        /// as its argument.
        /// </summary>
        public static UnityEvent<InputModeGlobal.InputMode> ON_CHANGE_CONTROL_SCHEME { get; } = new UnityEvent<InputModeGlobal.InputMode>();

        /// <summary>
        /// These flags are a second gate on top of each action's enabled state. EnableCommand
        /// enables the action and sets its flag. DisableCommand mostly clears only the flag, so the
        /// action keeps firing and the listener drops the callback. The field initialisers are
        /// replaced by OnEnable, which sets all of them to true.
        /// </summary>
        static bool m_canInputPickUpAll       = true;
        static bool m_canInputSellShortcut    = false;
        static bool m_canInputPutInBackpackShortcut    = false;
        static bool m_canInputLeftClick       = false;
        static bool m_canInputRightClick      = false;
        static bool m_canInputMiddleClick     = false;
        static bool m_canInputTimeAccelerate  = false;
        static bool m_canInputTimePause       = false;
        static bool m_canInputRecipesToggle   = false;
        static bool m_canInputStackPCToggle   = false;
        static bool m_canInputBackpackToggle  = false;
        static bool m_canInputStoresToggle    = false;
        static bool m_canInputSystemMenu      = false;
        static bool m_canInputZoom            = false;
        static bool m_canInputCameraMove      = false;
        static bool m_canInputExplore         = false;

        /// <summary>
        /// Set by DisableInGameInputs. While it is non-null, EnableInGameInputs only proceeds when
        /// given an equal key. For example, after DisableInGameInputs("a"), EnableInGameInputs()
        /// returns at once, while EnableInGameInputs("a") proceeds and clears it. A later Disable
        /// call overwrites the key.
        /// </summary>
        static string DISABLE_KEY = null;

        /// <summary>
        /// Per-instance record of which mouse buttons are down. SetGamepadMode uses it to send
        /// release events for buttons still held when the player switches to a gamepad.
        /// </summary>
        bool m_leftClickPressed;
        bool m_middleClickPressed;
        bool m_rightClickPressed;

        /// <summary>
        /// Always −1, 0 or +1. Only ZoomInputListener writes it, and only for gamepad zoom input.
        /// </summary>
        static float m_currentGamepadScrollValue;

        /// <summary>
        /// Scratch fields that are overwritten on each use; they carry no meaning between calls.
        /// </summary>
        float l_tempValue;
        Vector2 l_cursorPos;

        /// <summary>
        /// Runs as a coroutine so the mode choice happens one frame after start-up.
        /// </summary>
        IEnumerator Start()
        {
            // Waiting a frame lets every object present at scene start finish its own Start before
            // ON_CHANGE_CONTROL_SCHEME is raised, so their subscriptions are already in place.
            yield return null;
            if(m_enableGamepad)
            {
                InitializeInputType();
            }
            else
            {
                SetKeyboardMouseMode();
            }
        }

        /// <summary>
        /// Re-enabling the component resets every permission flag to true, which undoes any earlier
        /// DisableCommand calls. The SpecialActions and UINavigation listeners are attached here,
        /// but those maps are not enabled; they stay off until their Enable methods are called.
        /// </summary>
        void OnEnable() 
        {
            // Only the first enabled instance creates the object. Every instance adds its own
            // listeners, so two enabled instances would each invoke every event.
            if(GAMEPLAY_INPUTS == null) GAMEPLAY_INPUTS = new GameplayInputs();

            // A chained assignment that sets all sixteen permission flags to true in one
            // statement.
            m_canInputPickUpAll = m_canInputExplore = m_canInputCameraMove = m_canInputZoom = m_canInputSystemMenu = m_canInputStoresToggle = m_canInputBackpackToggle =
            m_canInputStackPCToggle = m_canInputRecipesToggle = m_canInputTimePause = m_canInputTimeAccelerate = m_canInputMiddleClick = m_canInputRightClick = m_canInputLeftClick = m_canInputPutInBackpackShortcut = m_canInputSellShortcut = true;

            #region In game inputs
            // Only the performed phase is hooked, so cursorPos keeps its last value when the
            // pointer stops.
            GAMEPLAY_INPUTS.InGame.MoveCursor.performed          += MoveCursorInputListener;
            GAMEPLAY_INPUTS.InGame.MoveCursor.Enable();
            
            GAMEPLAY_INPUTS.InGame.SellShortcut.started          += SellCardInputStartedListener;
            GAMEPLAY_INPUTS.InGame.SellShortcut.performed        += SellCardInputListener;
            GAMEPLAY_INPUTS.InGame.SellShortcut.canceled         += SellCardInputReleaseListener;
            GAMEPLAY_INPUTS.InGame.SellShortcut.Enable();
            
            GAMEPLAY_INPUTS.InGame.PutInBackpack.started          += PutInBackpackStartedInputListener;
            GAMEPLAY_INPUTS.InGame.PutInBackpack.performed        += PutInBackpackInputListener;
            GAMEPLAY_INPUTS.InGame.PutInBackpack.canceled         += PutInBackpackReleasedInputListener;
            GAMEPLAY_INPUTS.InGame.PutInBackpack.Enable();
            
            GAMEPLAY_INPUTS.InGame.LeftClickHold.performed       += LeftClickHoldInputListener;
            GAMEPLAY_INPUTS.InGame.LeftClickHold.Enable();
            
            GAMEPLAY_INPUTS.InGame.LeftClick.performed           += LeftClickInputListener;
            GAMEPLAY_INPUTS.InGame.LeftClick.canceled            += LeftClickReleaseInputListener;
            GAMEPLAY_INPUTS.InGame.LeftClick.Enable();
            
            GAMEPLAY_INPUTS.InGame.MiddleClick.performed         += MiddleClickInputListener;
            GAMEPLAY_INPUTS.InGame.MiddleClick.canceled          += MiddleClickReleaseInputListener;
            GAMEPLAY_INPUTS.InGame.MiddleClick.Enable();
            
            GAMEPLAY_INPUTS.InGame.RightClick.performed          += RightClickInputListener;
            GAMEPLAY_INPUTS.InGame.RightClick.canceled           += RightClickReleaseInputListener;
            GAMEPLAY_INPUTS.InGame.RightClick.Enable();
            
            GAMEPLAY_INPUTS.InGame.TimeAccelerate.started        += TimeAccelerateStartedInputListener;
            GAMEPLAY_INPUTS.InGame.TimeAccelerate.performed      += TimeAccelerateInputListener;
            GAMEPLAY_INPUTS.InGame.TimeAccelerate.canceled       += TimeAccelerateReleasedInputListener;
            GAMEPLAY_INPUTS.InGame.TimeAccelerate.Enable();
            
            GAMEPLAY_INPUTS.InGame.TimePause.performed           += TimePauseInputListener;
            GAMEPLAY_INPUTS.InGame.TimePause.Enable();
            
            GAMEPLAY_INPUTS.InGame.StackPCToggle.performed       += OpenStackPCInputListener;
            GAMEPLAY_INPUTS.InGame.StackPCToggle.Enable();

            GAMEPLAY_INPUTS.InGame.BackpackToggle.performed      += OpenBackpackInputListener;
            GAMEPLAY_INPUTS.InGame.BackpackToggle.Enable();
            
            GAMEPLAY_INPUTS.InGame.RecipesWindowToggle.performed += RecipeWindowToggleInputListener;
            GAMEPLAY_INPUTS.InGame.RecipesWindowToggle.Enable();
            
            GAMEPLAY_INPUTS.InGame.StoresWindowToggle.performed  += StoresWindowToggleInputListener;
            GAMEPLAY_INPUTS.InGame.StoresWindowToggle.Enable();
            
            GAMEPLAY_INPUTS.InGame.SystemMenuToggle.performed    += SystemMenuToggleInputListener;
            GAMEPLAY_INPUTS.InGame.SystemMenuToggle.Enable();
            
            GAMEPLAY_INPUTS.InGame.Zoom.performed                += ZoomInputListener;
            GAMEPLAY_INPUTS.InGame.Zoom.Enable();
            
            GAMEPLAY_INPUTS.InGame.MoveCamera.performed          += MoveCameraInputListener;
            GAMEPLAY_INPUTS.InGame.MoveCamera.Enable();
            
            GAMEPLAY_INPUTS.InGame.MoveCameraPrecise.performed   += MoveCameraPreciseInputListener;
            GAMEPLAY_INPUTS.InGame.MoveCameraPrecise.Enable();
            
            GAMEPLAY_INPUTS.InGame.MoveCameraPreciseModifier.performed   += MoveCameraPreciseModifierDownInputListener;
            GAMEPLAY_INPUTS.InGame.MoveCameraPreciseModifier.canceled    += MoveCameraPreciseModifierUpInputListener;
            GAMEPLAY_INPUTS.InGame.MoveCameraPreciseModifier.Enable();
            
            GAMEPLAY_INPUTS.InGame.Navigate.performed             += NavigateThroughCardsInputListener;
            GAMEPLAY_INPUTS.InGame.Navigate.Enable();
            
            GAMEPLAY_INPUTS.InGame.Explore.performed             += ExploreInputListener;
            GAMEPLAY_INPUTS.InGame.Explore.canceled              += ExploreInputReleaseListener;
            GAMEPLAY_INPUTS.InGame.Explore.Enable();
            
            GAMEPLAY_INPUTS.InGame.Grid.performed                += GridInputListener;
            GAMEPLAY_INPUTS.InGame.Grid.Enable();

            // Enabling the map turns on every action it contains, including Explore and Grid,
            // which were also enabled just above.
            GAMEPLAY_INPUTS.InGame.Enable();
            #endregion

            #region Special Actions
            // These callbacks only arrive once EnableSpecialInputs turns the SpecialActions map
            // on.
            GAMEPLAY_INPUTS.SpecialActions.LeftClick.performed      += SpecialLeftClickInputListener;
            GAMEPLAY_INPUTS.SpecialActions.LeftClick.canceled       += SpecialLeftClickReleaseInputListener;

            GAMEPLAY_INPUTS.SpecialActions.SkipDialog.started      += SpecialDialogSkipStartedInputListener;
            GAMEPLAY_INPUTS.SpecialActions.SkipDialog.performed     += SpecialDialogSkipInputListener;
            GAMEPLAY_INPUTS.SpecialActions.SkipDialog.canceled      += SpecialDialogSkipReleasedInputListener;
            #endregion
            #region UIInputs
            // The same listener gets both phases and uses context.started or context.canceled to
            // pick the down or up event.
            GAMEPLAY_INPUTS.UINavigation.Click.started += UIClickInputListener;
            GAMEPLAY_INPUTS.UINavigation.Click.canceled += UIClickInputListener;

            // Only the started phase is hooked, so later performed updates while the input is held
            // do not raise ON_UI_NAVIGATE.
            GAMEPLAY_INPUTS.UINavigation.Navigate.started += UINavigateInputListener;
            GAMEPLAY_INPUTS.UINavigation.Cancel.performed += ReturnUIInputListener;
            GAMEPLAY_INPUTS.UINavigation.Cancel.canceled += ReturnUIReleasedInputListener;
            GAMEPLAY_INPUTS.UINavigation.ChangeTabRight.performed += NextTabInputListener;
            GAMEPLAY_INPUTS.UINavigation.ChangeTabLeft.performed += PreviousTabInputListener;

            GAMEPLAY_INPUTS.UINavigation.ReturnFromUIGamepad.performed += ReturnFromUIGamepadListener;
            #region UIGameplayInputs
            
            GAMEPLAY_INPUTS.UINavigation.MiddleClick.performed          += UIMiddleClickInputListener;
            GAMEPLAY_INPUTS.UINavigation.MiddleClick.canceled           += UIMiddleClickReleaseInputListener;

            #region Gamepad 
            GAMEPLAY_INPUTS.UINavigation.Submit.started                 += UISumitimListener;
            GAMEPLAY_INPUTS.UINavigation.Submit.canceled                += UISumitimReleaseListener;
            #endregion
            // GoToExplore reuses the in-game Explore listeners, so it is subject to the same
            // m_canInputExplore and held-item checks.
            GAMEPLAY_INPUTS.UINavigation.GoToExplore.performed         += ExploreInputListener;
            GAMEPLAY_INPUTS.UINavigation.GoToExplore.canceled          += ExploreInputReleaseListener;
            #endregion
            #endregion

            // The Global map holds PickUpAll and AnyKey. AnyKey drives the runtime switching
            // between gamepad and keyboard/mouse.
            GAMEPLAY_INPUTS.Global.PickUpAll.performed += PickUpAllInputListener;
            GAMEPLAY_INPUTS.Global.PickUpAll.canceled += PickUpAllReleasedInputListener;

            GAMEPLAY_INPUTS.Global.AnyKey.performed     += AnyKeyInputListener;
            GAMEPLAY_INPUTS.Global.AnyKey.Enable();
            
            GAMEPLAY_INPUTS.Global.Enable();
        }

        /// <summary>
        /// Removes every listener that OnEnable added. It disables only MoveCursor and the Global
        /// map, so the InGame, SpecialActions and UINavigation maps keep their enabled state on the
        /// shared object.
        /// </summary>
        void OnDisable() 
        {
            GAMEPLAY_INPUTS.InGame.MoveCursor.performed          -= MoveCursorInputListener;
            GAMEPLAY_INPUTS.InGame.MoveCursor.Disable();
            
            GAMEPLAY_INPUTS.InGame.SellShortcut.started          -= SellCardInputStartedListener;
            GAMEPLAY_INPUTS.InGame.SellShortcut.performed        -= SellCardInputListener;
            GAMEPLAY_INPUTS.InGame.SellShortcut.canceled         -= SellCardInputReleaseListener;
            
            GAMEPLAY_INPUTS.InGame.PutInBackpack.started          -= PutInBackpackStartedInputListener;
            GAMEPLAY_INPUTS.InGame.PutInBackpack.performed        -= PutInBackpackInputListener;
            GAMEPLAY_INPUTS.InGame.PutInBackpack.canceled         -= PutInBackpackReleasedInputListener;
            
            GAMEPLAY_INPUTS.InGame.LeftClickHold.performed       -= LeftClickHoldInputListener;
            
            GAMEPLAY_INPUTS.InGame.LeftClick.performed           -= LeftClickInputListener;
            GAMEPLAY_INPUTS.InGame.LeftClick.canceled            -= LeftClickReleaseInputListener;
            
            GAMEPLAY_INPUTS.InGame.MiddleClick.performed         -= MiddleClickInputListener;
            GAMEPLAY_INPUTS.InGame.MiddleClick.canceled          -= MiddleClickReleaseInputListener;
            
            GAMEPLAY_INPUTS.InGame.RightClick.performed          -= RightClickInputListener;
            GAMEPLAY_INPUTS.InGame.RightClick.canceled           -= RightClickReleaseInputListener;
            
            GAMEPLAY_INPUTS.InGame.TimeAccelerate.started        -= TimeAccelerateStartedInputListener;
            GAMEPLAY_INPUTS.InGame.TimeAccelerate.performed      -= TimeAccelerateInputListener;
            GAMEPLAY_INPUTS.InGame.TimeAccelerate.canceled       -= TimeAccelerateReleasedInputListener;
            
            GAMEPLAY_INPUTS.InGame.TimePause.performed           -= TimePauseInputListener;
            
            GAMEPLAY_INPUTS.InGame.StackPCToggle.performed       -= OpenStackPCInputListener;
            
            GAMEPLAY_INPUTS.InGame.BackpackToggle.performed      -= OpenBackpackInputListener;
            
            GAMEPLAY_INPUTS.InGame.RecipesWindowToggle.performed -= RecipeWindowToggleInputListener;
            
            GAMEPLAY_INPUTS.InGame.StoresWindowToggle.performed  -= StoresWindowToggleInputListener;
            
            GAMEPLAY_INPUTS.InGame.SystemMenuToggle.performed    -= SystemMenuToggleInputListener;
            
            GAMEPLAY_INPUTS.InGame.Zoom.performed                -= ZoomInputListener;
            
            GAMEPLAY_INPUTS.InGame.MoveCamera.performed          -= MoveCameraInputListener;
            
            GAMEPLAY_INPUTS.InGame.MoveCameraPrecise.performed   -= MoveCameraPreciseInputListener;
            
            GAMEPLAY_INPUTS.InGame.MoveCameraPreciseModifier.performed  -= MoveCameraPreciseModifierDownInputListener;
            GAMEPLAY_INPUTS.InGame.MoveCameraPreciseModifier.canceled   -= MoveCameraPreciseModifierUpInputListener;
            
            GAMEPLAY_INPUTS.InGame.Navigate.performed            -= NavigateThroughCardsInputListener;
            
            GAMEPLAY_INPUTS.InGame.Explore.performed             -= ExploreInputListener;
            GAMEPLAY_INPUTS.InGame.Explore.canceled              -= ExploreInputReleaseListener;
            
            GAMEPLAY_INPUTS.InGame.Grid.performed                -= GridInputListener;
            #region Special Actions
            GAMEPLAY_INPUTS.SpecialActions.LeftClick.performed      -= SpecialLeftClickInputListener;
            GAMEPLAY_INPUTS.SpecialActions.LeftClick.canceled       -= SpecialLeftClickReleaseInputListener;
            GAMEPLAY_INPUTS.SpecialActions.SkipDialog.started      -= SpecialDialogSkipStartedInputListener;
            GAMEPLAY_INPUTS.SpecialActions.SkipDialog.performed     -= SpecialDialogSkipInputListener;
            GAMEPLAY_INPUTS.SpecialActions.SkipDialog.canceled      -= SpecialDialogSkipReleasedInputListener;
            #endregion
            #region UIInputs
            GAMEPLAY_INPUTS.UINavigation.Click.started -= UIClickInputListener;
            GAMEPLAY_INPUTS.UINavigation.Click.canceled -= UIClickInputListener;

            GAMEPLAY_INPUTS.UINavigation.Submit.started -= UISumitimListener;
            GAMEPLAY_INPUTS.UINavigation.Submit.canceled -= UISumitimReleaseListener;

            GAMEPLAY_INPUTS.UINavigation.Navigate.started -= UINavigateInputListener;
            GAMEPLAY_INPUTS.UINavigation.Cancel.performed -= ReturnUIInputListener;
            GAMEPLAY_INPUTS.UINavigation.Cancel.canceled -= ReturnUIReleasedInputListener;
            GAMEPLAY_INPUTS.UINavigation.ChangeTabRight.performed -= NextTabInputListener;
            GAMEPLAY_INPUTS.UINavigation.ChangeTabLeft.performed -= PreviousTabInputListener;
            GAMEPLAY_INPUTS.UINavigation.ReturnFromUIGamepad.performed -= ReturnFromUIGamepadListener;
            GAMEPLAY_INPUTS.UINavigation.MiddleClick.performed          -= UIMiddleClickInputListener;
            GAMEPLAY_INPUTS.UINavigation.MiddleClick.canceled           -= UIMiddleClickReleaseInputListener;
            #endregion
            GAMEPLAY_INPUTS.UINavigation.GoToExplore.performed -= ExploreInputListener;
            GAMEPLAY_INPUTS.UINavigation.GoToExplore.canceled  -= ExploreInputReleaseListener;
            #region Global
            GAMEPLAY_INPUTS.Global.PickUpAll.performed -= PickUpAllInputListener;
            GAMEPLAY_INPUTS.Global.PickUpAll.canceled -= PickUpAllReleasedInputListener;
            GAMEPLAY_INPUTS.Global.AnyKey.performed     -= AnyKeyInputListener;
            #endregion
            // After this, AnyKey no longer reaches any listener, so the mode cannot switch while
            // this component is disabled.
            GAMEPLAY_INPUTS.Global.Disable();
        }

        /// <summary>
        /// Hides the cursor first. If a gamepad is connected it goes to gamepad mode; otherwise
        /// SetKeyboardMouseMode makes the cursor visible again.
        /// </summary>
        void InitializeInputType()
        {
            Cursor.visible = false;

            if(m_enableGamepad && Gamepad.current != null)
            {
                SetGamepadMode(Gamepad.current);
            }
            else
            {
                SetKeyboardMouseMode();
            }
        }

        #region GAMEPLAY INPUTS
        #region IN GAME INPUTS
        /// <summary>
        /// Stores the raw pointer position that CursorPosition returns outside gamepad mode.
        /// </summary>
        void MoveCursorInputListener(InputAction.CallbackContext p_context) 
        {
            cursorPos = p_context.ReadValue<Vector2>();
        }
        
        /// <summary>
        /// All three TimeAccelerate phases check the same flag. If the flag changes while the input
        /// is held, a started event can arrive without a matching release, or the other way round.
        /// </summary>
        void TimeAccelerateStartedInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputTimeAccelerate) return;
            ON_TIME_ACCELERATED_STARTED?.Invoke();
        }

        void TimeAccelerateInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputTimeAccelerate) return;
            ON_TIME_ACCELERATED?.Invoke();
        }

        void TimeAccelerateReleasedInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputTimeAccelerate) return;
            ON_TIME_ACCELERATED_RELEASED?.Invoke();
        }

        /// <summary>
        /// Keyboard Escape is dropped before any other check, so an Escape binding on TimePause
        /// never raises ON_TIME_PAUSED. Pausing is also blocked while QueueGlobal.IsQueueRunning is
        /// true.
        /// </summary>
        void TimePauseInputListener(InputAction.CallbackContext p_context)
        {
            // The null-conditional keeps a callback with no control from throwing; the device type
            // check then picks out keyboard input.
            if(p_context.control?.device is Keyboard device)
            {
                if(p_context.control == device.escapeKey) return;
            }

            if(!m_canInputTimePause || QueueGlobal.IsQueueRunning) return;
            ON_TIME_PAUSED?.Invoke();
        }

        void OpenStackPCInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputStackPCToggle) return;
            ON_OPEN_STACK_PC?.Invoke();
        }

        void OpenBackpackInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputBackpackToggle) return;
            ON_OPEN_BACKPACK?.Invoke();
        }

        void RecipeWindowToggleInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputRecipesToggle) return;
            ON_RECIPES_WINDOW_TOGGLED?.Invoke();
        }

        void StoresWindowToggleInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputStoresToggle) return;
            ON_STORES_WINDOW_TOGGLED?.Invoke();
        }

        void SystemMenuToggleInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputSystemMenu) return;
            ON_SYSTEM_MENU_TOGGLED?.Invoke();
        }

        /// <summary>
        /// All three sell phases are also dropped while Tutorial.IN_INTRO is true, in addition to
        /// the permission flag.
        /// </summary>
        void SellCardInputStartedListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputSellShortcut) return;
            if(Tutorial.IN_INTRO) return;

            ON_SELL_SHORTCUT_STARTED?.Invoke();
        }

        void SellCardInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputSellShortcut) return;
            if(Tutorial.IN_INTRO) return;

            ON_SELL_SHORTCUT?.Invoke();
        }

        void SellCardInputReleaseListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputSellShortcut) return;
            if(Tutorial.IN_INTRO) return;

            ON_SELL_SHORTCUT_RELEASE?.Invoke();
        }

        /// <summary>
        /// These listeners check only m_canInputPutInBackpackShortcut.
        /// EnableCommand(BackpackToggle) enables the PutInBackpack action but does not set this
        /// flag, which stays at whatever OnEnable left.
        /// </summary>
        void PutInBackpackStartedInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputPutInBackpackShortcut) return;
            ON_PUT_IN_BACKPACK_SHORTCUT_STARTED?.Invoke();
        }

        void PutInBackpackInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputPutInBackpackShortcut) return;
            ON_PUT_IN_BACKPACK_SHORTCUT?.Invoke();
        }

        void PutInBackpackReleasedInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputPutInBackpackShortcut) return;
            ON_PUT_IN_BACKPACK_SHORTCUT_RELEASE?.Invoke();
        }

        /// <summary>
        /// Polled directly instead of going through an action. Without a mouse, Mouse.current is
        /// null and the value is 0.
        /// </summary>
        private static float CurrentMouseScrollValue =>  Mouse.current?.scroll.ReadValue().y ?? 0;
        #endregion

        #region MOUSE
        /// <summary>
        /// Both left-click sources set m_leftClickPressed, so a hold and a plain click each lead to
        /// a synthetic release if the player switches to gamepad.
        /// </summary>
        void LeftClickHoldInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputLeftClick) return;
            ON_LEFT_CLICK_HOLD?.Invoke();
            m_leftClickPressed = true;
        }

        void LeftClickInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputLeftClick) return;
            ON_MOUSE_LEFT_CLICK?.Invoke();
            m_leftClickPressed = true;
        }

        /// <summary>
        /// The release is also gated. If left click is disabled between press and release, no
        /// ON_MOUSE_LEFT_RELEASE is raised and m_leftClickPressed stays true until SetGamepadMode
        /// or a later release uses it.
        /// </summary>
        void LeftClickReleaseInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputLeftClick) return;
            ON_MOUSE_LEFT_RELEASE?.Invoke();
            m_leftClickPressed = false;
        }

        void MiddleClickInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputMiddleClick) return;
            ON_MOUSE_MIDDLE_CLICK?.Invoke();
            m_middleClickPressed = true;
        }

        void MiddleClickReleaseInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputMiddleClick) return;
            ON_MOUSE_MIDDLE_RELEASE?.Invoke();
            m_middleClickPressed = false;
        }

        void RightClickInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputRightClick) return;
            ON_MOUSE_RIGHT_CLICK?.Invoke();
            m_rightClickPressed = true;
        }

        void RightClickReleaseInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputRightClick) return;
            ON_MOUSE_RIGHT_RELEASE?.Invoke();
            m_rightClickPressed = false;
        }
        #endregion

        #region Zoom And Move Camera
        /// <summary>
        /// Only gamepad input changes anything here; mouse zoom is read through CurrentScrollValue
        /// instead. The analog value is reduced to its sign: 0.3 gives 1, −0.7 gives −1, and a
        /// value near 0 gives 0. The result is held until the next performed callback.
        /// </summary>
        void ZoomInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputZoom) return;

            if(p_context.control.device is Gamepad)
            {
                l_tempValue = p_context.ReadValue<float>();
                // Mathf.Approximately is used so that tiny floating-point residue around zero
                // counts as no zoom, instead of producing a ±1 step.
                if((Mathf.Approximately(l_tempValue, 0)))
                {
                    m_currentGamepadScrollValue = 0;
                    return;
                }
                m_currentGamepadScrollValue = (l_tempValue > 0) ? 1 : -1;
            }
        }

        /// <summary>
        /// Passes the action's Vector2 to subscribers unchanged. Scaling and direction are left to
        /// them.
        /// </summary>
        void MoveCameraInputListener(InputAction.CallbackContext p_context) 
        {
            if(!m_canInputCameraMove) return;
            ON_MOVE_CAMERA?.Invoke(p_context.ReadValue<Vector2>());
        }

        void MoveCameraPreciseInputListener(InputAction.CallbackContext p_context) 
        {
            if(!m_canInputCameraMove) return;
            ON_MOVE_CAMERA_PRECISE?.Invoke(p_context.ReadValue<Vector2>());
        }

        /// <summary>
        /// The modifier only records state. Subscribers to ON_MOVE_CAMERA_PRECISE or other readers
        /// check IsPreciseCameraModifierPressed themselves.
        /// </summary>
        void MoveCameraPreciseModifierDownInputListener(InputAction.CallbackContext p_context) 
        {
            if(!m_canInputCameraMove) return;
            IsPreciseCameraModifierPressed = true;
        }
        void MoveCameraPreciseModifierUpInputListener(InputAction.CallbackContext p_context) 
        {
            if(!m_canInputCameraMove) return;
            IsPreciseCameraModifierPressed = false;
        }

        /// <summary>
        /// Gated by the camera-move flag, not by a flag of its own, so DisableCommand(MoveCamera)
        /// silences card navigation as well.
        /// </summary>
        void NavigateThroughCardsInputListener(InputAction.CallbackContext p_context) 
        {
            if(!m_canInputCameraMove) return;
            ON_NAVIGATE_THROUGH_CARDS?.Invoke(p_context.ReadValue<Vector2>());
        }

        #endregion
        #region Explore
        /// <summary>
        /// Explore is ignored while HeldDraggableGlobal.HELD_DRAGGABLE tests true, so the event
        /// does not fire while an item is being dragged.
        /// </summary>
        void ExploreInputListener(InputAction.CallbackContext p_context) 
        {
            if(!m_canInputExplore) return;
            if(HeldDraggableGlobal.HELD_DRAGGABLE) return;
            ON_EXPLORE?.Invoke();
        }
        /// <summary>
        /// The release has the same check, so picking something up between press and release means
        /// subscribers never see ON_EXPLORE_RELEASE.
        /// </summary>
        void ExploreInputReleaseListener(InputAction.CallbackContext p_context) 
        {
            if(!m_canInputExplore) return;
            if(HeldDraggableGlobal.HELD_DRAGGABLE) return;
            ON_EXPLORE_RELEASE?.Invoke();
        }
        #endregion
        #endregion

        #region Special Actions
        /// <summary>
        /// The special left click is separate from the InGame LeftClick. It checks no flag and does
        /// not touch m_leftClickPressed.
        /// </summary>
        void SpecialLeftClickInputListener(InputAction.CallbackContext p_context)
        {
            ON_MOUSE_LEFT_CLICK_SPECIAL?.Invoke();
        }

        void SpecialLeftClickReleaseInputListener(InputAction.CallbackContext p_context)
        {
            ON_MOUSE_LEFT_RELEASE_SPECIAL?.Invoke();
        }

        /// <summary>
        /// The three SkipDialog phases map one-to-one onto the three skip events, with no gating
        /// beyond the SpecialActions map state.
        /// </summary>
        void SpecialDialogSkipStartedInputListener(InputAction.CallbackContext p_context) 
        {
            ON_SKIP_DIALOG_SPECIAL_STARTED?.Invoke();
        }
        void SpecialDialogSkipInputListener(InputAction.CallbackContext p_context) 
        {
            ON_SKIP_DIALOG_SPECIAL?.Invoke();
        }

        void SpecialDialogSkipReleasedInputListener(InputAction.CallbackContext p_context) 
        {
            ON_SKIP_DIALOG_SPECIAL_RELEASED?.Invoke();
        }
        #endregion

        #region In Game UI
        /// <summary>
        /// Any phase other than started or canceled is ignored. Only those two are subscribed in
        /// any case.
        /// </summary>
        void UIClickInputListener(InputAction.CallbackContext p_context)
        {
            if (p_context.started)
            {
                ON_UI_CLICK_DOWN?.Invoke();
            }
            else if(p_context.canceled)
            {
                ON_UI_CLICK_UP?.Invoke();
            }
        }

        void UINavigateInputListener(InputAction.CallbackContext p_context)
        {
            ON_UI_NAVIGATE?.Invoke(p_context.ReadValue<Vector2>());
        }

        void ReturnUIInputListener(InputAction.CallbackContext p_context)
        {
            ON_UI_RETURN?.Invoke();
        }

        void ReturnUIReleasedInputListener(InputAction.CallbackContext p_context)
        {
            ON_UI_RETURN_RELEASED?.Invoke();
        }

        void NextTabInputListener(InputAction.CallbackContext p_context)
        {
            ON_NEXT_TAB_INPUT?.Invoke();
        }
        
        void PreviousTabInputListener(InputAction.CallbackContext p_context)
        {
            ON_PREVIOUS_TAB_INPUT?.Invoke();
        }

        void UISumitimListener(InputAction.CallbackContext p_context)
        {
            ON_UI_SUBIMIT?.Invoke();
        }

        void UISumitimReleaseListener(InputAction.CallbackContext p_context)
        {
            ON_UI_SUBIMIT_RELEASE?.Invoke();
        }

        /// <summary>
        /// Raised for the ReturnFromUIGamepad action. That action has no Enable call of its own and
        /// is turned on by UINavigation.Enable.
        /// </summary>
        void ReturnFromUIGamepadListener(InputAction.CallbackContext p_context)
        {
            RETURN_FROM_UI_GAMEPAD?.Invoke();
        }
        #endregion
        
        /// <summary>
        /// Pick-up-all only fires while something is held. The release fires regardless, so
        /// subscribers can get a release after the held item was dropped.
        /// </summary>
        void PickUpAllInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputPickUpAll) return;
            if(!HeldDraggableGlobal.HELD_DRAGGABLE) return;
            ON_PICKUP_ALL_INPUT?.Invoke();
        }

        void PickUpAllReleasedInputListener(InputAction.CallbackContext p_context)
        {
            if(!m_canInputPickUpAll) return;
            ON_PICKUP_ALL_RELEASED_INPUT?.Invoke();
        }

        /// <summary>
        /// No permission flag applies here; only the InGame map's enabled state decides whether
        /// Grid fires.
        /// </summary>
        void GridInputListener(InputAction.CallbackContext p_context)
        {
            ON_GRID_INPUT?.Invoke();
        }

        void UIMiddleClickInputListener(InputAction.CallbackContext p_context)
        {
            ON_UI_MIDDLE_CLICK?.Invoke();
        }

        void UIMiddleClickReleaseInputListener(InputAction.CallbackContext p_context)
        {
            ON_UI_MIDDLE_RELEASE?.Invoke();
        }


        /// <summary>
        /// The device check runs before ON_ANY_KEY_INPUT is raised, so listeners of both events
        /// already see the updated CurrentInputMode.
        /// </summary>
        void AnyKeyInputListener(InputAction.CallbackContext p_context) 
        {
            if(m_enableGamepad) CheckCurrentInput(p_context.control.device);
            ON_ANY_KEY_INPUT?.Invoke();
        }

        #region Management
        /// <summary>
        /// Pairs with DisableInGameInputs through DISABLE_KEY. Once past the key check, it clears
        /// the key and unblocks CardHover. During the intro it enables only the mouse actions, plus
        /// camera movement in gamepad mode. Otherwise it re-enables the whole InGame map and allows
        /// pausing. The m_canInput flags are not changed.
        /// </summary>
        public static void EnableInGameInputs(string p_key = null) 
        {
            if(DISABLE_KEY != null)
            {
                // A null or different key leaves inputs disabled. Equals is called on the stored
                // key, so a null p_key simply fails the comparison.
                if(!DISABLE_KEY.Equals(p_key)) return;
            }
            DISABLE_KEY = null;

            if(GAMEPLAY_INPUTS == null) GAMEPLAY_INPUTS = new GameplayInputs();
            CardHover.BLOCKED = false;

            // During the intro the full InGame map is not re-enabled, so time controls, window
            // toggles and other keyboard actions stay off.
            if(Tutorial.IN_INTRO)
            {
                EnableMouseCommands();
                if(InGamepadMode) EnableCommand(InputManager.Command.MoveCamera);
            }
            else
            {
                GAMEPLAY_INPUTS.InGame.Enable();
                IsPauseEnabled.PAUSE_ENABLED = true;
            }
        }

        /// <summary>
        /// Stores the key even when it is null, replacing any earlier key. It disables the whole
        /// InGame map and pausing, but does not block CardHover.
        /// </summary>
        public static void DisableInGameInputs(string p_key = null) 
        {
            DISABLE_KEY = p_key;
            if(GAMEPLAY_INPUTS == null) GAMEPLAY_INPUTS = new GameplayInputs();
            GAMEPLAY_INPUTS.InGame.Disable();
            IsPauseEnabled.PAUSE_ENABLED = false;
        }
        /// <summary>
        /// Turns on the SpecialActions map whose listeners OnEnable attached. The map stays
        /// independent of the InGame map's state.
        /// </summary>
        public static void EnableSpecialInputs()
        {
           if(GAMEPLAY_INPUTS == null) GAMEPLAY_INPUTS = new GameplayInputs();
           GAMEPLAY_INPUTS.SpecialActions.Enable();
        }

        public static void DisableSpecialInputs()
        {
           if(GAMEPLAY_INPUTS == null) GAMEPLAY_INPUTS = new GameplayInputs();
           GAMEPLAY_INPUTS.SpecialActions.Disable();
        }

        /// <summary>
        /// The map Enable already turns on every action in it. The explicit calls that follow name
        /// the commonly used ones. IsEnableUINavigation then records that UI navigation is on.
        /// </summary>
        public static void EnableUINavigationInputs()
        {
            if(GAMEPLAY_INPUTS == null) GAMEPLAY_INPUTS = new GameplayInputs();
            GAMEPLAY_INPUTS.UINavigation.Enable();
            GAMEPLAY_INPUTS.UINavigation.Point.Enable();
            GAMEPLAY_INPUTS.UINavigation.Click.Enable();
            GAMEPLAY_INPUTS.UINavigation.RightClick.Enable();
            GAMEPLAY_INPUTS.UINavigation.MiddleClick.Enable();
            GAMEPLAY_INPUTS.UINavigation.Cancel.Enable();
            GAMEPLAY_INPUTS.UINavigation.ChangeTabRight.Enable();
            GAMEPLAY_INPUTS.UINavigation.ChangeTabLeft.Enable();

            GAMEPLAY_INPUTS.UINavigation.Navigate.Enable();
            GAMEPLAY_INPUTS.UINavigation.Submit.Enable();
            GAMEPLAY_INPUTS.UINavigation.ScrollWheel.Enable();
            IsEnableUINavigation = true;
        }

        /// <summary>
        /// Mirror of EnableUINavigationInputs. It also covers GoToExplore and ReturnFromUIGamepad
        /// through the map Disable.
        /// </summary>
        public static void DisableUINavigationInputs()
        {
            if(GAMEPLAY_INPUTS == null) GAMEPLAY_INPUTS = new GameplayInputs();
            GAMEPLAY_INPUTS.UINavigation.Disable();
            GAMEPLAY_INPUTS.UINavigation.Point.Disable();
            GAMEPLAY_INPUTS.UINavigation.Click.Disable();
            GAMEPLAY_INPUTS.UINavigation.RightClick.Disable();
            GAMEPLAY_INPUTS.UINavigation.MiddleClick.Disable();
            GAMEPLAY_INPUTS.UINavigation.Cancel.Disable();
            GAMEPLAY_INPUTS.UINavigation.ChangeTabRight.Disable();
            GAMEPLAY_INPUTS.UINavigation.ChangeTabLeft.Disable();
            GAMEPLAY_INPUTS.UINavigation.Navigate.Disable();
            GAMEPLAY_INPUTS.UINavigation.Submit.Disable();
            GAMEPLAY_INPUTS.UINavigation.ScrollWheel.Disable();
            IsEnableUINavigation = false;
        }
        
        /// <summary>
        /// Does nothing while IsPauseEnabled.FORCE_RETURN_TO_HUB is set. Most cases enable the
        /// action and set its permission flag together. SellCard and PutInBackpack only enable the
        /// action and rely on flags set by OnEnable. Enabling a single action also works while its
        /// map is otherwise disabled.
        /// </summary>
        public static void EnableCommand(Command p_command)
        {
            if (IsPauseEnabled.FORCE_RETURN_TO_HUB) return;

            if(GAMEPLAY_INPUTS == null) GAMEPLAY_INPUTS = new GameplayInputs();
            switch(p_command)
            {
                case Command.FastForward:
                GAMEPLAY_INPUTS.InGame.TimeAccelerate.Enable();
                m_canInputTimeAccelerate = true;
                break;
                case Command.Pause:
                GAMEPLAY_INPUTS.InGame.TimePause.Enable();
                IsPauseEnabled.PAUSE_ENABLED = true;
                m_canInputTimePause = true;
                break;
                case Command.RecipesToggle: 
                GAMEPLAY_INPUTS.InGame.RecipesWindowToggle.Enable();
                m_canInputRecipesToggle = true;
                break;
                case Command.StoresToggle:
                GAMEPLAY_INPUTS.InGame.StoresWindowToggle.Enable();
                m_canInputStoresToggle = true;
                break;
                case Command.StackPCToggle:
                GAMEPLAY_INPUTS.InGame.StackPCToggle.Enable();
                m_canInputStackPCToggle = true;
                break;
                case Command.SystemMenu:
                GAMEPLAY_INPUTS.InGame.SystemMenuToggle.Enable();
                m_canInputSystemMenu = true;
                break;
                // BackpackToggle also enables the PutInBackpack action but sets only
                // m_canInputBackpackToggle.
                case Command.BackpackToggle:
                GAMEPLAY_INPUTS.InGame.PutInBackpack.Enable();
                GAMEPLAY_INPUTS.InGame.BackpackToggle.Enable();
                m_canInputBackpackToggle = true;
                break;
                // MoveCamera enables Navigate as well; MoveCameraWithoutNavegate enables the same
                // camera actions but leaves Navigate as it was.
                case Command.MoveCamera:
                GAMEPLAY_INPUTS.InGame.MoveCamera.Enable();
                GAMEPLAY_INPUTS.InGame.MoveCameraPrecise.Enable();
                GAMEPLAY_INPUTS.InGame.MoveCameraPreciseModifier.Enable();
                GAMEPLAY_INPUTS.InGame.Navigate.Enable();
                m_canInputCameraMove = true;
                break;
                case Command.MoveCameraWithoutNavegate:
                GAMEPLAY_INPUTS.InGame.MoveCamera.Enable();
                GAMEPLAY_INPUTS.InGame.MoveCameraPrecise.Enable();
                GAMEPLAY_INPUTS.InGame.MoveCameraPreciseModifier.Enable();
                m_canInputCameraMove = true;
                break;
                case Command.Zoom:
                GAMEPLAY_INPUTS.InGame.Zoom.Enable();
                m_canInputZoom = true;
                break;
                case Command.LeftClick:
                GAMEPLAY_INPUTS.InGame.LeftClick.Enable();
                GAMEPLAY_INPUTS.InGame.LeftClickHold.Enable();
                m_canInputLeftClick = true;
                break;
                case Command.MiddleClick:
                GAMEPLAY_INPUTS.InGame.MiddleClick.Enable();
                m_canInputMiddleClick = true;
                break;
                case Command.RightClick:
                GAMEPLAY_INPUTS.InGame.RightClick.Enable();
                m_canInputRightClick = true;
                break;
                case Command.PutInBackpack:
                GAMEPLAY_INPUTS.InGame.PutInBackpack.Enable();
                break;
                case Command.SellCard:
                GAMEPLAY_INPUTS.InGame.SellShortcut.Enable();
                break;
                default:
                return;
            }
        }

        /// <summary>
        /// Unlike EnableCommand, this runs even while FORCE_RETURN_TO_HUB is set. Apart from camera
        /// movement, it only clears flags and leaves the actions enabled, so their callbacks still
        /// arrive and are dropped by the listeners.
        /// </summary>
        public static void DisableCommand(Command p_command)
        {
            if(GAMEPLAY_INPUTS == null) GAMEPLAY_INPUTS = new GameplayInputs();
            switch(p_command)
            {
                case Command.FastForward:
                m_canInputTimeAccelerate = false;
                break;
                case Command.Pause:
                IsPauseEnabled.PAUSE_ENABLED = false;
                m_canInputTimePause = false;
                break;
                case Command.RecipesToggle: 
                m_canInputRecipesToggle = false;
                break;
                case Command.StoresToggle:
                m_canInputStoresToggle = false;
                break;
                case Command.StackPCToggle:
                m_canInputStackPCToggle = false;
                break;
                case Command.SystemMenu:
                m_canInputSystemMenu = false;
                break;
                case Command.BackpackToggle:
                m_canInputBackpackToggle = false;
                break;
                // Both camera commands disable the Navigate action as well as clearing the flag.
                // Either one stops card navigation and all camera-move events.
                case Command.MoveCamera:
                case Command.MoveCameraWithoutNavegate:
                GAMEPLAY_INPUTS.InGame.Navigate.Disable();
                m_canInputCameraMove = false;
                break;
                case Command.Zoom:
                m_canInputZoom = false;
                break;
                case Command.LeftClick:
                m_canInputLeftClick = false;
                break;
                case Command.MiddleClick:
                m_canInputMiddleClick = false;
                break;
                case Command.RightClick:
                m_canInputRightClick = false;
                break;
                default:
                return;
            }
        }

        /// <summary>
        /// Enables actions without touching any m_canInput flag, so a command cleared by
        /// DisableCommand stays silent even after this call. It does not cover SystemMenuToggle,
        /// Zoom or the mouse buttons.
        /// </summary>
        public static void EnableKeyboardCommands()
        {
            if (IsPauseEnabled.FORCE_RETURN_TO_HUB) return;

            if(GAMEPLAY_INPUTS == null) GAMEPLAY_INPUTS = new GameplayInputs();
            GAMEPLAY_INPUTS.InGame.TimeAccelerate.Enable();
            GAMEPLAY_INPUTS.InGame.TimePause.Enable();
            IsPauseEnabled.PAUSE_ENABLED = true;
            GAMEPLAY_INPUTS.InGame.RecipesWindowToggle.Enable();
            GAMEPLAY_INPUTS.InGame.StackPCToggle.Enable();
            GAMEPLAY_INPUTS.InGame.BackpackToggle.Enable();
            GAMEPLAY_INPUTS.InGame.StoresWindowToggle.Enable();
            GAMEPLAY_INPUTS.InGame.MoveCamera.Enable();
            GAMEPLAY_INPUTS.InGame.MoveCameraPrecise.Enable();
            GAMEPLAY_INPUTS.InGame.MoveCameraPreciseModifier.Enable();
            GAMEPLAY_INPUTS.InGame.Navigate.Enable();
            GAMEPLAY_INPUTS.InGame.Explore.Enable();
            GAMEPLAY_INPUTS.InGame.SellShortcut.Enable();
            GAMEPLAY_INPUTS.InGame.PutInBackpack.Enable();
        }

        /// <summary>
        /// Disables the same set of actions that EnableKeyboardCommands enables and turns pausing
        /// off. The permission flags are left unchanged.
        /// </summary>
        public static void DisableKeyboardCommands()
        {
            if(GAMEPLAY_INPUTS == null) GAMEPLAY_INPUTS = new GameplayInputs();
            GAMEPLAY_INPUTS.InGame.TimeAccelerate.Disable();
            GAMEPLAY_INPUTS.InGame.TimePause.Disable();
            IsPauseEnabled.PAUSE_ENABLED = false;
            GAMEPLAY_INPUTS.InGame.RecipesWindowToggle.Disable();
            GAMEPLAY_INPUTS.InGame.StackPCToggle.Disable();
            GAMEPLAY_INPUTS.InGame.BackpackToggle.Disable();
            GAMEPLAY_INPUTS.InGame.StoresWindowToggle.Disable();
            GAMEPLAY_INPUTS.InGame.MoveCamera.Disable();
            GAMEPLAY_INPUTS.InGame.MoveCameraPrecise.Disable();
            GAMEPLAY_INPUTS.InGame.MoveCameraPreciseModifier.Disable();
            GAMEPLAY_INPUTS.InGame.Navigate.Disable();
            GAMEPLAY_INPUTS.InGame.Explore.Disable();
            GAMEPLAY_INPUTS.InGame.SellShortcut.Disable();
            GAMEPLAY_INPUTS.InGame.PutInBackpack.Disable();
        }

        /// <summary>
        /// Switches a fixed subset of InGame actions on or off together. TimeAccelerate, TimePause,
        /// StackPCToggle, SystemMenuToggle, SellShortcut and the mouse actions are not touched. It
        /// needs GAMEPLAY_INPUTS to exist already.
        /// </summary>
        public static void EnableInputsPrepareToReturnToHUB(bool p_enable)
        {
            if(!p_enable)
            {
                GAMEPLAY_INPUTS.InGame.RecipesWindowToggle.Disable();
                GAMEPLAY_INPUTS.InGame.BackpackToggle.Disable();
                GAMEPLAY_INPUTS.InGame.StoresWindowToggle.Disable();
                GAMEPLAY_INPUTS.InGame.PutInBackpack.Disable();
                GAMEPLAY_INPUTS.InGame.Explore.Disable();
                GAMEPLAY_INPUTS.InGame.MoveCamera.Disable();
                GAMEPLAY_INPUTS.InGame.MoveCameraPrecise.Disable();
                GAMEPLAY_INPUTS.InGame.MoveCameraPreciseModifier.Disable();
                GAMEPLAY_INPUTS.InGame.Navigate.Disable();
            }
            else
            {
                GAMEPLAY_INPUTS.InGame.RecipesWindowToggle.Enable();
                GAMEPLAY_INPUTS.InGame.BackpackToggle.Enable();
                GAMEPLAY_INPUTS.InGame.StoresWindowToggle.Enable();
                GAMEPLAY_INPUTS.InGame.PutInBackpack.Enable();
                GAMEPLAY_INPUTS.InGame.Explore.Enable();
                GAMEPLAY_INPUTS.InGame.MoveCamera.Enable();
                GAMEPLAY_INPUTS.InGame.MoveCameraPrecise.Enable();
                GAMEPLAY_INPUTS.InGame.MoveCameraPreciseModifier.Enable();
                GAMEPLAY_INPUTS.InGame.Navigate.Enable();
            }
        }

        /// <summary>
        /// Enables the window toggles together with Explore and Navigate. It needs GAMEPLAY_INPUTS
        /// to exist already, since it does not create it.
        /// </summary>
        static void  EnableUIToggles()
        {
            GAMEPLAY_INPUTS.InGame.RecipesWindowToggle.Enable();
            GAMEPLAY_INPUTS.InGame.StackPCToggle.Enable();
            GAMEPLAY_INPUTS.InGame.BackpackToggle.Enable();
            GAMEPLAY_INPUTS.InGame.StoresWindowToggle.Enable();
            GAMEPLAY_INPUTS.InGame.Explore.Enable();
            GAMEPLAY_INPUTS.InGame.Navigate.Enable();
        }

        /// <summary>
        /// Covers zoom and all mouse-button actions. During the intro this is the only InGame group
        /// that EnableInGameInputs turns back on.
        /// </summary>
        public static void EnableMouseCommands()
        {
            if(GAMEPLAY_INPUTS == null) GAMEPLAY_INPUTS = new GameplayInputs();
            GAMEPLAY_INPUTS.InGame.Zoom.Enable();
            GAMEPLAY_INPUTS.InGame.LeftClickHold.Enable();
            GAMEPLAY_INPUTS.InGame.LeftClick.Enable();
            GAMEPLAY_INPUTS.InGame.MiddleClick.Enable();
            GAMEPLAY_INPUTS.InGame.RightClick.Enable();
        }

        public static void DisableMouseCommands()
        {
            if(GAMEPLAY_INPUTS == null) GAMEPLAY_INPUTS = new GameplayInputs();
            GAMEPLAY_INPUTS.InGame.Zoom.Disable();
            GAMEPLAY_INPUTS.InGame.LeftClickHold.Disable();
            GAMEPLAY_INPUTS.InGame.LeftClick.Disable();
            GAMEPLAY_INPUTS.InGame.MiddleClick.Disable();
            GAMEPLAY_INPUTS.InGame.RightClick.Disable();
        }
        #endregion

        #region Gamepad/Keyboard
        /// <summary>
        /// Switches mode only when the device family differs from the current mode. A gamepad
        /// button in gamepad mode does nothing, while a keyboard key in gamepad mode calls
        /// SetKeyboardMouseMode. Devices that are neither gamepad, keyboard nor mouse are ignored.
        /// </summary>
        void CheckCurrentInput(InputDevice p_device)
        {
            if (p_device is Gamepad gamepad)
            {
                if (!InGamepadMode)
                {
                	SetGamepadMode(gamepad);
                }
                return;
            }

            if (p_device is Keyboard || p_device is Mouse)
            {
                if (InGamepadMode)
                {
                	SetKeyboardMouseMode();
                }
                return;
            }
        }

        /// <summary>
        /// Hides and locks the cursor, then sends release events for any mouse buttons still marked
        /// as pressed, so holds begun with the mouse do not stay stuck. The pressed flags
        /// themselves are not cleared here.
        /// </summary>
        void SetGamepadMode(Gamepad p_gamepad)
        {        
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;

            if(m_leftClickPressed)
            {
                ON_MOUSE_LEFT_RELEASE?.Invoke();
            }
            
            if(m_middleClickPressed)
            {
                ON_MOUSE_MIDDLE_RELEASE?.Invoke();
            }
            
            if(m_rightClickPressed)
            {
                ON_MOUSE_RIGHT_RELEASE?.Invoke();
            }
            // The mode is stored before the event is raised, so subscribers that read
            // InGamepadMode or CursorPosition see the new state.
            CurrentInputMode = InputModeGlobal.InputMode.GAMEPAD;
            ON_CHANGE_CONTROL_SCHEME?.Invoke(CurrentInputMode);
            CheckCurrentGamepadType(p_gamepad);
        }

        /// <summary>
        /// Clears the EventSystem's selected UI object so no gamepad-highlighted element stays
        /// selected under the pointer. This needs an EventSystem in the scene, because
        /// EventSystem.current is used without a null check.
        /// </summary>
        void SetKeyboardMouseMode()
        {
            EventSystem.current.SetSelectedGameObject(null);
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            CurrentInputMode = InputModeGlobal.InputMode.KEYBOARD_MOUSE;
            ON_CHANGE_CONTROL_SCHEME?.Invoke(CurrentInputMode);
        }

        /// <summary>
        /// Only a DualShock gets a side effect, its light bar set to green; the other recognised
        /// types are just logged. Any other gamepad falls through without action.
        /// </summary>
        void CheckCurrentGamepadType(Gamepad p_gamepad)
        {
            if(p_gamepad is UnityEngine.InputSystem.DualShock.DualShockGamepad dualShockGamepad)
            {
                dualShockGamepad.SetLightBarColor(Color.green);
                Debug.Log("dualshock");
                return;
            }
            
            if(p_gamepad is UnityEngine.InputSystem.Switch.SwitchProControllerHID)
            {
                Debug.Log("switchpro");
                return;
            }

            if(p_gamepad is UnityEngine.InputSystem.XInput.XInputController)
            {
                Debug.Log("xinput");
                return;
            }
        }


        /// <summary>
        /// The bounds are inclusive. On 1920x1080, (1920, 0) counts as on screen and (−1, 500) does
        /// not. In gamepad mode this is always true because CursorPosition is the screen centre.
        /// </summary>
        bool IsCursorOnScreen()
        {
            l_cursorPos = InputManager.CursorPosition;
            return (l_cursorPos.x >= 0 && l_cursorPos.x <= Screen.width && l_cursorPos.y >= 0 && l_cursorPos.y <= Screen.height);
        }
        /// <summary>
        /// Always false in gamepad mode. Otherwise it polls the InGame LeftClick action directly
        /// instead of using m_leftClickPressed, and it needs GAMEPLAY_INPUTS to exist.
        /// </summary>
        public static bool IsMouseDown()
        {
            return (InGamepadMode) ? false : GAMEPLAY_INPUTS.InGame.LeftClick.IsPressed();
        }
        #endregion
    }
}
