// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.

namespace UnityEngine
{
    /// <summary>A load that ends later; a coroutine that yields it goes on when it is done.</summary>
    public class AsyncOperation : YieldInstruction, IAsyncWait
    {
        bool m_isDone;
        float m_progress;

        public bool isDone
        {
            get { return m_isDone; }
        }

        public float progress
        {
            get { return m_progress; }
        }

        public int priority { get; set; }

        public bool allowSceneActivation { get; set; } = true;

        bool IAsyncWait.IsDone
        {
            get { return m_isDone; }
        }

        internal void Complete()
        {
            m_progress = 1f;
            m_isDone = true;
        }
    }
}
