/*
 * Holds one game session: scene state and mode, server session data with a validity flag, the
 * server-supplied config, and the task, social, web-event, offer-update and auth managers created
 * in the constructor. ApplyConfig spreads an auth response into static settings of many systems.
 * Assigning sessionData or calling Invalidate updates validity and refreshes OnlineStatus.
 * proceedLogic is the per-tick driver: it runs queued tasks, gates server polling by battle state,
 * then updates commands and the lazily created global event system.
 */
using SharedTypes;

using UnityEngine;
using Logic;

namespace Logic {
  public class LogicSession {
    private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(LogicSession));

    public GameCore game;
    public SceneState sceneState { get; private set; }
    public SceneMode sceneMode { get; private set; }
    /// <summary>
    /// Backing field for sessionData; assigning through the property also updates validity and
    /// online status.
    /// </summary>
    SharedTypes.SessionData _sessionData;

    public string clientIP { get; set; }

    public bool ChatMuted { get; set; }

    public gmtool.ClientConfig clientConfig { get; set; }

    /// <summary>
    /// Copies server-sent settings into static tuning values across many systems. Settings read
    /// from clientConfig are skipped when the response carries no ClientConfig.
    /// </summary>
    public void ApplyConfig(AuthResponse authResp) {
      clientIP = authResp.clientIP;
      clientConfig = authResp.ClientConfig;

      // With the test flag set, the Kontagent class switches to its TEST server mode.
      if (clientConfig != null && clientConfig.KontagentTestMode) {
        Kontagent.serverMode = Kontagent.KontagentServerMode.TEST;
        Debug.Log("Kontagent TEST MODE!");
      }

      // IF TEST LOCAL NOTIFICATIONS
      if (clientConfig != null && clientConfig.LocalNotificationsTestMode) {
        Debug.Log("Local notifications TEST Mode");
        // Takes NotificationsCore from the GameCore object and turns on its test mode, which
        // shortens its reminder delays from days to minutes.
        var notifCore = game.GetComponent<NotificationsCore>();
        notifCore.TestMode = true;
        notifCore.Start();
      } else {
        Debug.Log("Local notifications NORMAL Mode");
      }

      if (clientConfig != null) {
      // Everything in this block is assigned only when clientConfig exists; otherwise the previous
      // static values stay in effect.
      DataSync.SaveDelay = clientConfig.CommitPeriodSeconds;
      Debug.Log("Save delay : " + DataSync.SaveDelay);

      ServerDataUpdateManager.GAME_COEFF_UPDATE_PERIOD = clientConfig.GameCoeffUpdatePeriod;
      ServerDataUpdateManager.GAME_COEFF_OFFLINE_LIFETIME = clientConfig.GameCoeffOfflineLifeTime;
      ServerDataUpdateManager.REMOTE_DATA_UPDATE_PERIOD = clientConfig.RemoteDataRequestPeriod;
      ServerDataUpdateManager.GAME_DATA_UPDATE_PERIOD = clientConfig.CheckGameDataUpdatePeriod;

      ShopDataRequestLogicTask.TASK_TIMEOUT = clientConfig.LoadShopDataTimeout;
      OfferRequestLogicTask.TASK_TIMEOUT = clientConfig.LoadOfferDataTimeout;
      ShowFacebookOfferWindowTask.TASK_TIMEOUT = clientConfig.LoadOfferDataTimeout;
      EventBundleRequestLogicTask.TASK_TIMEOUT = clientConfig.LoadEventDataTimeout;
      OfferRateUsRequestLogicTask.TASK_TIMEOUT = clientConfig.LoadRateUsWindowTimeout;
      FBRewardsBundleRequestLogicTask.TASK_TIMEOUT = clientConfig.FBRewardsRequestTimeout;

      ArenaPvPManager.StartArenaPvPUI.TASK_TIMEOUT = clientConfig.PvPArenaRequestTimeout;
      MetagameBottomPanel.ArenaEnemiesUpdateDelay = clientConfig.PvPArenaRequestPeriod;

      LeaderboardList.FIRST_CHUNK_SIZE = clientConfig.LeaderboardFirstDataBatchSize;
      LeaderboardList.CHUNK_SIZE = clientConfig.LeaderboardDataBatchSize;
      PvPArenaWindow.PICK_REFRESH_DELAY = clientConfig.LeaderboardRefreshNewPickDelay;
      PvPArenaWindow.PICK_REFRESH_INTERVAL = clientConfig.LeaderboardRefreshNewPickInterval;
      PvPArenaWindow.SEASON_REFRESH_INTERVAL = clientConfig.LeaderboardRefreshNewSeasonInterval;
      }

      // These assignments run whether or not clientConfig is present, and ABinfo is read for its
      // group, so the response must carry it.
      ChatMuted = authResp.ChatMute;
      RemoteWebServerConfig.BaseUrl = authResp.WebServerAddrs;
      GameCore.SetEOChatServiceAddr(authResp.ChatServerAddrs);
      SetCDNServer(authResp.CDNServerAddrs);
      LocalData.Instance.ABTestGroupInfo = authResp.ABinfo;
      Debug.Log("[ABTestGroup]" + authResp.ABinfo.group);
    }

    /// <summary>
    /// One CDN address serves bundles, images and data bundles. The addresses are set before
    /// background downloading is attempted, so it uses the new host.
    /// </summary>
    public void SetCDNServer(string address) {
      GameCore.bundleAddress = address;
      GameCore.imageAddress = address;
      GameCore.dataBundleAddress = address;
      BundleLoader.TryStartBackgroundDownloading();
    }

    EventSystem<EventObjectBase> s_globalEventSystem = null;
    /// <summary>
    /// Created on first access and kept for the rest of the session.
    /// </summary>
    public EventSystem<EventObjectBase> globalEventSystem {
      get {
        if (s_globalEventSystem == null) {
          s_globalEventSystem = new EventSystem<EventObjectBase>(true);
        }
        return s_globalEventSystem;
      }
    }

    /// <summary>
    /// Publishes the client id only while the session is valid.
    /// </summary>
    public void PublishCleintId() {
      if (!IsValid) {
        return;
      }

      Social.SocialParsePlugin.instance.setValue(Social.SocialParsePlugin.Parameter.clientId, GameCore.clientId.ToString());
    }

    public SharedTypes.SessionData sessionData {
      get { return _sessionData; }
      // Validity follows whether the value is null. It is set before updateOnlineStatus, which
      // reads IsValid.
      set {
        _sessionData = value;

        if (value != null)
          _IsValid = true;
        else
          _IsValid = false;

        OnlineStatus.updateOnlineStatus();
      }
    }



    public string SessionId {
      get {
        // Returns an empty string, not null, when there is no valid session data.
        return (sessionData == null || !_IsValid) ? string.Empty : sessionData.IdString;
      }
    }

    public WebServerEventsManager ServerEventsManager { get; set; }

    public TaskManager TaskManager { get; set; }

    public AuthManager AuthManager;

    public SocialManager SocialManager;

    public ServerDataUpdateManager OfferBundleUpdateManager;

    /// <summary>
    /// Mute session but preserve session data in the memory
    /// </summary>
    public void Invalidate() {
      _sessionData = null;
      _IsValid = false;
      // Refreshes online status after validity is cleared, so listeners get the offline event if
      // the status changed.
      OnlineStatus.updateOnlineStatus();
      if (Testing.BotControl.BotEnabled) {
        Debug.Log("Session was manually invalidated (Pre restart or silent restore)");
      }
    }

    private bool _IsValid = false;
    public bool IsValid {
      get {
        return _IsValid;
      }
      set {
        _IsValid = true;
      }
    }

    /// <summary>
    /// The session starts invalid until sessionData is assigned. The managers are created once
    /// here, and the scene starts in Normal state and Lobby mode.
    /// </summary>
    public LogicSession(GameCore game) {
      _IsValid = false;

      this.game = game;
      // here we may init couple of external resources so that later we may clear all data at once
      SocialManager = new SocialManager();
      ServerEventsManager = new WebServerEventsManager();
      TaskManager = new TaskManager();
      OfferBundleUpdateManager = new ServerDataUpdateManager();
      AuthManager = new AuthManager();

      sceneState = SceneState.Normal;
      sceneMode = SceneMode.Lobby;
    }

    /// <summary>
    /// Clears only the task, social and server-event managers; the offer update and auth managers
    /// are left as they are.
    /// </summary>
    internal void clearAll() {
      TaskManager.clearTasksInternal();
      SocialManager.Clear();
      ServerEventsManager.Clear();
    }

    public void setSceneState(SceneState state) {
      _log.Debug("setSceneState({0})", state);
      sceneState = state;
    }

    public void setSceneMode(SceneMode mode) {
      _log.Debug("setSceneMode({0})", mode);
      sceneMode = mode;
    }

    /// <summary>
    /// Marks scene loading as failed: Failed state with Undefined mode.
    /// </summary>
    public void errorSceneLoading() {
      setSceneState(SceneState.Failed);
      setSceneMode(SceneMode.Undefined);
    }

    internal void proceedLogic(double deltaTime, double time) {
      TaskManager.proceedTasks();
      // Web events and social sync run outside the battle arena, before a battle starts, or while
      // any purchase task is queued or executing, so purchases keep their server traffic during a
      // battle.
      if (
        EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.BattleArena ||
        Battle.State == Battle.StateType.WaitForStart ||
        TaskManager.hasTaskOfType<PurchaseLogicBaseTask>(findExecutingOnly: false)) {
        ServerEventsManager.ProceedWebServerEvents(deltaTime, time);
        SocialManager.ProceedSyncCheck(deltaTime, time);
      }
      // Offer data updates pause for the whole time the world is in the battle arena.
      if (EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.BattleArena) {
        OfferBundleUpdateManager.ProceedServerDataUpdate(deltaTime, time);
      }

      Common.CommandManager.Singleton.Update(deltaTime);

      globalEventSystem.update();
    }
  }
}
