/*
 * A battle card config that adds one more battle card config, defaultSolbevio, as a reference.
 */
#pragma warning disable IDE1006 // Naming Styles
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "StackaCardDataConfig", menuName = "ScriptableObjects/Cards/Stacka Card Data", order = 3)]
    public class StackaCardDataConfig : BattleCardDataConfig
    {
        [Header("Stacka")]
        public BattleCardDataConfig defaultSolbevio;
    }
}
