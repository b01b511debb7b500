/*
 * Effect asset storing an active-ability cooldown reduction as a 0–1 fraction. GetAmount shows it
 * as a percentage, so 0.5 reads "50".
 */
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_ReduceActiveAbilityCooldown",
    menuName = "ScriptableObjects/Effects/Reduce Active Ability Cooldown")]
    public class ReduceActiveAbilityCooldownEffectConfig : EffectConfig
    {
        [field: SerializeField, Min(0), MaxValue(1)] public float PercentageReduced { get; private set; }

        public override string GetAmount()
        {
            return (PercentageReduced * 100).ToString();
        }
    }
}
