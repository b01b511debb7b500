/*
 * Serializable holder of four GameObjects, one per side, read and written through the Side enum.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [System.Serializable]
    public class FourSidedObject
    {
        public GameObject left;
        public GameObject right;
        public GameObject top;
        public GameObject bottom;

        /// <summary>
        /// Returns null for a Side value outside the four listed cases, the same result as a side
        /// that was never assigned.
        /// </summary>
        public GameObject GetSide(Side p_side)
        {
            switch (p_side)
            {
                case Side.Left: return left;
                case Side.Right: return right;
                case Side.Top: return top;
                case Side.Bottom: return bottom;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A Side value outside the four cases leaves every field unchanged; passing null for
        /// p_gameObject clears that side.
        /// </summary>
        public void SetSide(Side p_side, GameObject p_gameObject)
        {
            switch (p_side)
            {
                case Side.Left: left = p_gameObject; break;
                case Side.Right: right = p_gameObject; break;
                case Side.Top: top = p_gameObject; break;
                case Side.Bottom: bottom = p_gameObject; break;
            }
        }
    }
}
