// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.

namespace UnityEngine
{
    /// <summary>The screen: its size is the host's (env GAME_SCREEN_WIDTH / GAME_SCREEN_HEIGHT, else 1024 x 768), the rest keeps what the game sets.</summary>
    public static class Screen
    {
        public static int width { get; } = Engine.IntSetting("GAME_SCREEN_WIDTH", 1024);

        public static int height { get; } = Engine.IntSetting("GAME_SCREEN_HEIGHT", 768);

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Unknown;

        /// <summary>Seconds before the screen dims, or one of SleepTimeout's values.</summary>
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static bool lockCursor { get; set; }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
