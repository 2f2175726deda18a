/*
 * Opens the shop window after gathering the goods, store layout, a featured banner offer and
 * server time. The task shows a spinner, registers the shared goods and layout requests plus a new
 * featured banner request as dependencies, then obtains server time. It ends as Invalid if server
 * time, goods or layout did not succeed. Otherwise it makes sure the layout images are cached,
 * fills the ShopWindow fields, updates the stored revision numbers, and shows or refreshes the
 * window. removeTask stops the spinner and reports a slow connection when the task timed out.
 */
using Ether;
using Ether.Events;

using UnityEngine;
using Common;
using Common.Logger;

using JsonFx.Json;

namespace Logic
{
    public class ShopDataRequestLogicTask : LogicTask
    {
        #region Internal stuff
        private static readonly Logger _log = Logger.get(typeof(ShopDataRequestLogicTask));
        #endregion

        public override bool isExecuting { get; set; }

        private LongOperationEventData _spinnerEvent;
        /// <summary>
        /// Returned by timeout; because hasTimeout is always true, removeTask may find timedOut
        /// set.
        /// </summary>
        public static int TASK_TIMEOUT = 10;

        public override bool hasTimeout { get { return true; } }
        public override int timeout { get { return TASK_TIMEOUT; } }
        public State state { get; private set; }
        public SharedTypes.StoreLayout storeLayout { get; private set; }

        public SharedTypes.GoodsBundle goodsBundle { get; private set; }
        public SharedTypes.OfferBundle offerBundle { get; private set; }

        #region Construction
        public ShopDataRequestLogicTask()
        {
            state = State.Start;
        }
        #endregion

        #region Internal
        /// <summary>
        /// Static, so each new shop request overwrites these references.
        /// </summary>
        private static RequestGoodsLogicTask _goodsBundleRequest;
        private static RequestStoreLayoutLogicTask _storeLayoutRequest;
        private static OfferRequestFeaturedBannerLogicTask _featuredBannerRequest;

        protected ServerTimeRequestTask serverTimeRequest;


        #region Serialization
        private void _startSpinner()
        {
            EtherGUI.LogicTasksWrap.queueSpinnerWindowTask(this);
        }

        private void _stopSpinner()
        {
            EtherGUI.LogicTasksWrap.stopSpinnerWindowTask(this);
        }

        private void _setTaskAsInvalid()
        {
            state = State.Invalid;
            isExecuting = false;
        }
        #endregion
        #endregion

        #region Handling
        /// <summary>
        /// Repeats steps while canHandle allows and returns true once Completed, Invalid or an
        /// unknown state is reached.
        /// </summary>
        public sealed override bool handleTask()
        {
            for (; ; )
            {
                bool resultFlag = _handleTaskInternal();
                if (resultFlag == true)
                    return true;
                if (canHandle() == false)
                    break;
            }
            return false;
        }

        private bool _handleTaskInternal()
        {
            switch (state)
            {
                case State.Start:
                    // The spinner starts here; removeTask stops it.
                    _startSpinner();
                    state = State.RequestBundles;
                    break;

                case State.RequestBundles:
                    _goodsBundleRequest = RequestGoodsLogicTask.getCachedRequestOrCreate();
                    _storeLayoutRequest = RequestStoreLayoutLogicTask.getCachedRequestOrCreate();
                    // The banner request is always new, unlike the goods and layout requests, so
                    // it is added to the task manager here as well.
                    _featuredBannerRequest = new OfferRequestFeaturedBannerLogicTask();
                    dependencies.Add(_goodsBundleRequest);
                    dependencies.Add(_storeLayoutRequest);
                    dependencies.Add(_featuredBannerRequest);
                    GameCore.Session.TaskManager.addTask(_featuredBannerRequest);
                    state = State.RequestServerTime;
                    isExecuting = false;
                    break;

                case State.RequestServerTime:
                    serverTimeRequest = ServerTimeRequestTask.getCachedRequestOrCreate();
                    // Only an unfinished server time request becomes a dependency; a cached
                    // successful one is used directly.
                    if (serverTimeRequest.state != ServerTimeRequestTask.State.Success)
                        dependencies.Add(serverTimeRequest);
                    state = State.CheckServerTime;
                    isExecuting = false;
                    break;
                case State.CheckServerTime:

                    // Any server time state other than Success ends the task as Invalid before the
                    // bundles are checked.
                    if (serverTimeRequest.state == ServerTimeRequestTask.State.Success)
                    {
                        state = State.CheckBundles;
                        isExecuting = false;
                    }
                    else
                        _setTaskAsInvalid();


                    break;
                case State.CheckBundles:
                    // Both shared requests must have succeeded. Their results are copied here so
                    // ShowWindow reads them from this task.
                    if ((_goodsBundleRequest.state == RequestGoodsLogicTask.State.Success)
                        && (_storeLayoutRequest.state == RequestStoreLayoutLogicTask.State.Success))
                    {
                        goodsBundle = _goodsBundleRequest.goodsBundle;
                        storeLayout = _storeLayoutRequest.storeLayout;
                        state = State.EnsureImagesInCache;
                        isExecuting = false;
                    }
                    else
                    {
                        _setTaskAsInvalid();
                    }
                    break;

                case State.EnsureImagesInCache:
                    var key = Veltelix.Common.LanguageExtensions.GetLanguageKey(Veltelix.Common.TextStorage.Language);
                    var urls = RequestStoreLayoutLogicTask.ExtractUrls(storeLayout);
                    // Loads the same link ids as the layout task. isExecuting stays true until the
                    // cache callback moves to ShowWindow, whatever its success flag.
                    isExecuting = true;
                    ImagesCache.Instance.LoadImagesToCache(
                        urls, (a) =>
                        {
                            state = State.ShowWindow;
                            isExecuting = false;
                        });

                    break;

                case State.ShowWindow:
                    var urls1 = RequestStoreLayoutLogicTask.ExtractUrls(storeLayout);
                    
                    // The window receives the layout, the goods list, the featured banner data and
                    // the server time request, with tutorialShop turned off.
                    EoUIRoot.get<ShopWindow>().storeLayout = storeLayout;
                    EoUIRoot.get<ShopWindow>().goods = goodsBundle.goodsList;
                    EoUIRoot.get<ShopWindow>().featuredOffer = _featuredBannerRequest.offerPackage;
                    EoUIRoot.get<ShopWindow>().featuredGoods = _featuredBannerRequest.goodsPackage;
                    EoUIRoot.get<ShopWindow>().featuredOfferTextureId = _featuredBannerRequest.imageId;
                    EoUIRoot.get<ShopWindow>().tutorialShop = false;
                    EoUIRoot.get<ShopWindow>().serverTimeRequestTask = serverTimeRequest;
                    GoodsUpdaterTimer24.instance.Init(serverTimeRequest, goodsBundle.goodsList);

                    // Both stored revisions take the goods bundle's notificationRevision, and then
                    // LayoutRevisionUpdated is dispatched.
                    UserData.Stats.lastDownloadedStoreRevision = goodsBundle.notificationRevision;
                    UserData.Stats.lastViewedStoreLayoutRevision = goodsBundle.notificationRevision;
                    GameCore.Session.globalEventSystem.dispatch(new LayoutRevisionUpdated(), false);

                    // An already open window only reloads its content; a closed one is shown
                    // animated.
                    if (EoUIRoot.get<ShopWindow>().isActive())
                    {

                        EoUIRoot.get<ShopWindow>().setContent();
                    }
                    else
                    {
                        EoUIRoot.get<ShopWindow>().show(UIWindow.WindowMode.Animated, null);
                    }

                    // Completed makes the next step return true and end the task.
                    state = State.Completed;
                    isExecuting = false;
                    break;
                case State.Completed:
                case State.Invalid:
                    isExecuting = false;
                    return true;

                default:
                    isExecuting = false;
                    return true;

            }
            // Steps that break return false, so handleTask keeps looping while canHandle allows.
            return false;
        }

        /// <summary>
        /// Base removal runs first, then the spinner stops. On timeout the task is also marked
        /// Invalid and the slow connection message is shown.
        /// </summary>
        public override void removeTask()
        {
            base.removeTask();
            _stopSpinner();
            if (timedOut)
            {
                state = State.Invalid;
                EtherGUI.LogicTasksWrap.showSlowConnectionMsg();
            }
        }
        #endregion

        /// <summary>
        /// Declaration order differs from run order: RequestServerTime and CheckServerTime run
        /// before CheckBundles, and EnsureImagesInCache runs before ShowWindow.
        /// </summary>
        public enum State
        {
            Start,
            RequestBundles,
            CheckBundles,
            RequestServerTime,
            CheckServerTime,
            ShowWindow,
            EnsureImagesInCache,
            Completed,
            Invalid
        }
    }
}
