/*
 * Task action asset that carries one XP amount, set per asset.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "XpTask", menuName = "ScriptableObjects/Task Actions/Xp", order = 3)]
    public class EarnXpTaskActionConfig : TaskActionConfig
    {
        public int amount;
    }
}
