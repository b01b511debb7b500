/*
 * Task action asset naming the single AbilityConfig it unlocks.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "UnlockAbilityTask", menuName = "ScriptableObjects/Task Actions/Unlock Ability", order = 2)]
    public class UnlockAbilityTaskActionConfig : TaskActionConfig
    {
        public AbilityConfig ability;
    }
}
