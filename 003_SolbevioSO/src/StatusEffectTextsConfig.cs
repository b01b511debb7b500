/*
 * Holds display data for each status effect type: a custom tag, a sprite name, a colour, and
 * localized name, description and pop-up text. Entries are found either by type or by scanning
 * text for their custom tag.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [Serializable]
    [CreateAssetMenu(
    fileName = "StatusEffectTextsMatcher",
    menuName = "ScriptableObjects/StatusEffect/Status Effect Texts Matcher",
    order = 202)]
    public class StatusEffectTextsConfig : ScriptableObject
    {
        [Serializable] public struct StatusEffectTextConfig
        {
            public StatusEffectConfig.StatusEffectType Type;
            public string CustomTag;
            public string SpriteName;
            public Color Color;
            public LocalizedString Name;
            public LocalizedString Description;
            public LocalizedString Popup;
        }

        [SerializeField] List<StatusEffectTextConfig> m_statusEffectsTextConfig = new List<StatusEffectTextConfig>();

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes made by callers alter this
        /// asset's data.
        /// </summary>
        public List<StatusEffectTextConfig> GetAllEffects()
        {
            return m_statusEffectsTextConfig;
        }

        /// <summary>
        /// The first matching entry wins. A missing type returns default, with null CustomTag and
        /// SpriteName and an all-zero colour.
        /// </summary>
        public StatusEffectTextConfig GetStatusEffectTextConfig(StatusEffectConfig.StatusEffectType p_type)
        {
            for (int i = 0; i < m_statusEffectsTextConfig.Count; i++)
            {
                if (p_type == m_statusEffectsTextConfig[i].Type)
                {
                    return m_statusEffectsTextConfig[i];
                }
            }
            return default;
        }

        /// <summary>
        /// Entries are tried in list order. Each non-empty CustomTag is trimmed and searched for
        /// anywhere in p_text, ignoring case, so the tag " [burn] " matches "Apply [BURN] now". A
        /// tag made only of spaces trims to empty, and IndexOf finds an empty string in any text.
        /// </summary>
        public bool TryGetConfigFromText(string p_text, out StatusEffectTextConfig p_foundConfig)
        {
            p_foundConfig = default;

            if (string.IsNullOrEmpty(p_text)) { return false; }

            for (int i = 0; i < m_statusEffectsTextConfig.Count; i++)
            {
                var config = m_statusEffectsTextConfig[i];
                if (!string.IsNullOrEmpty(config.CustomTag))
                {
                    var tag = config.CustomTag.Trim();
                    if (p_text.IndexOf(tag, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        p_foundConfig = config;
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
