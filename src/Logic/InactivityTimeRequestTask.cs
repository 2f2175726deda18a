/*
 * Asks the server, through OffersProcessor, for the client's inactivity time and keeps the task in
 * a static cache so callers share one request. In the Request state, handleTask issues the call.
 * The callback then sets state to Success or Failure and clears isExecuting, and either end state
 * makes handleTask return true. getCachedRequestOrCreate reuses the cached task unless it failed,
 * or unless it is unfinished and no longer held by the task manager. forceRequestAndCache keeps
 * only a pending task that is still queued; otherwise it discards the cache, so even a successful
 * result is fetched again.
 */
using Common.Logger;
using static SharedConsts;
using UnityEngine;

namespace Logic
{
    public class InactivityTimeRequestTask : LogicTask
    {
        protected static InactivityTimeRequestTask s_requestTask;
        private static readonly Logger _log = Logger.get(typeof(InactivityTimeRequestTask));

        private InactivityTimeRequestTask()
        {
        }

        public State state { get; private set; }
        public override bool isExecuting { get; set; }
        public int inactivityTime { get; private set; }

        /// <summary>
        /// Only an OK code stores the value; any other code leaves inactivityTime as it was (0 on a
        /// new task) and marks failure.
        /// </summary>
        private void _onInactivityTimeReceived(int inactivityTime, ServerResponseCodes code)
        {
           
            switch (code)
            {
                case ServerResponseCodes.OK:
                    this.inactivityTime = inactivityTime;
                    state = State.Success;
                    break;
                default:
                    state = State.Failure;
                    break;
            }
            isExecuting = false;
        }

        /// <summary>
        /// Steps through states until the internal step reports an end state or canHandle turns
        /// false.
        /// </summary>
        public sealed override bool handleTask()
        {
            while (true)
            {
                if (_handleTaskInternal())
                {
                    return true;
                }
                if (!canHandle())
                {
                    return false;
                }
            }
        }

        private bool _handleTaskInternal()
        {
            switch (state)
            {
                case State.Request:
                    // Set before the call, so that a callback running synchronously clears it
                    // rather than being overwritten afterwards.
                    isExecuting = true;
                    OffersProcessor.Instance.GetInactivityTime(_onInactivityTimeReceived);
                    break;
                default:
                    isExecuting = false;
                    return true;
                case State.Success:
                case State.Failure:
                    isExecuting = false;
                    return true;
            }
            // False keeps the task unfinished until the callback moves the state on.
            return false;
        }

        public static InactivityTimeRequestTask forceRequestAndCache()
        {
            // A pending task that the task manager still holds is returned as is; in every other
            // case a new task is created and queued.
            if ((s_requestTask != null) && (s_requestTask.state != State.Success) && (s_requestTask.state != State.Failure) && GameCore.Session.TaskManager.hasTaskOfType<InactivityTimeRequestTask>())
            {
                return s_requestTask;
            }
            s_requestTask = null;
            return InactivityTimeRequestTask.getCachedRequestOrCreate();
        }

        public static InactivityTimeRequestTask getCachedRequestOrCreate()
        {
            // Example: a task that succeeded is returned as is, so its inactivityTime is reused; a
            // task still in Request that was removed from the manager is replaced.
            if ((s_requestTask == null) || (s_requestTask.state == InactivityTimeRequestTask.State.Failure) || ((s_requestTask.state != InactivityTimeRequestTask.State.Success) && !GameCore.Session.TaskManager.hasTaskOfType<InactivityTimeRequestTask>()))
            {
                s_requestTask = new InactivityTimeRequestTask();
                GameCore.Session.TaskManager.addTask(s_requestTask);
            }
            return s_requestTask;
        }

        public enum State
        {
            /// <summary>
            /// Request is the default value, so a new task starts by issuing the call.
            /// </summary>
            Request,
            Success,
            Failure
        }
    }


}
