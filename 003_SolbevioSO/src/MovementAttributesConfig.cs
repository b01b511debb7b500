using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// Configuration that defines how a Solbevio will be moving during its time in battle
    /// </summary>
    [CreateAssetMenu(fileName = "MovementAttributes", menuName = "ScriptableObjects/Battle/Movement Attributes", order = 0)]
    public class MovementAttributesConfig : ScriptableObject
    {
        /// <summary>
        /// Each Range below is sampled to pace and size steps.
        /// </summary>
        public MovementPattern pattern = MovementPattern.ChaseNearest;

        public Range delayRange;
        public Range distanceRange;
        public Range stepDurationRange;
    }
}
