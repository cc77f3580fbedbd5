// Stand-in for Unity: UnityEngine.Random, written plainly for the game's scripts to run outside the engine.
using System;

namespace UnityEngine
{
    /// <summary>Seedable xorshift128 generator, seeded from the clock at startup.</summary>
    public static class Random
    {
        private static uint s0, s1, s2, s3;

        static Random() { InitState((int)DateTime.UtcNow.Ticks ^ Environment.TickCount); }

        /// <summary>Resets the generator so the sequence that follows is repeatable for the same seed.</summary>
        public static void InitState(int seed)
        {
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        private static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// <summary>Random float in [0, 1], both ends included.</summary>
        public static float value => (Next() & 0x7FFFFFu) / (float)0x7FFFFF;

        /// <summary>Random int in [min, max); min when max == min; in (max, min] when max &lt; min.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive == minInclusive) return minInclusive;
            long span = System.Math.Abs((long)maxExclusive - minInclusive);
            long offset = (long)(((ulong)Next() * (ulong)span) >> 32);
            return maxExclusive > minInclusive ? (int)(minInclusive + offset) : (int)(minInclusive - offset);
        }

        /// <summary>Random float in [min, max], both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive) { float t = value; return minInclusive * (1f - t) + maxInclusive * t; }

        /// <summary>Uniformly distributed random point inside the unit disc.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = value * 2.0 * System.Math.PI;
                double radius = System.Math.Sqrt(value);
                return new Vector2((float)(radius * System.Math.Cos(angle)), (float)(radius * System.Math.Sin(angle)));
            }
        }
    }
}
