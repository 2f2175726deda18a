/*
 * Drives the lobby scene. addLoadLobbyTask queues the scene load on the current session. Once the
 * scene is loaded, the Start coroutine repairs the saved mission state, fills missing profile
 * fields and loads extra bundles when additional units are unlocked. It then either shows the
 * mission map with tutorial and offer hooks, or resumes the current location. checkNetwork is the
 * retry loop for the offline branch, lobbyIsLoaded tracks the component's lifetime, and Update
 * forces a pending battle end once no mission is current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Logger;
using Data;
using Veltelix.Common;
using Ether.Events;
using SharedTypes;
using Logic;
using Testing;
using UnityEngine;
using gmtool;

public class Lobby : MonoBehaviour {
  private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(Lobby));

  /// <summary>
  /// Resolves to GameCore.Session on every access, so it is null until a session exists;
  /// addLoadLobbyTask checks for that.
  /// </summary>
  static Logic.LogicSession _session {
    get { return GameCore.Session; }
  }

  /// <summary>
  /// Queues the "lobby" scene in Lobby mode on the session's task manager, passing showLoading to
  /// both flag arguments. Without a session it logs an error and queues nothing.
  /// </summary>
  public static void addLoadLobbyTask(bool showLoading = true) {
    if (_session == null) {
      _log.Error("Game session is null, can't add a task");
      return;
    }

    _session.TaskManager.addTask(new Logic.LoadSceneTask("lobby", Logic.SceneMode.Lobby, showLoading, showLoading));
  }

  [SerializeField] private GameObject _charactersPoolPrefab;
  [SerializeField] private GameObject _abilityEffectsPoolPrefab;

  /// <summary>
  /// Set true when Start begins and false in OnDestroy, so it reports whether a Lobby component is
  /// alive.
  /// </summary>
  public static bool lobbyIsLoaded { get; private set; }

  /// <summary>
  /// Mission id that Start launches directly when it names an existing mission; -1 means none.
  /// Start resets it to -1 after use, so it fires once.
  /// </summary>
  public static int hack_StartAutomaticallyMissionId = -1;


  private void checkNetwork() {

    // A fresh object keys the spinner, so the callback stops only this request's spinner.
    object requestObject = new object();
    EtherGUI.LogicTasksWrap.queueSpinnerWindowTask(requestObject);

    // On OK the client resets sync and opens the registration window. Any other status shows a
    // retry message whose button calls checkNetwork again, so this repeats until the server
    // answers OK.
    InfoProxy.remoteInstance.GetServerInfo((string serverInfoStr, SharedConsts.ServerResponseCodes status) => {
      EtherGUI.LogicTasksWrap.stopSpinnerWindowTask(requestObject);

      switch (status) {
        case (SharedConsts.ServerResponseCodes.OK):
          GameCore.PreRestart(false, DataSync.ResetMode.Default);
          Kontagent.DataSyncLog.OnAutoResync("FirstConnect");
          EoUIRoot.get<TransitionEffectWindow>().show(UIWindow.WindowMode.Animated);
          EoUIRoot.get<RegistrationWindow>().show(RegistrationWindow.TargetFunction.Auth);
          break;
        default:
          EtherGUI.LogicTasksWrap.queueInfoMessageTask(
            TextStorage.GetText("end_tutorial_host_unreachable"),
            TextStorage.GetText("try_again_button_key"),
            string.Empty,
            () => checkNetwork()
          );
          break;
      }
    });
  }

  // Run on scene start
  private System.Collections.IEnumerator Start() {
    // Set before any yield, so other code sees the lobby as loaded during the frames Start waits.
    lobbyIsLoaded = true;

    CommonResources.loadData();
    _log.Assert(UserData.Stats != null);
    _log.Assert(_session != null);

    EoUIRoot.hideAllWindowsBut(EoUIRoot.get<TransitionEffectWindow>(), EoUIRoot.get<LoadingWindow>());
    EtherWorldCore.InitUnitAndEffectPoolers(_charactersPoolPrefab, _abilityEffectsPoolPrefab);

    // Waits a single frame when sync isn't ready; it does not loop until DataSync.IsInit becomes
    // true.
    if (DataSync.IsInit == false) {
      yield return null;
    }

    if (UserData.CurrentMission != null) {
      // setup location
      UserData.LoadLocationData();

      // Mission and event ids are cleared together whenever mission data fails checkValid or is
      // absent.
      if (UserData.CurrentMissionData != null && !UserData.CurrentMissionData.checkValid(UserData.CurrentMission)) {
        Debug.LogError("Current mission data is invalid, restarting the mission...");
        Kontagent.ErrorLog.OnCurrentMissionIsInvalid();
        UserData.Stats.CurrentMissionId = -1;
        UserData.Stats.currentEventId = -1;
      } else if (UserData.CurrentMissionData == null) {
        UserData.Stats.CurrentMissionId = -1;
        UserData.Stats.currentEventId = -1;
      }
    } else {
      // no current location - reset current location data
      UserData.Stats.CurrentMissionId = -1;
      UserData.Stats.currentEventId = -1;
    }

    // A mission that survived the checks above is still dropped when it is listed in
    // MissionsToRestart, so it starts over instead of resuming.
    if (GameMission.Exist(UserData.Stats.CurrentMissionId) && LocalData.Instance.MissionsToRestart.Contains(UserData.Stats.CurrentMissionId)) {
      UserData.Stats.CurrentMissionId = -1;
      UserData.Stats.currentEventId = -1;
    }

    bool autoStart = false;

    if (UserData.UnitCollection.Count == 0) {
      UserData.UnitCollection.AddInitialUnits();
    }

    // Fill missing fields for currently logged in account
    if (!GameMission.Exist(UserData.Stats.MaxUnlockedMainMissionId)) {
      UserData.Stats.MaxUnlockedMainMissionId = GameMission.firstMainMission.Id;
      // stub field, notification - in production it was lost, we add it here
      UserData.Stats.MissionIdToShowDialog.Add(GameMission.firstMainMission.Id);
    }

    // An unknown episode is replaced by the first main mission's episode only for players with no
    // completed missions.
    if (!GameEpisode.Exist(UserData.Stats.SelectedEpisodeId) && UserData.Stats.CompletedMissions.Count == 0) {
      UserData.Stats.SelectedEpisodeId = GameMission.firstMainMission.episode.Id;
    }

    if (EoUIRoot.LOAD_MISSION_MAP_ON_START && !EoUIRoot.UNLOAD_MISSION_MAP_ON_HIDE) {
      EoUIRoot.get<MissionMap>().loadedUnlockedLayouts();
    }

    if (UnitData.AreAdditionalUnitsUnlocked()) {
      // force show offline mode
      if (GameCore.clientId == uint.MaxValue) {
        EoUIRoot.get<TransitionEffectWindow>().hide(UIWindow.WindowMode.Animated);
        EoUIRoot.get<MissionMap>().show(UIWindow.WindowMode.Animated);
        
        checkNetwork();
        yield break;
      }

      if (!BundleLoader.AreAdditionalBundlesCached()) {
        // Retries without limit. Each pass starts loading, yields a frame, waits for AllDone and
        // leaves only when Failed is false, marking the bundles cached so later launches skip this
        // step.
        while (true) {
          GameCore.BundleLoader.LoadAdditionalBundles();
          yield return null;
          while (!GameCore.BundleLoader._assetsLoader.AllDone) {
            yield return null;
          }
          if (!GameCore.BundleLoader._assetsLoader.Failed) {
            GameCore.BundleLoader.MarkAdditionalBundlesAsCached();
            break;
          } else {
            Debug.LogError("Can't load additional bundles");
          }
        }
      }


      if (UserData.Stats.UserAchievmentsStorage.FacebookPostponedReward) {
        EoUIRoot.get<TransitionEffectWindow>().hide(UIWindow.WindowMode.Animated);
        Logic.RequestFBRewardTask task = FacebookRewardWindow.Enqueue();
        // Start pauses until the reward task is being removed, so the lobby flow resumes only
        // after that task ends.
        while (!task.isRemoving) {
          yield return null;
        }
      }
    }

    // Show message box if last boss defeated
    if (UserData.Stats.LastBossDefeated == MessageState.NotViewed) {
      // The box is queued as a task rather than shown directly. Its callback marks the message
      // Done, dispatches GameCompleted and hides the box.
      UIMessageBoxGameEnding uiMessageBox = EoUIRoot.get<UIMessageBoxGameEnding>();
      uiMessageBox.setContent(
          TextStorage.GetText("last_boss_defeated_title"),
          TextStorage.GetText("last_boss_defeated_text"),
          () => {
            UserData.Stats.LastBossDefeated = MessageState.Done;
            GameCore.Session.globalEventSystem.dispatch(new GameCompleted(), false);
            uiMessageBox.hide(UIWindow.WindowMode.Animated);
          }
      );
      GameCore.Session.TaskManager.addTask(new ShowWindowTask(uiMessageBox), null);
    }

    if (UserData.CurrentMission == null) {
      if (BotControl.BotEnabled) {
        BotControl.OnNullLocation();
      }

      // DUMB: special behaviour for tutorial
      if (UserData.Stats.CompletedMissions.Count != 0) {
        UserData.Stats.FirstTutorialCompleted = true;
      }

      // The map is withheld only while the first tutorial is unfinished and the stage is
      // RewardForPassingFirstTutorial.
      if (UserData.Stats.FirstTutorialCompleted || UserData.Stats.TutorialStage != TutorialData.Stage.RewardForPassingFirstTutorial) {
        EoUIRoot.get<MissionMap>().show(UIWindow.WindowMode.Animated);
      }


      // The yield break skips hiding the transition effect, the lazy tutorial check and the offer
      // triggers.
      if (GameMission.Exist(hack_StartAutomaticallyMissionId)) {
        UserData.StartNewMission(hack_StartAutomaticallyMissionId);
        hack_StartAutomaticallyMissionId = -1;
        yield break;
      } else if (autoStart) {
        UserData.StartNewMission(GameMission.firstMainMission.Id);
      } else {
        // ugly hack, pray you won't forget it or don't rewrite yourself from the future
        if (GameTutorial.IsFirstTutorial && EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.BattleArena) {
          EtherWorldCore.setWorldState(EtherWorldCore.EtherWorldState.NotInit);
        }

        GameTutorial.OnLobbyEnter();
      }

      // The transition effect is hidden only when no TransitionTask is queued or running and the
      // tutorial condition used for the map also holds.
      if (!GameCore.Session.TaskManager.hasTaskOfType<TransitionTask>(findExecutingOnly: false)) {
        if (UserData.Stats.FirstTutorialCompleted || UserData.Stats.CompletedMissions.Count != 0 || UserData.Stats.TutorialStage != Data.TutorialData.Stage.RewardForPassingFirstTutorial)
          EoUIRoot.get<TransitionEffectWindow>().hide(UIWindow.WindowMode.Animated);
      }

      // lazy tutorial
      if (!UserData.Stats.TutorialCompleted
          && UserData.Stats.CompletedMissions.Contains(GameParamStorage.mgCommonParam.TutorialCompleteMissionId)) {
        // Completes the tutorial for players who already finished the completion mission but whose
        // flag is still false.
        GameTutorial.OnComplete();
      }

      // Offer triggers fire only on the path with no current mission.
      OffersLogic.triggerTutorialCompletedSlot();
      OffersLogic.triggerFBConnectReward();
      OffersLogic.triggerEnterGameSlot();
      OffersLogic.triggerDailyRewardOfferSlot();

    } else {
      if (BotControl.BotEnabled) {
        BotControl.OnLocationLoad();
      }

      // With a current mission, the lobby hands over to the location instead of showing the map.
      UserData.StartCurrentLocation();
    }
  }

  private void Update() {
    // DUMB: force battle end, battle end logic below relies on replay data being available (durty)
    if (UserData.CurrentMission == null && Battle.State == Battle.StateType.WaitForEnd) {
      // Checked every frame: a battle left in WaitForEnd is ended once no mission is current.
      Battle.End(null);
    }
  }

  void OnDestroy() {
    lobbyIsLoaded = false;
  }
}
