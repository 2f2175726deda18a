/*
 * Wraps one fetch of remote data from RemoteDataCache as a queued task. A single shared instance
 * lets callers join a pending fetch or reuse a successful one. handleTask starts the fetch in
 * Start, and once the callback has set Success or Failure it finishes, handing the data to
 * onReceived on success.
 */
using System;
using SharedTypes;
using Common.Logger;
using Logic;

namespace Logic
{
    public class RequestRemoteDataTask : LogicTask
    {
        /// <summary>
        /// Private, so instances come only from the two factory methods, which also queue them.
        /// </summary>
        private RequestRemoteDataTask()
        {
            state = State.Start;
        }

        private static readonly Logger _log = Logger.get(typeof(RequestRemoteDataTask));
        protected static RequestRemoteDataTask s_requestTask = null;

        public override bool isExecuting { get; set; }
        public State state { get; protected set; }
        public RemoteData remoteData { get; private set; }
        public System.Action<RemoteData> onReceived { get; set; }

        void _setTaskAsInvalid()
        {
            state = State.Failure;
            isExecuting = false;
        }

        /// <summary>
        /// A null payload counts as a failure, so onReceived is never called with null.
        /// </summary>
        void _onDataReceived(RemoteData data)
        {
            if (data == null)
            {
                _log.Error("RemoteData data received is null");
                _setTaskAsInvalid();
                return;
            }
            remoteData = data;
            state = State.Success;
            isExecuting = false;
        }

        public override bool handleTask()
        {
            switch (state)
            {
                // Returns false while the fetch is outstanding; the state changes only in the
                // callback.
                case State.Start:
                    isExecuting = true;
                    RemoteDataCache.Instance.GetData(_onDataReceived);
                    return false;
                case State.Success:
                    isExecuting = false;
                    if (onReceived != null)
                        onReceived(remoteData);
                    return true;
                case State.Failure:
                    isExecuting = false;
                    remoteData = null;
                    return true;
                default:
                    isExecuting = false;
                    return true;
            }
        }

        public enum State
        {
            Start,
            Success,
            Failure
        }

        /// <summary>
        /// A pending request is reused only while a task of this type is still queued; a finished
        /// one, even a successful one, is dropped so that a new fetch starts.
        /// </summary>
        public static RequestRemoteDataTask forceRequestAndCache()
        {
            if (s_requestTask != null &&
                s_requestTask.state != State.Success &&
                s_requestTask.state != State.Failure &&
                GameCore.Session.TaskManager.hasTaskOfType<RequestRemoteDataTask>())
                return s_requestTask;

            s_requestTask = null;
            return getCachedRequestOrCreate();
        }

        public static RequestRemoteDataTask getCachedRequestOrCreate()
        {
            // Reuses a successful request even after it has left the queue, which makes it act as
            // a cache; a failed request, or a pending one no longer queued, is replaced by a new
            // queued task.
            if (s_requestTask == null ||
                s_requestTask.state == State.Failure ||
                (!GameCore.Session.TaskManager.hasTaskOfType<RequestRemoteDataTask>() &&
                    s_requestTask.state != State.Success))
            {
                s_requestTask = new RequestRemoteDataTask();
                GameCore.Session.TaskManager.addTask(s_requestTask);
            }
            return s_requestTask;
        }
    }
}
