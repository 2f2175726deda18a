// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>The engine's clocks: game time advanced by Engine.Step, and the real time since start.</summary>
    public static class Time
    {
        static readonly Stopwatch s_realTime = Stopwatch.StartNew();
        static float s_time;
        static float s_deltaTime;
        static float s_unscaledTime;
        static float s_unscaledDeltaTime;
        static float s_smoothDeltaTime;
        static float s_levelLoadTime;
        static float s_fixedTime;
        static float s_fixedAccumulator;
        static bool s_inFixedStep;
        static float s_timeScale = 1f;

        public static float time
        {
            get { return s_inFixedStep ? s_fixedTime : s_time; }
        }

        public static float deltaTime
        {
            get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; }
        }

        public static float unscaledTime
        {
            get { return s_unscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_unscaledDeltaTime; }
        }

        public static float smoothDeltaTime
        {
            get { return s_smoothDeltaTime; }
        }

        public static float fixedTime
        {
            get { return s_fixedTime; }
        }

        public static float fixedDeltaTime = 0.02f;

        public static float maximumDeltaTime = 1f / 3f;

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        public static float timeSinceLevelLoad
        {
            get { return s_time - s_levelLoadTime; }
        }

        public static int frameCount { get; private set; }

        public static int renderedFrameCount
        {
            get { return frameCount; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_realTime.Elapsed.TotalSeconds; }
        }

        internal static void Advance(float unscaledDelta)
        {
            if (unscaledDelta < 0f)
                unscaledDelta = 0f;
            s_unscaledDeltaTime = unscaledDelta;
            s_unscaledTime += unscaledDelta;
            s_deltaTime = (unscaledDelta > maximumDeltaTime ? maximumDeltaTime : unscaledDelta) * s_timeScale;
            s_time += s_deltaTime;
            s_smoothDeltaTime = frameCount == 0 ? s_deltaTime : s_smoothDeltaTime + (s_deltaTime - s_smoothDeltaTime) * 0.2f;
            s_fixedAccumulator += s_deltaTime;
            frameCount++;
        }

        /// <summary>True while another fixed step fits in the game time passed; Time then reads the fixed clock.</summary>
        internal static bool BeginFixedStep()
        {
            if (fixedDeltaTime <= 0f || s_fixedAccumulator < fixedDeltaTime)
                return false;
            s_fixedAccumulator -= fixedDeltaTime;
            s_fixedTime += fixedDeltaTime;
            s_inFixedStep = true;
            return true;
        }

        internal static void EndFixedStep()
        {
            s_inFixedStep = false;
        }

        internal static void OnLevelLoaded()
        {
            s_levelLoadTime = s_time;
        }
    }
}
