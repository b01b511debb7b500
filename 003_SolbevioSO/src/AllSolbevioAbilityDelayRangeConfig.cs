using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// Range used when deciding if an active ability will trigger on a capture
    /// </summary>
    public class AllSolbevioAbilityDelayRangeConfig : ScriptableObject
    {
        #region CONFIGURATION

        /// <summary>
        /// x is the minimum and y the maximum, both within 0 to 100.
        /// </summary>
        [SerializeField]
        [MinMaxSlider(0, 100f)]
        private Vector2 delayRange;

        #endregion  CONFIGURATION


        #region GETTERS

        /// <summary>
        /// Returns a randomly selected value from the range
        /// </summary>
        /// <returns>A value between the minimum and maximum</returns>
        public float GetDelayRange() => Random.Range(delayRange.x, delayRange.y);

        #endregion GETTERS
    }
}
