/*
 * Task action that adds the listed status effects or removes effects by type, as chosen by
 * statusEffectOperation, and can also lower heat and cold. The Get methods turn the first listed
 * effect into display strings for amount, duration and interval. The IsRemove methods report
 * whether this action strips effects.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "StatusEffectTask", menuName = "ScriptableObjects/Task Actions/StatusEffect", order = 2)]
    public class StatusEffectTaskActionConfig : TaskActionConfig, IDecreaseHeat, IDecreaseCold
    {
        public enum StatusEffectOperation
        {
            ADD,
            REMOVE
        }
        public StatusEffectOperation statusEffectOperation;

        /// <summary>
        /// Only shown for ADD, and the Get methods read from this list.
        /// </summary>
        [ShowIf(nameof(statusEffectOperation), StatusEffectOperation.ADD)]
        public List<StatusEffectConfig> statusEffect = new List<StatusEffectConfig>();
        /// <summary>
        /// Only shown for REMOVE, and IsRemoveEffect checks against these types.
        /// </summary>
        [ShowIf(nameof(statusEffectOperation), StatusEffectOperation.REMOVE)]
        public List<StatusEffectConfig.StatusEffectType> statusEffectType = new List<StatusEffectConfig.StatusEffectType>();

        [field: SerializeField]
        public bool ResetHeat { get; set; }

        [field: SerializeField, HideIf(nameof(ResetHeat))]
        public float HeatDecreaseAmount { get; set; }

        [field: SerializeField]
        public bool ResetCold { get; set; }

        /// <summary>
        /// Only the first effect is used, since the loop returns on its first pass; an empty list
        /// gives an empty string. Flat ADD_VALUE changes other than Defense and Critical_Chance are
        /// shown as is, every other value is scaled by 100, and then the sign is dropped. Example:
        /// 0.2 gives 20, 1.3 gives 130 then 30, and PARALYZE at 0.25 gives 25 then 75.
        /// </summary>
        public string GetAmount()
        {
            for (int i = 0; i < statusEffect.Count; i++)
            {
                float value = Mathf.Abs((statusEffect[i].operation == StatusEffectConfig.StatusEffectOperation.ADD_VALUE && statusEffect[i].attribute != Attribute.Defense && statusEffect[i].attribute != Attribute.Critical_Chance) ? statusEffect[i].value : statusEffect[i].value * 100);
                if (value > 100) value -= 100;

                if (statusEffect[i].statusEffectType == StatusEffectConfig.StatusEffectType.PARALYZE)
                {
                    value = 100 - value;
                }

                return value.ToString();
            }
            return string.Empty;
        }

        public string GetStatusTime()
        {
            for (int i = 0; i < statusEffect.Count; i++)
            {
                StatusEffectConfig effect = statusEffect[i];
                return (effect.effectDuration).ToString();
            }
            return string.Empty;
        }

        public string GetStatusInterval()
        {
            for (int i = 0; i < statusEffect.Count; i++)
            {
                StatusEffectConfig effect = statusEffect[i];
                return effect.interval.ToString();
            }
            return string.Empty;
        }

        public bool IsRemoveAnyEffect()
        {
            return statusEffectOperation == StatusEffectOperation.REMOVE;
        }

        /// <summary>
        /// A null type or a non-REMOVE action gives false; otherwise the result is true only when
        /// the type is listed.
        /// </summary>
        public bool IsRemoveEffect(StatusEffectConfig.StatusEffectType? p_statusEffectType)
        {
            if (p_statusEffectType == null)
            {
                return false;
            }

            if (statusEffectOperation != StatusEffectOperation.REMOVE)
            {
                return false;
            }

            for (int i = 0; i < statusEffectType.Count; i++)
            {
                if (statusEffectType[i] == p_statusEffectType)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
