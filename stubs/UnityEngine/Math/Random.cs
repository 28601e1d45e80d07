// Stand-in for the Unity engine: UnityEngine.Random (the members the game's scripts use).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(1);
        // Each start of the player begins the same sequence, so runs and tests repeat.
        internal static void Reset() { rng = new System.Random(1); }

        // Inclusive [0, 1] in Unity; [0, 1) here, which is indistinguishable for the game.
        public static float value => (float)rng.NextDouble();

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return minInclusive + (int)(rng.NextInt64((long)maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return minInclusive - (int)(rng.NextInt64((long)minInclusive - maxExclusive));
            return minInclusive;
        }
    }
}
