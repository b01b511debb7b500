/*
 * Backpack upgrade task action: which kind of upgrade it is and how much it adds, 1 by default.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_TaskAction_UpgradeBackpack_", menuName = "ScriptableObjects/Task Actions/Upgrade Backpack", order = 1)]
    public class UpgradeBackpackTaskActionConfig : TaskActionConfig
    {
        [field: SerializeField]
        public BackpackUpgradeType Type { get; private set; }

        [field: SerializeField]
        public int AmountIncreased { get; private set; } = 1;
    }
}
