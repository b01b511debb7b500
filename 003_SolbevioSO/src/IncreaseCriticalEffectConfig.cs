/*
 * Effect asset storing a critical-damage increase as a 0–1 fraction. GetAmount shows it as a
 * percentage, so 0.25 reads "25".
 */
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_IncreaseCriticalDamage_",
    menuName = "ScriptableObjects/Effects/Increase Critical Damage")]
    public class IncreaseCriticalEffectConfig : EffectConfig
    {

        [field: SerializeField, Min(0), MaxValue(1)] public float Amount { get; private set; }

        public override string GetAmount()
        {
            return (Amount * 100).ToString();
        }
    }
}
