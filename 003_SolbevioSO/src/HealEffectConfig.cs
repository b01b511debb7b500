/*
 * Effect asset describing a heal: an amount, a target and a flag for passive healing. GetAmount
 * returns the amount as plain text.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_Heal_",
    menuName = "ScriptableObjects/Effects/Heal")]
    public class HealEffectConfig : EffectConfig
    {
        public int amount;
        public EffectTarget target;
        public bool dontTriggerPassiveHealing;


        public override string GetAmount()
        {
            return amount.ToString();
        }
    }
}
