using System;
using System.Collections.Generic;
using System.Linq;
using EtherGUI;
using SharedTypes;

namespace Logic
{
  /// <summary>
  /// Picks the offer of one slot and shows it. It waits for the offer bundle, the goods bundle and
  /// the server time, takes the first offer of the slot that the player may see now (its missions
  /// reached, its purchase limit not used up, its cooldown over), finds its goods and loads its
  /// picture, then shows it in the offer window and counts the showing. A cooldown counts the
  /// requests of the slot: a shown offer skips as many as its cooldown. No offer ends the task
  /// quietly; TASK_TIMEOUT seconds end it with the slow connection message.
  /// </summary>
  public abstract class OfferRequestLogicTask : LogicTask
  {
    public static int TASK_TIMEOUT = 10;

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(OfferRequestLogicTask), false);

    public enum State
    {
      Start,
      RequestData,
      Check,
      LoadImage,
      ShowOffer,
      Completed,
      Invalid
    }

    private RequestOfferBundleLogicTask _offersRequest;
    private RequestGoodsLogicTask _goodsRequest;
    private ServerTimeRequestTask _serverTimeRequest;

    public State state { get; private set; }
    public OfferPackage offerPackage { get; private set; }
    public GoodsPackage goodsPackage { get; private set; }
    public string imageId { get; private set; }

    /// <summary>
    /// Runs when the offer window the task opened closes.
    /// </summary>
    public Action onCloseOfferWindow { get; set; }

    protected abstract OfferSlots slot { get; }

    /// <summary>
    /// What the window's buy button does for this offer.
    /// </summary>
    protected virtual ShopOfferWindow.Mode windowMode
    {
      get { return offerPackage.isInfo ? ShopOfferWindow.Mode.Info : ShopOfferWindow.Mode.Normal; }
    }

    public override bool isExecuting { get; set; }
    public override bool hasTimeout { get { return true; } }
    public override int timeout { get { return TASK_TIMEOUT; } }

    protected OfferRequestLogicTask()
    {
      state = State.Start;
    }

    private void _setTaskAsInvalid(string why)
    {
      _log.Debug("[Offers] {0}: {1}", slot, why);
      state = State.Invalid;
      isExecuting = false;
    }

    /// <summary>
    /// The offer may be shown now: in the player's mission range, under its purchase limit (0 is no
    /// limit) and past its cooldown.
    /// </summary>
    protected virtual bool isAvailable(OfferPackage offer)
    {
      var offerState = OffersLogic.getOfferState(offer.id);
      int missionOrder = GameMission.GetOrder(UserData.Stats.MaxUnlockedMainMissionId);
      if (offerState.minMissionId != -1 && missionOrder < GameMission.GetOrder(offerState.minMissionId)) return false;
      if (offerState.maxMissionId != -1 && missionOrder > GameMission.GetOrder(offerState.maxMissionId)) return false;
      if (offer.limit > 0 && offerState.purchasedCount >= offer.limit) return false;
      return offerState.cooldownValue <= 0;
    }

    public override bool handleTask()
    {
      if (base.handleTask()) return true;
      switch (state)
      {
        case State.Start:
          state = State.RequestData;
          return false;

        case State.RequestData:
          _offersRequest = RequestOfferBundleLogicTask.getCachedRequestOrCreate();
          _goodsRequest = RequestGoodsLogicTask.getCachedRequestOrCreate();
          _serverTimeRequest = ServerTimeRequestTask.getCachedRequestOrCreate();
          dependencies.Add(_offersRequest);
          dependencies.Add(_goodsRequest);
          dependencies.Add(_serverTimeRequest);
          state = State.Check;
          return false;

        case State.Check:
          if (_offersRequest.state != RequestOfferBundleLogicTask.State.Success ||
              _goodsRequest.state != RequestGoodsLogicTask.State.Success ||
              _serverTimeRequest.state != ServerTimeRequestTask.State.Success)
          {
            _setTaskAsInvalid("data not received");
            return false;
          }
          OffersLogic.updateOfferStates(_offersRequest.offerBundle);
          foreach (var offer in _offersRequest.offerBundle.offersList.Where(o => o.slot == slot))
          {
            if (!isAvailable(offer)) continue;
            var goods = _goodsRequest.goodsBundle.goodsList.FirstOrDefault(g => g.goodsId == offer.goodsId);
            if (goods == null) continue;
            offerPackage = offer;
            goodsPackage = goods;
            imageId = offer.imageLinkId;
            break;
          }
          OffersLogic.decrCooldown(slot);
          if (offerPackage == null)
            _setTaskAsInvalid("no offer to show");
          else
            state = State.LoadImage;
          return false;

        case State.LoadImage:
          isExecuting = true;
          ImagesCache.Instance.LoadImagesToCache(new List<string> { imageId }, loaded =>
          {
            if (timedOut) return;
            state = State.ShowOffer;
            isExecuting = false;
          });
          return false;

        case State.ShowOffer:
          showOffer();
          state = State.Completed;
          return true;

        default:
          return true;
      }
    }

    /// <summary>
    /// Counts the offer as shown: its cooldown starts again, as the shop's featured offer does.
    /// </summary>
    protected void countShown()
    {
      var offerState = OffersLogic.getOfferState(offerPackage.id);
      ++offerState.promptedCount;
      offerState.cooldownValue = offerPackage.cooldown;
    }

    /// <summary>
    /// Opens the offer window for the offer found, and counts it as shown.
    /// </summary>
    protected virtual void showOffer()
    {
      countShown();
      var window = EoUIRoot.get<ShopOfferWindow>();
      GameCore.Session.TaskManager.addTask(new ShowWindowTask(window, false, () =>
      {
        window.offerPackage = offerPackage;
        window.goodsPackage = goodsPackage;
        window.textureId = imageId;
        window.mode = windowMode;
        window.serverTime = _serverTimeRequest.serverTime;
        window.localTime = _serverTimeRequest.localTimeSinceStartup;
        window.onClose = onCloseOfferWindow;
      }));
    }

    public override void removeTask()
    {
      base.removeTask();
      if (timedOut && state != State.Completed && state != State.Invalid)
      {
        state = State.Invalid;
        LogicTasksWrap.showSlowConnectionMsg();
      }
    }

    public override string getDebug()
    {
      return base.getDebug() + ", slot: " + slot + ", state: " + state;
    }
  }

  public class OfferRequestNormalLogicTask : OfferRequestLogicTask
  {
    private readonly OfferSlots _slot;

    public OfferRequestNormalLogicTask(OfferSlots slotType)
    {
      _slot = slotType;
    }

    protected override OfferSlots slot { get { return _slot; } }
  }

  public class DailyOfferRequestLogicTask : OfferRequestLogicTask
  {
    protected override OfferSlots slot { get { return OfferSlots.Daily_Reward_Offer; } }
  }

  public class OfferRequestEtherWindLogicTask : OfferRequestLogicTask
  {
    protected override OfferSlots slot { get { return OfferSlots.Insufficient_Ether_Winds; } }
  }

  public class OfferRequestCrystalsLogicTask : OfferRequestLogicTask
  {
    protected override OfferSlots slot { get { return OfferSlots.Insufficient_Crystals; } }
  }

  /// <summary>
  /// The offer of a mission's session, for the mission the player plays.
  /// </summary>
  public class PerMissionSessionOfferLogicTask : OfferRequestLogicTask
  {
    public int missionId { get; private set; }

    public PerMissionSessionOfferLogicTask(int missionId)
    {
      this.missionId = missionId;
    }

    protected override OfferSlots slot { get { return OfferSlots.Per_Mission_Session_Offer; } }
  }

  /// <summary>
  /// The offer on entering the game, shown once a run.
  /// </summary>
  public class OfferEnterGameLogicTask : OfferRequestLogicTask
  {
    protected override OfferSlots slot { get { return OfferSlots.Enter_game; } }

    protected override void showOffer()
    {
      GameCore.EntryGameWasShowed = true;
      base.showOffer();
    }
  }

  /// <summary>
  /// The player lacks ether: offers ether packages, bought with the ether mode of the window.
  /// </summary>
  public class EtherOfferRequestLogicTask : OfferRequestLogicTask
  {
    public int etherCost { get; private set; }

    public EtherOfferRequestLogicTask(int etherCost)
    {
      this.etherCost = etherCost;
    }

    protected override OfferSlots slot { get { return OfferSlots.Insufficient_Ether; } }

    protected override ShopOfferWindow.Mode windowMode { get { return ShopOfferWindow.Mode.Ether; } }
  }

  /// <summary>
  /// The shop's featured offer: found as the others, but shown by the shop window itself, so it is
  /// only counted as shown here.
  /// </summary>
  public class OfferRequestFeaturedBannerLogicTask : OfferRequestLogicTask
  {
    protected override OfferSlots slot { get { return OfferSlots.Featuring_Offer; } }

    protected override void showOffer()
    {
      countShown();
    }
  }

  /// <summary>
  /// Buys the goods of an offer; a purchase counts against the offer's limit.
  /// </summary>
  public class OfferPurchaseLogicTask : PurchaseLogicBaseTask
  {
    public OfferPackage offerPackage { get; private set; }

    public OfferPurchaseLogicTask(OfferPackage offerPackage, GoodsPackage goodsPackage)
      : base(goodsPackage)
    {
      this.offerPackage = offerPackage;
    }

    protected override void OnStartPurchaseTask()
    {
      Kontagent.InterfaceLog.OnOfferAccepted(offerPackage, goodsPackage);
    }

    protected override void onTaskCompleted()
    {
      switch (state)
      {
        case State.Success:
          ++OffersLogic.getOfferState(offerPackage.id).purchasedCount;
          Kontagent.InterfaceLog.OnOfferRewardLoaded(offerPackage, goodsPackage);
          break;
        case State.OSRequestFailure:
          LogicTasksWrap.queueInfoMessageTask(errorMessage);
          break;
      }
    }
  }

  /// <summary>
  /// Buys an ether package offered when the player lacked ether; counted as an offer purchase.
  /// </summary>
  public class EtherPackagePurchaseLogicTask : OfferPurchaseLogicTask
  {
    public EtherPackagePurchaseLogicTask(OfferPackage offerPackage, GoodsPackage goodsPackage)
      : base(offerPackage, goodsPackage)
    {
    }
  }
}
