/*
 * Effect asset pairing a drop chance between 0 and 1 with the recipes it applies to. GetChance
 * reports the chance as a percentage, so 0.5 becomes "50".
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_ExtraDropChance_",
    menuName = "ScriptableObjects/Effects/Extra Drop Chance")]
    public class ExtraDropChanceEffectConfig : EffectConfig
    {
        [MinValue(0f), MaxValue(1f)]
        public float chance;
        public List<RecipeConfig> recipes;

        public override string GetChance()
        {
            return $"{chance * 100}";
        }

    }
}
