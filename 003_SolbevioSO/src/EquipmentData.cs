/*
 * Describes equipment as an asset: its card, the tag allowed to equip it, its slot and its
 * per-level data. DataInLevel clamps a requested level to the configured list.
 * EquipmentConfigAndLevel pairs a config with a level so that its text properties read that
 * level's localized strings.
 */
using System.Collections.Generic;
using UnityEngine;
using Solbevio.Adaptors;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "EquipmentData",
    menuName = "ScriptableObjects/Interactables/Equipment Data", order = 2)]
    public class EquipmentDataConfig : ScriptableObject
    {
        public CardDataConfig cardData;
        public CardTag equipableBy = CardTag.Solbevio;
        public EquipmentSlot slot;
        public List<EquipmentDataInLevel> equipmentLevels;

        /// <summary>
        /// Out-of-range levels are clamped rather than rejected. With three levels, -1 returns
        /// index 0 and 5 returns index 2. A null or empty list returns null.
        /// </summary>
        public EquipmentDataInLevel DataInLevel(int p_level)
        {
            if (equipmentLevels == null) { return null; }

            if (equipmentLevels.Count == 0) { return null; }

            if (p_level < 0) { return equipmentLevels[0]; }

            if (equipmentLevels.Count <= p_level) { return equipmentLevels[equipmentLevels.Count - 1]; }

            return equipmentLevels[p_level];
        }
    }

    [System.Serializable]
    public class EquipmentDataInLevel
    {
        public LocalizedString equipmentName;
        public LocalizedString equipmentDescription;
        public LocalizedString flavourText;
        public PassiveAbilityConfig ability;
        public EffectConfig effect;
        public int value;
    }

    public class EquipmentConfigAndLevel
    {
        public EquipmentDataConfig config;
        public int level;

        /// <summary>
        /// These properties expect config to have at least one level, because DataInLevel returns
        /// null otherwise.
        /// </summary>
        public string Name => config.DataInLevel(level).equipmentName;
        public string Description => config.DataInLevel(level).equipmentDescription;
        public string FlavourText => config.DataInLevel(level).flavourText;
    }
}
