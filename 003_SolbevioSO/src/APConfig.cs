/*
 * Holds exploration AP settings as an editor-created asset: the full bar size, the AP lost per
 * second, and a low-AP threshold entered in the inspector as a 0–100 percentage.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Exploration_AP", menuName = "ScriptableObjects/Exploration/AP Settings")]
    public class APConfig : ScriptableObject
    {
        [Header("AP Settings")]
        [field: SerializeField] public float APBarSize { get; private set; } = 100f;
        [field: SerializeField] public float APAmountDecreasePerSecond { get; private set; } = 5f;
        [field: SerializeField, Range(0, 100), Label("Low AP Percentage (0 - 100%)")] public float LowApPercentage { get; private set; } = 10;
    }
}
