using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "EvolutionTaskAction", menuName = "ScriptableObjects/Task Actions/Evolution", order = 1)]
    public class EvolutionTaskActionConfig : TaskActionConfig
    {
        /// <summary>
        /// Turning the override off clears evolveTo so a stale target does not stay serialized.
        /// </summary>
        [OnValueChanged(nameof(OnChangeOverrideEvolution))]
        public bool overrideDefaultSolbevioToEvolve = false;

        /// <summary>
        /// Only used when the override is on; otherwise the Solbevio's default evolution is used.
        /// </summary>
        [ShowIf("overrideDefaultSolbevioToEvolve")]
        public BattleCardDataConfig evolveTo;

        private void OnChangeOverrideEvolution()
        {
            if (!overrideDefaultSolbevioToEvolve)
            {
                evolveTo = null;
            }
        }
    }
}
