/*
 * Asset-based condition that is true when BadgesManager holds the configured badge, or false in
 * that case when m_invert is set. It queries on every Result call.
 */
using Solbevio.GameMechanics;
using Solbevio.SO;
using UnityEngine;

namespace Solbevio.Core
{
    [CreateAssetMenu(fileName = "CFG_HasBadgeCondition", menuName = "ScriptableObjects/Conditions/Has Badge")]
    public class HasBadgeConditionConfig : ConditionConfig
    {
        [SerializeField] private CardDataConfig m_badgeCardData;
        
        public override bool Result()
        {
            return m_invert ? !BadgesManager.Instance.HasBadge(m_badgeCardData) : BadgesManager.Instance.HasBadge(m_badgeCardData);
        }
    }
}
