using System;
using System.Collections.Generic;
using SharedTypes;
using UnityEngine;

namespace Logic
{
  /// <summary>
  /// The PvP arena as the client knows it: the player's arena data (season, pick, league, enemies)
  /// and the leagues, fetched from the server by RequestArenaPvPData, and the tasks that open the
  /// arena window, refresh it and show a season's reward.
  /// </summary>
  public static class ArenaPvPManager
  {
    public static PvPArenaPlayerInfo arenaInfo { get; private set; }
    public static LeagueData leagueData { get; private set; }

    /// <summary>
    /// A rating battle won: the server is told which enemy was beaten (it records the league's
    /// points for it), and the enemy leaves the list of enemies left in this pick.
    /// </summary>
    public static void onVictory(uint enemyId)
    {
      PlayerWebEventData victory = new PlayerWebEventData { msgType = EVENT_MESSAGE_TYPES.PVP_ARENA_VICTORY, receiverId = 0 };
      victory.serializeToBytes(enemyId);
      GameCore.Session.ServerEventsManager.AddEvent(victory);
      GameCore.Session.ServerEventsManager.updateImmediate = true;

      if (arenaInfo == null || arenaInfo.enemyList == null || arenaInfo.enemyList.list == null) return;
      arenaInfo.enemyList.list.RemoveAll(army => army != null && army.armyId == enemyId);
    }

    /// <summary>
    /// Fetches the player's arena data, sending the pick and enemy list the client has so the
    /// server answers what changed, and the leagues when the client has none. One request is shared
    /// until it fails or leaves the task manager.
    /// </summary>
    public class RequestArenaPvPData : LogicTask
    {
      public enum State
      {
        Start,
        Success,
        Failure
      }

      private static RequestArenaPvPData s_requestTask;

      private int _answersLeft;
      private bool _failed;

      public State state { get; private set; }

      public override bool isExecuting { get; set; }

      private RequestArenaPvPData()
      {
        state = State.Start;
      }

      public static RequestArenaPvPData getCachedRequestOrCreate()
      {
        if (s_requestTask == null || s_requestTask.state != State.Start ||
            !GameCore.Session.TaskManager.hasTaskOfType<RequestArenaPvPData>())
        {
          s_requestTask = new RequestArenaPvPData();
          GameCore.Session.TaskManager.addTask(s_requestTask);
        }
        return s_requestTask;
      }

      public override bool handleTask()
      {
        if (base.handleTask()) return true;
        if (state != State.Start)
        {
          isExecuting = false;
          return true;
        }
        if (_answersLeft > 0) return false;

        isExecuting = true;
        _answersLeft = leagueData == null ? 2 : 1;
        int pickEndTime = arenaInfo != null && arenaInfo.arenaInfo != null ? arenaInfo.arenaInfo.pickEndTime : 0;
        int enemyListRevision = arenaInfo != null && arenaInfo.enemyList != null ? arenaInfo.enemyList.revision : 0;
        PvPManagerProxy.remoteInstance.onGetPvPArenaInfo(pickEndTime, enemyListRevision, (info, status) =>
        {
          if (status == SharedConsts.ServerResponseCodes.OK && info != null)
          {
            // The server leaves out the list when the client has it (the same pick and revision).
            if (info.enemyList != null && info.enemyList.list == null && arenaInfo != null && arenaInfo.enemyList != null
                && info.enemyList.revision == enemyListRevision)
              info.enemyList.list = arenaInfo.enemyList.list;
            arenaInfo = info;
          }
          else
            _failed = true;
          _onAnswer();
        });
        if (leagueData == null)
        {
          LeaderboardsServiceProxy.remoteInstance.GetLeagueData((data, status) =>
          {
            if (status == SharedConsts.ServerResponseCodes.OK && data != null)
              leagueData = data;
            else
              _failed = true;
            _onAnswer();
          });
        }
        return false;
      }

      private void _onAnswer()
      {
        if (--_answersLeft > 0) return;
        state = _failed ? State.Failure : State.Success;
        isExecuting = false;
      }
    }

    /// <summary>
    /// Refreshes the arena data for an open arena window; onUpdated runs when the answer is in,
    /// with state Invalid when none came.
    /// </summary>
    public class UpdateArenaPvPUI : LogicTask
    {
      public enum State
      {
        Start,
        WaitData,
        Updated,
        Invalid
      }

      private readonly Action _onUpdated;
      private RequestArenaPvPData _request;

      public State state { get; private set; }

      public UpdateArenaPvPUI(Action onUpdated)
      {
        _onUpdated = onUpdated;
        state = State.Start;
      }

      public override bool handleTask()
      {
        if (base.handleTask()) return true;
        switch (state)
        {
          case State.Start:
            _request = RequestArenaPvPData.getCachedRequestOrCreate();
            dependencies.Add(_request);
            state = State.WaitData;
            return false;
          case State.WaitData:
            state = _request.state == RequestArenaPvPData.State.Success ? State.Updated : State.Invalid;
            if (_onUpdated != null) _onUpdated();
            return true;
          default:
            return true;
        }
      }
    }

    /// <summary>
    /// Opens the arena window once its data is in, with a spinner meanwhile; gives up after
    /// TASK_TIMEOUT seconds or when no data came, telling the player the connection is slow.
    /// </summary>
    public class StartArenaPvPUI : LogicTask
    {
      public static int TASK_TIMEOUT = 10;

      private enum State
      {
        Start,
        WaitData,
        Done
      }

      private State _state = State.Start;
      private RequestArenaPvPData _request;

      public override bool hasTimeout { get { return true; } }
      public override int timeout { get { return TASK_TIMEOUT; } }

      public override bool handleTask()
      {
        if (base.handleTask()) return true;
        switch (_state)
        {
          case State.Start:
            EtherGUI.LogicTasksWrap.queueSpinnerWindowTask(this);
            _request = RequestArenaPvPData.getCachedRequestOrCreate();
            dependencies.Add(_request);
            _state = State.WaitData;
            return false;
          case State.WaitData:
            _state = State.Done;
            if (_request.state == RequestArenaPvPData.State.Success && arenaInfo != null)
            {
              PvPArenaWindow window = EoUIRoot.get<PvPArenaWindow>();
              window.arenaInfo = arenaInfo;
              GameCore.Session.TaskManager.addTask(new ShowWindowTask(window));
            }
            else
              EtherGUI.LogicTasksWrap.showSlowConnectionMsg();
            return true;
          default:
            return true;
        }
      }

      public override void removeTask()
      {
        base.removeTask();
        EtherGUI.LogicTasksWrap.stopSpinnerWindowTask(this);
        if (timedOut && _state != State.Done)
          EtherGUI.LogicTasksWrap.showSlowConnectionMsg();
      }
    }

    /// <summary>
    /// Shows the reward of the arena season that ended, with the goods it brought, in the league's
    /// picture.
    /// </summary>
    public class ShowPvpRewardTask : ShowWindowTask
    {
      private readonly Dictionary<MailboxEntry, GoodsPackage> _mails;

      private PvPArenaRewardWindow _window { get { return _windowInstance as PvPArenaRewardWindow; } }

      public ShowPvpRewardTask(Dictionary<MailboxEntry, GoodsPackage> mails)
        : base(EoUIRoot.get<PvPArenaRewardWindow>())
      {
        _mails = mails;
        // The league's image is found in the arena data, which only an opened arena window has fetched.
        if (leagueData == null || arenaInfo == null)
          dependencies.Add(RequestArenaPvPData.getCachedRequestOrCreate());
      }

      public override bool handleTask()
      {
        if (_window != null)
        {
          string imageId = string.Empty;
          if (leagueData != null && arenaInfo != null)
          {
            var league = leagueData.leagues.Find(x => x.Id == arenaInfo.playerLeagueId);
            if (league != null) imageId = league.imageLinkId;
          }
          _window.SetContent(UserData.Stats.LastPvpArenaReward, _mails, imageId);
        }
        return base.handleTask();
      }
    }
  }
}
