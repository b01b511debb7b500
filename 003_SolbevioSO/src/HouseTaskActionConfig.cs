/*
 * House task action settings that lower heat through IDecreaseHeat, either by reset or by a fixed
 * amount.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "HouseTask", menuName = "ScriptableObjects/Task Actions/House", order = 0)]
    public class HouseTaskActionConfig : TaskActionConfig, IDecreaseHeat
    {
        [field: SerializeField]
        public bool ResetHeat { get; set; }

        [field: SerializeField, HideIf(nameof(ResetHeat))]
        public float HeatDecreaseAmount { get; set; }
    }
}
