/*
 * Decides whether a card may be stacked under another card. The check uses either an explicit list
 * of card configs or tag masks. CanStackUnderCardOrTag checks the config list first and tries tags
 * only when that fails.
 */
#pragma warning disable IDE1006 // Naming Styles
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [Serializable]
    [CreateAssetMenu(fileName = "StackReference", menuName = "ScriptableObjects/Cards/Stack Data", order = 100)]
    public class StackDataConfig : ScriptableObject
    {
        /// <summary>
        /// Matched by reference against the target card's Config.
        /// </summary>
        public List<CardDataConfig> canStackUnder;
        public List<CardTag> canStackUnderTags;

        bool l_canStack;

        public bool CanStackUnder(CardBehavior p_cardBehavior)
        {
            for (int i = 0; i < canStackUnder.Count; i++)
            {
                if (canStackUnder[i] == p_cardBehavior.Config)
                    return true;
            }
            return false;
        }

        public bool CanStackUnderTag(CardTag p_tag)
        {
            for (int i = 0; i < canStackUnderTags.Count; i++)
            {
                // Matches when the entry and the tag share any flag bit. An entry that combines
                // two flags therefore accepts a card carrying either of them, and a zero tag never
                // matches.
                if((canStackUnderTags[i] & p_tag) != 0)
                    return true;
            }
            return false;
        }

        public bool CanStackUnderCardOrTag(CardBehavior p_cardBehavior)
        {
            // l_canStack is a reused field. The tag check only runs when the config list gave no
            // match.
            l_canStack = CanStackUnder(p_cardBehavior);
            if (!l_canStack) l_canStack = CanStackUnderTag(p_cardBehavior.Tag);
            return l_canStack;
        }
    }
}
