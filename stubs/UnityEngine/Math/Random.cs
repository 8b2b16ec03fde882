// Stand-in for UnityEngine.Random (see README): seeded; int Range excludes the top.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static int s_Seed = Environment.TickCount;
        /// <summary>
        /// Built on System.Random, so one seed gives other numbers than Unity's generator does.
        /// </summary>
        static System.Random s_Rng = new System.Random(s_Seed);

        public static int seed
        {
            get => s_Seed;
            set => InitState(value);
        }
        public static void InitState(int seed) { s_Seed = seed; s_Rng = new System.Random(seed); }

        public static float value => (float)s_Rng.NextDouble();

        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return min + (int)(s_Rng.NextDouble() * ((long)max - min));
            return max + 1 + (int)(s_Rng.NextDouble() * ((long)min - max));
        }
        public static float Range(float min, float max) => min + (max - min) * value;
    }
}
