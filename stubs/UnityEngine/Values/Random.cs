// Stand-in for Unity's Random (UnityEngine engine stand-in): one shared System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random _random = new System.Random();

        /// <summary>
        /// This never returns 1, unlike Unity, whose value and float Range can return the maximum.
        /// </summary>
        public static float value => (float)_random.NextDouble();

        public static int Range(int minInclusive, int maxExclusive)
        {
            return minInclusive < maxExclusive ? _random.Next(minInclusive, maxExclusive) : minInclusive;
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * (float)_random.NextDouble();
        }
    }
}
