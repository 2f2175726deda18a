// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>A script component: the engine calls its messages (Awake, OnEnable, Start, Update, ...) and steps its coroutines.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal bool m_onEnableCalled;

        public bool useGUILayout { get; set; }

        // --- coroutines -----------------------------------------------------------------------

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null)
                return null;
            if (m_gameObject == null || !m_gameObject.activeInHierarchy || m_destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!", this);
                return null;
            }
            Coroutine c = new Coroutine(this, routine, methodName);
            Engine.AddCoroutine(c);
            c.Resume();
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.FindMethod(GetType(), methodName, value);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!", this);
                return null;
            }
            object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
            IEnumerator routine = m.Invoke(this, args) as IEnumerator;
            return StartCoroutine(routine, methodName);
        }

        /// <summary>The old form of StartCoroutine.</summary>
        public Coroutine StartCoroutine_Auto(IEnumerator routine)
        {
            return StartCoroutine(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopCoroutines(this, c => ReferenceEquals(c.m_routine, routine));
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.StopCoroutines(this, c => ReferenceEquals(c, routine));
        }

        public void StopCoroutine(string methodName)
        {
            Engine.StopCoroutines(this, c => c.m_methodName == methodName);
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this, c => true);
        }

        // --- delayed calls --------------------------------------------------------------------

        public void Invoke(string methodName, float time)
        {
            Engine.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Engine.CancelInvokes(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.CancelInvokes(this, methodName);
        }

        public bool IsInvoking()
        {
            return Engine.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return Engine.IsInvoking(this, methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
