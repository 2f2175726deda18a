/*
 * Gets the rate-us offer by depending on the shared RequestRemoteDataTask and storing
 * RemoteData.offerRateUs. It uses the same Start, RequestRateUs, Check, Success or Failure
 * sequence and stepping loop as the other request tasks. Its cache does not consult the task
 * manager: getCachedRequestOrCreate replaces only a missing or failed task, and
 * forceRequestAndCache returns any unfinished cached task.
 */
using Common.Logger;
using Logic;
using SharedTypes;
using UnityEngine;

namespace Logic
{
    public class RequestRateUsLogicTask : LogicTask
    {
        public enum State
        {
            Start, RequestRateUs, Check, Success, Failure
        }

        protected static RequestRateUsLogicTask s_requestTask;

        private RequestRemoteDataTask task;

        private static readonly Logger _log = Logger.get(typeof(RequestRateUsLogicTask));

        public override bool isExecuting { get; set; }
        public State state { get; protected set; }
        public OfferRateUs offerRateUs { get; private set; }

        private void _setTaskAsFailed()
        {
            state = State.Failure;
            isExecuting = false;
        }

        /// <summary>
        /// Checks only for nulls; whether the cooldown and minimum mission id are usable is decided
        /// later by RateUsState.correctConditions.
        /// </summary>
        private void _onRateUsReceived(RemoteData remoteData)
        {
            if (remoteData == null)
            {
                _log.Error("RemoteData received is null");
                _setTaskAsFailed();
                return;
            }
            if (remoteData.offerRateUs == null)
            {
                _log.Error("OfferRateUs received is null");
                _setTaskAsFailed();
                return;
            }

            this.offerRateUs = remoteData.offerRateUs;
            state = State.Success;
            isExecuting = false;
        }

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
                case State.Start:
                    state = State.RequestRateUs;
                    isExecuting = false;
                    return false;
                case State.RequestRateUs:
                    // Check reads this task's remoteData after this dependency.
                    task = RequestRemoteDataTask.getCachedRequestOrCreate();
                    dependencies.Add(task);
                    state = RequestRateUsLogicTask.State.Check;
                    return false;
                case State.Check:
                    // Always ends in Success or Failure, so the next pass returns true.
                    _onRateUsReceived(task.remoteData);
                    return false;
                default:
                    isExecuting = false;
                    return true;
                case State.Success:
                case State.Failure:
                    isExecuting = false;
                    return true;
            }
        }

        public static RequestRateUsLogicTask forceRequestAndCache()
        {
            // Any unfinished cached task is returned, even one that has been removed from the task
            // manager; a finished one is replaced.
            if ((s_requestTask != null) && (s_requestTask.state != RequestRateUsLogicTask.State.Success) && (s_requestTask.state != RequestRateUsLogicTask.State.Failure))
            {
                return s_requestTask;
            }
            s_requestTask = null;
            return RequestRateUsLogicTask.getCachedRequestOrCreate();
        }

        public static RequestRateUsLogicTask getCachedRequestOrCreate()
        {
            // A successful task is kept, so every caller reads the same offerRateUs until a forced
            // request replaces it.
            if ((s_requestTask == null) || (s_requestTask.state == RequestRateUsLogicTask.State.Failure))
            {
                s_requestTask = new RequestRateUsLogicTask();
                GameCore.Session.TaskManager.addTask(s_requestTask);
            }
            return s_requestTask;
        }
    }
}
