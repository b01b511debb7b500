// Stand-in for the Unity engine (UnityEngine.Random): not Unity's code; one seeded System.Random (seed 0 until InitState; EngineLoop.Reset starts it again).
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Unity seeds its own generator differently at each start and does not use System.Random,
        /// so the numbers here differ from Unity's even after the same InitState seed.
        /// </summary>
        private static System.Random s_random = new System.Random(0);

        public static void InitState(int seed) { s_random = new System.Random(seed); }

        // In [0, 1], both ends included.
        public static float value => (float)(s_random.Next(0, (1 << 24) + 1) / (double)(1 << 24));

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive) return s_random.Next(minInclusive, maxExclusive);
            return s_random.Next(maxExclusive + 1, minInclusive + 1);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double l_a = s_random.NextDouble() * 2.0 * Math.PI;
                double l_r = Math.Sqrt(s_random.NextDouble());
                return new Vector2((float)(Math.Cos(l_a) * l_r), (float)(Math.Sin(l_a) * l_r));
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 l_p;
                do
                {
                    l_p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                } while (l_p.sqrMagnitude > 1f);
                return l_p;
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double l_z = s_random.NextDouble() * 2.0 - 1.0;
                double l_a = s_random.NextDouble() * 2.0 * Math.PI;
                double l_r = Math.Sqrt(1.0 - l_z * l_z);
                return new Vector3((float)(l_r * Math.Cos(l_a)), (float)(l_r * Math.Sin(l_a)), (float)l_z);
            }
        }
    }
}
