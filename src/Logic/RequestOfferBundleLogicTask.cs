/*
 * Gets the offer bundle by depending on the shared RequestRemoteDataTask, checks it and keeps only
 * the offers for the current platform. A static cache lets callers share one task. States go
 * Start, RequestBundle, Check, then Success or Failure, and handleTask keeps stepping while
 * canHandle allows until an end state returns true. getCachedRequestOrCreate replaces a missing or
 * failed task, or an unfinished one the task manager no longer holds. forceRequestAndCache
 * additionally discards a finished task, so a successful bundle is requested again.
 */
using System.Linq;
using Common.Logger;
using Logic;
using SharedTypes;
using UnityEngine;

namespace Logic
{
    public class RequestOfferBundleLogicTask : LogicTask
    {
        public enum State
        {
            Start, RequestBundle, Check, Success, Failure
        }

        protected static RequestOfferBundleLogicTask s_requestTask;

        private RequestRemoteDataTask task;

        private static readonly Logger _log = Logger.get(typeof(RequestOfferBundleLogicTask));

        public override bool isExecuting { get; set; }
        public State state { get; protected set; }
        public OfferBundle offerBundle { get; private set; }

        private void _setTaskAsFailed()
        {
            state = RequestOfferBundleLogicTask.State.Failure;
            isExecuting = false;
        }

        /// <summary>
        /// Each missing level (the data, the bundle, the list, or any entry) fails the task before
        /// anything is stored.
        /// </summary>
        private void _onOfferBundleReceived(RemoteData bundle)
        {
            if (bundle == null)
            {
                RequestOfferBundleLogicTask._log.Error("RemoteData received is null");
                _setTaskAsFailed();
                return;
            }
            if (bundle.offersBundle == null)
            {
                RequestOfferBundleLogicTask._log.Error("OfferBundle received is null");
                _setTaskAsFailed();
                return;
            }
            if (bundle.offersBundle.offersList == null)
            {
                RequestOfferBundleLogicTask._log.Error("OfferBundle received has an invalid offer list");
                _setTaskAsFailed();
                return;
            }
            // A single null entry fails the whole bundle, and it is checked before RemoveAll
            // because the platform filter reads each entry's platforms.
            if (bundle.offersBundle.offersList.Count((OfferPackage o) => o == null) > 0)
            {
                RequestOfferBundleLogicTask._log.Error("OfferBundle received has invalid offers");
                _setTaskAsFailed();
                return;
            }
            // RemoveAll edits the list inside the received object in place rather than a copy.
            bundle.offersBundle.offersList.RemoveAll((OfferPackage x) => !SharedTypes.PlatformChecker.isCurrentPlatformSupported(x.platforms));
            this.offerBundle = bundle.offersBundle;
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
                    // Start moves straight on to RequestBundle.
                    state = State.RequestBundle;
                    isExecuting = false;
                    return false;
                case State.RequestBundle:
                    task = RequestRemoteDataTask.getCachedRequestOrCreate();
                    // Check reads this task's remoteData once the dependency allows this task to
                    // run again.
                    dependencies.Add(task);
                    state = RequestOfferBundleLogicTask.State.Check;
                    return false;
                case State.Check:
                    // Always ends in Success or Failure, so the next loop pass returns true.
                    _onOfferBundleReceived(task.remoteData);
                    return false;
                default:
                    isExecuting = false;
                    return true;
                case  State.Success:
                case  State.Failure:
                    isExecuting = false;
                    return true;
            }
        }

        public static RequestOfferBundleLogicTask forceRequestAndCache()
        {
            // Only an unfinished task still held by the task manager is kept; anything else is
            // dropped and a new task is created.
            if ((RequestOfferBundleLogicTask.s_requestTask != null) && (RequestOfferBundleLogicTask.s_requestTask.state != RequestOfferBundleLogicTask.State.Success) && (RequestOfferBundleLogicTask.s_requestTask.state != RequestOfferBundleLogicTask.State.Failure) && GameCore.Session.TaskManager.hasTaskOfType<RequestOfferBundleLogicTask>())
            {
                return RequestOfferBundleLogicTask.s_requestTask;
            }
            RequestOfferBundleLogicTask.s_requestTask = null;
            return getCachedRequestOrCreate();
        }

        public static RequestOfferBundleLogicTask getCachedRequestOrCreate()
        {
            // Example: a Success task is returned even if the manager no longer holds it, so its
            // filtered bundle is reused.
            if ((RequestOfferBundleLogicTask.s_requestTask == null) || (RequestOfferBundleLogicTask.s_requestTask.state == RequestOfferBundleLogicTask.State.Failure) || (!GameCore.Session.TaskManager.hasTaskOfType<RequestOfferBundleLogicTask>() && s_requestTask.state != RequestOfferBundleLogicTask.State.Success))
            {
                RequestOfferBundleLogicTask.s_requestTask = new RequestOfferBundleLogicTask();
                GameCore.Session.TaskManager.addTask(RequestOfferBundleLogicTask.s_requestTask);
            }
            return RequestOfferBundleLogicTask.s_requestTask;
        }
    }
}
