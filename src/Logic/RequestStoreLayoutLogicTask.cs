/*
 * Loads the store layout from the shared remote data request, validates it, and preloads every
 * image it references into ImagesCache. handleTask runs State steps in a loop: Check validates the
 * layout, and LoadImages passes all link ids to the cache and waits for its callback, which sets
 * Success. The static helpers keep one shared instance in s_requestTask and register new ones with
 * the task manager. ExtractUrls is also called by ShopDataRequestLogicTask to collect the same
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ether;
using Ether.Events;

using Common;
using Common.Logger;
using SharedTypes;

namespace Logic
{
    public class RequestStoreLayoutLogicTask : LogicTask
    {
        #region Internal stuff
        private static readonly Logger _log = Logger.get(typeof(RequestStoreLayoutLogicTask));
        /// <summary>
        /// Static, so the RAM clear in _onImagesLoaded happens once across all instances, not once
        /// per task.
        /// </summary>
        static bool _firstTimeCacheClear = false;
        #endregion

        public override bool isExecuting { get; set; }
        public State state { get; private set; }

        /// <summary>
        /// Assigned only after every check in _onLayoutReceived passes.
        /// </summary>
        public StoreLayout storeLayout { get; private set; }

        protected static RequestStoreLayoutLogicTask s_requestTask = null;
        RequestRemoteDataTask task;

        #region Construction
        private RequestStoreLayoutLogicTask()
        {
            state = State.Start;
        }
        #endregion

        #region Internal
        private void _setTaskAsFailed()
        {
            state = State.Failure;
            isExecuting = false;
        }

        /// <summary>
        /// Checks the container, the layout, the category list and its entries, and the page layout
        /// list and its entries, failing at the first gap. ExtractUrls later walks all of these
        /// lists, so a null anywhere would make it throw.
        /// </summary>
        private void _onLayoutReceived(RemoteData remoteData)
        {
            if (remoteData == null)
            {
                _log.Error("RemoteData received is null");
                _setTaskAsFailed();
                return;
            }

            if (remoteData.storeLayout == null)
            {
                _log.Error("StoreLayout received is null");
                _setTaskAsFailed();
                return;
            }
            
            if (remoteData.storeLayout.pagedCategories == null)
            {
                _log.Error("StoreLayout received has an invalid category list");
                _setTaskAsFailed();
                return;
            }

            if (remoteData.storeLayout.pagedCategories.Where(c => c == null).Count() > 0)
            {
                _log.Error("StoreLayout received has invalid categories");
                _setTaskAsFailed();
                return;
            }

            if (remoteData.storeLayout.pageLayouts == null)
            {
                _log.Error("StoreLayout received has an invalid layout list");
                _setTaskAsFailed();
                return;
            }

            if (remoteData.storeLayout.pageLayouts.Where(l => l == null).Count() > 0)
            {
                _log.Error("StoreLayout received has invalid page layouts");
                _setTaskAsFailed();
                return;
            }
            
            storeLayout = remoteData.storeLayout;
            state = State.LoadImages;
            isExecuting = false;
        }
        #endregion

        #region Handling
        /// <summary>
        /// Runs steps back to back until one reaches a terminal state and returns true, or until
        /// canHandle stops the loop and false is returned.
        /// </summary>
        public sealed override bool handleTask()
        {
            while (true)
            {
                var resultFlag = _handleTaskInternal();
                if (resultFlag) return true;
                if (!canHandle()) break;
            }
            return false;
        }

        private bool _handleTaskInternal()
        {
            switch (state)
            {
                case State.Start:
                    state = State.RequestStoreLayout;
                    isExecuting = false;
                    return false;

                case State.RequestStoreLayout:
                    // Check reads task.remoteData, so the shared request is recorded as a
                    // dependency first.
                    task = RequestRemoteDataTask.getCachedRequestOrCreate();
                    dependencies.Add(task);
                    state = State.Check;
                    return false;

                case State.Check:
                    _onLayoutReceived(task.remoteData);
                    return false;

                case State.LoadImages:
                    var key = Veltelix.Common.LanguageExtensions.GetLanguageKey(Veltelix.Common.TextStorage.Language);
                    var urls = ExtractUrls(storeLayout);
                    // Stays true until _onImagesLoaded runs.
                    isExecuting = true;
                    ImagesCache.Instance.LoadImagesToCache(urls, _onImagesLoaded);
                    return false;

                // Success and Failure both end the task.
                case State.Success:
                case State.Failure:
                    isExecuting = false;
                    return true;

                default:
                    isExecuting = false;
                    return true;
            }
        }

        /// <summary>
        /// Collects every placeholder's iconLinkId, then every placeholder's imageLinkId, then each
        /// category's imageLinkId. Duplicates and nulls are kept: 2 placeholders and 1 category
        /// give 5 entries.
        /// </summary>
        public static List<string> ExtractUrls(StoreLayout storeLayout)
        {
            var result = new List<string>();
            var goodsPlaceHolders =
                storeLayout.pageLayouts.SelectMany(x => x.goodsPlaceholders);
            result.AddRange(goodsPlaceHolders.Select(x => x.iconLinkId));
            result.AddRange(goodsPlaceHolders.Select(x => x.imageLinkId));
            result.AddRange(storeLayout.pagedCategories.Select(x => x.imageLinkId));
            return result;
        }

        /// <summary>
        /// The success flag is ignored, so the task reaches Success even when some images did not
        /// load.
        /// </summary>
        private void _onImagesLoaded(bool success)
        {
            if (!_firstTimeCacheClear) { ImagesCache.Instance.ClearRAM(); _firstTimeCacheClear = true; } 
            state = State.Success;
            isExecuting = false;
        }
        #endregion

        /// <summary>
        /// Values are listed in the order the steps run, ending in Success or Failure.
        /// </summary>
        public enum State
        {
            Start,
            RequestStoreLayout,
            Check,
            LoadImages,
            Success,
            Failure
        }

        #region Static Helpers
        /// <summary>
        /// Returns the shared task while it is unfinished and still in the task manager; otherwise
        /// it starts a fresh request, even if the old one succeeded.
        /// </summary>
        public static RequestStoreLayoutLogicTask forceRequestAndCache()
        {
            if ((s_requestTask != null) &&
                (s_requestTask.state != State.Success) &&
                (s_requestTask.state != State.Failure))
            {
                var session = GameCore.Session;
                var taskManager = session.TaskManager;
                var isRequestTaskInTaskManager = taskManager.hasTaskOfType<RequestStoreLayoutLogicTask>();

                if (isRequestTaskInTaskManager)
                    return s_requestTask;
            }

            s_requestTask = null;
            return getCachedRequestOrCreate();
        }

        /// <summary>
        /// Builds and registers a new task when none exists, the last one failed, or it is neither
        /// registered nor successful. A successful task is reused with its storeLayout.
        /// </summary>
        public static RequestStoreLayoutLogicTask getCachedRequestOrCreate()
        {
            var session = GameCore.Session;
            var taskManager = session.TaskManager;

            if ((s_requestTask == null) || (s_requestTask.state == State.Failure) ||
                (!taskManager.hasTaskOfType<RequestStoreLayoutLogicTask>() && s_requestTask.state != State.Success))
            {
                s_requestTask = new RequestStoreLayoutLogicTask();
                taskManager.addTask(s_requestTask);
            }

            return s_requestTask;
        }
        #endregion
    }
}
