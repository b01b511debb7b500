/*
 * Abstract base for effect assets. Each effect carries a localized name and description plus
 * virtual getters returning display text, all empty by default. Subclasses override only the
 * getters that apply to them. Callers can therefore query any effect the same way and treat an
 * empty string as not applicable.
 */
using UnityEngine;

namespace Solbevio.SO
{
    public abstract class EffectConfig : ScriptableObject
    {
        /// <summary>
        /// Visible in the inspector only for drop-card effects, through the IsDropCard check.
        /// </summary>
        [field: SerializeField, NaughtyAttributes.ShowIf("IsDropCard")] public bool ShouldShowCardDroppedAsParam { get; private set; } = false;

        [SerializeField] private I2.Loc.LocalizedString m_effectName;
        [SerializeField] private I2.Loc.LocalizedString m_effectDescription;

        /// <summary>
        /// ShowIf refers to this by its string name, so renaming it breaks the inspector condition.
        /// </summary>
        private bool IsDropCard => this is DropCardEffectConfig;

        /// <summary>
        /// Speed modifer
        /// <returns></returns>
        public virtual string GetTaskSpeedModifier() => string.Empty;
        /// <summary>
        /// Attribute Multipliers
        /// <returns></returns>
        public virtual string GetAttrMultiplier() => string.Empty;
        public virtual string GetAttrMultiplierAsPercent() => string.Empty;
        
        /// <summary>
        /// Attribute Bonus
        /// <returns></returns>
        public virtual string GetAttrBonus() => string.Empty;
        public virtual string GetAttrReduced() => string.Empty;
        
        /// <summary>
        /// Attribute Day cycle bonus
        /// <returns></returns>
        public virtual string GetAttrBonusDay() => string.Empty;
        public virtual string GetAttrBonusNight() => string.Empty;

        public virtual string GetAttrReducedDay() => string.Empty;
        public virtual string GetAttrReducedNight() => string.Empty;
        
        public virtual string GetAttrMultDay() => string.Empty;
        public virtual string GetAttrMultNight() => string.Empty;
        
        public virtual string GetChance() => string.Empty;
        
        public virtual string GetAmount() => string.Empty;

        public virtual string GetCreatedCardName() => string.Empty;
        
        public virtual string GetStatusTime() => string.Empty;
        
        public virtual string GetStatusInterval() => string.Empty;

        public virtual string GetBurnMultiplier() => string.Empty;

        /// <summary>
        /// Effects without a specific attribute report Attribute.None.
        /// </summary>
        public virtual Attribute GetAttribute() => Attribute.None;
    }
}
