// Stand-in for UnityEngine (maths): Random, a xorshift128 generator seeded by the setting UNITY_SEED (an int) or else the clock.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;

        static Random()
        {
            int seed;
            string env = Environment.GetEnvironmentVariable("UNITY_SEED");
            if (string.IsNullOrEmpty(env) || !int.TryParse(env.Trim(), out seed)) seed = (int)DateTime.Now.Ticks;
            InitState(seed);
        }

        public static void InitState(int seed)
        {
            // Spread the seed over the four words (Knuth's multiplicative step), never all zero.
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // 0..1, both ends included.
        public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

        // min..max, both ends included.
        public static float Range(float min, float max) { return min + (max - min) * value; }

        // min..max-1 (max excluded); min when they are equal.
        public static int Range(int min, int max)
        {
            if (min < max) return (int)(min + Next() % (uint)((long)max - min));
            if (min > max) return (int)(min - Next() % (uint)((long)min - max));
            return min;
        }
    }
}
