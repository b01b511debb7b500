// Written in the form of the Input System's generated C# class for the game's "GameplayInputs" actions asset, which is not in the
// repository: maps and actions from InputManager's use of them; action types and bindings are defaults chosen here.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

public partial class @GameplayInputs: IInputActionCollection2, IDisposable
{
    /// <summary>
    /// Owns all four action maps and every action in them; each wrapper member below reads or
    /// changes state on this one asset. It is assigned only in the constructor, and each
    /// GameplayInputs instance parses its own asset, so two instances have separate actions, enable
    /// states and binding masks.
    /// </summary>
    public InputActionAsset asset { get; }
    /// <summary>
    /// Builds the asset and then caches every map and action, and that order is required because
    /// the lookups below need the parsed asset. Each lookup passes true, so a name absent from the
    /// JSON throws during construction rather than leaving a null action to fail later. The new
    /// asset is a Unity object, which is why Dispose destroys it.
    /// </summary>
    public @GameplayInputs()
    {
        // Parses four maps (InGame, SpecialActions, UINavigation, Global) and two control schemes.
        // Each scheme's bindingGroup matches the groups string on the bindings, so masking by
        // Keyboard or Gamepad keeps one device family; mouse bindings sit in the Keyboard group.
        // Composite headers have an empty groups string and their parts carry the group. The left
        // mouse button and Gamepad buttonEast appear in all four maps, so with several maps
        // enabled one press performs an action in each.
        asset = InputActionAsset.FromJson(@"{
    ""name"": ""GameplayInputs"",
    ""maps"": [
        {
            ""name"": ""InGame"",
            ""actions"": [
                { ""name"": ""MoveCursor"", ""type"": ""PassThrough"", ""expectedControlType"": ""Vector2"", ""interactions"": """" },
                { ""name"": ""SellShortcut"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""PutInBackpack"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""LeftClickHold"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""Hold(duration=0.4)"" },
                { ""name"": ""LeftClick"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""MiddleClick"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""RightClick"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""TimeAccelerate"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""TimePause"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""StackPCToggle"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""BackpackToggle"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""RecipesWindowToggle"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""StoresWindowToggle"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""SystemMenuToggle"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""Zoom"", ""type"": ""PassThrough"", ""expectedControlType"": ""Axis"", ""interactions"": """" },
                { ""name"": ""MoveCamera"", ""type"": ""PassThrough"", ""expectedControlType"": ""Vector2"", ""interactions"": """" },
                { ""name"": ""MoveCameraPrecise"", ""type"": ""PassThrough"", ""expectedControlType"": ""Vector2"", ""interactions"": """" },
                { ""name"": ""MoveCameraPreciseModifier"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""Navigate"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"", ""interactions"": """" },
                { ""name"": ""Explore"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""Grid"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" }
            ],
            ""bindings"": [
                { ""name"": """", ""path"": ""<Mouse>/position"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""MoveCursor"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/x"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""SellShortcut"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/buttonWest"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""SellShortcut"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/c"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""PutInBackpack"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/buttonEast"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""PutInBackpack"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Mouse>/leftButton"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""LeftClickHold"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/buttonSouth"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""LeftClickHold"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Mouse>/leftButton"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""LeftClick"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/buttonSouth"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""LeftClick"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Mouse>/middleButton"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""MiddleClick"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/rightStickPress"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""MiddleClick"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Mouse>/rightButton"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""RightClick"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/buttonNorth"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""RightClick"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/f"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""TimeAccelerate"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/rightShoulder"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""TimeAccelerate"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/space"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""TimePause"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/leftShoulder"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""TimePause"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/p"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""StackPCToggle"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/b"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""BackpackToggle"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/r"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""RecipesWindowToggle"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/t"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""StoresWindowToggle"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/escape"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""SystemMenuToggle"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/start"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""SystemMenuToggle"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Mouse>/scroll/y"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""Zoom"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": ""Triggers"", ""path"": ""1DAxis"", ""interactions"": """", ""groups"": """", ""action"": ""Zoom"", ""isComposite"": true, ""isPartOfComposite"": false },
                { ""name"": ""negative"", ""path"": ""<Gamepad>/leftTrigger"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Zoom"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""positive"", ""path"": ""<Gamepad>/rightTrigger"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Zoom"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""WASD"", ""path"": ""2DVector"", ""interactions"": """", ""groups"": """", ""action"": ""MoveCamera"", ""isComposite"": true, ""isPartOfComposite"": false },
                { ""name"": ""up"", ""path"": ""<Keyboard>/w"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""MoveCamera"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""down"", ""path"": ""<Keyboard>/s"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""MoveCamera"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""left"", ""path"": ""<Keyboard>/a"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""MoveCamera"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""right"", ""path"": ""<Keyboard>/d"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""MoveCamera"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""Arrows"", ""path"": ""2DVector"", ""interactions"": """", ""groups"": """", ""action"": ""MoveCamera"", ""isComposite"": true, ""isPartOfComposite"": false },
                { ""name"": ""up"", ""path"": ""<Keyboard>/upArrow"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""MoveCamera"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""down"", ""path"": ""<Keyboard>/downArrow"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""MoveCamera"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""left"", ""path"": ""<Keyboard>/leftArrow"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""MoveCamera"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""right"", ""path"": ""<Keyboard>/rightArrow"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""MoveCamera"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": """", ""path"": ""<Gamepad>/leftStick"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""MoveCamera"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/rightStick"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""MoveCameraPrecise"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/leftShift"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""MoveCameraPreciseModifier"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/leftStickPress"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""MoveCameraPreciseModifier"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/dpad"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/m"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""Explore"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/g"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""Grid"", ""isComposite"": false, ""isPartOfComposite"": false }
            ]
        },
        {
            ""name"": ""SpecialActions"",
            ""actions"": [
                { ""name"": ""LeftClick"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""SkipDialog"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" }
            ],
            ""bindings"": [
                { ""name"": """", ""path"": ""<Mouse>/leftButton"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""LeftClick"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/buttonSouth"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""LeftClick"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/enter"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""SkipDialog"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/buttonEast"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""SkipDialog"", ""isComposite"": false, ""isPartOfComposite"": false }
            ]
        },
        {
            ""name"": ""UINavigation"",
            ""actions"": [
                { ""name"": ""Point"", ""type"": ""PassThrough"", ""expectedControlType"": ""Vector2"", ""interactions"": """" },
                { ""name"": ""Click"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""RightClick"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""MiddleClick"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""ScrollWheel"", ""type"": ""PassThrough"", ""expectedControlType"": ""Vector2"", ""interactions"": """" },
                { ""name"": ""Navigate"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"", ""interactions"": """" },
                { ""name"": ""Submit"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""Cancel"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""ChangeTabRight"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""ChangeTabLeft"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""ReturnFromUIGamepad"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""GoToExplore"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" }
            ],
            ""bindings"": [
                { ""name"": """", ""path"": ""<Mouse>/position"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""Point"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Mouse>/leftButton"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""Click"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Mouse>/rightButton"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""RightClick"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Mouse>/middleButton"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""MiddleClick"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/rightStickPress"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""MiddleClick"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Mouse>/scroll"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""ScrollWheel"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/leftStick"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/dpad"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": ""Arrows"", ""path"": ""2DVector"", ""interactions"": """", ""groups"": """", ""action"": ""Navigate"", ""isComposite"": true, ""isPartOfComposite"": false },
                { ""name"": ""up"", ""path"": ""<Keyboard>/upArrow"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""down"", ""path"": ""<Keyboard>/downArrow"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""left"", ""path"": ""<Keyboard>/leftArrow"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""right"", ""path"": ""<Keyboard>/rightArrow"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": """", ""path"": ""<Keyboard>/enter"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""Submit"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/buttonSouth"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Submit"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/escape"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""Cancel"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/buttonEast"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Cancel"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/e"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""ChangeTabRight"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/rightShoulder"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""ChangeTabRight"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/q"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""ChangeTabLeft"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/leftShoulder"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""ChangeTabLeft"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/buttonEast"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""ReturnFromUIGamepad"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/select"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""GoToExplore"", ""isComposite"": false, ""isPartOfComposite"": false }
            ]
        },
        {
            ""name"": ""Global"",
            ""actions"": [
                { ""name"": ""PickUpAll"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" },
                { ""name"": ""AnyKey"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """" }
            ],
            ""bindings"": [
                { ""name"": """", ""path"": ""<Keyboard>/leftCtrl"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""PickUpAll"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/anyKey"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Mouse>/leftButton"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Mouse>/rightButton"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Mouse>/middleButton"", ""interactions"": """", ""groups"": ""Keyboard"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/buttonSouth"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/buttonEast"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/buttonWest"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/buttonNorth"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/leftShoulder"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/rightShoulder"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/leftTrigger"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/rightTrigger"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/start"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/select"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/leftStickPress"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/rightStickPress"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/dpad/up"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/dpad/down"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/dpad/left"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Gamepad>/dpad/right"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""AnyKey"", ""isComposite"": false, ""isPartOfComposite"": false }
            ]
        }
    ],
    ""controlSchemes"": [
        { ""name"": ""Keyboard"", ""bindingGroup"": ""Keyboard"" },
        { ""name"": ""Gamepad"", ""bindingGroup"": ""Gamepad"" }
    ]
}");
        // InGame
        m_InGame = asset.FindActionMap("InGame", true);
        // A PassThrough action on mouse position: it reports every pointer move without the
        // started and performed phases. It has no gamepad binding, so under a Gamepad mask it has
        // no bound control.
        m_InGame_MoveCursor = m_InGame.FindAction("MoveCursor", true);
        m_InGame_SellShortcut = m_InGame.FindAction("SellShortcut", true);
        // PutInBackpack shares Gamepad buttonEast with SkipDialog, Cancel, ReturnFromUIGamepad and
        // AnyKey in the other maps.
        m_InGame_PutInBackpack = m_InGame.FindAction("PutInBackpack", true);
        // LeftClickHold carries Hold(duration=0.4): it performs only after the button stays down
        // 0.4 seconds and is canceled if released sooner. LeftClick below has the same controls
        // with no interaction, so it performs on the press itself. A long hold therefore performs
        // LeftClick first and LeftClickHold 0.4 seconds later.
        m_InGame_LeftClickHold = m_InGame.FindAction("LeftClickHold", true);
        m_InGame_LeftClick = m_InGame.FindAction("LeftClick", true);
        // Middle mouse and right stick press are also bound to MiddleClick in UINavigation and to
        // AnyKey in Global.
        m_InGame_MiddleClick = m_InGame.FindAction("MiddleClick", true);
        m_InGame_RightClick = m_InGame.FindAction("RightClick", true);
        // The shoulder buttons used by TimeAccelerate and TimePause are also bound to
        // ChangeTabRight and ChangeTabLeft in UINavigation. If both maps are enabled, a shoulder
        // press changes time speed and switches tab together.
        m_InGame_TimeAccelerate = m_InGame.FindAction("TimeAccelerate", true);
        m_InGame_TimePause = m_InGame.FindAction("TimePause", true);
        // StackPCToggle, BackpackToggle, RecipesWindowToggle and StoresWindowToggle have keyboard
        // bindings only, as do Explore and Grid, so under a Gamepad mask these actions never
        // perform.
        m_InGame_StackPCToggle = m_InGame.FindAction("StackPCToggle", true);
        m_InGame_BackpackToggle = m_InGame.FindAction("BackpackToggle", true);
        m_InGame_RecipesWindowToggle = m_InGame.FindAction("RecipesWindowToggle", true);
        m_InGame_StoresWindowToggle = m_InGame.FindAction("StoresWindowToggle", true);
        // Escape here is also Cancel in UINavigation, and Gamepad start is also one of AnyKey's
        // controls.
        m_InGame_SystemMenuToggle = m_InGame.FindAction("SystemMenuToggle", true);
        // Zoom has two sources. The first is mouse scroll y, taken raw. The second is a 1DAxis
        // composite where the left trigger pushes toward -1 and the right trigger toward +1, so a
        // half-pulled right trigger alone gives about 0.5. Scroll readings are not limited to
        // -1..1, so the two sources arrive on different scales.
        m_InGame_Zoom = m_InGame.FindAction("Zoom", true);
        // MoveCamera merges two 2DVector composites (WASD and the arrow keys) with the left stick.
        // The composites use their default normalized digital mode, so W plus D reads about
        // (0.707, 0.707), not (1, 1). Being PassThrough, the action reflects whichever bound
        // control changed last rather than picking one.
        m_InGame_MoveCamera = m_InGame.FindAction("MoveCamera", true);
        // Bound only to the right stick, so under a Keyboard mask this action never changes.
        m_InGame_MoveCameraPrecise = m_InGame.FindAction("MoveCameraPrecise", true);
        // The modifier is a separate Button action. Nothing in this asset ties it to MoveCamera or
        // MoveCameraPrecise, so any combining happens where they are read.
        m_InGame_MoveCameraPreciseModifier = m_InGame.FindAction("MoveCameraPreciseModifier", true);
        // Unlike the PassThrough movers, a Value action goes through started, performed and
        // canceled phases. When enabled, it checks the current control state, so a d-pad already
        // held shows up at once.
        m_InGame_Navigate = m_InGame.FindAction("Navigate", true);
        m_InGame_Explore = m_InGame.FindAction("Explore", true);
        m_InGame_Grid = m_InGame.FindAction("Grid", true);
        // SpecialActions
        m_SpecialActions = asset.FindActionMap("SpecialActions", true);
        // Same two controls as InGame LeftClick. With both maps enabled, a single click performs
        // both actions.
        m_SpecialActions_LeftClick = m_SpecialActions.FindAction("LeftClick", true);
        // Enter is also Submit in UINavigation, and buttonEast is also Cancel there, so a skip
        // press may also submit or cancel if that map is on.
        m_SpecialActions_SkipDialog = m_SpecialActions.FindAction("SkipDialog", true);
        // UINavigation
        m_UINavigation = asset.FindActionMap("UINavigation", true);
        // Mouse position only. Pointing with a gamepad has no binding in this map.
        m_UINavigation_Point = m_UINavigation.FindAction("Point", true);
        m_UINavigation_Click = m_UINavigation.FindAction("Click", true);
        m_UINavigation_RightClick = m_UINavigation.FindAction("RightClick", true);
        m_UINavigation_MiddleClick = m_UINavigation.FindAction("MiddleClick", true);
        // Reads the whole scroll vector, where InGame Zoom reads only its y part.
        m_UINavigation_ScrollWheel = m_UINavigation.FindAction("ScrollWheel", true);
        // Navigate here takes the left stick, the d-pad and an arrow-key composite. As a Value
        // action, it follows the most actuated of these when several move at once. The arrow keys
        // also drive InGame MoveCamera.
        m_UINavigation_Navigate = m_UINavigation.FindAction("Navigate", true);
        m_UINavigation_Submit = m_UINavigation.FindAction("Submit", true);
        // Escape or Gamepad buttonEast. ReturnFromUIGamepad shares buttonEast in this same map, so
        // one gamepad press performs both whenever UINavigation is enabled.
        m_UINavigation_Cancel = m_UINavigation.FindAction("Cancel", true);
        // E or right shoulder, and Q or left shoulder for ChangeTabLeft below.
        m_UINavigation_ChangeTabRight = m_UINavigation.FindAction("ChangeTabRight", true);
        m_UINavigation_ChangeTabLeft = m_UINavigation.FindAction("ChangeTabLeft", true);
        m_UINavigation_ReturnFromUIGamepad = m_UINavigation.FindAction("ReturnFromUIGamepad", true);
        // Gamepad select only; the same button is one of AnyKey's controls in Global.
        m_UINavigation_GoToExplore = m_UINavigation.FindAction("GoToExplore", true);
        // Global
        m_Global = asset.FindActionMap("Global", true);
        // Left Ctrl is its only binding, so there is no gamepad path to this action.
        m_Global_PickUpAll = m_Global.FindAction("PickUpAll", true);
        // AnyKey has several sources: the keyboard's any-key control, the three mouse buttons, and
        // each listed gamepad button, shoulder, trigger, stick press and d-pad direction. Tilting
        // a stick is not bound, so stick movement alone never performs it. Triggers act as buttons
        // here and count only past the press point.
        m_Global_AnyKey = m_Global.FindAction("AnyKey", true);
    }

    /// <summary>
    /// After this, the cached actions and map views refer to a destroyed asset. Object.Destroy
    /// takes effect after the current frame's update, not immediately.
    /// </summary>
    public void Dispose()
    {
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// Forwards to the asset, so a mask set here filters bindings in every map at once. For
    /// example, a mask with groups "Gamepad" leaves only gamepad bindings active, dropping all
    /// keyboard and mouse ones. Null removes the mask.
    /// </summary>
    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    /// <summary>
    /// Restricts which devices the actions may bind to across all maps; null lets them use any
    /// device.
    /// </summary>
    public ReadOnlyArray<InputDevice>? devices
    {
        get => asset.devices;
        set => asset.devices = value;
    }

    /// <summary>
    /// The two schemes from the JSON, Keyboard and Gamepad. They list no required devices, so they
    /// only name binding groups.
    /// </summary>
    public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;

    /// <summary>
    /// Checks ownership by this instance's asset. An action with the same name taken from another
    /// GameplayInputs instance belongs to a different asset.
    /// </summary>
    public bool Contains(InputAction p_action)
    {
        return asset.Contains(p_action);
    }

    /// <summary>
    /// Walks every action of every map, map by map, so names shared across maps appear more than
    /// once.
    /// </summary>
    public IEnumerator<InputAction> GetEnumerator()
    {
        return asset.GetEnumerator();
    }

    /// <summary>
    /// The non-generic form forwards to the generic one, so both kinds of enumeration yield the
    /// same sequence.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Turns on all four maps at once, which activates every overlapping binding noted above. The
    /// per-map structs enable a single map instead.
    /// </summary>
    public void Enable()
    {
        asset.Enable();
    }

    public void Disable()
    {
        asset.Disable();
    }

    /// <summary>
    /// Lists the bindings of every map, including composite headers and their parts. The count is
    /// therefore higher than the number of distinct controls.
    /// </summary>
    public IEnumerable<InputBinding> bindings => asset.bindings;

    /// <summary>
    /// LeftClick, RightClick, MiddleClick and Navigate each exist in two maps, so the "Map/Action"
    /// form picks one unambiguously. With the default false, an unknown name returns null instead
    /// of throwing.
    /// </summary>
    public InputAction FindAction(string p_actionNameOrId, bool p_throwIfNotFound = false)
    {
        return asset.FindAction(p_actionNameOrId, p_throwIfNotFound);
    }

    /// <summary>
    /// Returns the index of the first binding matching the mask within the action given through the
    /// out parameter, or -1 when nothing matches.
    /// </summary>
    public int FindBinding(InputBinding p_bindingMask, out InputAction p_action)
    {
        return asset.FindBinding(p_bindingMask, out p_action);
    }

    // InGame
    private readonly InputActionMap m_InGame;
    /// <summary>
    /// Filled once in the constructor and never reassigned. The struct properties below hand out
    /// these same objects, so handlers added by any path land on one action.
    /// </summary>
    private readonly InputAction m_InGame_MoveCursor;
    private readonly InputAction m_InGame_SellShortcut;
    private readonly InputAction m_InGame_PutInBackpack;
    private readonly InputAction m_InGame_LeftClickHold;
    private readonly InputAction m_InGame_LeftClick;
    private readonly InputAction m_InGame_MiddleClick;
    private readonly InputAction m_InGame_RightClick;
    private readonly InputAction m_InGame_TimeAccelerate;
    private readonly InputAction m_InGame_TimePause;
    private readonly InputAction m_InGame_StackPCToggle;
    private readonly InputAction m_InGame_BackpackToggle;
    private readonly InputAction m_InGame_RecipesWindowToggle;
    private readonly InputAction m_InGame_StoresWindowToggle;
    private readonly InputAction m_InGame_SystemMenuToggle;
    private readonly InputAction m_InGame_Zoom;
    private readonly InputAction m_InGame_MoveCamera;
    private readonly InputAction m_InGame_MoveCameraPrecise;
    private readonly InputAction m_InGame_MoveCameraPreciseModifier;
    private readonly InputAction m_InGame_Navigate;
    private readonly InputAction m_InGame_Explore;
    private readonly InputAction m_InGame_Grid;
    /// <summary>
    /// A small view over the wrapper that holds only a reference, so copies are cheap and all share
    /// the same actions. A default instance has a null wrapper, and any member access on it throws.
    /// </summary>
    public struct InGameActions
    {
        private @GameplayInputs m_Wrapper;
        public InGameActions(@GameplayInputs p_wrapper)
        {
            m_Wrapper = p_wrapper;
        }
        /// <summary>
        /// Each property reads the cached field on the wrapper; no lookup by name happens here.
        /// </summary>
        public InputAction @MoveCursor => m_Wrapper.m_InGame_MoveCursor;
        public InputAction @SellShortcut => m_Wrapper.m_InGame_SellShortcut;
        public InputAction @PutInBackpack => m_Wrapper.m_InGame_PutInBackpack;
        public InputAction @LeftClickHold => m_Wrapper.m_InGame_LeftClickHold;
        public InputAction @LeftClick => m_Wrapper.m_InGame_LeftClick;
        public InputAction @MiddleClick => m_Wrapper.m_InGame_MiddleClick;
        public InputAction @RightClick => m_Wrapper.m_InGame_RightClick;
        public InputAction @TimeAccelerate => m_Wrapper.m_InGame_TimeAccelerate;
        public InputAction @TimePause => m_Wrapper.m_InGame_TimePause;
        public InputAction @StackPCToggle => m_Wrapper.m_InGame_StackPCToggle;
        public InputAction @BackpackToggle => m_Wrapper.m_InGame_BackpackToggle;
        public InputAction @RecipesWindowToggle => m_Wrapper.m_InGame_RecipesWindowToggle;
        public InputAction @StoresWindowToggle => m_Wrapper.m_InGame_StoresWindowToggle;
        public InputAction @SystemMenuToggle => m_Wrapper.m_InGame_SystemMenuToggle;
        public InputAction @Zoom => m_Wrapper.m_InGame_Zoom;
        public InputAction @MoveCamera => m_Wrapper.m_InGame_MoveCamera;
        public InputAction @MoveCameraPrecise => m_Wrapper.m_InGame_MoveCameraPrecise;
        public InputAction @MoveCameraPreciseModifier => m_Wrapper.m_InGame_MoveCameraPreciseModifier;
        public InputAction @Navigate => m_Wrapper.m_InGame_Navigate;
        public InputAction @Explore => m_Wrapper.m_InGame_Explore;
        public InputAction @Grid => m_Wrapper.m_InGame_Grid;
        /// <summary>
        /// Returns the map itself; Enable, Disable and enabled below all go through it.
        /// </summary>
        public InputActionMap Get()
        {
            return m_Wrapper.m_InGame;
        }
        /// <summary>
        /// Enables just this map's actions, leaving the other maps as they are.
        /// </summary>
        public void Enable()
        {
            Get().Enable();
        }
        public void Disable()
        {
            Get().Disable();
        }
        /// <summary>
        /// Reads the map's own enabled state, not the asset-wide one.
        /// </summary>
        public bool enabled => Get().enabled;
        /// <summary>
        /// Lets the struct be passed wherever an InputActionMap is expected, converting through
        /// Get.
        /// </summary>
        public static implicit operator InputActionMap(InGameActions p_set)
        {
            return p_set.Get();
        }
    }
    /// <summary>
    /// Builds a fresh view on each access; since it is a struct wrapping one reference, every copy
    /// sees the same map.
    /// </summary>
    public InGameActions @InGame => new InGameActions(this);

    // SpecialActions
    private readonly InputActionMap m_SpecialActions;
    /// <summary>
    /// Set once in the constructor from the SpecialActions map.
    /// </summary>
    private readonly InputAction m_SpecialActions_LeftClick;
    private readonly InputAction m_SpecialActions_SkipDialog;
    /// <summary>
    /// A view over SpecialActions that, like the InGame view, holds only the wrapper reference.
    /// </summary>
    public struct SpecialActionsActions
    {
        private @GameplayInputs m_Wrapper;
        public SpecialActionsActions(@GameplayInputs p_wrapper)
        {
            m_Wrapper = p_wrapper;
        }
        /// <summary>
        /// LeftClick here is a different action object from InGame LeftClick, even though both
        /// share a name and controls.
        /// </summary>
        public InputAction @LeftClick => m_Wrapper.m_SpecialActions_LeftClick;
        public InputAction @SkipDialog => m_Wrapper.m_SpecialActions_SkipDialog;
        /// <summary>
        /// Returns the SpecialActions map; enabling it on its own leaves InGame clicks inactive.
        /// </summary>
        public InputActionMap Get()
        {
            return m_Wrapper.m_SpecialActions;
        }
        public void Enable()
        {
            Get().Enable();
        }
        public void Disable()
        {
            Get().Disable();
        }
        public bool enabled => Get().enabled;
        /// <summary>
        /// Converts to the SpecialActions map for calls that take an InputActionMap.
        /// </summary>
        public static implicit operator InputActionMap(SpecialActionsActions p_set)
        {
            return p_set.Get();
        }
    }
    /// <summary>
    /// A new view per access, reading the same cached actions every time.
    /// </summary>
    public SpecialActionsActions @SpecialActions => new SpecialActionsActions(this);

    // UINavigation
    private readonly InputActionMap m_UINavigation;
    /// <summary>
    /// Filled in the constructor from the UINavigation map and never reassigned.
    /// </summary>
    private readonly InputAction m_UINavigation_Point;
    private readonly InputAction m_UINavigation_Click;
    private readonly InputAction m_UINavigation_RightClick;
    private readonly InputAction m_UINavigation_MiddleClick;
    private readonly InputAction m_UINavigation_ScrollWheel;
    private readonly InputAction m_UINavigation_Navigate;
    private readonly InputAction m_UINavigation_Submit;
    private readonly InputAction m_UINavigation_Cancel;
    private readonly InputAction m_UINavigation_ChangeTabRight;
    private readonly InputAction m_UINavigation_ChangeTabLeft;
    private readonly InputAction m_UINavigation_ReturnFromUIGamepad;
    private readonly InputAction m_UINavigation_GoToExplore;
    /// <summary>
    /// The UINavigation view, with the same single-reference layout as the other map structs.
    /// </summary>
    public struct UINavigationActions
    {
        private @GameplayInputs m_Wrapper;
        public UINavigationActions(@GameplayInputs p_wrapper)
        {
            m_Wrapper = p_wrapper;
        }
        public InputAction @Point => m_Wrapper.m_UINavigation_Point;
        public InputAction @Click => m_Wrapper.m_UINavigation_Click;
        public InputAction @RightClick => m_Wrapper.m_UINavigation_RightClick;
        public InputAction @MiddleClick => m_Wrapper.m_UINavigation_MiddleClick;
        public InputAction @ScrollWheel => m_Wrapper.m_UINavigation_ScrollWheel;
        public InputAction @Navigate => m_Wrapper.m_UINavigation_Navigate;
        public InputAction @Submit => m_Wrapper.m_UINavigation_Submit;
        public InputAction @Cancel => m_Wrapper.m_UINavigation_Cancel;
        public InputAction @ChangeTabRight => m_Wrapper.m_UINavigation_ChangeTabRight;
        public InputAction @ChangeTabLeft => m_Wrapper.m_UINavigation_ChangeTabLeft;
        /// <summary>
        /// Shares buttonEast with Cancel in this map, so it performs whenever Cancel does from a
        /// gamepad.
        /// </summary>
        public InputAction @ReturnFromUIGamepad => m_Wrapper.m_UINavigation_ReturnFromUIGamepad;
        public InputAction @GoToExplore => m_Wrapper.m_UINavigation_GoToExplore;
        /// <summary>
        /// Returns the UINavigation map that Enable, Disable and enabled operate on.
        /// </summary>
        public InputActionMap Get()
        {
            return m_Wrapper.m_UINavigation;
        }
        /// <summary>
        /// Enabling this map alongside InGame lets the shoulder, escape and click overlaps act in
        /// both maps.
        /// </summary>
        public void Enable()
        {
            Get().Enable();
        }
        public void Disable()
        {
            Get().Disable();
        }
        public bool enabled => Get().enabled;
        /// <summary>
        /// Converts to the UINavigation map where an InputActionMap is required.
        /// </summary>
        public static implicit operator InputActionMap(UINavigationActions p_set)
        {
            return p_set.Get();
        }
    }
    /// <summary>
    /// A new view per access, pointing at the same map every time.
    /// </summary>
    public UINavigationActions @UINavigation => new UINavigationActions(this);

    // Global
    private readonly InputActionMap m_Global;
    /// <summary>
    /// Set once from the Global map in the constructor.
    /// </summary>
    private readonly InputAction m_Global_PickUpAll;
    private readonly InputAction m_Global_AnyKey;
    /// <summary>
    /// The Global view; its map overlaps nearly every button bound elsewhere through AnyKey.
    /// </summary>
    public struct GlobalActions
    {
        private @GameplayInputs m_Wrapper;
        public GlobalActions(@GameplayInputs p_wrapper)
        {
            m_Wrapper = p_wrapper;
        }
        public InputAction @PickUpAll => m_Wrapper.m_Global_PickUpAll;
        /// <summary>
        /// Performs on nearly any button in the other maps, so while Global is enabled it fires
        /// alongside whatever else the press triggers.
        /// </summary>
        public InputAction @AnyKey => m_Wrapper.m_Global_AnyKey;
        /// <summary>
        /// Returns the Global map for the members below.
        /// </summary>
        public InputActionMap Get()
        {
            return m_Wrapper.m_Global;
        }
        /// <summary>
        /// Turns on only PickUpAll and AnyKey, independent of the other maps.
        /// </summary>
        public void Enable()
        {
            Get().Enable();
        }
        public void Disable()
        {
            Get().Disable();
        }
        public bool enabled => Get().enabled;
        /// <summary>
        /// Converts to the Global map for calls taking an InputActionMap.
        /// </summary>
        public static implicit operator InputActionMap(GlobalActions p_set)
        {
            return p_set.Get();
        }
    }
    /// <summary>
    /// A fresh view on each access, holding only the wrapper reference.
    /// </summary>
    public GlobalActions @Global => new GlobalActions(this);
}
