/*
 * Snapshot of one fighter in battle: its card behavior, base and level-scaled stats, status
 * effects, health, level, xp and the abilities in cooldown. The long Update overwrites the
 * snapshot, and the parameterless Update asks subscribers to refresh it.
 */
using System;
using System.Collections.Generic;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.SO
{
    public class FighterData
    {
        public BattleCardBehavior cardBehavior;
        public Attributes attributes;
        public Attributes levelScaledAttributes;
        /// <summary>
        /// Each entry pairs a status effect config with a float.
        /// </summary>
        public List<(StatusEffectConfig, float)> statusEffects;
        public IntReference health;
        public int level;
        public int xp;
        public List<AbilityInCooldownInfo> abilitiesInCooldownInfo;

        public Action OnTryUpdateFighterData;
        
        /// <summary>
        /// Stores the given references as they are, so the Attributes objects and lists are shared
        /// with the caller rather than copied.
        /// </summary>
        public void Update(BattleCardBehavior p_cardBehavior, Attributes p_attributes, Attributes p_levelScaledAttributes,
            List<(StatusEffectConfig, float)> p_statusEffects, IntReference p_health, int p_level, int p_xp, List<AbilityInCooldownInfo> p_abilityIconsInCooldown)
        {
            cardBehavior = p_cardBehavior;
            attributes = p_attributes;
            levelScaledAttributes = p_levelScaledAttributes;
            statusEffects = p_statusEffects;
            health = p_health;
            level = p_level;
            xp = p_xp;
            abilitiesInCooldownInfo = p_abilityIconsInCooldown;
        }
        
        public void Update()
        {
            // Does nothing when no handler is subscribed; the fields change only if a handler
            // calls the long Update.
            OnTryUpdateFighterData?.Invoke();
        }
    }

    public class AbilityInCooldownInfo
    {
        public string abilityName;
        public Sprite icon;
        public float remainingTime;
    }
}
