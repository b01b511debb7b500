/*
 * Condition asset that reports whether the Great Odem Totem is complete, read from the SootManager
 * singleton on every call.
 */
using Solbevio.Cards;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Core
{
    [CreateAssetMenu(fileName = "CFG_GreatOdemTotemCompletedCondition", menuName = "ScriptableObjects/Conditions/Great Odem Totem Completed")]
    public class GreatOdemTotemCompletedConditionConfig : ConditionConfig
    {
        public override bool Result()
        {
            // The inherited m_invert flag negates the flag, so the same asset type can test either
            // state.
            return m_invert ? !SootManager.Instance.GreatOdemTotemCompleted : SootManager.Instance.GreatOdemTotemCompleted;
        }
    }
}
