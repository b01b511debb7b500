/*
 * Trader task action asset with no settings beyond the base fields.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_TaskAction_Trader", menuName = "ScriptableObjects/Task Actions/Trader")]
    public class TraderTaskActionConfig : TaskActionConfig
    {
    }
}
