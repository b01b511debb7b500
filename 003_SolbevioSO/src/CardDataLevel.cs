/*
 * Serializable description of a card at a given level and rarity, with its equipped abilities and
 * its equipment, where each piece of equipment carries its own level.
 */
using System.Collections.Generic;
using Solbevio.Cards;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.SO
{
    [System.Serializable]
    public class CardDataLevel
    {
        /// <summary>
        /// FormerlySerializedAs lets data stored under the name cardData load into this field.
        /// </summary>
        [FormerlySerializedAs("cardData")] public CardDataConfig m_cardDataConfig;
        public int level;
        public CardRarity rarity;
        public List<AbilityConfig> abilitiesEquipped;
        public List<EquipmentCardConfigAndLevel> equipmentsEquippedAndLevels = new();

        [System.Serializable]
        public class EquipmentCardConfigAndLevel
        {
            public CardDataConfig cardDataConfig;
            /// <summary>
            /// New entries start at level 1.
            /// </summary>
            public int level = 1;
        }
    }
}
