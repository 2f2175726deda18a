// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>What a coroutine yields to say when it goes on.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>Goes on once the given seconds of game time have passed.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    /// <summary>Goes on at the end of the frame, after LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Goes on after the next fixed step.</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>Something a coroutine waits on until it reports done (loads, requests).</summary>
    internal interface IAsyncWait
    {
        bool IsDone { get; }
    }

    /// <summary>A running coroutine: an IEnumerator the engine steps, owned by a MonoBehaviour.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, NextFrame, Seconds, FixedUpdate, EndOfFrame, Other, Async }

        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal bool m_done;
        internal Wait m_wait;
        internal int m_resumeFrame;
        internal float m_resumeTime;
        internal Coroutine m_waitingOn;
        internal IAsyncWait m_async;
        readonly List<Coroutine> m_waiters = new List<Coroutine>();
        bool m_running;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
        }

        /// <summary>The iterator method the routine runs: the compiler names its class "&lt;Method&gt;d__N".</summary>
        internal string MethodName
        {
            get
            {
                string n = m_routine.GetType().Name;
                int close = n.IndexOf('>');
                return n.StartsWith("<") && close > 1 ? n.Substring(1, close - 1) : n;
            }
        }

        /// <summary>Runs the routine to its next yield and notes what it waits on.</summary>
        internal void Resume()
        {
            if (m_done || m_running)
                return;
            m_wait = Wait.None;
            m_waitingOn = null;
            m_async = null;
            bool more;
            m_running = true;
            try
            {
                more = m_routine.MoveNext();
            }
            catch (Exception e)
            {
                more = false;
                Debug.LogException(e);
            }
            finally
            {
                m_running = false;
            }
            if (m_done)
                return;
            if (!more)
            {
                Finish();
                return;
            }
            object current = m_routine.Current;
            if (current == null)
            {
                m_wait = Wait.NextFrame;
                m_resumeFrame = Time.frameCount + 1;
            }
            else if (current is WaitForSeconds)
            {
                m_wait = Wait.Seconds;
                m_resumeFrame = Time.frameCount + 1;
                m_resumeTime = Time.time + ((WaitForSeconds)current).m_seconds;
            }
            else if (current is WaitForFixedUpdate)
                m_wait = Wait.FixedUpdate;
            else if (current is WaitForEndOfFrame)
                m_wait = Wait.EndOfFrame;
            else if (current is Coroutine)
                WaitOn((Coroutine)current);
            else if (current is IEnumerator)
                WaitOn(m_owner.StartCoroutine((IEnumerator)current));
            else if (current is IAsyncWait)
            {
                m_async = (IAsyncWait)current;
                if (m_async.IsDone)
                {
                    m_wait = Wait.NextFrame;
                    m_resumeFrame = Time.frameCount + 1;
                }
                else
                    m_wait = Wait.Async;
            }
            else
            {
                m_wait = Wait.NextFrame;
                m_resumeFrame = Time.frameCount + 1;
            }
        }

        void WaitOn(Coroutine other)
        {
            if (other == null || other.m_done)
            {
                m_wait = Wait.NextFrame;
                m_resumeFrame = Time.frameCount + 1;
                return;
            }
            m_wait = Wait.Other;
            m_waitingOn = other;
            other.m_waiters.Add(this);
        }

        void Finish()
        {
            m_done = true;
            Engine.RemoveCoroutine(this);
            foreach (Coroutine waiter in m_waiters.ToArray())
                if (!waiter.m_done && waiter.m_waitingOn == this)
                    waiter.Resume();
            m_waiters.Clear();
        }

        internal void Stop()
        {
            m_done = true;
            Engine.RemoveCoroutine(this);
        }
    }
}
