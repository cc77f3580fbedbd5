// Stand-in for Unity: UnityEngine.Random, written plainly for the game's scripts to run outside the engine.

namespace UnityEngine
{
    /// <summary>A System.Random made anew for each seed, seeded at random at startup.</summary>
    public static class Random
    {
        private static System.Random generator = new System.Random();

        /// <summary>Resets the generator so the sequence that follows is repeatable for the same seed.</summary>
        public static void InitState(int seed) => generator = new System.Random(seed);

        /// <summary>Random float in [0, 1], both ends included.</summary>
        public static float value => generator.Next(0x800000) / (float)0x7FFFFF;

        /// <summary>Random int in [min, max); min when max == min; in (max, min] when max &lt; min.</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive >= minInclusive
            ? generator.Next(minInclusive, maxExclusive)
            : (int)(minInclusive - generator.NextInt64((long)minInclusive - maxExclusive));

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
