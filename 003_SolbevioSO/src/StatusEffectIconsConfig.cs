/*
 * Maps status effect types to sprites through an inspector list of type and sprite pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [Serializable]
    [CreateAssetMenu(
    fileName = "StatusEffectIconMatcher",
    menuName = "ScriptableObjects/StatusEffect/Status Effect Icon Matcher",
    order = 201)]
    public class StatusEffectIconsConfig : ScriptableObject
    {
        [Serializable]
        private struct StatusEffectImage
        {
            public StatusEffectConfig.StatusEffectType Type;
            public Sprite Sprite;
        }

        [SerializeField] private List<StatusEffectImage> m_statusEffectsSprites = new List<StatusEffectImage>();

        /// <summary>
        /// A linear search returns the first pair whose type matches, so a duplicated type uses its
        /// earliest entry. An unlisted type returns null, which callers must handle.
        /// </summary>
        public Sprite GetStatusEffectSprite(StatusEffectConfig.StatusEffectType p_type)
        {
            for (int i = 0; i < m_statusEffectsSprites.Count; i++)
            {
                if (p_type == m_statusEffectsSprites[i].Type)
                {
                    return m_statusEffectsSprites[i].Sprite;
                }
            }
            return null;
        }
    }
}
