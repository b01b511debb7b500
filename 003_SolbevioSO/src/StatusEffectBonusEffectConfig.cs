/*
 * Effect asset that adjusts a status effect type through an operation and a number, with VALUE or
 * TIME as the bonus type. GetBurnMultiplier appends "x" to the value written in the current
 * culture, so 1.5 reads "1.5x", or "1,5x" where commas mark decimals.
 */
using NaughtyAttributes;

using System.Globalization;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_StatusEffectBonus_",
    menuName = "ScriptableObjects/Effects/Status Effect Bonus")]
    public class StatusEffectBonusEffectConfig : EffectConfig
    {
        [SerializeField, ReadOnly]
        private string statusEffect = "Placeholder field";

        public enum BonusType
        {
            VALUE,
            TIME
        }

        public StatusEffectConfig.StatusEffectType type;

        public BonusType bonusType;

        public EffectBonusOperation operation;

        public float value;

        public override string GetBurnMultiplier()
        {
            return value.ToString(CultureInfo.CurrentCulture) + "x";
        }
    }
}
