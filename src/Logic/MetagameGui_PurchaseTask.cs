/*
 * Base purchase flow, run as a state machine. Start claims the single static current-purchase slot
 * and shows a spinner. RequestGoodsBundle adds a goods request dependency, RetrieveGoodsPackage
 * finds the package by id in the returned bundle, and ProcessOrder hands it to AppStoreProcessor.
 * Results arrive through the static result callbacks, which change the current purchase only while
 * it is in ProcessOrder or WaitForTimeOut. Outcome states call the subclass's onTaskCompleted and
 * finish, and removeTask frees the slot and stops the spinner.
 */
using Veltelix.Common;
using UnityEngine;
using SharedTypes;
using System.Linq;
using Ether.Events;

namespace Logic
{
    /// <summary>
    /// Handle any purchase that can be made.
    /// </summary>
    public abstract class PurchaseLogicBaseTask : LogicTask
    {
        /// <summary>
        /// States from Success onward are outcomes. currentPurchaseState also reports Invalid when
        /// no purchase is current.
        /// </summary>
        public enum State
        {
            Start,
            RequestGoodsBundle,
            RetrieveGoodsPackage,
            ProcessOrder,
            WaitForExternal,
            WaitForTimeOut,

            Success,
            Failure,
            OSRequestFailure,
            Canceled,

            Invalid
        }

        /// <summary>
        /// Seconds of real time allowed after the processor's third callback before the purchase is
        /// treated as an OS request failure.
        /// </summary>
        private const float maxTimeWait = 10;

        /// <summary>
        /// Defaults to -1 and is passed to ProcessOrder unchanged.
        /// </summary>
        private int placeholderId = -1;

        private LongOperationEventData _spinnerEvent;
        /// <summary>
        /// Holds the one purchase allowed at a time. It is set in Start and cleared in removeTask.
        /// </summary>
        private static PurchaseLogicBaseTask _currentPurchase;
        private int m_count;
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(PurchaseLogicBaseTask), false);


        public override bool isExecuting { get; set; }
        public State state { get; protected set; }

        public string errorMessage { get; private set; }

        /// <summary>
        /// When the task is built from a GoodsPackage, this is filled in at Start from
        /// goodsPackage.goodsId.
        /// </summary>
        public virtual int goodsPackageId { get; private set; }
        public GoodsBundle storeBundle { get; private set; }
        public GoodsPackage goodsPackage { get; private set; }
        public UIWindow window { get; private set; }

        public PurchaseLogicBaseTask(int goodsPackageId, int count = 1, int _placeholderId = -1)
        {
            this.goodsPackageId = goodsPackageId;
            state = State.Start;
            m_count = count;
            placeholderId = _placeholderId;
        }

        public PurchaseLogicBaseTask(int goodsPackageId, UIWindow window)
            : this(goodsPackageId)
        {
            this.window = window;
        }

        /// <summary>
        /// The package given here supplies only the count and the id. RetrieveGoodsPackage replaces
        /// it with the matching package from the fetched bundle.
        /// </summary>
        public PurchaseLogicBaseTask(GoodsPackage goodsPackage)
        {
            this.goodsPackage = goodsPackage;
            state = State.Start;
            m_count = goodsPackage.quantity;
        }

        public PurchaseLogicBaseTask(GoodsPackage goodsPackage, UIWindow window)
            : this(goodsPackage)
        {
            this.window = window;
        }


        public static State currentPurchaseState
        {
            get
            {
                if (_currentPurchase == null)
                {
                    return State.Invalid;
                }
                return _currentPurchase.state;
            }
        }

        private void _startSpinner()
        {
            EtherGUI.LogicTasksWrap.queueSpinnerWindowTask(this,true);
        }

        private void _stopSpinner()
        {
            EtherGUI.LogicTasksWrap.stopSpinnerWindowTask(this,false);
        }

        private void _setTaskAsInvalid()
        {
            state = State.Invalid; //Set as invalid!
            isExecuting = false;
        }

        protected virtual void OnStartPurchaseTask()
        {
            // Override this method to start your task
        }

        protected virtual SharedTypes.PurchaseSource purchaseSource
        {
            get
            {
                return SharedTypes.PurchaseSource.STORE;
            }
        }

        protected virtual void Preprocess()
        {
        }

        /// <summary>
        /// Sealed, so subclasses change the flow only through OnStartPurchaseTask, purchaseSource,
        /// Preprocess and onTaskCompleted.
        /// </summary>
        public sealed override bool handleTask()
        {
            switch (state)
            {
                case State.Start:
                    // A purchase started while another is current goes straight to Invalid and
                    // finishes on its next call.
                    if (_currentPurchase != null)
                    {
                        _log.Error("Can't create a purchase since there's one already");
                        _setTaskAsInvalid();
                    }
                    else
                    {
                        _currentPurchase = this;
                        _startSpinner();
                        OnStartPurchaseTask();

                        if (goodsPackage != null)
                        {
                            goodsPackageId = goodsPackage.goodsId;
                        }
                        state = State.RequestGoodsBundle;
                        isExecuting = false;
                    }
                    break;

                case State.RequestGoodsBundle:
                    // The next state reads this request back as dependencies[0].
                    dependencies.Add(RequestGoodsLogicTask.getCachedRequestOrCreate());
                    state = State.RetrieveGoodsPackage;
                    isExecuting = false;
                    break;

                case State.RetrieveGoodsPackage:
                    var goodsBundleRequest = dependencies[0] as RequestGoodsLogicTask;

                    // A request that did not reach Success makes the purchase Invalid, with no
                    // errorMessage set.
                    if (goodsBundleRequest.state == RequestGoodsLogicTask.State.Success)
                    {
                        storeBundle = goodsBundleRequest.goodsBundle;
                        // The first package in the bundle with a matching goodsId is used. If
                        // there is no match, the task becomes Invalid.
                        goodsPackage = storeBundle.goodsList.FirstOrDefault(g => g.goodsId == goodsPackageId);

                        if (goodsPackage == null)
                        {
                            _log.Error("Couldn't find the goods package with the id {0}", goodsPackageId);
                            _setTaskAsInvalid();
                        }
                        else
                        {
                            state = State.ProcessOrder;
                            isExecuting = false;
                        }
                    }
                    else
                    {
                        _setTaskAsInvalid();
                    }
                    break;
			
                case State.ProcessOrder:
                    // isExecuting stays true until a processor callback or a static result
                    // callback clears it, and each of those also moves the state on.
                    isExecuting = true;
                    Preprocess();

                    AppStoreProcessor.Instance.ProcessOrder(storeBundle, goodsPackage, purchaseSource
                        , (failMessage) =>
                        {
                            onOSRequestFailed(failMessage);
                        }
                        , () =>
                        {
                            onPurchaseCanceled();
                        }
                        , () =>
                        {
                            // Starts the timeout. For example, if the callback arrives at
                            // realtimeSinceStartup 100, the task fails with the goods_later text
                            // after 110 unless a result callback arrives first.
                            waitTo = maxTimeWait + Time.realtimeSinceStartup;
                            state = State.WaitForTimeOut;
                            isExecuting = false;
                        }
                        , placeholderId
                        );
                    
                    break;

                case State.WaitForTimeOut:
                    if (Time.realtimeSinceStartup > waitTo)
                    {
                        onOSRequestFailed(Veltelix.Common.TextStorage.GetText("goods_later"));
                    }
                    break;

                // Canceled has no case here, so it falls to default and finishes without calling
                // onTaskCompleted.
                case State.Success:
                case State.Failure:
                case State.OSRequestFailure:
                    onTaskCompleted();
                    isExecuting = false;
                    return true;

                case State.Invalid:
                    isExecuting = false;
                    return true;

                default:
                    isExecuting = false;
                    return true;
            }

            return false;
        }

        protected abstract void onTaskCompleted();

        private float waitTo;
        public override string getDebug()
        {
            return state.ToString();
        }

        private bool taskCancelled = false;

        public override void removeTask()
        {
            // isRemoving stops repeat calls. Clearing _currentPurchase lets the next purchase pass
            // the check in Start.
            if (isRemoving)
            {
                return;
            }

            base.removeTask();

            _currentPurchase = null;
            _stopSpinner();
        }

        public static void onPurchaseSucceeded()
        {
            Debug.Log("[FIXIT] onPurchaseSucceeded");
            if( _currentPurchase != null )
            {
                Debug.Log(string.Format("[FIXIT] state:{0}",_currentPurchase.state ));
            }
            else
            {
                Debug.Log(null);
            }
            // Only a purchase waiting in ProcessOrder or WaitForTimeOut moves to Success; later or
            // stray calls are ignored.
            if (_currentPurchase != null && (_currentPurchase.state == State.WaitForTimeOut || _currentPurchase.state == State.ProcessOrder))
            {
                Debug.Log(string.Format("[FIXIT] condition passed"));
                _currentPurchase.state = State.Success;
                _currentPurchase.isExecuting = false;
            }
        }

        public static void onPurchaseFailed()
        {
            if (_currentPurchase != null && (_currentPurchase.state == State.WaitForTimeOut || _currentPurchase.state == State.ProcessOrder))
            {
                _currentPurchase.state = State.Failure;
                _currentPurchase.isExecuting = false;
            }
        }

        public static void onOSRequestFailed(string message)
        {
            if (_currentPurchase != null && (_currentPurchase.state == State.WaitForTimeOut || _currentPurchase.state == State.ProcessOrder))
            {
                _currentPurchase.state = State.OSRequestFailure;

                // A message containing this code is replaced by the iap_user_cancelled text, but
                // the state stays OSRequestFailure rather than Canceled.
                if (message.Contains("-1005"))
                {
                    message = TextStorage.GetText("iap_user_cancelled");
                }

                _currentPurchase.errorMessage = message;

                _currentPurchase.isExecuting = false;
            }
        }

        public static void onPurchaseCanceled()
        {
            if (_currentPurchase != null && (_currentPurchase.state == State.WaitForTimeOut || _currentPurchase.state == State.ProcessOrder))
            {
                _currentPurchase.state = State.Canceled;
                _currentPurchase.isExecuting = false;
            }
        }
    }

    public class PurchaseLogicTask : PurchaseLogicBaseTask
    {
        /// <summary>
        /// May be null; offer logging is then skipped.
        /// </summary>
        OfferPackage m_offerPackage;

        /// <summary>
        /// Only the goods id is passed to the base, so the package is looked up again from the
        /// fetched bundle.
        /// </summary>
        public PurchaseLogicTask(OfferPackage offerPackage, GoodsPackage goodsPackage, int count = 1, int placeHolderId = -1)
            : base(goodsPackage.goodsId, count,placeHolderId)
        {
            m_offerPackage = offerPackage;
        }

        protected override SharedTypes.PurchaseSource purchaseSource
        {
            get { return SharedTypes.PurchaseSource.STORE; }
        }

        protected override void OnStartPurchaseTask()
        {
            base.OnStartPurchaseTask();
            // Runs from Start, before the goods bundle is requested.
            if (m_offerPackage != null){
                Kontagent.InterfaceLog.OnOfferAccepted(m_offerPackage, goodsPackage);
            }
        }

        protected override void onTaskCompleted()
        {
            switch (state)
            {
                case State.OSRequestFailure:
					// An OS request failure shows errorMessage in an info dialog. Failure shows
					// nothing in this subclass.
					EtherGUI.LogicTasksWrap.queueInfoMessageTask(errorMessage, string.Empty, string.Empty, null);
                    break;

                case State.Success:
                    if(m_offerPackage != null)
                    {
                        Kontagent.InterfaceLog.OnOfferRewardLoaded(m_offerPackage, goodsPackage);
                    }
                    break;
            }
        }

    }
}
