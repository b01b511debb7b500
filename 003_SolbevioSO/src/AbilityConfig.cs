/*
 * Holds a designer-authored ability: localized name and description, an optional base ability,
 * whether a rival may use it, an icon and an ordered list of effect configs. Every lookup method
 * walks the effect list from the front, skips null slots, and hands off to the first effect whose
 * exact runtime type is in that method's accepted set, calling the effect's method of the same
 * name. When nothing matches, the string lookups return an empty string and GetAttribute returns
 * Attribute.None. Subclasses add active or passive specifics on top of this shared data.
 */
using NaughtyAttributes;
using Solbevio.Adaptors;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// Ability config containing currently attached effects to be triggered
    /// </summary>
    public class AbilityConfig : ScriptableObject
    {
        #region CONFIGURATION

        [SerializeField]
        private LocalizedString abilityName;
        [SerializeField]
        private LocalizedString description;
        [SerializeField]
        private AbilityConfig baseAbility;
        /// <summary>
        /// Defaults to true for newly created assets and is exposed read-only through
        /// UsableByRival.
        /// </summary>
        [SerializeField]
        private bool usableByRival = true;

        [ShowAssetPreview]
        public Sprite icon;

        /// <summary>
        /// Order matters: each Get method below returns the value from the earliest matching
        /// effect, so moving an effect up or down this list can change what those methods report.
        /// Null entries are tolerated and skipped.
        /// </summary>
        public List<EffectConfig> effects;

        #endregion CONFIGURATION


        #region GETTERS

        public LocalizedString AbilityName
        {
            get
            {
                return abilityName;
            }
        }

        public LocalizedString Description
        {
            get
            {
                return description;
            }
        }

        public bool UsableByRival
        {
            get
            {
                return usableByRival;
            }
        }

        public AbilityConfig BaseAbility
        {
            get
            {
                return baseAbility;
            }
        }

        /// <summary>
        /// Compares with GetType() ==, so only an effect of exactly p_type counts, and an effect of
        /// a subclass of p_type gives false. An empty or all-null list gives false.
        /// </summary>
        public bool HasEffect(Type p_type)
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == p_type)
                    return true;
            return false;
        }

        /// <summary>
        /// Accepts three effect kinds. Example: with effects [null, HealEffectConfig,
        /// DealDamageEffectConfig] the null is skipped and the heal's amount is returned, even
        /// though a damage effect follows.
        /// </summary>
        public string GetAmount()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && (effects[i].GetType() == typeof(ApplyStatusEffectEffectConfig)
                    || effects[i].GetType() == typeof(HealEffectConfig) || effects[i].GetType() == typeof(DealDamageEffectConfig)))
                    return effects[i].GetAmount();
            return string.Empty;
        }

        /// <summary>
        /// Only a DropCardEffectConfig can supply the created card's name here.
        /// </summary>
        public string GetCreatedCardName()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(DropCardEffectConfig))
                    return effects[i].GetCreatedCardName();
            return string.Empty;
        }

        /// <summary>
        /// Shares ApplyStatusEffectEffectConfig with GetAmount and DropCardEffectConfig with
        /// GetCreatedCardName, so a single effect can answer several of these lookups.
        /// </summary>
        public string GetChance()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && (effects[i].GetType() == typeof(ApplyStatusEffectEffectConfig) || effects[i].GetType() == typeof(ExtraDropChanceEffectConfig)
                    || effects[i].GetType() == typeof(DropCardEffectConfig)))
                    return effects[i].GetChance();
            return string.Empty;
        }

        /// <summary>
        /// Falls back to Attribute.None rather than an empty string, since the result is an
        /// Attribute value and not text.
        /// </summary>
        public Attribute GetAttribute()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && (effects[i].GetType() == typeof(GetPermanentAttributeEffectConfig) || effects[i].GetType() == typeof(AttributeBonusEffectConfig)))
                    return effects[i].GetAttribute();
            return Attribute.None;
        }

        /// <summary>
        /// GetStatusInterval and GetStatusTime both read the first ApplyStatusEffectEffectConfig,
        /// so with two status effects in the list the second one's interval and time are never
        /// reported.
        /// </summary>
        public string GetStatusInterval()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(ApplyStatusEffectEffectConfig))
                    return effects[i].GetStatusInterval();
            return string.Empty;
        }

        public string GetStatusTime()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(ApplyStatusEffectEffectConfig))
                    return effects[i].GetStatusTime();
            return string.Empty;
        }

        /// <summary>
        /// Only StatusEffectBonusEffectConfig is consulted for the burn multiplier.
        /// </summary>
        public string GetBurnMultiplier()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(StatusEffectBonusEffectConfig))
                    return effects[i].GetBurnMultiplier();
            return string.Empty;
        }

        /// <summary>
        /// This and every lookup down to GetAttrMultNight accept only AttributeBonusEffectConfig,
        /// so all of them describe the same first attribute bonus effect in the list.
        /// </summary>
        public string GetTaskSpeedModifier()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(AttributeBonusEffectConfig))
                    return effects[i].GetTaskSpeedModifier();
            return string.Empty;
        }

        public string GetAttrMultiplier()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(AttributeBonusEffectConfig))
                    return effects[i].GetAttrMultiplier();
            return string.Empty;
        }

        /// <summary>
        /// Percent formatting is left to the effect; this method adds no conversion of its own to
        /// the value behind GetAttrMultiplier.
        /// </summary>
        public string GetAttrMultiplierAsPercent()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(AttributeBonusEffectConfig))
                    return effects[i].GetAttrMultiplierAsPercent();
            return string.Empty;
        }

        public string GetAttrBonus()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(AttributeBonusEffectConfig))
                    return effects[i].GetAttrBonus();
            return string.Empty;
        }

        public string GetAttrReduced()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(AttributeBonusEffectConfig))
                    return effects[i].GetAttrReduced();
            return string.Empty;
        }

        /// <summary>
        /// The day and night variants follow the same first-match rule as the plain ones; this
        /// class only reports the values and does not choose between them.
        /// </summary>
        public string GetAttrBonusDay()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(AttributeBonusEffectConfig))
                    return effects[i].GetAttrBonusDay();
            return string.Empty;
        }

        public string GetAttrBonusNight()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(AttributeBonusEffectConfig))
                    return effects[i].GetAttrBonusNight();
            return string.Empty;
        }

        public string GetAttrReducedDay()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(AttributeBonusEffectConfig))
                    return effects[i].GetAttrReducedDay();
            return string.Empty;
        }

        public string GetAttrReducedNight()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(AttributeBonusEffectConfig))
                    return effects[i].GetAttrReducedNight();
            return string.Empty;
        }

        public string GetAttrMultDay()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(AttributeBonusEffectConfig))
                    return effects[i].GetAttrMultDay();
            return string.Empty;
        }

        public string GetAttrMultNight()
        {
            for (int i = 0; i < effects.Count; i++)
                if (effects[i] != null && effects[i].GetType() == typeof(AttributeBonusEffectConfig))
                    return effects[i].GetAttrMultNight();
            return string.Empty;
        }

        #endregion GETTERS
    }
}
