/*
 * Asset pairing trader catalogues with mission catalogues, one pair per entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "TraderMissionsCatalogue", menuName = "ScriptableObjects/Catalogues/TraderMissions", order = 6)]
    public class TraderMissionCatalogueConfig : ScriptableObject
    {
        public List<TraderMissionData> traderMissionData = new List<TraderMissionData>();
        
        /// <summary>
        /// Struct entries are stored by value, each linking one trader catalogue asset to one
        /// mission catalogue asset.
        /// </summary>
        [Serializable]
        public struct TraderMissionData
        {
            public TraderCatalogueConfig Trader;
            public MissionsCatalogueConfig Mission;
        }
    }
}
