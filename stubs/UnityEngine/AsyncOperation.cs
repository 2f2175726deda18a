// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.

namespace UnityEngine
{
    /// <summary>A load that ends later; a coroutine that yields it goes on when it is done.</summary>
    public class AsyncOperation : YieldInstruction, IAsyncWait
    {
        bool m_isDone;

        public bool isDone
        {
            get { return m_isDone; }
        }

        bool IAsyncWait.IsDone
        {
            get { return m_isDone; }
        }

        internal void Complete()
        {
            m_isDone = true;
        }
    }
}
