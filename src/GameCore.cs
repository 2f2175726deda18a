/*
 * Boots and runs the game as a single Unity component. Start prepares the UI scene, game data,
 * config and warm-up work, then starts _loadBundlesAndUI, which ends in OnLoadStartupResources.
 * From there the code either shows registration or runs InitPlayerDataAndLoadLobby, which syncs
 * player data, sets _bInit and moves to auth and SyncClient. Static fields hold state that
 * outlives one run: the session, the chat client, the loader coroutines, _bInit and the
 * config-loaded flag. PreRestart, Restart and LogoutAndRestart tear this state down and rebuild
 * it, and Update only runs per-frame game logic while _bInit is set.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using AndroidUtils;

using JsonFx.Json;
using ChatProtocol;
using Logic;
using Data;
using Audio;
using DebugUtils;
using Ether;
using Common;
using Common.Logger;

using Veltelix.BattleLogic;
using Veltelix.Battle;
using Veltelix.Common;

//
// Global game settings
//
public partial class GameCore : MonoBehaviour
{
    private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof (GameCore));
    public const string gameLanguage = "eng";
    
    public const string SUPPORT_URL = "http://fenbenix.zendesk.com";

    protected static bool _configLoaded = false;

    
    
    /// <summary>
    /// Returns uint.MaxValue while no auth data is loaded, so callers such as Restart can pass it
    /// on as the id before any login.
    /// </summary>
    public static uint clientId { get { return Session.AuthManager.UserAuthData == null ? uint.MaxValue : Session.AuthManager.UserAuthData.client_id; } }
    public static bool GameInitialized { get { return _bInit; } }
    const string _systemCameraName = "SystemCamera";
    /// <summary>
    /// 500 * 1024 * 1024 is 524,288,000 bytes, which still fits in the int arithmetic before it
    /// widens to long; Start applies it as the disk cache limit.
    /// </summary>
    const long CACHE_SIZE = 500 * 1024 * 1024;
    
    public class GameConfigData
    {
        protected string _httpAddress = string.Empty;
        public string HttpAddress
        {
            get { return _httpAddress; }
            set { _httpAddress = value; }
        }
    }

    /// <summary>
    /// Set in _loadBundlesAndUI, one after the other; BundlesAndUILoaded reads both, so each stays
    /// null until its own stage has begun.
    /// </summary>
    private static MyCoroutine loadBundlesCrt = null;
    private static MyCoroutine loadUICrt = null;

    static GameCore _instance = null;
    
    static ResourcesEx _resourcesEx = null;
    static BundleLoader _bundleLoader = null;
    static Localization _localization = null;
    static Social.SocialNetworkUserData _socialUserData = null;
    
    static Logic.LogicSession _session = null;
    static asynctcpchat.TCPChatClient    _chat = null;

    public enum RestartCause
    {
        Resync,
        ManualAccountMerge,
        TutorialVersionMismatch,
        DataBundleVersionMismatch,
        LoadCheckpoint,
        SessionError,
    };

    private static string _dbgRelayAddress;
    private static string _httpWebServiceAddr;

    private static bool _cachingEnabled = false;

    private GoogleIABEventListener _androidiabListener = null;

    /// <summary>
    /// Static, so it survives a component restart; InitPlayerDataAndLoadLobby sets it, PreRestart
    /// clears it, and Update and Start both branch on it.
    /// </summary>
    private static bool _bInit = false;

    public static bool     WhatsNewWasShowed  { get { return m_whatsNewWasShowed; } set { m_whatsNewWasShowed  = value; } }
    public static bool     EntryGameWasShowed { get { return m_entryGameWasShowed; } set { m_entryGameWasShowed = value; } }
    private static bool m_whatsNewWasShowed  = false;
    private static bool m_entryGameWasShowed = false;
    
    public static bool     BundlesAndUILoaded
    {
        get
        {
            // While either coroutine has not been created yet, the answer is false, even if the
            // other one has finished.
            if(loadBundlesCrt == null || loadUICrt == null)
                return false;

            return loadBundlesCrt.isStopped && loadUICrt.isStopped;
        }
    }

    private static LoadingWindow _loadingForm = null;

    public static SharedTypes.SupportedPlatform platform
    {
        get
        {
            return SharedTypes.SupportedPlatform.GOOGLE;
        }
    }

    private static string _bundleAddress = string.Empty;
    private static string _imageAddress  = string.Empty;
    private static string _dataBundleAddress  = string.Empty;

    public static string bundleAddress
    {
        get { return _bundleAddress; }
        set { _bundleAddress = value; }
    }
    public static string imageAddress
    {
        get { return _imageAddress; }
        set 
        {
            try
            {
                var s = value.Split('/');
                s[s.Length - 2] = "images";
                _imageAddress = String.Join("/", s);
            }
            catch (Exception ex)
            {
                // A value with no '/' gives a one-element array, so index -1 throws; a null value
                // throws too; either way the raw value is stored unchanged.
                Debug.LogError("Parse error " + ex.Message + "\nstring " + value);
                _imageAddress = value;
            }
        }
    }

    public static string dataBundleAddress
    {
        get { return _dataBundleAddress; }
        set 
        {
            try
            {
                var s = value.Split('/');
                s[s.Length - 2] = "data_bundles";
                _dataBundleAddress = String.Join("/", s);
            }
            catch (Exception ex)
            {
                Debug.LogError("Parse error " + ex.Message + "\nstring " + value);
                _dataBundleAddress = value;
            }
        }
    }

    private static BackupServers _backupSrv = new BackupServers();

    private static string _eoChatServiceAddr = string.Empty;

    private static bool _remoteLoggin = false;

    public static bool androidBillingInited = false;
    public static bool androidBillingSupported = false;

    public static string publicKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

    private static bool _nsLoggingEnabled = false;

    private static int uiLoadingFrameCount = 0;

    /// <summary>
    /// Feature mask used whenever no current mission data is available; InitPlayerDataAndLoadLobby
    /// resets it to All on every player-data load.
    /// </summary>
    private static SharedTypes.GameFeature s_enabledFeaturesNotInMission = SharedTypes.GameFeature.All;

    public static BackupServers BackupSrv
    {
        // Reads go through _makeSureConfigIsLoaded, so the backup list is filled from the server
        // config on first access.
        get{_makeSureConfigIsLoaded(); return _backupSrv;}
    }

    public static string GetDbgRelayAddress()
    {
        _makeSureConfigIsLoaded();
        return _dbgRelayAddress;
    }

    public static string GetHttpWebServiceAddr()
    {
        _makeSureConfigIsLoaded();
        return _httpWebServiceAddr;
    }

    /// <summary>
    /// Unlike the other address getters, this does not trigger config loading; the value is
    /// whatever SetEOChatServiceAddr last stored.
    /// </summary>
    public static string GetEOChatServiceAddr()
    {
        return _eoChatServiceAddr;
    }

    public static void SetEOChatServiceAddr(string value)
    {
        _eoChatServiceAddr = value;
    }

    public static BundleLoader BundleLoader
    {
        get{return _bundleLoader;}
    }

    public static string persistentDataPath
    {
        get
        {
            // Bot runs get their own storage root, and LogoutAndRestart deletes files under
            // whichever root this returns.
            if ( Testing.BotControl.BotEnabled )
            {
                return Testing.BotControl.PersistentDataPath;
            }
            else
            {
                return Application.persistentDataPath;
            }
        }
    }

    //
    // Is logging to NS available and set on?
    //
    public static bool nsLoggingEnabled
    {
        get{return _nsLoggingEnabled;}
    }
    

    //
    //  Check OS version and system logging capabilities
    //
    
    private void CheckLoggingCaps()
    {
        int OSVer = DebugUtils.Info.iOSVersion;
        // Only from OS version 5 upward does every Unity log message also get forwarded to the
        // system log, and nsLoggingEnabled reports true.
        if (OSVer >= 5)
        {
            _nsLoggingEnabled = true;

            Application.LogCallback callback = delegate(string str, string stacktrace, LogType type)
            {
                DebugAlerts.LogToNSLog(str, stacktrace, type);
            };

            Application.RegisterLogCallback(callback);
        }
    }

    //
    //  Shadowed from UnityEngine.MonoBehaviour
    //
    private IEnumerator Start()
    {
        // When the starting bundles were never marked cached, the whole Unity cache is wiped
        // before any bundle is loaded; OnLoadStartupResources sets that mark later.
        if ( !BundleLoader.AreStartingBundlesCached() )
        {
            Caching.CleanCache();
        }

        DebugUtils.Info.LogTaskMemoryUsage("GameCore.Start");
        gameObject.AddComponent<BundlesDownloader>();

        // Half the screen size plus 384, doubled on HD, then made relative, e.g. HD with size
        // 2048: 1024 + 768 = 1792, giving 0.875.
        float spinnerPosY = EoUIRoot.getScreenSize() * 0.5f + 384f * (EoUIRoot.isHdSupported() ? 2f: 1f);
        AndroidProgressBar.setRelativePosition(0.5f, spinnerPosY / EoUIRoot.getScreenSize());
        AndroidProgressBar.setVisibility(true);

        gameObject.AddComponent<ScreenDimKeeper>();

        _session = new LogicSession(this);
        _session.OfferBundleUpdateManager.onRemoteDataReceived += InfoNotificationManager.onRemoteDataReceived;

        // Only acts when data sync is initialised and a goods bundle arrived; it records the
        // bundle's notification revision first, then dispatches the layout event so listeners see
        // the new revision.
        _session.OfferBundleUpdateManager.onRemoteDataReceived += ( remoteData ) =>
                {
                    if (!DataSync.IsInit)
                        return;
                    
                    if (remoteData == null)
                        return;
                    if (remoteData.goodsBundle == null)
                        return;
                    UserData.Stats.lastDownloadedStoreRevision = remoteData.goodsBundle.notificationRevision;
                    
                    var screenEvent = new Ether.Events.LayoutRevisionUpdated();
                    Session.globalEventSystem.dispatch(screenEvent, false);
                };
        DebugUtils.Info.LogTaskMemoryUsage("loadUiRoot entering");
        yield return StartCoroutine(_loadUiRoot()); // This changes the screen resolution which involves a BIG frame cost hit
        DebugUtils.Info.LogTaskMemoryUsage("loadUiRoot passed");

        gameObject.AddComponent<RemoteWebService>();

        // Polls every frame until the server-version check reports any result other than None; a
        // failure result also ends the wait.
        var gameDataLoaderAsync = Logic.GameDataManager.instance.checkServerVersionAndLoad();
        while (gameDataLoaderAsync.result == Logic.GameDataManager.UpdateAndLoadResult.ResultType.None)
            yield return 0;
        
        Social.FacebookSocialPlugin.FBInitForAdsAndPublishInstall();

        // Set after the data check, so the cache limit applies to the bundle downloads that
        // follow.
        Caching.maximumAvailableDiskSpace = CACHE_SIZE;
        Debug.Log(QualityManager.GetDeviceInfoStr());

        // setting fx quality on initial meta scene. global setting, can be changed in meta
        QualityManager.ManageGraphicsFeatures();

        DataLoader.Run(false);

        // Start jit compilation for some scripts to eliminate stalls in the future
        // This must be called with the same app build preferably on the same set of device.
        // Otherwise will loose all benefits
        DebugUtils.Info.LogTaskMemoryUsage("DataLoader.Run passed");

        // Start time for the warm-up; the Jitter completion callback reports the elapsed real time
        // and clears Jitter.Log.
        float jitStart = Time.realtimeSinceStartup;
        AbilityProcessor.Init();

        DebugUtils.Info.LogTaskMemoryUsage("Eo.Battle.AbilityProcessor.Init() passed");
        RuntimeResourceStats.DumpRuntimeStatsViaProfiler(false);

        Type[] jitTypes = new Type[]
        {
            typeof(Battle),
            typeof(ArenaMain),
            typeof(AnimPlayer),
            typeof(CombatTextSpawner),
            typeof(Veltelix.Battle.AnimSounds),
            typeof(Veltelix.Battle.AbilityProcessor),
            typeof(Veltelix.BattleLogic.AbilityAction),
            typeof(Veltelix.Battle.Unit),
        };
        // Runs in a low-priority thread, so Start goes on without waiting for the warm-up to
        // finish.
        Jitter.Prepare(jitTypes, Jitter.Mode.AllInLowThread, () =>
        {
            Jitter.Log = null;
            Debug.Log("Prepare to first battle. Time: " + (Time.realtimeSinceStartup - jitStart));
        });
        TgTween.Prepare(new Type[]
        {
            typeof(Camera),
            typeof(TweenCam.CameraController),
            typeof(IOSPostEffects),
        });
        // Loads the server config before _remoteLoggin is read below, because that flag is filled
        // in by the config.
        _makeSureConfigIsLoaded();
        Debug.Log("Current samplerate : " + AudioSettings.outputSampleRate);
        DebugUtils.DebugAlerts.PrintGCWatermark();

        // On a second run after _bInit was set, setup stops here and skips resources, bundle
        // loading and the rest of initialisation.
        if(_bInit) // app is restarting
            yield break;

        DebugUtils.Info.LogTaskMemoryUsage("AfterShadersWarmUp");

        Application.runInBackground = true;

        Application.targetFrameRate = FPSControl.fpsForMeta;

        JsonFx.Json.JsonWriter.log = Debug.LogWarning;

        _resourcesEx = new ResourcesEx();

        if (_remoteLoggin)
        {
            ErrorReporter er = gameObject.AddComponent<ErrorReporter>();
        }

        EnumExtensions.Init(); // must be called before LoadableElement data initialization

        var args = System.Environment.GetCommandLineArgs();
        if (args == null)
        {
            Debug.LogWarning("Command line args == null");
        }

        _bundleLoader = GetComponent<BundleLoader>();
        // Not awaited: bundle and UI loading go on in their own coroutine after Start finishes,
        // and that chain ends in OnLoadStartupResources.
        StartCoroutine(_loadBundlesAndUI());
        
        PlayHavenHelper.init();

        Social.SocialParsePlugin.instance.setValue(Social.SocialParsePlugin.Parameter.language, LanguageExtensions.GetLanguageKey(TextStorage.Language));
        yield break;
    }


    public void killBotControl()
    {

    }

    IEnumerator OnApplicationPause(bool pause) // Might not be called on quit on iOS
    {
        Debug.Log("OnApplicationPause: " + pause);
        
        //push notifications
        NotificationsCore.OnPause(pause);
        Kontagent.OnPause(pause);

        AndroidBridge.Instance().setFullscreen();

        // On pause, data is saved and committed first, then the code waits for sync locks to clear
        // before the chat leaves; on resume, the server time is refreshed before the stats reload.
        if (pause)
        {
            Debug.Log("Application goes to background. RealTime " + Time.realtimeSinceStartup);

            // Nothing is saved or committed while data sync is disabled, for example between
            // PreRestart and a new player-data load.
            if (DataSync.Enabled)
            {
                try
                {
                    UserData.SaveAll();

                    if ( Testing.BotControl.BotEnabled )
                    {
                        Debug.Log("Calling commit go to background");
                    }
                    DataSync.CommitAll();
                }
                catch (Exception e)
                {
                    // A failing save is only logged; the lock wait and the chat leave below still
                    // run.
                    Debug.LogError("Exception while saving userdata: " + e.Message);
                }

                Debug.Log("IsLock " + DataSync.IsAnyLock);
                while(DataSync.IsAnyLock)
                    yield return null;

                Debug.Log("IsLock " + DataSync.IsAnyLock);

                // The chat is left only when data sync is enabled; with sync disabled the
                // connection is untouched on pause.
                if (_chat != null)
                {
                    _chat.Leave();
                }
            }
        }
        else
        {
            Social.FacebookSocialPlugin.FBLogEvent("fb_mobile_activate_app");

            Debug.Log("Application goes to foreground. RealTime " + Time.realtimeSinceStartup);

            // Forces a fresh server time request only when online and authorised; the wait below
            // then uses the cached or a new request.
            if (OnlineStatus.isOnlineAndAuthorized)
                ServerTimeRequestTask.forceRequestAndCache();

            if (DataSync.Enabled)
            {
                while(DataSync.IsAnyLock)
                    yield return null;

                // Both Success and Failure end the wait, so UserData.OnStatsLoad runs even when
                // the server time could not be fetched.
                var serverTimeRequest = ServerTimeRequestTask.getCachedRequestOrCreate();
                while (serverTimeRequest.state != ServerTimeRequestTask.State.Success &&
                       serverTimeRequest.state != ServerTimeRequestTask.State.Failure)
                    yield return null;

                UserData.OnStatsLoad();
            }

            // Reconnects whenever a chat client exists, whatever the data sync state.
            if (_chat != null)
            {
                _chat.Connect();
            }
        }
    }

    private IEnumerator _loadUiRoot()
    {
        // Loads the UI scene additively and polls each frame until the UI root reports ready;
        // Start waits for this before game data loading.
        Application.LoadLevelAdditive("UI");
        while(!EoUIRoot.uiRootIsReady)
            yield return 0;
    }
    private IEnumerator _loadUiData()
    {
        DebugAlerts.LogDebugMark("st.uiroot");
        // Second UI stage: asks the already loaded root to load its data and waits for uiIsReady;
        // it needs _loadUiRoot to have completed.
        EoUIRoot.instance.loadData();
        while(!EoUIRoot.uiIsReady)
            yield return 0;
        DebugUtils.Info.LogTaskMemoryUsage("UI Loaded");
    }

    //
    //  Loads core UI and bundles, Shows Version info
    //
    private IEnumerator _loadBundlesAndUI()
    {
        // Bundles load first and fully; only after this coroutine stops does the UI data stage
        // start.
        loadBundlesCrt = this.StartCoroutineExt(LoadingStartupResources());
        while (!loadBundlesCrt.isStopped)
            yield return null;

        DebugUtils.Info.LogTaskMemoryUsage("LoadingStartupResources(bundles) passed");

        loadUICrt = this.StartCoroutineExt(_loadUiData());

        var isAtlasLoaded = false;
        // setAtlasesIfLoaded is retried each frame until it returns true, then never called again;
        // one more check after the loop covers atlases that were ready only at the end.
        Action checkAtlasBundle = ()=>
        {
            if (!isAtlasLoaded)
                isAtlasLoaded = EoUIRoot.setAtlasesIfLoaded();
        };
        while (!BundlesAndUILoaded)
        {
            checkAtlasBundle();
            yield return 0;
        }
        DebugUtils.Info.LogTaskMemoryUsage("loadUiData passed");
        checkAtlasBundle();
        
        // Automatically creating user
        if (Testing.BotControl.BotEnabled)
        {
            Testing.BotControl.OnRegistration();
        }

        OnLoadStartupResources();
    }

    private void PlayLoadingScreenMusic(SharedTypes.SettingType setting)
    {
        MetagameData.loadMusic(setting, MetagameData.MusicPackType.MissionMap);
        MusicManager.PlayMusicAndAmbient(MusicManager.MusicType.MissionMap);
    }

    IEnumerator LoadingStartupResources()
    {
        // With additional bundles cached, the full set loads; otherwise only the starter bundles
        // load, and the music choice below depends on the same flag.
        bool additionalBundlesCached = BundleLoader.AreAdditionalBundlesCached();
        if (additionalBundlesCached)
        {
            BundleLoader.LoadBundles();
        }
        else
        {
            BundleLoader.LoadStarterBundles();
        }

        Debug.Log ("LoadingStartupResources");
        List<BundleLoader.BundleInfo> bundleInfos = _bundleLoader.GetLevelBundles("startup");

        float progress = 0f;

        //hope that we'll have all the needed assets by now
        bool isMusicLoaded = false;
        SharedTypes.SettingType musicType = LocalData.Instance.MissionMapAmbientSoundType;
        // Polls every half second; the loop ends only when the product of all startup bundle
        // progresses reaches 1, so every bundle must be complete, e.g. 1 × 0.5 = 0.5 keeps
        // waiting, and an empty list ends after the first wait.
        while(progress < 1f)
        {
            yield return new WaitForSeconds(0.5f);

            if (!isMusicLoaded)
            {
                // Default music plays at once when the extra bundles are missing or the setting is
                // VITAL or MAX_VAL; KINET and CHAOT wait until their pack is loaded, and any other
                // setting never starts music here.
                if (!additionalBundlesCached || musicType == SharedTypes.SettingType.VITAL || musicType == SharedTypes.SettingType.MAX_VAL)
                {
                    PlayLoadingScreenMusic(SharedTypes.SettingType.VITAL);
                    isMusicLoaded = true;
                }
                else if (musicType == SharedTypes.SettingType.KINET)
                {
                    if (BundleLoader._assetsLoader.isLoaded(MetagameData.KINET_MUSIC_PACK_NAME))
                    {
                        PlayLoadingScreenMusic(SharedTypes.SettingType.KINET);
                        isMusicLoaded = true;
                    }
                }
                else if (musicType == SharedTypes.SettingType.CHAOT)
                {
                    if (BundleLoader._assetsLoader.isLoaded(MetagameData.CHAOT_MUSIC_PACK_NAME))
                    {
                        PlayLoadingScreenMusic(SharedTypes.SettingType.CHAOT);
                        isMusicLoaded = true;
                    }
                }
            }

            // Reset each pass and rebuilt from the current per-bundle progress values.
            progress = 1f;
            foreach(BundleLoader.BundleInfo bundleInfo in bundleInfos)
            {
                float local_progress = _bundleLoader._assetsLoader.GetBundleLoadProgress(bundleInfo.mName);
                progress *= local_progress;
            }
        }
    }

    public void OnLoadStartupResources()
    {
        // This piece of code need to be called only one time on load startup resources and only after R34
        BundleLoader.MarkStartingBundlesAsCached();

        // Event hooks are set up only after startup resources are loaded, before auth data decides
        // the next screen.
        AchievmentsManager.Instance.InitEvents();
        UnitCollectionObserver.Instance.InitEvents();

        LeaderboardsManager.Instance.InitEvents();

        if ( !Testing.BotControl.BotEnabled )
        {
            // Bot runs keep unused assets in memory; normal runs unload them here.
            Resources.UnloadUnusedAssets();
        }

        Debug.Log ("OnLoadStartupResources");
        Debug.Log(System.GC.GetTotalMemory(false));
        RuntimeResourceStats.DumpRuntimeStatsViaProfiler(false);
        if ( Application.isWebPlayer && _localization == null)
        {
            Debug.Log ("OnLoadStartupResources::Localization");
            _localization = GetComponent<Localization>();
            _localization.Load(gameLanguage);
        }

        AppsFlyer.TrackEvent(AppsFlyer.TrackingEvent.SplashScreen);
      
        // Stored auth data chooses the path: without it the registration window opens, and
        // OnRegistration later starts the same player-data load with needAuth false.
        Session.AuthManager.UserAuthData = (UserAuthData)GameData.LoadAndDeserialize<UserAuthData>(GameData.AUTH_DATA_FILE);
        if (Session.AuthManager.UserAuthData == null)
        {
            EoUIRoot.get<RegistrationWindow>().show(RegistrationWindow.TargetFunction.Auth);
        }
        else
        {
            StartCoroutine(InitPlayerDataAndLoadLobby(true));
        }
    }

    public GoogleIABEventListener androidIabListener 
    { 
        get
        {
            if (_androidiabListener == null)
            {
                _androidiabListener = gameObject.GetComponent<GoogleIABEventListener>();
            }
            return _androidiabListener;
        }
    }

    /**
     *  Called prior to initiate game restart 
     *    Resets game data, closes the connection
     **/
    public static void PreRestart( bool resetData = true, DataSync.ResetMode resetMode = DataSync.ResetMode.Default )
    {
        // Inbox counters are read before the reset because DataSync.ResetAll would drop them; they
        // are kept only if a working copy existed.
        SharedTypes.InboxCounters inboxCounters = null;
        if (DataSync.IsInit && DataSync.UserStats.HasWorkingCopy)
        {
            inboxCounters = UserData.Stats.InboxCounters;
        }

        // The session is invalidated before any data reset, so its logic stops using the data that
        // is about to be cleared.
        Session.Invalidate();

        if (resetData)
        {
            UserData.Stats.StashPlayerName();
            DataSync.ResetAll(resetMode);
            
            // Counters are restored only for the checkpoint reset mode and only if a working copy
            // exists again after the reset.
            if ( resetMode == DataSync.ResetMode.LoadCheckpointOrCreateNew && DataSync.UserStats.HasWorkingCopy && inboxCounters != null )
            {
                UserData.Stats.InboxCounters = inboxCounters;
            }
        }
        DataSync.Enabled = false;
        if (_chat != null)
        {
            _chat.Leave();
            _chat = null;
        }
        // Clearing _bInit makes Update stop per-frame game logic and only process session tasks
        // until the next player-data load.
        _bInit = false;
        
        TimerManager.ClearTimers();
    }

    public void Restart( RestartCause cause )
    {
        // Uses the current client id as the "before" id; with no auth data that is uint.MaxValue.
        Restart(cause, clientId);
    }
    
    public void Restart( RestartCause cause, uint oldClientId )
    {
        // The battle arena is destroyed first, and then the battle scene objects are deactivated,
        // before the world shuts down and the session is cleared.
        if ( Battle.arenaMain != null )
        {
            DestroyImmediate(Battle.arenaMain.gameObject);
            LoadSceneTask.ManageBattleSceneObjects(LoadSceneTask.BATTLE_SCENE_ACTION.BSC_DEACTIVATE);
        }
        EtherWorldCore.shutdown();

        EoUIRoot.hideAllWindows();

        Session.clearAll();
        
        showLoadingForm("startup", SceneMode.Undefined);

        // Auth is started before OnRestart begins, and OnRestart waits for that auth to finish
        // before logging with the new clientId.
        Session.AuthManager.StartAuth(AuthManager.Type.AUTH_WITH_INIT);
        StartCoroutine(OnRestart(oldClientId, cause));
    }
    
    private IEnumerator OnRestart(uint clientIdBefore, RestartCause cause)
    {
        // Waits while the session or its auth manager is missing or auth is still in progress.
        while (Session == null || Session.AuthManager == null || Session.AuthManager.InProgress)
        {
            yield return null;
        }
    
        // Resync and SessionError log nothing; an account merge logs old and new ids; the three
        // version or checkpoint causes log the cause name.
        switch ( cause )
        {
            case RestartCause.ManualAccountMerge:
                Kontagent.DataSyncLog.OnAccountMerge( clientIdBefore, clientId );
                break;
            case RestartCause.TutorialVersionMismatch:
            case RestartCause.DataBundleVersionMismatch:
            case RestartCause.LoadCheckpoint:
                Kontagent.DataSyncLog.OnAutoResync( cause.ToString() );
                break;
        }
    }
    
    public void BotLogout()
    {
        RemoteWebServerConfig.ResetBaseUrl();
        StartCoroutine(LogoutAndRestart(false));
    }

    public IEnumerator LogoutAndRestart(bool testClusterRedirect = false)
    {
        // Starts from the current base URL; if reading the balancer URL from the client config
        // throws, for example because no session exists yet, that base URL is kept.
        string clusterAddress = RemoteWebServerConfig.BaseUrl;
        
        try
        {
            clusterAddress = _session.clientConfig.LoadTestBalancerUrl;
        }
        catch
        {
            Debug.Log("Can't get cluster address");
        }
        
        EoUIRoot.hideAllWindows();
        
        showLoadingForm("startup", SceneMode.Undefined);

        // Waits for locks before saving, commits, turns sync off, and waits again so the commit
        // finishes before PreRestart resets data.
        while(DataSync.IsAnyLock)
            yield return null;

        UserData.SaveAll();

        if ( Testing.BotControl.BotEnabled )
        {
            Debug.Log("Calling commit on restart");
        }
        DataSync.CommitAll();
        
        DataSync.Enabled = false;
        
        while(DataSync.IsAnyLock)
            yield return null;
        
        PreRestart();
        
        EtherWorldCore.shutdown();

        Session.SocialManager.TotalLogout();

        Session.clearAll();
        // Deletes only the files directly under the persistent data root, auth data included;
        // subdirectories are left in place.
        string[] files = Directory.GetFiles(persistentDataPath);
        for (int i = 0; i < files.Length; i++)
        {
            File.Delete(files[i]);
        }
        
        // Save test address to prevent overwriting
        if (testClusterRedirect)
        {
            // Applied after the cleanup so the captured test address replaces the URLs the config
            // had set.
            RemoteWebServerConfig.BalancerUrl = clusterAddress;
            RemoteWebServerConfig.BaseUrl = clusterAddress;
        }
        
        // Bots go back to registration so a new user is created; everyone else sees the login
        // window.
        if ( Testing.BotControl.BotEnabled )
        {
            EoUIRoot.get<RegistrationWindow>().show(RegistrationWindow.TargetFunction.Auth);
        }
        else
        {
            EoUIRoot.get<LoginWindow>().show(UIWindow.WindowMode.Animated);
        }
    }

    public static void _makeSureConfigIsLoaded()
    {
        if(!_configLoaded)
        {
            // The flag is set before the work, so every later call returns at once, even if no
            // server config matched.
            _configLoaded = true;

            NetConfig.ServerConfig netSrvCfg = null;

            // The build's app sign picks the server block; a sign not listed here leaves netSrvCfg
            // null and the addresses unset.
            switch (VersionNumber.AppSign)
            {
                case VersionNumber.AppSignType.Dev:
                    netSrvCfg = NetConfig.Instance.Work;
                    break;
                case VersionNumber.AppSignType.Stable:
                    netSrvCfg = NetConfig.Instance.Stable;
                    break;
                case VersionNumber.AppSignType.ProdLike:
                    netSrvCfg = NetConfig.Instance.ProdLike;
                    break;
                case VersionNumber.AppSignType.Prod:
                    netSrvCfg = NetConfig.Instance.Prod;
                    break;
            }

            if ( netSrvCfg != null )
            {
                _httpWebServiceAddr = netSrvCfg.Address;

                _backupSrv.BaseURL = _httpWebServiceAddr;

                _remoteLoggin = netSrvCfg.RemoteLog;

                if ( netSrvCfg.BackupAddress != null )
                {
                    foreach (var address in netSrvCfg.BackupAddress)
                    {
                        _backupSrv.Add(address);
                    }
                }
            }

            // Bot runs with a custom server address keep their own balancer and base URLs;
            // otherwise both point at the configured address.
            if ( !String.IsNullOrEmpty(_httpWebServiceAddr) && !Testing.BotControl.customServerAddress )
            {
                RemoteWebServerConfig.BalancerUrl = _httpWebServiceAddr;
                RemoteWebServerConfig.BaseUrl = _httpWebServiceAddr;
            }
        }
    }

    public void OnRegistration()
    {
        StartCoroutine(InitPlayerDataAndLoadLobby(false));
    }

    private IEnumerator InitPlayerDataAndLoadLobby(bool needAuth)
    {
        // Every player-data load starts with all features enabled outside missions.
        s_enabledFeaturesNotInMission = SharedTypes.GameFeature.All;

        UserData.InitTimers();
        while (DataSync.IsAnyLock)
            yield return null;

        // Sync is turned on, then initialised the first time or updated on later loads, and the
        // tutorial check below waits for that to finish so it sees fresh stats.
        DataSync.Enabled = true;
        if (!DataSync.IsInit)
            DataSync.Init();
        else
            DataSync.UpdateAll();
        while (DataSync.IsAnyLock)
            yield return null;

        int currentTutorialVersion = GameTutorial.GetTutorialVersion();
        Debug.Log("Tutorial version: player " + UserData.Stats.TutorialVersion + " | " + currentTutorialVersion + " game");
        // An unfinished tutorial from an older tutorial version forces a data reset: the player
        // confirms, then PreRestart keeps the revision and Restart runs with the mismatch cause.
        if (!UserData.Stats.TutorialCompleted && UserData.Stats.TutorialVersion < currentTutorialVersion)
        {
            //reset player data
            DataSync.Enabled = false;
            bool restartWaiting = true;
            UIMessageBox restart = EoUIRoot.get<UIMessageBox>();
            restart.setContent(TextStorage.GetText("restart_tutorial_window_key"), string.Empty, string.Empty,
                delegate()
                {
                    restartWaiting = false;
                    restart.hide(UIWindow.WindowMode.Animated);
                }
            );
            // The message box is queued as a task, and the coroutine stays here until its callback
            // clears restartWaiting.
            Session.TaskManager.addTask(new ShowWindowTask(restart, true));
            while(restartWaiting)
                yield return null;

            Kontagent.DataSyncLog.OnTutorialVersionMismatch( UserData.Stats.TutorialVersion, currentTutorialVersion );
            PreRestart(true, DataSync.ResetMode.SaveRevision);
            this.Restart(RestartCause.TutorialVersionMismatch);

            yield break;
        }
        else if (UserData.Stats.TutorialCompleted && UserData.Stats.TutorialVersion < currentTutorialVersion)
        {
            // A finished tutorial from an older version instead marks every mission on episode 0's
            // first-next chain as completed, e.g. A→B→C adds each id once with play count 1,
            // skipping ids already present.
            var missionPointer = GameParamStorage.gameEpisodes[0].firstMission;
            while (missionPointer != null)
            {
                if (!UserData.Stats.CompletedMissions.Contains(missionPointer.Id))
                    UserData.Stats.CompletedMissions.Add(missionPointer.Id);

                if (UserData.Stats.CompletedMissionsInfo.Find(m => m.Id == missionPointer.Id) == null)
                    UserData.Stats.CompletedMissionsInfo.Add(new UserStats.CompletedMissionInfo { Id = missionPointer.Id, PlayCount = 1, ReplayCount = 0 });

                if (missionPointer.nextMissionsInEpisode.Count > 0)
                    missionPointer = missionPointer.nextMissionsInEpisode[0];
                else 
                    missionPointer = null;
            }
        }

        // Must be here - otherwise crash when completing tutorial: initial progress not loaded.
        UserData.Init(); // loads models, init battle controller, etc
        // Set only after UserData.Init, so Update starts running game logic only once models and
        // controllers exist.
        _bInit = true;
        // The balance data (unit bubbles for the goods unpacked before any world) loads at the start.
        if (!MetagameData.isDataLoaded)
            MetagameData.loadMgData(SharedTypes.SettingType.VITAL);
        
        if ( String.IsNullOrEmpty(UserData.Stats.PlayerName) )
        {
            UserData.Stats.SetPlayerNameForSure();
        }
        
        // lol, we have to ask manager mannually about Android BackPressed event
        AndroidUtils.AndroidBridge.Instance();
        
        // addLoadLobbyTask already check if tutorial is currently playing
        Lobby.addLoadLobbyTask(true);
        
        // The stored-auth path authenticates first; the registration path goes straight on to
        // OnAuth and SyncClient.
        if ( needAuth )
            Session.AuthManager.StartAuth(AuthManager.Type.AUTH_ONLY);
        else
            OnAuth();
        
        yield break;
    }

    public void OnAuth()
    {
        StartCoroutine(SyncClient());
    }

    IEnumerator SyncClient()
    {
        // Starts the image cache update, then yields one frame before waiting on the server time.
        ImagesCache.Instance.StartCacheUpdate();
        yield return null;

        //load player data
        Logic.ServerTimeRequestTask serverTimeRequest = ServerTimeRequestTask.getCachedRequestOrCreate();
        // Either outcome of the server time request lets loading go on; a failure is not handled
        // here.
        while (serverTimeRequest.state != ServerTimeRequestTask.State.Success && serverTimeRequest.state != ServerTimeRequestTask.State.Failure)
            yield return null;
       
        while (DataSync.IsAnyLock)
            yield return null;

        DataSync.Enabled = true;
        if (!DataSync.IsInit)
            DataSync.Init();
        else
            DataSync.UpdateAll();

        while (DataSync.IsAnyLock)
            yield return null;

        // setup chat client
        _chat = new asynctcpchat.TCPChatClient();
        // A new chat client is created on every sync, replacing any earlier one; PreRestart and
        // the pause handler use this field.
        _chat.Connect();

        // The id is passed as a callback, so it is read when needed and follows later account
        // changes.
        Kontagent.Start(Kontagent.SendMethod.KSM_PLATFORM_ONLY, () => { return GameCore.clientId; });
    }

    static public void initBilling()
    {
        GoogleIAB.init(publicKey);
        Debug.Log("[IAP] INITED");
        // Both callbacks mark billing as inited; only the supported callback sets
        // androidBillingSupported to true.
        GoogleIABEventListener.OnBillingSupported = () => { 
            Debug.Log("[IAP] BILLING SUPPORTED");
            androidBillingInited = true;
            androidBillingSupported = true;
        };
        GoogleIABEventListener.OnBillingNotSupported = ( error ) => { 
            Debug.Log("[IAP] BILLING NOT SUPPORTED");
            androidBillingInited = true;
            androidBillingSupported = false;
        };
    }

    void OnDisable()
    {
        DebugUtils.DebugAlerts.PrintGCWatermark();
    }

    void FixedUpdate()
    {
        Kontagent.Update();
    }
  
    void Update()
    {
        // Before initialisation only queued session tasks run, such as the restart message box;
        // game logic waits for _bInit.
        if(!_bInit)
        {
            if(_session != null)
            {
                _session.TaskManager.proceedTasks();
            }
            return;
        }

        UserData.Update(Time.deltaTime);
        
        // Frame delta and total time are widened to double before being handed to the session
        // logic.
        double deltaSeconds = Time.deltaTime;
        double totalSeconds = Time.time;

        _session.proceedLogic(deltaSeconds,totalSeconds);
    }

    //
    // Property to communicate with main GameCore instance
    //
    public static GameCore Instance
    {
        get {
            // Looks up the scene object once and caches it; if none exists an error is logged and
            // null is returned, and the lookup is tried again on the next access.
            if(_instance == null) 
            {
                _instance = FindObjectOfType(typeof(GameCore)) as GameCore;
                if(_instance == null)
                    _log.Error("GameCore - Could not find the GameCore instance!");
            }
            return _instance;
        }
    }

    public static LogicSession Session
    {
        get
        {
            return _session;
        }
    }
    
    //
    // Property to communicate with chat client instance
    //
    public static asynctcpchat.TCPChatClient ChatClient
    {
        get
        {
            return _chat;
        }
        set 
        { 
            _chat = value; 
        }
    }
    
    public static ResourcesEx getResourcesEx()
    {
        // Created on demand here if Start has not created it yet.
        if(_resourcesEx == null)
            _resourcesEx = new ResourcesEx();
        return _resourcesEx;
    }
    
    // Caching switcher
    public static bool isCachingEnabled()
    {
        return _cachingEnabled;
    }

    public static bool isFeatureEnabled( SharedTypes.GameFeature gameFeature )
    {
        // Inside a mission the mission's own mask is used; otherwise the global out-of-mission
        // mask is used.
        SharedTypes.GameFeature enabledFeatures = DataSync.IsInit && UserData.CurrentMissionData != null
            ? UserData.CurrentMissionData.EnabledFeatures
            : s_enabledFeaturesNotInMission;

        // True only when every requested bit is set, e.g. asking for A|B with only A enabled
        // returns false.
        return (enabledFeatures & gameFeature) == gameFeature;
    }

    public static void setFeatureEnabled( SharedTypes.GameFeature gameFeature, bool enabled )
    {
        // Writes to the same mask that isFeatureEnabled reads, so the mission mask changes only
        // while a mission is current.
        if (DataSync.IsInit && UserData.CurrentMissionData != null)
        {
            if (enabled)
                UserData.CurrentMissionData.EnabledFeatures |= gameFeature; 
            else
                UserData.CurrentMissionData.EnabledFeatures &= ~gameFeature; 
        }
        else
        {
            if (enabled)
                s_enabledFeaturesNotInMission |= gameFeature;
            else
                s_enabledFeaturesNotInMission &= ~gameFeature;
        }

        var types = Enum.GetValues(typeof(SharedTypes.GameFeature));
        foreach (SharedTypes.GameFeature type in types)
        {
            // Visits each enum value whose bits are all contained in the argument, so a combined
            // flag updates the UI for each of its parts.
            if ( (gameFeature & type) != type)
                continue;
            switch (type)
            {
                case SharedTypes.GameFeature.BattleRepick:
                    // The repick form is shown or hidden only while a battle is not idle; the
                    // other three features change UI only while idle.
                    if ( Battle.State != Battle.StateType.Idle )
                    {
                        if (enabled)
                            EoUIRoot.uiFormManager.Show(Tag_UIForm.BattleBriefing_RepickEnemy);
                        else
                            EoUIRoot.uiFormManager.Hide(Tag_UIForm.BattleBriefing_RepickEnemy);
                    }
                    break;
                case SharedTypes.GameFeature.BlockRepick:
                    if ( Battle.State == Battle.StateType.Idle )
                    {
                        if (enabled)
                            EoUIRoot.uiFormManager.Show(Tag_UIForm.Metagame_Joker);
                        else
                            EoUIRoot.uiFormManager.Hide(Tag_UIForm.Metagame_Joker);
                    }
                    break;
                case SharedTypes.GameFeature.Leaderboards:
                    if (Battle.State == Battle.StateType.Idle)
                    {
                        EoUIRoot.uiFormManager.SetEnabled(Tag_UIForm.Metagame_Leaderboards, enabled);
                    }
                    break;
                case SharedTypes.GameFeature.ExitToMap:
                    if (Battle.State == Battle.StateType.Idle)
                    {
                        EoUIRoot.uiFormManager.SetEnabled(Tag_UIForm.Metagame_ExitToMap, enabled);
                    }
                    break;
            }
        }
    }
    
    void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");

        NotificationsCore.OnQuit();
        Kontagent.OnQuit();

        // Saves user data and writes local sync data directly, since the pause handler's lock
        // waits cannot run during quit.
        UserData.SaveAll();
        DataSync.LocalSaveAll();

        // Stops coroutines before the session is cleared, so no loading loop keeps using it.
        Instance.StopAllCoroutines();

        if (_session != null)
        {
            _session.clearAll();
            _session = null;
        }

        _instance = null;
        // The RunLogicBot preference is set to 0 on every quit.
        PlayerPrefs.SetInt("RunLogicBot", 0);
    }

    internal static void showLoadingForm(string levelName, SceneMode mode)
    {
        _loadingForm = EoUIRoot.get<LoadingWindow>();
        // Only the lobby and undefined modes get a new random hint; other modes keep the current
        // one.
        if (mode == SceneMode.Lobby || mode == SceneMode.Undefined)
            _loadingForm.randomizeHint();

        _loadingForm.show(UIWindow.WindowMode.NotAnimated);
        _loadingForm.StartProgress(levelName);
    }

    internal static void startLoadingLevel(string levelName)
    {

    }

    public void minimizeApp()
    {
        var dialogBox = EoUIRoot.get<UIDialogBox>();
        // Confirmation dialog: the first callback quits the application and the second only closes
        // the dialog.
        dialogBox.setContent(TextStorage.GetText("quit_game"),
                             delegate() { Application.Quit(); },
                             delegate() { dialogBox.hide(UIWindow.WindowMode.Animated); },
                             string.Empty,
                             string.Empty);

        dialogBox.show(UIWindow.WindowMode.Animated);
    }
}
