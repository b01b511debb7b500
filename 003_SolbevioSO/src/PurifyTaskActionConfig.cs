/*
 * Purify task action settings, with heat and cold lowering through IDecreaseHeat and
 * IDecreaseCold.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "PurifyTask", menuName = "ScriptableObjects/Task Actions/Purify", order = 1)]
    public class PurifyTaskActionConfig : TaskActionConfig, IDecreaseHeat, IDecreaseCold
    {
        /// <summary>
        /// Marks purification done by a Solbevio instead of an item.
        /// </summary>
        [field: SerializeField]
        public bool IsBySolbevio { get; set; }

        /// <summary>
        /// When set, heat is reset and HeatDecreaseAmount is hidden in the inspector.
        /// </summary>
        [field: SerializeField]
        public bool ResetHeat { get; set; }

        [field: SerializeField, HideIf(nameof(ResetHeat))]
        public float HeatDecreaseAmount { get; set; }

        [field: SerializeField]
        public bool ResetCold { get; set; }
    }
}
