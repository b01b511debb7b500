/*
 * Scriptable condition that is true when the map manager reports the configured route's challenge
 * as completed, or the opposite when m_invert is set.
 */
using UnityEngine;
using UnityEngine.Serialization;
using NaughtyAttributes;
using Solbevio.Core;
using Solbevio.SO;
using Solbevio.Utilities;

namespace Solbevio.Core
{
    [CreateAssetMenu(fileName = "CFG_RouteChallengeCompletedCondition", menuName = "ScriptableObjects/Conditions/Route Challenge Completed", order = 0)]
    public class RouteChallengeCompletedConditionConfig : ConditionConfig
    {
        [SerializeField] private RouteDataConfig m_route;

        /// <summary>
        /// Queries the same route in both branches; m_invert only negates the answer.
        /// </summary>
        public override bool Result()
        {
            if (!m_invert)
                return Singleton<ExplorationMapManager>.Instance.IsRouteChallengeCompleted(m_route);

            return !Singleton<ExplorationMapManager>.Instance.IsRouteChallengeCompleted(m_route);
        }
    }
}
