/*
 * Collects game-wide settings in one asset: per-attribute colours and icons for pop-ups, damage
 * and heal pop-up colours and sizes, backpack slot counts and capacities, and the multiple-workers
 * switch with per-worker percentages. Both lookup methods scan the same attribute list, so one
 * entry supplies both an attribute's colour and its icon.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    public class GeneralGameSettingsConfig : ScriptableObject
    {
        [Header("Pop Up Settings")]
        [SerializeField]
        private List<AttributeData> m_attributeData = new List<AttributeData>();

        [field: SerializeField] public Color DamagePopUpDefaultColor { get; private set; }
        [field: SerializeField] public Vector2 DamagePopUpDefaultSize { get; private set; }
        [field: SerializeField] public Color DamagePopUpStrongColor { get; private set; }
        [field: SerializeField] public Vector2 DamagePopUpStrongSize { get; private set; }
        [field: SerializeField] public Color DamagePopUpWeakColor { get; private set; }
        [field: SerializeField] public Vector2 DamagePopUpWeakSize { get; private set; }
        [field: SerializeField] public Color DamagePopUpCriticalColor { get; private set; }
        [field: SerializeField] public Vector2 DamagePopUpCriticalSize { get; private set; }
        [field: SerializeField] public Color HealPopUpColor { get; private set; }
        [field: SerializeField] public Vector2 HealPopUpSize { get; private set; }

        /// <summary>
        /// Returns the first matching entry's colour, or white when the attribute has no entry, so
        /// callers always get a colour.
        /// </summary>
        public Color GetColorByAttribute(Attribute p_attribute)
        {
            for (int i = 0; i < m_attributeData.Count; i++)
            {
                if (m_attributeData[i].attribute == p_attribute)
                {
                    return m_attributeData[i].color;
                }
            }

            return Color.white;
        }


        /// <summary>
        /// Unlike the colour lookup, a missing attribute gives null here, so callers must handle
        /// having no icon.
        /// </summary>
        public Sprite GetIconByAttribute(Attribute p_attribute)
        {
            for (int i = 0; i < m_attributeData.Count; i++)
            {
                if (m_attributeData[i].attribute == p_attribute)
                {
                    return m_attributeData[i].icon;
                }
            }

            return null;
        }

        [field: Header("Backpack Settings")]
        [field: SerializeField] public int StartingSolbevioBackpackSlotAmount { get; private set; } = 2;
        [field: SerializeField] public int StartingBackpackSlotAmount { get; private set; } = 6;
        [field: SerializeField] public int StartingBackpackSlotCapacity { get; private set; } = 6;

        [field: SerializeField] public int MaxBackpackSolbevioSlotAmount { get; private set; } = 12;
        [field: SerializeField] public int MaxBackpackSlotAmount { get; private set; } = 12;
        [field: SerializeField] public int MaxBackpackSlotCapacity { get; private set; } = 12;

        [field: Header("Multiple Workers Settings")]
        [field: SerializeField] public bool MultipleWorkersSystemEnabled { get; private set; } = true;

        /// <summary>
        /// Each worker percentage is limited to 0–1 in the inspector. The defaults are 0.5 for the
        /// second worker, 0.25 for the third and 0.15 for the fourth-plus setting.
        /// </summary>
        [field: SerializeField, Min(0), MaxValue(1)]
        public float SecondWorkerPercentage { get; private set; } = 0.5f;

        [field: SerializeField, Min(0), MaxValue(1)]
        public float ThirdWorkerPercentage { get; private set; } = 0.25f;

        [field: SerializeField, Min(0), MaxValue(1)]
        public float FourthPlusWorkerPercentage { get; private set; } = 0.15f;
    }
}
