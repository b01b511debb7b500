/*
 * Effect asset carrying task speed modifiers for ITaskSpeedModifier and a flag for purifying other
 * cards. GetAmount reports only the first modifier, as a percentage change: 1.25 reads "25", 0.75
 * reads "-25", and an empty array gives an empty string.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_ReducePurificationTime",
    menuName = "ScriptableObjects/Effects/Reduce Purification Time")]
    public class ReducePurificationTimeEffectConfig : EffectConfig, ITaskSpeedModifier
    {
        [field: SerializeField] public TaskSpeedModifier[] taskSpeedModifiers { get; set; }
        [field: SerializeField] public bool CanPurifyOtherCards { get; private set; }

        public override string GetAmount()
        {
            for (int i = 0; i < taskSpeedModifiers.Length; i++)
            {
                return ((taskSpeedModifiers[i].speedModifier - 1) * 100).ToString("0.##");
            }

            return string.Empty;
        }
    }
}
