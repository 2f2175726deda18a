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
        internal static void Step()
        {
            Animation.StepAll(Time.deltaTime);
            ParticleSystem.StepAll(Time.deltaTime);
            AudioSource.StepAll(Time.unscaledDeltaTime);
        }

        internal static void Render()
        {
            GUI.s_controls.Clear();
            GUIUtility.BeginPass();
            Camera.RenderAll();
        }
    }
}
