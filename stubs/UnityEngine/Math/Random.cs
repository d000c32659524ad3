// Stand-in for Unity's Random (engine not available here): one shared pseudo-random generator.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed) { generator = new System.Random(seed); }

        // Maximum exclusive; returns min when max <= min.
        public static int Range(int min, int max) { return max > min ? generator.Next(min, max) : min; }

        // Both ends inclusive.
        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static float value { get { return (float)(generator.Next(0, 0x1000001) / (double)0x1000000); } }
    }
}
