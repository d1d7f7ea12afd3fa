// Stand-in for UnityEngine.Random (engine not present): one seeded generator; int Range excludes max,
// float Range includes it. EngineHost.Reset reseeds it, so runs are repeatable.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private const int k_defaultSeed = 12345;
        private static System.Random s_random = new System.Random(k_defaultSeed);

        public static void InitState(int seed)
        {
            s_random = new System.Random(seed);
        }

        internal static void ResetState()
        {
            InitState(k_defaultSeed);
        }

        /// <summary>0..1, both ends included.</summary>
        public static float value
        {
            get { return (float)(s_random.Next(0, 16777217) / 16777216.0); }
        }

        /// <summary>min..max-1; returns min when max is not above min.</summary>
        public static int Range(int min, int max)
        {
            return max > min ? s_random.Next(min, max) : min;
        }

        /// <summary>min..max, both ends included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                    {
                        return v;
                    }
                }
            }
        }
    }
}
