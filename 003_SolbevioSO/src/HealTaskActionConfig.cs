/*
 * Heal task action settings covering the heal amount, soot and unconscious handling, and heat and
 * cold lowering through IDecreaseHeat and IDecreaseCold.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "HealTask", menuName = "ScriptableObjects/Task Actions/Heal", order = 1)]
    public class HealTaskActionConfig : TaskActionConfig, IDecreaseHeat, IDecreaseCold
    {
        public int amount;
        public bool removeSootEffect;
        public bool canReviveUnconscious;

        [field: SerializeField]
        public bool ResetHeat { get; set; }

        /// <summary>
        /// The inspector hides this while ResetHeat is on, since a reset makes the amount
        /// irrelevant.
        /// </summary>
        [field: SerializeField, HideIf(nameof(ResetHeat))]
        public float HeatDecreaseAmount { get; set; }

        [field: SerializeField]
        public bool ResetCold { get; set; }

        [field: SerializeField]
        public bool HealAllInStack { get; set; }

        [field: SerializeField]
        public bool IsHouseHeal { get; set; }

        [field: SerializeField]
        public bool ApplyStatusEffect { get; set; }

        /// <summary>
        /// Shown in the inspector only while ApplyStatusEffect is set.
        /// </summary>
        [field: SerializeField, ShowIf(nameof(ApplyStatusEffect))]
        public StatusEffectConfig StatusEffectToApply { get; set; }
    }
}
