// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.

namespace UnityEngine
{
    /// <summary>
    /// The engine's parts in the frame: what the frame step (Engine.Step) calls on them. After the scripts' Update
    /// and coroutines, Step runs the animations, particle systems and sounds; after LateUpdate, Render has the
    /// cameras render.
    /// </summary>
    internal static class PartsFrame
    {
        static int s_previousFrame = -1;

        internal static void Step()
        {
            Animation.StepAll(Time.deltaTime);
            ParticleSystem.StepAll(Time.deltaTime);
            AudioSource.StepAll(Time.unscaledDeltaTime);
            s_previousFrame = Time.frameCount;
        }

        /// <summary>
        /// Whether a part that is stepped now came alive since the last frame (it was not stepped in the frame before), so that it
        /// plays on awake; lastStepFrame is the part's own record of the frame it was last stepped in.
        /// </summary>
        internal static bool CameAlive(ref int lastStepFrame)
        {
            bool cameAlive = lastStepFrame != s_previousFrame;
            lastStepFrame = Time.frameCount;
            return cameAlive;
        }

        internal static void Render()
        {
            GUI.s_controls.Clear();
            GUIUtility.BeginPass();
            Camera.RenderAll();
        }
    }
}
