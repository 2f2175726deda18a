/*
 * Static hub for the metagame user interface. Start subscribes handlers to the session's global
 * event system, shows the base panels, resets input and camera flags and caches the main camera,
 * and marks the hub initialized last. Update recomputes input gating from UI presses, the controls
 * lock, tutorial camera locking and the camera feature flag. Scene changes are not run directly:
 * arenas, mission map, fusion, deckbuilding and the return to the metagame are queued as
 * transition tasks, and shop and offer entries check connectivity and session validity before
 * queuing request tasks. SoundReference describes one configurable clip and turns itself into an
 * Audio.Sound, and MetagameSounds holds many such references grouped under label strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Logic;
using Ether;
using UnityEngine;
using EtherGUI;
using Testing;

public static class MetagameGui 
{
    /// <summary>
    /// Last input state that EtherWorldUI.EnableInput accepted. It changes only when that call
    /// returns true, so it can differ from the value last requested.
    /// </summary>
    static private bool _inputEnabled;
    /// <summary>
    /// Update treats any value above zero as locked and turns both grid and UI input off. The
    /// setter does no clamping or counting, so callers must balance any raises and releases
    /// themselves, and Start resets it to zero.
    /// </summary>
    static private int _controlsLock;

    /// <summary>
    /// Assigned in Start from the EoCamera component on Camera.main. It stays null before Start and
    /// is null if the main camera carries no such component.
    /// </summary>
    public static EoCamera MainCamera;

    /// <summary>
    /// Becomes true only as the last step of Start, so it is still false while Start runs. Shutdown
    /// only clears this flag.
    /// </summary>
    public static bool isInit
    {
        get
        {
            return _isInit;
        }
        private set
        {
            _isInit = value;
        }
    }
    private static bool _isInit;

    public static void Shutdown()
    {
        isInit = false;
    }

    #region start
    /// <summary>
    /// Starts true, but Start sets it to false through CameraEnabled.
    /// </summary>
    private static bool _cameraEnabled = true;
    /// <summary>
    /// Pending loot instance. PostUpdate starts it and clears this field, so the next read of
    /// worldLootInstance fetches a new one from LootManager.
    /// </summary>
    private static LootManager.LootInstance _lootInstance;

    public static bool tutorialShop { get; set; }
    /// <summary>
    /// Lazy getter: the first read after construction or after a PostUpdate reset asks
    /// LootManager.Singleton for an instance, and later reads in the same frame reuse it.
    /// </summary>
    public static LootManager.LootInstance worldLootInstance
    {
        get
        {
            if (_lootInstance == null)
            {
                _lootInstance = LootManager.Singleton.getLootInstance();
            }
            return _lootInstance;
        }
    }

    #endregion

    #region transitionToArena
    /// <summary>
    /// Arena entries are only queued as transition tasks, and the lambda calls into Battle when
    /// that task runs, not when this method returns.
    /// </summary>
    public static void enterArenaPvP()
    {
        Logic.TransitionTask.addTransitionTask(() => Battle.EnterArenaPvP());
    }
    public static void enterArenaDraft()
    {
        Logic.TransitionTask.addTransitionTask(() => Battle.EnterArenaDraft());
    }
    #endregion

    #region transitionToArenaRaid
    /// <summary>
    /// The lambda captures bd, so the boss arena is built from this object as it is when the task
    /// runs.
    /// </summary>
    public static void enterBossBattle(BossData bd)
    {
        Logic.TransitionTask.addTransitionTask(() => Battle.EnterCustomBossArena(bd));
    }
    #endregion

    #region NotificationResponses
    /// <summary>
    /// Builds the message from the text key and the current collection capacity, then queues it as
    /// an info message with an empty second argument and the localized title as caption.
    /// </summary>
    public static void onUnitMaxReached()
    {
        string text = Veltelix.Common.TextStorage.ParseAndFormat("MgHUD_UnitCollectionFull", UserData.UnitCollection.Capacity);
        string caption = Veltelix.Common.TextStorage.GetText("MsgMaxNumberOfCreaturesTitle");
        LogicTasksWrap.queueInfoMessageTask(text, string.Empty, caption);
    }
    public static void onCapturedPlayerWon(string name)
    {
    }
    public static void onCapturedPlayerLost(string name, int reward)
    {
    }
    #endregion

    #region inputsSettings

    static public bool IsInputEnabled
    {
        get
        {
            return _inputEnabled;
        }

        // Equal values return early, so repeated sets with the same value do not reach
        // EnableInput. If EnableInput refuses a change, the stored value stays as it was and the
        // same request is tried again on the next set. For example, Update setting true each frame
        // keeps retrying until EnableInput returns true.
        set
        {
            if (_inputEnabled != value)
            {
                if (Ether.EtherWorldUI.EnableInput(value))
                {
                    _inputEnabled = value;
                }
            }
        }
    }

    static public int ControlsLock
    {
        get
        {
            return _controlsLock;
        }
        set
        {
            _controlsLock = value;
        }
    }
    #endregion

    #region CameraMetagameActivity
    static public bool CameraEnabled
    {
        get
        {
            return _cameraEnabled;
        }
        set
        {
            _cameraEnabled = value;
        }
    }
    #endregion

    #region NotificationsActivity
    /// <summary>
    /// The metagame frame rate is applied only when bot control is off, so a bot run keeps its own
    /// rate.
    /// </summary>
    public static void Start()
    {
        if (!BotControl.BotEnabled)
        {
            Application.targetFrameRate = FPSControl.fpsForMeta;
        }

        // Each event type is mapped to a handler below, and unit sales only trigger a UI refresh
        // through an inline lambda.
        GameCore.Session.globalEventSystem.addListener<Ether.Events.BossAppearedEventData>(onBossAppeared);
        GameCore.Session.globalEventSystem.addListener<Ether.Events.UnitDroppedEventData>(onUnitDropped);
        GameCore.Session.globalEventSystem.addListener<Ether.Events.EtherLootDroppedEventData>(onEtherDropped);
        GameCore.Session.globalEventSystem.addListener<Ether.Events.BlockRecycledEventData>(onBlockRecycled);
        GameCore.Session.globalEventSystem.addListener<Ether.Events.BlockPlacedEventData>(onBlockPlaced);
        GameCore.Session.globalEventSystem.addListener<Ether.Events.UnitSoldEventData>((evt) => EoUIRoot.fireUpdateEvent());
        GameCore.Session.globalEventSystem.addListener<Ether.Events.DecrResourceEventData>(onResourceDecreased);
        GameCore.Session.globalEventSystem.addListener<Ether.Events.GoogleQuestProgress>(onGoogleQuestProgress);

        // Resetting the lock here clears any lock left from an earlier state, so Update allows
        // input unless a UI press is active.
        ControlsLock = 0;
        CameraEnabled = false;

        // Every window except the transition effect is hidden. The effect then hides with a delay
        // while the base panels below are shown without animation.
        EoUIRoot.hideAllWindowsBut(EoUIRoot.get<TransitionEffectWindow>());
        EoUIRoot.get<TransitionEffectWindow>().hideDelayed();

        EoUIRoot.get<UIVignette>().show(UIWindow.WindowMode.NotAnimated);
        EoUIRoot.get<MetagameBottomPanel>().show(UIWindow.WindowMode.NotAnimated);
        EoUIRoot.get<ResourcesPanel>().show(UIWindow.WindowMode.NotAnimated);
        EoUIRoot.get<MetagamePanel>().show(UIWindow.WindowMode.NotAnimated);

        // Chat is shown only when both conditions hold: the world is in the building state and the
        // chat feature is enabled.
        if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Building && GameCore.isFeatureEnabled(SharedTypes.GameFeature.ChatWindow))
        {
            EoUIRoot.get<ChatWindow>().show(UIWindow.WindowMode.NotAnimated);
        }
        // The boss and debriefing states get the boss variant of the corner menu, and every other
        // state gets the default menu.
        if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Boss || EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.MGDebriefing)
        {
            EoUIRoot.get<CornerMenuWindow>().showForBoss();
        }
        else
        {
            EoUIRoot.get<CornerMenuWindow>().show();
        }
        // The camera is looked up before isInit is set, so code that checks isInit finds
        // MainCamera already assigned, even if it is null.
        MainCamera = UnityEngine.Camera.main.GetComponent<EoCamera>();
        isInit = true;
    }

    /// <summary>
    /// Runs on each call. First, a UI press or a positive ControlsLock turns grid input OFF and UI
    /// input off; otherwise both are turned on. Second, a tutorial camera lock or a disabled camera
    /// feature turns UI input off again. The second check can only disable, so it overrides the
    /// first. Example: no press, lock 0 and CameraLocked true give grid input ON but IsInputEnabled
    /// false, and EnableInput may be called twice in that update, first with true and then with
    /// false.
    /// </summary>
    public static void Update()
    {
        if (UIGlobalEventReceiver.isPressed || ControlsLock > 0)
        {
            MetagameLocation.InputMode = WorldGrid.WorldGridCore.InputMode.OFF;
            IsInputEnabled = false;
        }
        else
        {
            MetagameLocation.InputMode = WorldGrid.WorldGridCore.InputMode.ON;
            IsInputEnabled = true;
        }

        if (GameTutorial.CameraLocked || !GameCore.isFeatureEnabled(SharedTypes.GameFeature.MetagameCamera))
        {
            IsInputEnabled = false;
        }
    }

    /// <summary>
    /// Starts the pending instance with false and drops the reference. Each instance fetched
    /// through worldLootInstance is therefore started at most once here.
    /// </summary>
    public static void PostUpdate()
    {
        if (_lootInstance != null)
        {
            _lootInstance.start(false);
            _lootInstance = null;
        }
    }

    /// <summary>
    /// The world is shut down before the lobby load is queued, and the local save runs only when
    /// DataSync reports it is initialized.
    /// </summary>
    public static void onLocationFinished()
    {
        EtherWorldCore.shutdown();
        Lobby.addLoadLobbyTask();
        if (DataSync.IsInit)
        {
            DataSync.LocalSaveAll();
        }
    }
    /// <summary>
    /// Recycling a block notifies the metagame panel directly, while placing a block only triggers
    /// a general UI refresh.
    /// </summary>
    public static void onBlockRecycled(Ether.Events.BlockRecycledEventData evt)
    {
        EoUIRoot.get<MetagamePanel>().onBlockRecycled();
    }

    public static void onBlockPlaced(Ether.Events.BlockPlacedEventData evt)
    {
        EoUIRoot.fireUpdateEvent();
    }

    public static void onResourceDecreased(Ether.Events.DecrResourceEventData evt)
    {
    }

    /// <summary>
    /// Logs the quest id and progress, then passes the progress on cast to int.
    /// </summary>
    private static void onGoogleQuestProgress(Ether.Events.GoogleQuestProgress data)
    {
        Debug.Log("Google Quest Progress. Id = " + data.questId + ", progress " + data.progress);
        Kontagent.ProgressLog.OnGoogleQuestProgress(data.questId, (int)data.progress);
    }

    /// <summary>
    /// Buying a creature queues the unit window for that unit instead of opening it at once.
    /// </summary>
    public static void onCreatureBought(UnitInstance unit)
    {
        LogicTasksWrap.queueMetagameUnitWindow(unit);
    }
    #endregion

    #region questWindow

    /// <summary>
    /// Only the ACTIVE state does any work here. COMPLETE and every other state fall through with
    /// no effect.
    /// </summary>
    public static void OnQuestChangeState(QuestInstance questInstance, QuestState state)
    {
        switch (state)
        {
            case QuestState.ACTIVE:
                // The start dialog is skipped only when the current mission is being replayed and
                // that mission shows story dialogs once. Example: replay true with once true gives
                // false, and replay false gives true whatever the flag says.
                bool showQuestStartDialog = !UserData.ReplayCurrentMission || !UserData.CurrentMission.showStoryDialogsOnce;
                if (showQuestStartDialog)
                {
                    // The close callback is an empty delegate, so closing the dialog starts
                    // nothing further.
                    LogicTasksWrap.queueStoryDialogMessageTask(questInstance.Id,
                        StoryDialogMessageTask.Type.QuestStart,
                        onCloseCallback: delegate() {});
                    // The window's quest is assigned even when no briefing is shown, so any later
                    // showing of the window uses this quest.
                    EoUIRoot.get<QuestProgressWindow>()._questInstance = questInstance;
                    if (questInstance.Data.ShowBriefing)
                    {
                        // The briefing window and the camera focus on the pattern are separate
                        // tasks, added in this order, and each depends on its own quest data flag.
                        GameCore.Session.TaskManager.addTask(new ShowWindowTask(EoUIRoot.get<QuestProgressWindow>()));
                    }
                    if (questInstance.Data.PatternGoal.enable)
                    {
                        GameCore.Session.TaskManager.addTask(new ForusCameraOnPatternTask());
                    }
                }
                // The mission-enter offer slot is triggered on every activation, including replays
                // where the dialogs were skipped.
                OffersLogic.triggerNormalSlot(SharedTypes.OfferSlots.Mission_Enter);
                break;
            case QuestState.COMPLETE:
                break;
            default:
                break;
        }
    }
    #endregion

    #region bossNotifications

    /// <summary>
    /// Logs the event, then forwards the boss appearance to the metagame panel.
    /// </summary>
    public static void onBossAppeared(Ether.Events.BossAppearedEventData eventObj)
    {
        Debug.Log("onBossAppeared");
        EoUIRoot.get<MetagamePanel>().onBossAppeared();
    }
    #endregion

    #region itemDropNotifications

    /// <summary>
    /// Passes the ether amount and world position to LootManager with true as the third argument.
    /// </summary>
    public static void onEtherDropped(Ether.Events.EtherLootDroppedEventData eventObj)
    {
        LootManager.addEther(eventObj.ether, eventObj.worldPos, true);
    }

    /// <summary>
    /// A drop with a null unit instance is ignored. Otherwise the unit, ether, terrain, position,
    /// pool type and auto-complete flag go to the loot drop queue.
    /// </summary>
    public static void onUnitDropped(Ether.Events.UnitDroppedEventData eventObj)
    {
        if (eventObj.unitInstance != null)
        {
            LootManager.addDropToQueue(eventObj.unitInstance, eventObj.ether, eventObj.terrainType, eventObj.worldPos, eventObj.poolType, eventObj.autoComplete);
        }
    }
    #endregion

    #region MetagameGMActivity

    /// <summary>
    /// Resets the campaign. The world is shut down first only if it is in the building state.
    /// Restart count and inbox counters are read before ClearCampaign and written back afterwards,
    /// so they keep their values. Daily markers are set to -1, and the day and hour offsets to 0.
    /// </summary>
    public static void OnClickRestartCampaign()
    {
        if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Building)
        {
            EtherWorldCore.shutdown();
        }
        DataSync.UnlockAll();
        // Example: a stored count of 3 is read here as 4, and 4 is written back after
        // ClearCampaign and the lobby task.
        int restarts = UserData.Stats.DebugRestarts + 1;
        SharedTypes.InboxCounters counter = UserData.Stats.InboxCounters;
        UserData.ClearCampaign();
        UserData.Stats.lastDaily = -1;
        UserData.Stats.lastDayCrystals = -1;
        UserData.subDays = 0;
        UserData.subHours = 0;
        //this counters should not be resetted
        UserData.Stats.InboxCounters = counter;
        
        Lobby.addLoadLobbyTask();
        UserData.Stats.DebugRestarts = restarts;
        // The tutorial is reset and then switched on again, so a restarted campaign runs the
        // tutorial from its start.
        GameTutorial.OnRestart();
        GameTutorial.Enabled = true;
    }
    /// <summary>
    /// Returns false and queues nothing when the main quest is complete and the world is not in the
    /// boss state. Otherwise it queues showing the mission map and hiding the transition effect,
    /// and returns true.
    /// </summary>
    public static bool TransitionToMissionMap()
    {
        if (UserData.IsMainQuestComplete && EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.Boss)
        {
            return false;
        }
        Logic.TransitionTask.addTransitionTask(() =>
        {
            EoUIRoot.get<MissionMap>().show(UIWindow.WindowMode.Animated);
            EoUIRoot.get<TransitionEffectWindow>().hideDelayed();
        });
        return true;
    }

    /// <summary>
    /// Deckbuilding, fusion and model viewer transitions each queue just a world state change,
    /// which takes effect when the transition task runs.
    /// </summary>
    public static void TransitionToDeckbuilding()
    {
        Logic.TransitionTask.addTransitionTask(() =>
        { EtherWorldCore.setWorldState(EtherWorldCore.EtherWorldState.Deckbuilding); });
    }

    public static void TransitionToFusion()
    {
        Logic.TransitionTask.addTransitionTask(() =>
        {
            EtherWorldCore.setWorldState(EtherWorldCore.EtherWorldState.Fusion);
        });
    }

    public static void TransitionToModelViewer()
    {
        Logic.TransitionTask.addTransitionTask(() =>
        {
            EtherWorldCore.setWorldState(EtherWorldCore.EtherWorldState.ModelViewer);
        });
    }

    /// <summary>
    /// With an active boss, the mission's boss arena is entered with false as the second argument.
    /// Any other boss state falls back to a PvP arena.
    /// </summary>
    public static void TransitionToDefaultBattle()
    {
        if (UserData.CurrentMissionData.BossState == UserData.BossState.Active)
        {
            Logic.TransitionTask.addTransitionTask(() => Battle.EnterBossArena(UserData.CurrentMission.bossId, false));
        }
        else
        {
            enterArenaPvP();
        }
    }

    public static void TransitionToDraftBattle()
    {
        enterArenaDraft();
    }

    /// <summary>
    /// The arena's ExitToMetagame method itself is queued as the transition action.
    /// </summary>
    public static void TransitionFromBattle(ArenaMain arenaMain)
    {
        Logic.TransitionTask.addTransitionTask(arenaMain.ExitToMetagame);
    }

    /// <summary>
    /// Does nothing if the world is already building. Otherwise it returns to Boss when the current
    /// mission's boss is active and to Building in every other case, refreshing the UI after the
    /// state change in both branches.
    /// </summary>
    public static void TransitionToMetagame(bool bossList = false)
    {
        if (EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.Building)
        {
            if (UserData.CurrentMissionData.BossState != UserData.BossState.Active)
            {
                Logic.TransitionTask.addTransitionTask(() =>
                {
                    EtherWorldCore.setWorldState(EtherWorldCore.EtherWorldState.Building);
                    EoUIRoot.fireUpdateEvent();
                });
            }
            else
            {
                Logic.TransitionTask.addTransitionTask(() =>
                {
                    EtherWorldCore.setWorldState(EtherWorldCore.EtherWorldState.Boss);
                    EoUIRoot.fireUpdateEvent();
                });
            }
        }
    }

    /// <summary>
    /// Shows the list without animation, or hides it with animation only when it exists and is
    /// active. The Unity object bool check is also false for destroyed windows.
    /// </summary>
    private static void ShowBossList(bool need2Show)
    {
        if (need2Show)
        {
            EoUIRoot.get<BossListWindow>().show(UIWindow.WindowMode.NotAnimated);
        }
        else
        {
            BossListWindow bossList = EoUIRoot.get<BossListWindow>();
            if (bossList && bossList.isActive())
            {
                bossList.hide(UIWindow.WindowMode.Animated);
            }
        }
    }

    /// <summary>
    /// The tutorial shop fills the window from the tutorial helper and clears featured goods,
    /// offer, texture id and the server time request before showing it. It skips the logging and
    /// every online check.
    /// </summary>
    public static void TransitionToStore()
    {
        if (tutorialShop)
        {
            EoUIRoot.get<ShopWindow>().goods = TutorialShopHelper.goodsBundle.goodsList;
            EoUIRoot.get<ShopWindow>().storeLayout = TutorialShopHelper.storeLayout;
            EoUIRoot.get<ShopWindow>().featuredGoods = null;
            EoUIRoot.get<ShopWindow>().featuredOffer = null;
            EoUIRoot.get<ShopWindow>().featuredOfferTextureId = null;
            EoUIRoot.get<ShopWindow>().tutorialShop = true;
            EoUIRoot.get<ShopWindow>().serverTimeRequestTask = null;
            EoUIRoot.get<ShopWindow>().show(UIWindow.WindowMode.Animated);
        }
        else
        {
            Kontagent.InterfaceLog.OnShopButton();
            // Connectivity, a valid session, and goods and layout requests that are not in the
            // Failure state must all hold. If any fails, the offline message is shown.
            if (RemoteWebService.IsOnline
                && GameCore.Session.IsValid
                && RequestGoodsLogicTask.getCachedRequestOrCreate().state != RequestGoodsLogicTask.State.Failure
                && RequestStoreLayoutLogicTask.getCachedRequestOrCreate().state != RequestStoreLayoutLogicTask.State.Failure)
            {
                // The checks run in order: Google Play login, then billing init, then the shop
                // config flag, and the first failure decides. A failed login returns without a
                // message here, the other two show an info message, and only when all pass is the
                // shop data request queued.
                Social.GooglePlaySocialPlugin socialPlugin = new Social.GooglePlaySocialPlugin();
                if (!socialPlugin.CheckLogin())
                {
                    return;
                }
                else if (!GameCore.androidBillingInited)
                {
                    LogicTasksWrap.queueInfoMessageTask(
                        Veltelix.Common.TextStorage.GetText("ShopDisabledGooglePlayNotAuth"),
                        string.Empty,
                        string.Empty);
                }
                else if (!GameCore.Session.clientConfig.ShopEnabeled)
                {
                    LogicTasksWrap.queueInfoMessageTask(
                        Veltelix.Common.TextStorage.GetText("ShopDisabled"),
                        string.Empty,
                        string.Empty);
                }
                else
                {
                    GameCore.Session.TaskManager.addTask(new ShopDataRequestLogicTask());
                }
            }
            else
            {
                string caption = Veltelix.Common.TextStorage.GetText("MsgStoreNoConnectionTitle");
                LogicTasksWrap.queueInfoMessageTask(
                    Veltelix.Common.TextStorage.GetText("shop_unavailable_offline"),
                    string.Empty,
                    caption);
            }
        }
    }

    /// <summary>
    /// Queues a new shop data request only when online with a valid session, no such request
    /// already pending, the shop window open, and its featured offer's purchase count at or above
    /// the offer's limit. Example: limit 1 with 1 purchased triggers a refresh, while 0 purchased
    /// does not.
    /// </summary>
    public static void CheckAndRefreshStoreData()
    {
        if (RemoteWebService.IsOnline
            && GameCore.Session.IsValid
            && !GameCore.Session.TaskManager.hasTaskOfType<ShopDataRequestLogicTask>(false))
        {
            ShopWindow window = EoUIRoot.get<ShopWindow>();
            if (window.isActive()
                && window.featuredOffer != null
                && window.featuredOffer.limit <= OffersLogic.getOfferState(window.featuredOffer.id).purchasedCount)
            {
                Debug.LogError("REFRESH");
                GameCore.Session.TaskManager.addTask(new ShopDataRequestLogicTask());
            }
        }
    }

    /// <summary>
    /// When online with a valid session, queues the ether offer request for etherCost if the shop
    /// is enabled, or shows the shop-disabled message if it is not. When offline it shows a
    /// not-enough-ether caption with the no-connection text.
    /// </summary>
    public static void TransitionToEtherOffer(int etherCost, Action onSuccess = null)
    {
        if (RemoteWebService.IsOnline && GameCore.Session.IsValid)
        {
            if (!GameCore.Session.clientConfig.ShopEnabeled)
            {
                LogicTasksWrap.queueInfoMessageTask(
                    Veltelix.Common.TextStorage.GetText("ShopDisabledEther"),
                    string.Empty,
                    string.Empty);
            }
            else
            {
                GameCore.Session.TaskManager.addTask(new EtherOfferRequestLogicTask(etherCost));
            }
        }
        else
        {
            string caption = Veltelix.Common.TextStorage.GetText("MsgNotEnoughEtherTitle");
            LogicTasksWrap.queueInfoMessageTask(
                Veltelix.Common.TextStorage.GetText("EtherOfferNoConnectionText"),
                string.Empty,
                caption);
        }
    }

    /// <summary>
    /// When offline or with an invalid session, shows the events-unavailable message.
    /// </summary>
    public static void TransitionToEvents()
    {
        if (RemoteWebService.IsOnline && GameCore.Session.IsValid)
        {
        }
        else
        {
            LogicTasksWrap.queueInfoMessageTask(
                Veltelix.Common.TextStorage.GetText("events_unavailable_offline"),
                string.Empty,
                string.Empty);
        }
    }
    #endregion

    /// <summary>
    /// Two pairs are equal when both their keys and their values are equal through IEquatable. A
    /// null key or value in x throws, because Equals is called on it.
    /// </summary>
    public class KVPComparer<T1, T2> : IEqualityComparer<KeyValuePair<T1, T2>>
        where T1 : IEquatable<T1>
        where T2 : IEquatable<T2>
    {
        public bool Equals(KeyValuePair<T1, T2> x, KeyValuePair<T1, T2> y)
        {
            return x.Key.Equals(y.Key) && x.Value.Equals(y.Value);
        }

        public int GetHashCode(KeyValuePair<T1, T2> obj)
        {
            return obj.GetHashCode();
        }
    }
}

/// <summary>
/// Inspector-serialized description of one sound: either a direct clip reference or a clip name to
/// load, plus volume and fade durations. GetSound copies the current settings into a new
/// Audio.Sound.
/// </summary>
[Serializable]
public class SoundReference
{
    [SerializeField]
    private float m_fadeIn = 0.0f;
    [SerializeField]
    private float m_fadeOut = 0.0f;
    [SerializeField]
    private AudioClip m_clip = null;
    [SerializeField]
    private bool m_useReference = true;
    [SerializeField]
    private string m_clipName = string.Empty;
    [SerializeField]
    private float m_volume = 1;

    //
    // Gets or sets the use reference.
    //
    public bool UseReference {
        get {
            return m_useReference;
        }
        // Setting the current value returns early, so the clip is not reloaded. Turning the flag
        // off drops the clip, and turning it on loads the clip by Name through DataLoader, so Name
        // must be set before switching on.
        set {
            if (m_useReference == value) {
                return;
            }
            m_useReference = value;
            if (!m_useReference) {
                m_clip = null;
            }
            else {
                m_clip = DataLoader.LoadSound (m_clipName);    
            }
        }
    }

    //
    // Gets or sets the name.
    //
    public string Name {
        get {
            return m_clipName;
        }
        set {
            m_clipName = value;
        }
    }

    //
    // Gets or sets the volume.
    //
    public float Volume {
        get {
            return m_volume;
        }
        set {
            // Clamped to the range 0 to 1. For example, 1.5 stores 1 and -0.2 stores 0.
            m_volume = Mathf.Clamp (value, 0.0f, 1.0f);
        }
    }

    //
    // Gets or sets the fade in duration.
    //
    public float FadeIn {
        get {
            return m_fadeIn;
        }
        set {
            // Fade durations are stored without a range check, so negative values are kept as
            // given.
            m_fadeIn = value;
        }
    }

    //
    // Gets or sets the fade out duration.
    //
    public float FadeOut {
        get {
            return m_fadeOut;
        }
        set {
            m_fadeOut = value;
        }
    }

    //
    // Gets or sets the audio clip we're using.
    //
    public AudioClip AudioClip {
        get {
            return m_clip;
        }
        set {
            m_clip = value;
        }
    }

    /// <summary>
    /// Builds a new Audio.Sound on each call from the clip, volume and fades. UseReference and Name
    /// are not carried over, and the clip may be null.
    /// </summary>
    public Audio.Sound GetSound()
    {
        Audio.Sound sound = new Audio.Sound();
        sound.AudioClip = this.m_clip;
        sound.Volume = this.m_volume;
        sound.FadeInDuration = this.m_fadeIn;
        sound.FadeOutDuration = this.m_fadeOut;
        return sound;
    }
}


/// <summary>
/// Component that holds the sound references for the metagame, the battle and the windows. Each
/// readonly label string names the group of references declared after it. Every reference is
/// created with its field, so none is null unless it is reassigned.
/// </summary>
[ExecuteInEditMode]
public class MetagameSounds : MonoBehaviour {
    public readonly string editorLabel_block = "Block";
    public SoundReference phantomPlace = new SoundReference();
    public SoundReference blockPlace = new SoundReference();
    public SoundReference blockRecycle = new SoundReference();

    public readonly string editorLabel_clickOn = "Click";
    public SoundReference buttonDefault = new SoundReference();
    public SoundReference buttonQuest = new SoundReference();
    public SoundReference buttonBuy = new SoundReference();
    public SoundReference buttonShopCategory = new SoundReference();
    public SoundReference buttonFriendCategory = new SoundReference();
    public SoundReference buttonPress = new SoundReference();
    public SoundReference buttonRelease = new SoundReference();
    public SoundReference buttonSpecialAbility = new SoundReference();
    public SoundReference buttonSpecialAbilityRelease = new SoundReference();
    public SoundReference buttonSpecialAbilityLocked = new SoundReference();

    public readonly string editorLabel_crystal = "Drop";
    public SoundReference commonCrystalSpawn = new SoundReference();
    public SoundReference commonCrystalClick = new SoundReference();
    public SoundReference rareCrystalSpawn = new SoundReference();
    public SoundReference rareCrystalClick = new SoundReference();
    public SoundReference promoCrystalSpawn = new SoundReference();
    public SoundReference promoCrystalClick = new SoundReference();
    public SoundReference unitBubbleClick = new SoundReference();

    public readonly string editorLabel_effects = "Effects";
    public SoundReference rainAmbient =  new SoundReference();
    public SoundReference locationComplete = new SoundReference();
    public SoundReference fightForMatter = new SoundReference();

    public readonly string editorLabel_battleVictoryDefeat  = "Battle";
    public SoundReference battleVictory= new SoundReference();
    public SoundReference battleDefeat = new SoundReference();
    public SoundReference battleFight = new SoundReference();
    public SoundReference battleBoss = new SoundReference();
    public SoundReference battleRound = new SoundReference();
    public SoundReference battleSwapArrow = new SoundReference();
    public SoundReference battleSwapEffect = new SoundReference();
    public SoundReference battleSwapMessage = new SoundReference();
    public SoundReference battleAbilityMessage = new SoundReference();
    public SoundReference battleEtherlordAbility = new SoundReference();
    public SoundReference arenaManaFill = new SoundReference();

    public readonly string editorLabel_battleBriefing = "Battle Briefing";
    public SoundReference battleBriefingShow = new SoundReference();
    public SoundReference battleBriefingEtherlordsHand  = new SoundReference();
    public SoundReference battleBriefingBattleStart  = new SoundReference();
    public SoundReference battleBriefingDeckbuilding  = new SoundReference();
    public SoundReference battleBriefingDeckbuildingClose  = new SoundReference();
    public SoundReference battleBriefingDeckbuildingClick = new SoundReference();
    public SoundReference battleBriefingRetreat  = new SoundReference();
    public SoundReference battleBriefingRepick = new SoundReference();
    public SoundReference battleBriefingUnitHighlight = new SoundReference();

	public readonly string editorLabel_unitWindow = "Unit Window";
	public SoundReference unitWindowShow = new SoundReference ();
	public SoundReference unitWindowHide = new SoundReference ();
    public SoundReference unitWindowShare = new SoundReference();
    public SoundReference unitWindowSlide = new SoundReference();

    public readonly string editorLabel_eventWindow = "Event Window";
	public SoundReference eventWindowShow  = new SoundReference();
	public SoundReference eventWindowHide = new SoundReference();
    public SoundReference eventWindowSlide = new SoundReference();

    public readonly string editorLabel_missionMap = "Mission Map";
    public SoundReference missionMapSlide = new SoundReference();
    public SoundReference missionMapNodeClick = new SoundReference();

    public readonly string editorLabel_boosterWindow = "Booster";
    public SoundReference boosterShow = new SoundReference();
    public SoundReference boosterSlide = new SoundReference();
    public SoundReference boosterOpen = new SoundReference();

    public readonly string editorLabel_window = "Windows";
    public SoundReference windowShowDefault  = new SoundReference();
    public SoundReference windowHideDefault  = new SoundReference();
    public SoundReference dialogWindowShow  = new SoundReference();
    public SoundReference dialogWindowHide  = new SoundReference();
    public SoundReference passiveAbilityWindowShow = new SoundReference();
    public SoundReference passiveAbilityWindowHide = new SoundReference();

    public readonly string editorLabel_missBriefing = "Mission Briefing";
    public SoundReference missionBriefingShow = new SoundReference();
    public SoundReference missionBriefingHide = new SoundReference();
    public SoundReference missionBriefingGlow = new SoundReference();

    public readonly string editorLabel_missDebriefing = "Mission Debriefing";
    public SoundReference missionDebriefingSuccessShow = new SoundReference();
    public SoundReference missionDebriefingFailureShow = new SoundReference();
    public SoundReference passiveSkillWindowShow = new SoundReference();
    public SoundReference passiveSkillApply = new SoundReference();
    public readonly string editorLabel_shopWindow = "Shop Window";
    public SoundReference shopWindowPurchase  = new SoundReference();
    public SoundReference shopFreePurchase  = new SoundReference();
    public SoundReference shopWindowShow  = new SoundReference();
    public SoundReference shopWindowHide  = new SoundReference();
    public SoundReference shopItemInfoWindowShow = new SoundReference();
    public SoundReference shopItemInfoWindowHide = new SoundReference();

    public readonly string editorLabel_dailyRewardWindow = "Daily Reward";
    public SoundReference dailyRewardWindowShow = new SoundReference();
    public SoundReference dailyRewardWindowHide = new SoundReference();

    public readonly string editorLabel_facebookRewardWindow = "Facebook Reward Window";
    public SoundReference facebookRewardWindowShow = new SoundReference();
    public SoundReference facebookRewardWindowHide = new SoundReference();

    public readonly string editorLabel_etherOfferWindow = "Ether Offer Window";
    public SoundReference etherOfferWindowShow = new SoundReference();
    public SoundReference etherOfferWindowHide = new SoundReference();

	public readonly string editorLabel_friendsWindow = "Friends Window";
	public SoundReference friendsWindowShow = new SoundReference();
	public SoundReference friendsWindowHide = new SoundReference();

    public readonly string editorLabel_questWindow = "Quest Window";
    public SoundReference questWindowShow = new SoundReference();
    public SoundReference questWindowHide = new SoundReference();

    public readonly string editorLabel_fusion = "Fusion";
    public SoundReference fusionBaseSelect = new SoundReference();
    public SoundReference fusionBaseDeselect = new SoundReference();
    public SoundReference fusionFeederSelect  = new SoundReference();
    public SoundReference fusionFeederDeselect  = new SoundReference();
    public SoundReference fusionEffect  = new SoundReference();
    public SoundReference fusionEffectExcellent  = new SoundReference();
    public SoundReference fusionAmbient  = new SoundReference();
    public SoundReference fusionAddExp = new SoundReference();
    public SoundReference fusionBackButton = new SoundReference();
    public SoundReference fusionShopButton = new SoundReference();
    public SoundReference fusionApplyButton = new SoundReference();
    public SoundReference fusionLevelUp = new SoundReference();
    public SoundReference fusionAddCreature = new SoundReference();
    public SoundReference fusionExcellentGlow = new SoundReference();
    public SoundReference fusionExcellentGlowIdle = new SoundReference();
    public SoundReference fusionExpBonusOnSelect = new SoundReference();
    public SoundReference fusionOnShowDeck = new SoundReference();

    public readonly string editorLabel_rewardCollected = "Collect Reward";
    public SoundReference collectRewardGold = new SoundReference();
    public SoundReference collectRewardEther = new SoundReference();
    public SoundReference collectRewardHonor = new SoundReference();
    public SoundReference collectRewardHearts = new SoundReference();
    public SoundReference collectRewardCrystals = new SoundReference();
    public SoundReference collectRewardEtherWind = new SoundReference();
    public SoundReference collectRewardCreature = new SoundReference();
    public SoundReference collectRewardJoker = new SoundReference();
    public readonly string editorLabel_portals = "Portals";
    public SoundReference agressorPortalSpawn = new SoundReference();	
	public SoundReference agressorPortalIdle = new SoundReference();
	public SoundReference defenderPortalSpawn = new SoundReference();
	public SoundReference defenderPortalIdle = new SoundReference();

    public readonly string editorLabel_autoBuilding = "Auto Building";
    public SoundReference autoBuildingBlock = new SoundReference();
    public SoundReference autoBuildingCollapse = new SoundReference();

    public readonly string editorLabel_chat = "Chat";
    public SoundReference chatMessageSend = new SoundReference();
    public SoundReference chatMessageReceive = new SoundReference();

    public readonly string editorLabel_buildings = "Buildings";
    public SoundReference buildingActivate = new SoundReference();
    public SoundReference buildingDisable = new SoundReference();
}
