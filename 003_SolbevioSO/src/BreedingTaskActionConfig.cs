/*
 * Defines a breeding task action asset type with no settings beyond the base fields.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_TaskAction_Breeding", menuName = "ScriptableObjects/Task Actions/Breeding")]
    public class BreedingTaskActionConfig : TaskActionConfig
    {
    }
}
