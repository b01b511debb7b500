/*
 * Effect asset that grants attribute bonuses and multipliers, along with per-recipe task speed
 * modifiers. Separate day and night sets can replace the base sets. GetAttributesBonus and
 * GetAttributesMultipliers read the current phase from the DayNightCycle singleton on every call,
 * so their result can change between calls. The string getters inherited from EffectConfig ignore
 * the cycle. Each reads one fixed set and returns display text, or an empty string when nothing
 * qualifies. Attributes are always checked in the order attack, combat speed, defense, health,
 * task speed, critical chance. Every getter except GetAttrMultiplierAsPercent reports the first
 * match in that order.
 */
using Solbevio.GameMechanics;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_AttributeBonus_", menuName = "ScriptableObjects/Effects/Parameter Bonus")]
    public class AttributeBonusEffectConfig : EffectConfig, ITaskSpeedModifier
    {
        /// <summary>
        /// Who receives the effect; it defaults to the owner itself.
        /// </summary>
        public EffectTarget target = EffectTarget.SELF;
        public DurationType durationType;
        /// <summary>
        /// Shown in the inspector only when the target is COMPANIONS_IN_RANGE; in this class it has
        /// no other use.
        /// </summary>
        [NaughtyAttributes.ShowIf("target", EffectTarget.COMPANIONS_IN_RANGE)]
        public float range;
        /// <summary>
        /// Shown in the inspector only for SECONDS duration types.
        /// </summary>
        [NaughtyAttributes.ShowIf("durationType", DurationType.SECONDS)]
        public float duration;
        /// <summary>
        /// In this class the flag only drives ShowIf for attributesBonus. GetAttributesBonus
        /// returns attributesBonus whatever the flag holds.
        /// </summary>
        public bool m_hasAttributeBonus;
        [SerializeField]
        [NaughtyAttributes.ShowIf("m_hasAttributeBonus")]
        private Attributes attributesBonus;
        /// <summary>
        /// Like m_hasAttributeBonus, this only controls whether attributesMultipliers is drawn in
        /// the inspector.
        /// </summary>
        public bool m_hasAttributeMultiplier;
        [SerializeField]
        [NaughtyAttributes.ShowIf("m_hasAttributeMultiplier")]
        private Attributes attributesMultipliers = new Attributes(1);
        /// <summary>
        /// When enabled and the cycle reports Day, the two day sets below replace the base bonus
        /// and multiplier sets.
        /// </summary>
        [NaughtyAttributes.HorizontalLine(2f, NaughtyAttributes.EColor.Yellow)]
        [NaughtyAttributes.BoxGroup("Day cycle bonus")]
        public bool hasBonusAttributesDuringDay = false;
        [NaughtyAttributes.BoxGroup("Day cycle bonus")]
        [NaughtyAttributes.ShowIf("hasBonusAttributesDuringDay")]
        public Attributes dayCycleAttributesBonus;
        [NaughtyAttributes.BoxGroup("Day cycle bonus")]
        [NaughtyAttributes.ShowIf("hasBonusAttributesDuringDay")]
        public Attributes dayCycleAttributesMultipliers = new Attributes(1);
        /// <summary>
        /// Night counterpart of the day sets. It only applies when the day sets did not already
        /// match, because the day check comes first.
        /// </summary>
        [NaughtyAttributes.HorizontalLine(2f, NaughtyAttributes.EColor.Blue)]
        [NaughtyAttributes.BoxGroup("Night cycle bonus")]
        public bool hasBonusAttributesDuringNight = false;
        [NaughtyAttributes.BoxGroup("Night cycle bonus")]
        [NaughtyAttributes.ShowIf("hasBonusAttributesDuringNight")]
        public Attributes nightCycleAttributesBonus;
        [NaughtyAttributes.BoxGroup("Night cycle bonus")]
        [NaughtyAttributes.ShowIf("hasBonusAttributesDuringNight")]
        public Attributes nightCycleAttributesMultipliers = new Attributes(1);
        /// <summary>
        /// Serialized through its backing field so the auto-property shows in the inspector. Each
        /// entry pairs a recipe with a speed multiplier.
        /// </summary>
        [field: SerializeField] public TaskSpeedModifier[] taskSpeedModifiers { get; set; }

        /// <summary>
        /// Day is tested before night, and the cycle state can only equal one of them. If the
        /// current phase has no enabled override, the base attributesBonus is returned.
        /// </summary>
        public Attributes GetAttributesBonus()
        {
            DayNightCycleState currentDayNightState = DayNightCycle.Instance.CurrentDayNightCycle;
            if (hasBonusAttributesDuringDay && currentDayNightState.Equals(DayNightCycleState.Day))
                return dayCycleAttributesBonus;
            if (hasBonusAttributesDuringNight && currentDayNightState.Equals(DayNightCycleState.Night))
                return nightCycleAttributesBonus;
            return attributesBonus;
        }

        /// <summary>
        /// Same selection as GetAttributesBonus, applied to the multiplier sets. Both methods read
        /// the singleton independently, so bonus and multiplier stay consistent only if the phase
        /// does not change between the two calls.
        /// </summary>
        public Attributes GetAttributesMultipliers()
        {
            DayNightCycleState currentDayNightState = DayNightCycle.Instance.CurrentDayNightCycle;
            if (hasBonusAttributesDuringDay && currentDayNightState.Equals(DayNightCycleState.Day))
                return dayCycleAttributesMultipliers;
            if (hasBonusAttributesDuringNight && currentDayNightState.Equals(DayNightCycleState.Night))
                return nightCycleAttributesMultipliers;
            return attributesMultipliers;
        }

        /// <summary>
        /// Only the first modifier above 1 is reported; modifiers of 1 or below are skipped as
        /// non-boosts.
        /// </summary>
        public override string GetTaskSpeedModifier()
        {
            for (int i = 0; i < taskSpeedModifiers.Length; i++)
            {
                if (taskSpeedModifiers[i].speedModifier > 1)
                {
                    // Converts the multiplier into a percentage increase, so 1.25 becomes 125 and
                    // then "25".
                    float l_percentMultiplier = taskSpeedModifiers[i].speedModifier * 100;
                    l_percentMultiplier -= 100;
                    return l_percentMultiplier.ToString();
                }
            }
            return string.Empty;
        }
        
        
        /// <summary>
        /// Reports the raw multiplier of the first attribute above 1, so 1.5 attack gives "1.5". It
        /// reads only the base set, never the day or night sets.
        /// </summary>
        public override string GetAttrMultiplier()
        {
            if (attributesMultipliers.attack > 1)
            {
                return attributesMultipliers.attack.ToString();
            }
            else if (attributesMultipliers.combatSpeed > 1)
            {
                return attributesMultipliers.combatSpeed.ToString();
            }
            else if (attributesMultipliers.defense > 1)
            {
                return attributesMultipliers.defense.ToString();
            }
            else if (attributesMultipliers.health > 1)
            {
                return attributesMultipliers.health.ToString();
            }
            else if (attributesMultipliers.taskSpeed > 1)
            {
                return attributesMultipliers.taskSpeed.ToString();
            }
            else if (attributesMultipliers.criticalChance > 1)
            {
                return attributesMultipliers.criticalChance.ToString();
            }
            else return string.Empty;
        }
        
        /// <summary>
        /// Unlike the other getters, every check runs and each one overwrites l_percent. The last
        /// attribute above 1 in the order wins. For example, attack 1.5 with health 1.2 gives 20,
        /// not 50.
        /// </summary>
        public override string GetAttrMultiplierAsPercent()
        {
            float l_percent = 0;
            if (attributesMultipliers.attack > 1)
            {
                l_percent = attributesMultipliers.attack * 100;
                l_percent -= 100;
            }
            if (attributesMultipliers.combatSpeed > 1)
            {
                l_percent = attributesMultipliers.combatSpeed * 100;
                l_percent -= 100;
            }
            if (attributesMultipliers.defense > 1)
            {
                l_percent = attributesMultipliers.defense * 100;
                l_percent -= 100;
            }
            if (attributesMultipliers.health > 1)
            {
                l_percent = attributesMultipliers.health * 100;
                l_percent -= 100;
            }
            if (attributesMultipliers.taskSpeed > 1)
            {
                l_percent = attributesMultipliers.taskSpeed * 100;
                l_percent -= 100;
            }
            if (attributesMultipliers.criticalChance > 1)
            {
                l_percent = attributesMultipliers.criticalChance * 100;
                l_percent -= 100;
            }
            // A result near zero means no multiplier was above 1, which yields an empty string.
            if (!Mathf.Approximately(l_percent, 0))
            {
                // A positive value uses the "00" format, which pads and rounds to two digits, so 5
                // gives "05" and 50 gives "50".
                return l_percent.ToString(Mathf.Approximately(l_percent, Mathf.Abs(l_percent)) ? "00" : "00.0");
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the first positive base bonus. Defense and critical chance are stored as
        /// fractions and are shown times 100, so defense 0.15 gives "15".
        /// </summary>
        public override string GetAttrBonus()
        {
            if (attributesBonus.attack > 0)
            {
                return attributesBonus.attack.ToString();
            }
            else if (attributesBonus.combatSpeed > 0)
            {
                return attributesBonus.combatSpeed.ToString();
            }
            else if (attributesBonus.defense > 0)
            {
                return (attributesBonus.defense*100).ToString();
            }
            else if (attributesBonus.health > 0)
            {
                return attributesBonus.health.ToString();
            }
            else if (attributesBonus.taskSpeed > 0)
            {
                return attributesBonus.taskSpeed.ToString();
            }
            else if (attributesBonus.criticalChance > 0)
            {
                return (attributesBonus.criticalChance*100).ToString();
            }
            else return string.Empty;
        }

        /// <summary>
        /// Returns the magnitude of the first negative base bonus. Defense and critical chance are
        /// not scaled here, so defense -0.1 gives "0.1".
        /// </summary>
        public override string GetAttrReduced()
        {
            if (attributesBonus.attack < 0)
            {
                return Mathf.Abs(attributesBonus.attack).ToString();
            }
            else if (attributesBonus.combatSpeed < 0)
            {
                return Mathf.Abs(attributesBonus.combatSpeed).ToString();
            }
            else if (attributesBonus.defense < 0)
            {
                return Mathf.Abs(attributesBonus.defense).ToString();
            }
            else if (attributesBonus.health < 0)
            {
                return Mathf.Abs(attributesBonus.health).ToString();
            }
            else if (attributesBonus.taskSpeed < 0)
            {
                return Mathf.Abs(attributesBonus.taskSpeed).ToString();
            }
            else if (attributesBonus.criticalChance < 0)
            {
                return Mathf.Abs(attributesBonus.criticalChance).ToString();
            }
            else return string.Empty;
        }

        /// <summary>
        /// Day-set counterpart of GetAttrBonus, with the same scaling of defense and critical
        /// chance.
        /// </summary>
        public override string GetAttrBonusDay()
        {
            if (dayCycleAttributesBonus.attack > 0)
            {
                return dayCycleAttributesBonus.attack.ToString();
            }
            else if (dayCycleAttributesBonus.combatSpeed > 0)
            {
                return dayCycleAttributesBonus.combatSpeed.ToString();
            }
            else if (dayCycleAttributesBonus.defense > 0)
            {
                return (dayCycleAttributesBonus.defense*100).ToString();
            }
            else if (dayCycleAttributesBonus.health > 0)
            {
                return dayCycleAttributesBonus.health.ToString();
            }
            else if (dayCycleAttributesBonus.taskSpeed > 0)
            {
                return dayCycleAttributesBonus.taskSpeed.ToString();
            }
            else if (dayCycleAttributesBonus.criticalChance > 0)
            {
                return (dayCycleAttributesBonus.criticalChance*100).ToString();
            }
            else return string.Empty;
        }
        
        /// <summary>
        /// Night-set counterpart of GetAttrBonus.
        /// </summary>
        public override string GetAttrBonusNight()
        {
            if (nightCycleAttributesBonus.attack > 0)
            {
                return nightCycleAttributesBonus.attack.ToString();
            }
            else if (nightCycleAttributesBonus.combatSpeed > 0)
            {
                return nightCycleAttributesBonus.combatSpeed.ToString();
            }
            else if (nightCycleAttributesBonus.defense > 0)
            {
                return (nightCycleAttributesBonus.defense*100).ToString();
            }
            else if (nightCycleAttributesBonus.health > 0)
            {
                return nightCycleAttributesBonus.health.ToString();
            }
            else if (nightCycleAttributesBonus.taskSpeed > 0)
            {
                return nightCycleAttributesBonus.taskSpeed.ToString();
            }
            else if (nightCycleAttributesBonus.criticalChance > 0)
            {
                return (nightCycleAttributesBonus.criticalChance*100).ToString();
            }
            else return string.Empty;
        }

        /// <summary>
        /// Day-set counterpart of GetAttrReduced, with absolute values and no scaling.
        /// </summary>
        public override string GetAttrReducedDay()
        {
            if (dayCycleAttributesBonus.attack < 0)
            {
                return Mathf.Abs(dayCycleAttributesBonus.attack).ToString();
            }
            else if (dayCycleAttributesBonus.combatSpeed < 0)
            {
                return Mathf.Abs(dayCycleAttributesBonus.combatSpeed).ToString();
            }
            else if (dayCycleAttributesBonus.defense < 0)
            {
                return Mathf.Abs(dayCycleAttributesBonus.defense).ToString();
            }
            else if (dayCycleAttributesBonus.health < 0)
            {
                return Mathf.Abs(dayCycleAttributesBonus.health).ToString();
            }
            else if (dayCycleAttributesBonus.taskSpeed < 0)
            {
                return Mathf.Abs(dayCycleAttributesBonus.taskSpeed).ToString();
            }
            else if (dayCycleAttributesBonus.criticalChance < 0)
            {
                return Mathf.Abs(dayCycleAttributesBonus.criticalChance).ToString();
            }
            else return string.Empty;
        }
        
        /// <summary>
        /// Night-set counterpart of GetAttrReduced.
        /// </summary>
        public override string GetAttrReducedNight()
        {
            if (nightCycleAttributesBonus.attack < 0)
            {
                return Mathf.Abs(nightCycleAttributesBonus.attack).ToString();
            }
            else if (nightCycleAttributesBonus.combatSpeed < 0)
            {
                return Mathf.Abs(nightCycleAttributesBonus.combatSpeed).ToString();
            }
            else if (nightCycleAttributesBonus.defense < 0)
            {
                return Mathf.Abs(nightCycleAttributesBonus.defense).ToString();
            }
            else if (nightCycleAttributesBonus.health < 0)
            {
                return Mathf.Abs(nightCycleAttributesBonus.health).ToString();
            }
            else if (nightCycleAttributesBonus.taskSpeed < 0)
            {
                return Mathf.Abs(nightCycleAttributesBonus.taskSpeed).ToString();
            }
            else if (nightCycleAttributesBonus.criticalChance < 0)
            {
                return Mathf.Abs(nightCycleAttributesBonus.criticalChance).ToString();
            }
            else return string.Empty;
        }

        /// <summary>
        /// Day-set counterpart of GetAttrMultiplier; it returns the first raw multiplier above 1.
        /// </summary>
        public override string GetAttrMultDay()
        {
            if (dayCycleAttributesMultipliers.attack > 1)
            {
                return dayCycleAttributesMultipliers.attack.ToString();
            }
            else if (dayCycleAttributesMultipliers.combatSpeed > 1)
            {
                return dayCycleAttributesMultipliers.combatSpeed.ToString();
            }
            else if (dayCycleAttributesMultipliers.defense > 1)
            {
                return dayCycleAttributesMultipliers.defense.ToString();
            }
            else if (dayCycleAttributesMultipliers.health > 1)
            {
                return dayCycleAttributesMultipliers.health.ToString();
            }
            else if (dayCycleAttributesMultipliers.taskSpeed > 1)
            {
                return dayCycleAttributesMultipliers.taskSpeed.ToString();
            }
            else if (dayCycleAttributesMultipliers.criticalChance > 1)
            {
                return dayCycleAttributesMultipliers.criticalChance.ToString();
            }
            else return string.Empty;
        }
        /// <summary>
        /// Night-set counterpart of GetAttrMultiplier.
        /// </summary>
        public override string GetAttrMultNight()
        {
            if (nightCycleAttributesMultipliers.attack > 1)
            {
                return nightCycleAttributesMultipliers.attack.ToString();
            }
            else if (nightCycleAttributesMultipliers.combatSpeed > 1)
            {
                return nightCycleAttributesMultipliers.combatSpeed.ToString();
            }
            else if (nightCycleAttributesMultipliers.defense > 1)
            {
                return nightCycleAttributesMultipliers.defense.ToString();
            }
            else if (nightCycleAttributesMultipliers.health > 1)
            {
                return nightCycleAttributesMultipliers.health.ToString();
            }
            else if (nightCycleAttributesMultipliers.taskSpeed > 1)
            {
                return nightCycleAttributesMultipliers.taskSpeed.ToString();
            }
            else if (nightCycleAttributesMultipliers.criticalChance > 1)
            {
                return nightCycleAttributesMultipliers.criticalChance.ToString();
            }
            else return string.Empty;
        }
    }
}
