/*
 * Incubator task action holding three chances, each limited to 0 through 1 by the inspector
 * slider.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "Incubator", menuName = "ScriptableObjects/Task Actions/Incubator", order = 1)]
    public class IncubatorTaskActionConfig : TaskActionConfig
    {
        [Range(0, 1)]
        public float FoilChance;
        [Range(0, 1)]
        public float ShinyChance;
        [Range(0, 1)]
        public float GoldenChance;
    }
}
