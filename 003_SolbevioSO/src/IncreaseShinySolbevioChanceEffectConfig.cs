/*
 * Effect asset holding an added shiny chance, which GetChance multiplies by 100, so 0.5 reads
 * "50". Chance has no inspector range limit.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_IncreaseShinySolbevioChance",
    menuName = "ScriptableObjects/Effects/Increase Shiny Solbevio Chance")]
    public class IncreaseShinySolbevioChanceEffectConfig : EffectConfig
    {
        [field: SerializeField] public float Chance { get; private set; }

        public override string GetChance()
        {
            return (Chance * 100).ToString();
        }
    }
}
