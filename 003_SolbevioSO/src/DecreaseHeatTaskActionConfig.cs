/*
 * Task action settings for lowering heat, either by resetting it outright or by subtracting a
 * fixed amount.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_TaskAction_DecreaseHeat", menuName = "ScriptableObjects/Task Actions/DecreaseHeat")]
    public class DecreaseHeatTaskActionConfig : TaskActionConfig
    {
        [field: SerializeField]
        public bool ResetHeat { get; private set; }

        /// <summary>
        /// Hidden in the inspector while ResetHeat is set, and 10 unless changed.
        /// </summary>
        [field: SerializeField, HideIf(nameof(ResetHeat))]
        public float HeatDecreaseAmount { get; private set; } = 10;
    }
}
