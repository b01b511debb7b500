/*
 * Route task action asset with no settings beyond the base fields.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "RouteTask", menuName = "ScriptableObjects/Task Actions/Route", order = 2)]
    public class RouteTaskActionConfig : TaskActionConfig
    {
    }
}
