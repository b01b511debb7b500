/*
 * Equipment upgrade task action holding a single integer, UpgradesTo, set per asset.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_TaskAction_UpgradeEquipment_", menuName = "ScriptableObjects/Task Actions/Upgrade Equipment", order = 1)]
    public class UpgradeEquipmentTaskActionConfig : TaskActionConfig
    {
        [field: SerializeField]
        public int UpgradesTo { get; private set; }
    }
}
