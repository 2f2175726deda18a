/*
 * Loads the goods bundle and, on Android, fills in store prices for real-money goods before ending
 * in Success or Failure. handleTask steps through State values: it waits on a shared
 * RequestRemoteDataTask and validates the bundle it returns. It then queries the Google billing
 * inventory for the distinct shop ids, consumes any purchases still in the history, and writes
 * prices onto matching goods. Billing callbacks advance state and clear isExecuting, so the next
 * handleTask call continues from the new state. One instance is shared through s_requestTask by
 * getCachedRequestOrCreate and forceRequestAndCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ether;
using Ether.Events;

using UnityEngine;
using Common;
using Common.Logger;
using SharedTypes;
namespace Logic
{
    public class RequestGoodsLogicTask : LogicTask
    {
        #region Internal stuff
        private static readonly Logger _log = Logger.get(typeof(RequestGoodsLogicTask));

        /// <summary>
        /// Instance shared by the static helpers; they replace it when it failed or is no longer
        /// usable.
        /// </summary>
        protected static RequestGoodsLogicTask s_requestTask = null;
        public static int lastRevision = -1;
        #endregion

        /// <summary>
        /// Set to true only while the billing inventory query is pending; every other state change
        /// here resets it to false.
        /// </summary>
        public override bool isExecuting { get; set; }
        public State state { get; private set; }

        public GoodsBundle goodsBundle { get; private set; }
        /// <summary>
        /// Remote data request registered as a dependency in RequestGoodsBundle and read in Check.
        /// </summary>
        RequestRemoteDataTask task;

        #region Construction
        /// <summary>
        /// Private, so instances come only from the static helpers, which also add them to the task
        /// manager.
        /// </summary>
        private RequestGoodsLogicTask()
        {
            state = State.Start;
        }
        #endregion

        #region Internal
        /// <summary>
        /// Common exit for every validation failure; Failure is terminal and makes
        /// getCachedRequestOrCreate build a new task on the next call.
        /// </summary>
        private void _setTaskAsFailed()
        {
            state = State.Failure;
            isExecuting = false;
        }

        /// <summary>
        /// Checks the container, the bundle, the list and then each entry, stopping at the first
        /// problem so no later check reads through a null. On success it keeps the bundle and moves
        /// to RequestAppStoreData.
        /// </summary>
        private void _onGoodsBundleReceived(RemoteData bundle)
        {
            if (bundle == null)
            {
                _log.Error("RemoteData received is null");
                _setTaskAsFailed();
                return;
            }

            if (bundle.goodsBundle == null)
            {
                _log.Error("GoodsBundle received is null");
                _setTaskAsFailed();
                return;
            }

            if (bundle.goodsBundle.goodsList == null)
            {
                _log.Error("GoodsBundle received has an invalid goods list");
                _setTaskAsFailed();
                return;
            }

            // A single null entry fails the whole bundle, because later steps read resourceType
            // and shopId from every item.
            if (bundle.goodsBundle.goodsList.Where(g => g == null).Count() > 0)
            {
                _log.Error("GoodsBundle received has invalid goods");
                _setTaskAsFailed();
                return;
            }

            goodsBundle = bundle.goodsBundle;

            state = State.RequestAppStoreData;
            isExecuting = false;
        }

        /// <summary>
        /// Applies the store results to real-money goods. Each valid product's price becomes the
        /// costString of every good with an equal shopId, and goods matching a product from the
        /// second list get "???". Example: goods with shopIds A, A, B and a valid product A priced
        /// X give both A goods the cost X, while B keeps its old cost. Finally, real-money goods
        /// without a shopId are removed and the task succeeds.
        /// </summary>
        private void _onAppStoreDataReceived(SKProductView[] valid, SKProductView[] invalid)
        {
            if (valid == null)
            {
                _log.Error("Valid list from app store is null");
                _setTaskAsFailed();
                return;
            }

            if (invalid == null)
            {
                _log.Error("Invalid list from app store is null");
                _setTaskAsFailed();
                return;
            }
            
            Func<string, string> crutch = s =>
            {
                var sb = new StringBuilder();
                foreach (var c in s)
                {
                    sb.AppendFormat("\\u{0}",((int)c).ToString("X4"));
                }
                return sb.ToString();
            };

            Debug.LogError("ValidIds.Count = " + valid.Length);
            // Null products are skipped; matching is exact string equality, so one product can
            // price several goods.
            foreach (var v in valid)
            {
                SKProductView vv = v;
                if (vv == null) continue;
                goodsBundle.goodsList.
                    Where(x => x.resourceType == UserResource.REAL_MONEY && x.shopId == vv.productId).
                        ToList().ForEach(p => p.costString = vv.price);
            }

            Debug.LogError("InvalidIds.Cound = " + invalid.Length);
            // Goods whose product the store reported as unknown get "???" as their cost string.
            foreach (var q in invalid)
            {
                SKProductView qq = q;
                Debug.LogError(string.Format("InvalidShopId: '{0}'", qq == null ? null : qq.productId));
                goodsBundle.goodsList.
                    Where(x => x.resourceType == UserResource.REAL_MONEY && x.shopId == qq.productId).
                        ToList().ForEach(p => p.costString = "???");
            }

            // Real-money goods with a null or empty shopId were also left out of the query, so
            // they never receive a price and are removed here.
            goodsBundle.goodsList.RemoveAll(x => x.resourceType == UserResource.REAL_MONEY && string.IsNullOrEmpty(x.shopId));

            state = State.Success;
            isExecuting = false;
        }
        #endregion
        
        /// <summary>
        /// Holds the task back until Android billing has been initialised, then applies the base
        /// rule.
        /// </summary>
        public override bool canHandle()
        {
            if (!GameCore.androidBillingInited)
                return false;
            return base.canHandle();
        }


        #region Handling
        /// <summary>
        /// Runs state steps back to back while canHandle allows. It returns true only when a step
        /// reaches a terminal state (Success, Failure or an unknown value), and false when it must
        /// be called again later.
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

        /// <summary>
        /// Performs one step of the state machine and returns true only for terminal states. Run
        /// order: Start, RequestGoodsBundle, Check, RequestAppStoreData, then Success or Failure.
        /// </summary>
        private bool _handleTaskInternal()
        {
            switch (state)
            {
                case State.Start:
                    state = State.RequestGoodsBundle;
                    isExecuting = false;
                    return false;

                case State.RequestGoodsBundle:

                    // Reuses the shared remote data request and registers it as a dependency,
                    // because Check reads task.remoteData.
                    task = RequestRemoteDataTask.getCachedRequestOrCreate();
                    dependencies.Add(task);
                    state = State.Check;
                    return false;

                case State.Check:
                    // Moves to either RequestAppStoreData or Failure, and the handleTask loop then
                    // continues with that state.
                    _onGoodsBundleReceived(task.remoteData);
                    return false;

                case State.RequestAppStoreData:
                    Func<GoodsPackage, bool> predicate = x => x.resourceType == UserResource.REAL_MONEY;
                    // Distinct shop ids of the real-money goods; for example, shopIds A, A, B give
                    // [A, B].
                    string[] productIdentifiersToRequest = goodsBundle.goodsList.Where(predicate).Select(x => x.shopId).Distinct().ToArray();

                    //if android billing not supported
                    if (!GameCore.androidBillingSupported)
                    {
                        // No query is made. Only goods paid with other resources stay in the
                        // bundle, and the task succeeds.
                        goodsBundle.goodsList.RemoveAll(x => x.resourceType == UserResource.REAL_MONEY);
                        state = State.Success;
                        isExecuting = false;
                        return false;
                    }

                    if (productIdentifiersToRequest.Length > 0)
                    {
                        Debug.LogError("ShopIdsToRequest.Count =" + productIdentifiersToRequest.Length);
                        // Stays true until one of the billing callbacks below changes state and
                        // clears it.
                        isExecuting = true;

                        // Null and empty ids are dropped. The handlers are assigned with = before
                        // queryInventory, replacing any handlers set earlier on the shared
                        // listener.
                        var ids = productIdentifiersToRequest.Where(x => (x != null) && (x != String.Empty)).ToArray();
                        GoogleIABEventListener.OnQueryInventorySucceeded = GoogleIABManager_queryInventorySucceededEvent;
                        GoogleIABEventListener.OnQueryInventoryFailed = GoogleIABManager_queryInventoryFailedEvent;
                        GoogleIAB.queryInventory(ids);
                    }
                    else
                    {
                        // With no real-money goods there is nothing to price, so the task succeeds
                        // directly.
                        state = State.Success;
                        isExecuting = false;
                    }

                    return false;



                case State.Success:
                    isExecuting = false;
                    // Only on success are pending goods handed to AppStoreProcessor before the
                    // task reports completion.
                    AppStoreProcessor.Instance.TryToProcessPendingGoods();
                    return true;

                case State.Failure:
                    isExecuting = false;
                    return true;

                default:
                    isExecuting = false;
                    return true;
            }
        }

        /// <summary>
        /// Any inventory failure ends the task in Failure; the error text is not used.
        /// </summary>
        private void GoogleIABManager_queryInventoryFailedEvent(string obj)
        {
            state = State.Failure;
            isExecuting = false;
        }

        /// <summary>
        /// Converts each SKU into an SKProductView carrying its price and productId, with a null
        /// SKU list giving an empty array. It consumes the purchase history before applying prices.
        /// The second array passed on is always empty.
        /// </summary>
        private void GoogleIABManager_queryInventorySucceededEvent(List<GooglePurchase> _history, List<GoogleSkuInfo> _skuInfos)
        {
            SKProductView[] products;
            int count = 0;
            if (_skuInfos != null)
            {
                count = _skuInfos.Count;
                products = new SKProductView[count];
            }
            else
            {
                products = new SKProductView[0];
            }
            SKProductView[] crutches = new SKProductView[0];
            for (int i = 0; i < count; i++ )
            {
                products[i] = new SKProductView();
                products[i].price = _skuInfos[i].price;
                products[i].productId = _skuInfos[i].productId;
            }

            // Purchase history product ids that are neither null nor empty are the ones consumed.
            string[] nonConsumed = _history.Select(x => x.productId).Where(x => (x != null) && (x != String.Empty)).ToArray();
            if (nonConsumed.Length > 0)
            {
                GoogleIAB.consumeProducts(nonConsumed);
                // count is reused to tally consume success callbacks; prices are applied when it
                // equals the number of consumed ids, so 3 ids need 3 successes.
                count = 0;
                GoogleIABEventListener.OnConsumeSucceeded = (purchase) =>
                {
                    count++;
                    if (count == nonConsumed.Length)
                        _onAppStoreDataReceived(products, crutches);
                };

                GoogleIABEventListener.OnConsumeFailed = (error) =>
                   {
                       if (count == nonConsumed.Length)
                           _onAppStoreDataReceived(products, crutches);
                   };
            }
            else
            {
                // With no purchases to consume, prices are applied at once.
                _onAppStoreDataReceived(products, crutches);
            }
        }

#endregion

        /// <summary>
        /// Values are listed in run order except Check, which runs between RequestGoodsBundle and
        /// RequestAppStoreData.
        /// </summary>
        public enum State
        {
            Start,
            RequestGoodsBundle,
            RequestAppStoreData,
            Check,
            Success,
            Failure
        }

        #region Static Helpers
        /// <summary>
        /// Keeps the shared task only while it is unfinished and a task of this type is still in
        /// the task manager. Otherwise it discards the task, even a successful one, and creates a
        /// fresh request.
        /// </summary>
        public static RequestGoodsLogicTask forceRequestAndCache()
        {
            if ((s_requestTask != null) &&
                (s_requestTask.state != State.Success) &&
                (s_requestTask.state != State.Failure))
            {
                var session = GameCore.Session;
                var taskManager = session.TaskManager;
                var isRequestTaskInTaskManager = taskManager.hasTaskOfType<RequestGoodsLogicTask>();

                if (isRequestTaskInTaskManager)
                    return s_requestTask;
            }

            s_requestTask = null;
            return getCachedRequestOrCreate();
        }

        /// <summary>
        /// Creates and registers a new task when none exists, the last one failed, or it is neither
        /// in the task manager nor successful. A successful task is returned as is, so its
        /// goodsBundle is reused.
        /// </summary>
        public static RequestGoodsLogicTask getCachedRequestOrCreate()
        {
            var session = GameCore.Session;
            var taskManager = session.TaskManager;

            if ((s_requestTask == null) || (s_requestTask.state == State.Failure) ||
                (!taskManager.hasTaskOfType<RequestGoodsLogicTask>() && s_requestTask.state != State.Success))
            {
                s_requestTask = new RequestGoodsLogicTask();
                taskManager.addTask(s_requestTask);
            }

            return s_requestTask;
        }
        #endregion
    }
}
