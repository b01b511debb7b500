/*
 * Serializable description of one status effect, embedded by value in other assets. It records the
 * effect's type and polarity and how long and how often it acts. It also sets which attribute it
 * changes, how, and by how much. The getters turn these values into display text.
 */
using Solbevio.GameMechanics;
using UnityEngine;

namespace Solbevio.SO
{
    [System.Serializable]
    public struct StatusEffectConfig
    {
        /// <summary>
        /// Polarity of the effect; SOOT is a category of its own alongside positive and negative.
        /// </summary>
        public enum StatusEffectBuffType
        {
            POSITIVE,NEGATIVE,SOOT
        }

        public enum StatusEffectType
        {
            BURN,
            HASTE,STUN,PARALYZE,WEAKENED,STRONG,LEECH,HEALING,DEFENSE,SOOT,CRITICAL,ENVENOMED,SPIKY
        }
        public enum StatusEffectOccurrence{
            ONCE,EVERY_X_TIME,ON_HIT}
        /// <summary>
        /// How value combines with the attribute. GetAmount treats ADD_VALUE as a raw number and
        /// the rest as fractions shown times 100.
        /// </summary>
        public enum StatusEffectOperation{SET_VALUE, ADD_VALUE,MULTIPLY_VALUE,HIT_PERCENTAGE}
        
        [SerializeField] private I2.Loc.LocalizedString m_effectName;
        [SerializeField] private I2.Loc.LocalizedString m_effectDescription;
        /// <summary>
        /// Per its name, an effect flagged this way is not replaced by another; this struct does
        /// not read it.
        /// </summary>
        public bool non_replaceable;

        public StatusEffectBuffType buffType;
        public StatusEffectType statusEffectType;
        
        [Header("Time")]
        [NaughtyAttributes.InfoBox("If the duration is 0 the effect will remain until it is removed by another effect (e.g. antidote)." , NaughtyAttributes.EInfoBoxType.Warning)]
        public float effectDuration;
        public StatusEffectOccurrence occurrence;

        [NaughtyAttributes.ShowIf("occurrence" , StatusEffectOccurrence.EVERY_X_TIME)]
        [NaughtyAttributes.AllowNesting]
        public float interval;

        [NaughtyAttributes.ShowIf("occurrence" , StatusEffectOccurrence.ON_HIT)]
        [NaughtyAttributes.AllowNesting]
        public bool singleHit;

        
        [Header("Effect")]
        public Attribute attribute;
        [NaughtyAttributes.InfoBox("HIT_PERCENTAGE only works for ON_HIT effects." ,NaughtyAttributes.EInfoBoxType.Warning)]
        public StatusEffectOperation operation;
        /// <summary>
        /// Its unit depends on the operation. For example, a flat 5 with ADD_VALUE versus a factor
        /// of 1.2 with MULTIPLY_VALUE.
        /// </summary>
        public float value;

        /// <summary>
        /// Exposes the localized name and description as plain strings.
        /// </summary>
        public string EffectName => m_effectName.ToString();
        public string EffectDescription => m_effectDescription.ToString();

        /// <summary>
        /// Same rules as ApplyStatusEffectEffectConfig.GetAmount. An ADD_VALUE of -5 on attack
        /// shows 5, and a 0.8 multiplier on a weakened effect becomes 80 and then 20.
        /// </summary>
        public string GetAmount()
        {
            float l_amount = Mathf.Abs(operation == StatusEffectOperation.ADD_VALUE && attribute != Attribute.Defense && attribute != Attribute.Critical_Chance ? value : value * 100);

            if (l_amount > 100) l_amount -= 100;
        
        
            if (statusEffectType == StatusEffectType.PARALYZE) l_amount = 100 - l_amount;
            else if (statusEffectType == StatusEffectType.WEAKENED) l_amount = 100 - l_amount;
        
        
            return l_amount.ToString();
        }

        public string GetStatusTime()
        {
            return (effectDuration).ToString();
        }

        public string GetInterval()
        {
            return (interval).ToString();
        }
    }
}
