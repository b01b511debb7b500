/*
 * One tutorial step instruction asset: the window type, the dialog text, a wait before it shows,
 * where a pop-up sits, and the blocks set when the instruction starts.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Tutorial_Step_XX_Instruction_00", menuName = "ScriptableObjects/Tutorial/Instruction")]
    public class InstructionConfig : ScriptableObject
    {
        [field: SerializeField]
        public TutorialWindowType Type { get; private set; }

        [field: SerializeField]
        public DialogConfig Text { get; private set; }

        [field: SerializeField, Tooltip("When instruction begins, wait before the dialog is called")]
        public float DelayBeforeShowing { get; private set; }

        /// <summary>
        /// Shown only for POP_UP windows, and CENTER unless changed.
        /// </summary>
        [field: SerializeField, ShowIf(nameof(Type), TutorialWindowType.POP_UP)]
        public TutorialInstructionPosition Position { get; private set; } = TutorialInstructionPosition.CENTER;

        [field: SerializeField, Tooltip("These blocks are set in the beginning of the instruction")]
        public BlockElements BlockElements { get; private set; }
    }
}
