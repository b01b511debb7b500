/*
 * Task action asset for stopping rock slide growth, with no extra settings.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_TaskAction_StopRaisingRockSlide", menuName = "ScriptableObjects/Task Actions/Stop Raising Rock Slide")]
    public class StopRaisingRockSlideTaskActionConfig : TaskActionConfig
    {
    }
}
