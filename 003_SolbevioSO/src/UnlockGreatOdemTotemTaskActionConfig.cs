/*
 * UnlockGreatOdemTotem task action asset with no settings beyond the base fields.
 */
using UnityEngine;


namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "UnlockGreatOdemTotem", menuName = "ScriptableObjects/Task Actions/UnlockGreatOdemTotem", order = 1)]
    public class UnlockGreatOdemTotemTaskActionConfig : TaskActionConfig
    {
    }
}
