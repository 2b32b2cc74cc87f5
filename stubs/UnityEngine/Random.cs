// Stand-in for UnityEngine.Random: a seedable generator with Unity's ranges (Range(float, float)
// includes both ends, Range(int, int) leaves out the maximum; value is in [0, 1]).
// It starts from a time-based seed, as the engine does; InitState(seed) makes a run repeatable.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        public static float value => (float)(generator.Next(0, 0x1000001) / (double)0x1000000);

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive == minInclusive)
                return minInclusive;
            if (maxExclusive < minInclusive)
                return maxExclusive + 1 + generator.Next(minInclusive - maxExclusive);
            return generator.Next(minInclusive, maxExclusive);
        }
    }
}
