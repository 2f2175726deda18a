// Stand-in for the engine's Random (UnityEngine.Random, one generator shared by all callers), written from the game's callers.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_generator = new System.Random();

        // Float range: both ends inclusive.
        public static float Range(float min, float max) { return min + (max - min) * value; }

        // Int range: max exclusive; an empty range gives min.
        public static int Range(int min, int max) { return max > min ? s_generator.Next(min, max) : min; }

        // In [0, 1], both ends inclusive.
        public static float value { get { return (float)(s_generator.Next(0, 0x1000001) / (double)0x1000000); } }
    }
}
