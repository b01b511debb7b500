/*
 * Serializable set of paired switches for inputs and UI elements, held by DialogData.blocks and by
 * TutorialStepConfig for use before and after a step. Each pair is a Set* flag plus a state value,
 * and the inspector shows the state only while its Set* flag is on. Hidden states keep their
 * serialized value. The Set* flags have private setters and nothing in the class writes them, so
 * only serialization sets them, while any caller can change a state at runtime.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// Because this is a class rather than a struct, a state changed through one reference is seen
    /// through every reference to the same instance.
    /// </summary>
    [System.Serializable]
    public class BlockElements
    {
        /// <summary>
        /// The field: target puts the attributes on the auto-property's backing field, which is the
        /// member Unity serializes. Header labels the first input pair.
        /// </summary>
        [field: Header("Inputs")]
        [field: SerializeField] public bool SetCardHover { get; private set; }
        /// <summary>
        /// AllowNesting is needed because NaughtyAttributes ShowIf does not act on fields inside a
        /// nested serializable class without it, so every state carries it.
        /// </summary>
        [field: SerializeField] [field: ShowIf(nameof(SetCardHover))] [field: AllowNesting] public bool BlockCardHoverState { get; set; }

        /// <summary>
        /// Space(10) adds a 10-pixel gap before each later pair so that each pair reads as its own
        /// group in the inspector.
        /// </summary>
        [field: SerializeField, Space(10)] public bool SetHoverHint { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetHoverHint))] [field: AllowNesting] public bool HoverHintState { get; set; }

        [field: SerializeField, Space(10)] public bool SetEscPauseGame { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetEscPauseGame))] [field: AllowNesting] public bool EscPauseGameState { get; set; }

        [field: SerializeField, Space(10)] public bool SetCameraControls { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetCameraControls))] [field: AllowNesting] public bool CameraControlsState { get; set; }

        [field: SerializeField, Space(10)] public bool SetBackpackKey { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetBackpackKey))] [field: AllowNesting] public bool BackpackKeyState { get; set; }

        [field: SerializeField, Space(10)] public bool SetRecipeBookKey { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetRecipeBookKey))] [field: AllowNesting] public bool RecipeBookKeyState { get; set; }

        [field: SerializeField, Space(10)] public bool SetFastForwardKey { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetFastForwardKey))] [field: AllowNesting] public bool FastForwardKeyState { get; set; }

        [field: SerializeField, Space(10)] public bool SetStoresKey { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetStoresKey))] [field: AllowNesting] public bool StoresKeyState { get; set; }

        [field: SerializeField, Space(10)] public bool SetTimePauseKey { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetTimePauseKey))] [field: AllowNesting] public bool TimePauseKeyState { get; set; }

        /// <summary>
        /// This is the key pair for the stack PC; SetStackPC at the end of the UI group is a
        /// separate pair.
        /// </summary>
        [field: SerializeField, Space(10)] public bool SetStackPCKey { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetStackPCKey))] [field: AllowNesting] public bool StackPCKeyState { get; set; }

        [field: SerializeField, Space(10)] public bool SetInspectKey { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetInspectKey))] [field: AllowNesting] public bool InspectKeyState { get; set; }

        [field: SerializeField, Space(10)] public bool SetClickKey { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetClickKey))] [field: AllowNesting] public bool ClickKeyState { get; set; }

        [field: SerializeField, Space(10)] public bool SetCardLockKey { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetCardLockKey))] [field: AllowNesting] public bool CardLockKeyState { get; set; }

        /// <summary>
        /// This pair is independent of SetCameraControls above; each has its own state.
        /// </summary>
        [field: SerializeField, Space(10)] public bool SetMoveCamera { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetMoveCamera))] [field: AllowNesting] public bool MoveCameraState { get; set; }

        /// <summary>
        /// The second header starts the UI group. Like the first input pair, its first pair has no
        /// Space.
        /// </summary>
        [field: Header("UI")]
        [field: SerializeField] public bool SetStackpediaAccessible { get; private set; }
        /// <summary>
        /// Unlike the other states, this one has no State suffix in its name.
        /// </summary>
        [field: SerializeField] [field: ShowIf(nameof(SetStackpediaAccessible))] [field: AllowNesting] public bool StackpediaAccessible { get; set; }

        [field: SerializeField, Space(10)] public bool SetSaveButton { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetSaveButton))] [field: AllowNesting] public bool SaveButtonState { get; set; }

        [field: SerializeField, Space(10)] public bool SetExploreButton { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetExploreButton))] [field: AllowNesting] public bool ExploreButtonState { get; set; }

        [field: SerializeField, Space(10)] public bool SetStore { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetStore))] [field: AllowNesting] public bool StoreState { get; set; }

        [field: SerializeField, Space(10)] public bool SetRecipeBook { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetRecipeBook))] [field: AllowNesting] public bool RecipeBookState { get; set; }

        [field: SerializeField, Space(10)] public bool SetShortcutTip { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetShortcutTip))] [field: AllowNesting] public bool ShortcutTipState { get; set; }

        [field: SerializeField, Space(10)] public bool SetBackpack { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetBackpack))] [field: AllowNesting] public bool BackpackState { get; set; }

        [field: SerializeField, Space(10)] public bool SetTimeUI { get; private set; }
        [field: SerializeField] [field: ShowIf(nameof(SetTimeUI))] [field: AllowNesting] public bool TimeUIState { get; set; }

        [field: SerializeField, Space(10)] public bool SetStackPC { get; private set; }
        /// <summary>
        /// Last pair. A new element needs both a Set* flag and a state whose ShowIf names that
        /// flag.
        /// </summary>
        [field: SerializeField] [field: ShowIf(nameof(SetStackPC))] [field: AllowNesting] public bool StackPCState { get; set; }
    }
}
