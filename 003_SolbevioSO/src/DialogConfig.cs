/*
 * Holds a speaking character card and an ordered list of dialog lines. GetCharacterPerDialog
 * returns a line's own image when it has one; otherwise it falls back to the character's
 * NORMAL-rarity main art. The index must lie within Dialogs.
 */
using System.Collections.Generic;
using Solbevio.Cards;
using Solbevio.Utilities;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Tutorial_Step_XX_Instruction_00_Dialog_00", menuName = "ScriptableObjects/Dialog/Dialog")]
    public class DialogConfig : ScriptableObject
    {
        [field: SerializeField] public CardDataConfig Character { get; private set;}
        [field: SerializeField] public List<DialogData> Dialogs { get; private set; }

        public Sprite GetCharacterPerDialog(int p_dialogID)
        {
            return Dialogs[p_dialogID].characterImage != null ? Dialogs[p_dialogID].characterImage : Character.MainArt(CardRarity.NORMAL);
        }
    }
}
