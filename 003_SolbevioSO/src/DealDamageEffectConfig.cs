/*
 * Effect asset that deals a fixed integer amount of damage, aimed at RIVAL by default. GetAmount
 * shows that amount as text.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_DealDamage_", menuName = "ScriptableObjects/Effects/Deal Damage")]
    public class DealDamageEffectConfig : EffectConfig
    {
        public EffectTarget target = EffectTarget.RIVAL;
        public int amount;
        
        public override string GetAmount()
        {
            return amount.ToString();
        }
    }
}
