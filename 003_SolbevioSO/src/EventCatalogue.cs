/*
 * Collects event pool assets into one catalogue asset, as a list of EventPoolConfig references
 * kept in inspector order.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_EventCatalogue_", menuName = "ScriptableObjects/Events/Event Catalogue Config")]
    public class EventCatalogue : ScriptableObject
    {
        public List<EventPoolConfig> m_eventPools = new List<EventPoolConfig>();
    }
}
