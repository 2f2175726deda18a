// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections;

namespace UnityEngine
{
    /// <summary>A script component: the engine calls its messages (Awake, OnEnable, Start, Update, ...) and steps its coroutines.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal bool m_onEnableCalled;

        /// <summary>Runs the routine to its first yield now, then steps it each frame as its yields say; the object must be active.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                return null;
            if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!", this);
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            Engine.AddCoroutine(c);
            c.Resume();
            return c;
        }

        /// <summary>Stops this script's coroutines that run the named iterator method.</summary>
        public void StopCoroutine(string methodName)
        {
            Engine.StopCoroutines(this, c => c.MethodName == methodName);
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this, c => true);
        }
    }
}
