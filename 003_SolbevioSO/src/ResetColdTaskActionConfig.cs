/*
 * Reset-cold task action asset with no settings beyond the base fields.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_TaskAction_ResetCold", menuName = "ScriptableObjects/Task Actions/Reset Cold")]
    public class ResetColdTaskActionConfig : TaskActionConfig
    {
    }
}
