/*
 * Serializable min/max pair that draws random values within its bounds.
 */
using UnityEngine;

namespace Solbevio.Utilities
{
    [System.Serializable]
    public struct Range
    {
        public float min;
        public float max;

        public Range(float p_min, float p_max)
        {
            min = p_min;
            max = p_max;
        }

        public float Randomize()
        {
            return Random.Range(min, max);
        }

        public int RandomizeInt()
        {
            // Both ends are truncated and max gets one added because the int overload excludes its
            // upper bound; min 1.7 and max 3.9 give 1, 2 or 3.
            return Random.Range((int)min, (int)max + 1);
        }
    }
}
