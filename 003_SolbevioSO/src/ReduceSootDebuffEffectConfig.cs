/*
 * Effect asset storing a soot debuff reduction as a 0–1 fraction. GetAmount shows it as a
 * percentage, so 0.75 reads "75".
 */
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_ReduceSootDebuff_",
    menuName = "ScriptableObjects/Effects/Reduce Soot Debuff")]
    public class ReduceSootDebuffEffectConfig : EffectConfig
    {

        [field: SerializeField, Min(0), MaxValue(1)] public float Percentage { get; private set; }

        public override string GetAmount()
        {
            return (Percentage * 100).ToString();
        }
    }
}
