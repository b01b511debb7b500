/*
 * Groups event assets into a pool, with a badge count for unlocking and a day-count range for
 * spawning events that defaults to 1 to 3.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_EventPool_", menuName = "ScriptableObjects/Events/Event Pool Config")]
    public class EventPoolConfig : ScriptableObject
    {
        public int m_badgesToUnlockPool;
        public Vector2Int m_dayCountToSpawnEventRange = new Vector2Int(1, 3);
        public List<EventDataConfig> m_eventDataConfigs = new List<EventDataConfig>();
    }
}
