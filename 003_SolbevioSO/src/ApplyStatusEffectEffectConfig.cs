/*
 * Effect asset that, with a given chance, applies one status effect to a target. Its overrides
 * turn the chance and the status effect's values into display text. GetAmount repeats the
 * percentage rules of StatusEffectConfig.GetAmount.
 */
using Solbevio.GameMechanics;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_ApplyStatusEffect_", menuName = "ScriptableObjects/Effects/Apply Status Effect")]
    public class ApplyStatusEffectEffectConfig : EffectConfig
    {
        [Range(0,1)]
        public float chance = 1f;
        public EffectTarget target;
        public StatusEffectConfig statusEffect;


        public override string GetAmount()
        {
            // ADD_VALUE on any attribute other than Defense or Critical_Chance is shown as the raw
            // value. Everything else is scaled by 100. For example, ADD_VALUE Attack of -5 gives
            // 5, and MULTIPLY_VALUE of 1.2 gives 120.
            float l_amount = Mathf.Abs(statusEffect.operation == StatusEffectConfig.StatusEffectOperation.ADD_VALUE && statusEffect.attribute != Attribute.Defense && statusEffect.attribute != Attribute.Critical_Chance ? statusEffect.value : statusEffect.value * 100);

            // Amounts above 100 are shown as the excess over 100, so a 1.2 multiplier reads 20.
            if (l_amount > 100) l_amount -= 100;

            // Paralyze and weakened report the reduction instead, so a 0.7 multiplier becomes 70
            // and then 30.
            if (statusEffect.statusEffectType == StatusEffectConfig.StatusEffectType.PARALYZE) l_amount = 100 - l_amount;
            else if (statusEffect.statusEffectType == StatusEffectConfig.StatusEffectType.WEAKENED) l_amount = 100 - l_amount;

            return l_amount.ToString();
        }
        
        public override string GetChance()
        {
            // Chance is stored as 0 to 1 and shown as a percentage, so 0.25 becomes "25".
            return $"{chance * 100}";
        }

        public override string GetStatusInterval()
        {
            return statusEffect.interval.ToString();
        }

        /// <summary>
        /// breves time que dure l'effet
        /// </summary>
        /// <returns></returns>
        public override string GetStatusTime()
        {
            return statusEffect.effectDuration.ToString();
        }
    }
}
