// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>The engine's clocks: game time advanced by Engine.Step, and the real time since start.</summary>
    public static class Time
    {
        /// <summary>The longest frame game time takes, as the engine caps it.</summary>
        const float MaximumDeltaTime = 1f / 3f;

        /// <summary>Game seconds of a fixed step (FixedUpdate, WaitForFixedUpdate).</summary>
        const float FixedDeltaTime = 0.02f;

        static readonly Stopwatch s_realTime = Stopwatch.StartNew();
        static float s_time;
        static float s_deltaTime;
        static float s_unscaledDeltaTime;
        static float s_fixedTime;
        static float s_fixedAccumulator;
        static bool s_inFixedStep;
        static float s_timeScale = 1f;

        /// <summary>Game seconds since start (in FixedUpdate, the fixed clock).</summary>
        public static float time
        {
            get { return s_inFixedStep ? s_fixedTime : s_time; }
        }

        /// <summary>Game seconds of this frame (in FixedUpdate, of the fixed step).</summary>
        public static float deltaTime
        {
            get { return s_inFixedStep ? FixedDeltaTime : s_deltaTime; }
        }

        /// <summary>Seconds of this frame before timeScale.</summary>
        public static float unscaledDeltaTime
        {
            get { return s_unscaledDeltaTime; }
        }

        /// <summary>How fast game time runs against real time; 0 stops it.</summary>
        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        public static int frameCount { get; private set; }

        /// <summary>Real seconds since the engine started, from the machine's clock (it runs within a frame too).</summary>
        public static float realtimeSinceStartup
        {
            get { return (float)s_realTime.Elapsed.TotalSeconds; }
        }

        internal static void Advance(float unscaledDelta)
        {
            if (unscaledDelta < 0f)
                unscaledDelta = 0f;
            s_unscaledDeltaTime = unscaledDelta;
            s_deltaTime = (unscaledDelta > MaximumDeltaTime ? MaximumDeltaTime : unscaledDelta) * s_timeScale;
            s_time += s_deltaTime;
            s_fixedAccumulator += s_deltaTime;
            frameCount++;
        }

        /// <summary>True while another fixed step fits in the game time passed; Time then reads the fixed clock.</summary>
        internal static bool BeginFixedStep()
        {
            if (s_fixedAccumulator < FixedDeltaTime)
                return false;
            s_fixedAccumulator -= FixedDeltaTime;
            s_fixedTime += FixedDeltaTime;
            s_inFixedStep = true;
            return true;
        }

        internal static void EndFixedStep()
        {
            s_inFixedStep = false;
        }
    }
}
