// Stand-in for UnityEngine.Random (Unity engine): seeded, repeatable random numbers.
namespace UnityEngine
{
    public static class Random
    {
        private const int Seed = 12345;

        private static System.Random generator = new System.Random(Seed);

        // In [0, 1], both ends included.
        public static float value
        {
            get { return (float)(generator.Next(0, 16777217) / 16777216.0); }
        }

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // max excluded; when min > max the result lies in (max, min]; min when they are equal.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            if (minInclusive < maxExclusive)
            {
                return minInclusive + (int)(generator.NextDouble() * ((long)maxExclusive - minInclusive));
            }
            return minInclusive - (int)(generator.NextDouble() * ((long)minInclusive - maxExclusive));
        }

        // Called by EngineLoop.Reset so every run draws the same numbers.
        internal static void ResetSeed()
        {
            generator = new System.Random(Seed);
        }
    }
}
