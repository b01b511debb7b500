/*
 * Asset holding an array of mission configs; poolID is hidden in the inspector and set by
 * MissionsCatalogueSystemConfig.GetMissionReferences.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "MissionsCatalogue", menuName = "ScriptableObjects/Catalogues/Missions", order = 5)]
    public class MissionsCatalogueConfig : ScriptableObject
    {
        [HideInInspector] public int poolID;
        public MissionDataConfig[] missionsData;
    }
}
