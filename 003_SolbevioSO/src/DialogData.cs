/*
 * Serializable description of one tutorial dialog line: its localized text, an optional gamepad
 * variant, a character image, input blocks, highlight targets and a parameter option. Each has*
 * bool only controls which dependent fields the NaughtyAttributes inspector shows. Hidden fields
 * stay serialized with their last values.
 */
using System;
using I2.Loc;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Solbevio.SO
{
    [Serializable]
    public struct DialogData
    {
        public LocalizedString dialog;
        
        public bool hasGamepadTutorial;

        [ShowIf(nameof(hasGamepadTutorial))]
        [AllowNesting]
        public LocalizedString dialogGamepad;

        [ShowIf(nameof(hasGamepadTutorial))]
        [AllowNesting]
        public bool onlyShowWithGamepad;

        /// <summary>
        /// This is an array, so one line can reference several input actions.
        /// </summary>
        public InputActionReference[] hasSpecificButton;
        public Sprite characterImage;

        public bool hasBlocks;
        [ShowIf(nameof(hasBlocks))]
        [AllowNesting]
        public BlockElements blocks;

        public bool hasHighlight;
        [ShowIf(nameof(hasHighlight))]
        [AllowNesting]
        public HighlightType highlight;
        [ShowIf(nameof(hasHighlight))]
        [AllowNesting]
        public CardDataConfig highlightCard;

        [Tooltip("Optional: highlights the first board card with this tag. Used when the exact card is unknown " +
                 "(e.g. any Blueprint). Takes priority below highlightCard.")]
        [ShowIf(nameof(hasHighlight))]
        [AllowNesting]
        public CardTag highlightCardTag;

        [Tooltip("Hides the skip button while this line is shown (e.g. when the assistant is presenting the compass).")]
        public bool hideSkipButton;

        public bool hasParam;
        [ShowIf(nameof(hasParam))]
        [AllowNesting]
        public bool showSolbeviosCapturedParam;
        /// <summary>
        /// This shows whenever hasGamepadTutorial is set, regardless of hasHighlight, even though
        /// it sits after the hasParam fields.
        /// </summary>
        [ShowIf(nameof(hasGamepadTutorial))]
        [AllowNesting]
        public bool hasHighlightGamepad;
        
        /// <summary>
        /// The And operator shows this only when both hasGamepadTutorial and hasHighlightGamepad
        /// are true.
        /// </summary>
        [ShowIf(EConditionOperator.And, nameof(hasGamepadTutorial), nameof(hasHighlightGamepad))]
        [AllowNesting]
        public HighlightType highlightGamepad;
    }
}
