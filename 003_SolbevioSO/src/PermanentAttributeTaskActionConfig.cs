/*
 * Task action asset holding the attribute values it raises permanently.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_TaskAction_PermanentAttribute_", menuName = "ScriptableObjects/Task Actions/Raise Permanent Attribute")]
    public class PermanentAttributeTaskActionConfig : TaskActionConfig
    {
        [field: SerializeField]
        public Attributes Attributes { get; private set; }
    }
}
