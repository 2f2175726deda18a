// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.

namespace UnityEngine
{
    public enum FogMode
    {
        Linear,
        Exponential,
        ExponentialSquared
    }

    /// <summary>The scene's look (fog, ambient light): nothing is drawn, the values are kept as set.</summary>
    public static class RenderSettings
    {
        public static bool fog { get; set; }

        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;

        public static Color fogColor { get; set; }

        public static float fogDensity { get; set; }

        public static float fogStartDistance { get; set; }

        public static float fogEndDistance { get; set; }

        public static Color ambientLight { get; set; }
    }

    /// <summary>The graphics quality level and its settings: nothing is drawn, the values are kept as set.</summary>
    public static class QualitySettings
    {
        static int s_level;

        public static float shadowDistance { get; set; }

        public static void SetQualityLevel(int index)
        {
            s_level = index;
        }
    }

    /// <summary>Where text sits in its box.</summary>
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }
}
