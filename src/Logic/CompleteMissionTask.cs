using Audio;

namespace Logic
{
  /// <summary>
  /// Ends the current mission once the world is shown and no window or transition is pending: a
  /// mission passed shows the location debriefing, then the orb of its passive ability, which the
  /// player puts into a creature or sells for ether; the outcome is kept for the mission map, and
  /// the location is completed, which leads back to the lobby. Only one is queued at a time.
  /// </summary>
  public class CompleteMissionTask : AdventureTask
  {
    private enum State
    {
      Start,
      ShowAbility,
      WaitForOrb,
      Complete
    }

    private State _state = State.Start;
    private UserData.DebriefingData _debriefing;

    private CompleteMissionTask()
    {
    }

    public static void start()
    {
      if (!GameCore.Session.TaskManager.hasTaskOfType<CompleteMissionTask>())
        GameCore.Session.TaskManager.addTask(new CompleteMissionTask());
    }

    public override bool canHandle()
    {
      if (!base.canHandle()) return false;
      switch (EtherWorldCore.worldState)
      {
        case EtherWorldCore.EtherWorldState.Building:
        case EtherWorldCore.EtherWorldState.Boss:
        case EtherWorldCore.EtherWorldState.MGDebriefing:
          break;
        default:
          return false;
      }
      var tasks = GameCore.Session.TaskManager;
      return !tasks.hasTaskOfType<TransitionTask>() && !tasks.hasTaskOfType<ShowWindowTask>();
    }

    private static LastMissionStatus _outcome(UserData.DebriefingData debriefing)
    {
      if (debriefing.type == UserData.DebriefingData.Type.Passed) return LastMissionStatus.Victory;
      return UserData.CurrentMissionData.BossState == UserData.BossState.NotDefeated
        ? LastMissionStatus.FailedBoss : LastMissionStatus.FailedMeta;
    }

    public override bool handleTask()
    {
      if (base.handleTask()) return true;

      switch (_state)
      {
        case State.Start:
          _debriefing = UserData.GetCurrentDebriefingData();
          UserData.Stats.lastMissionStatus = _outcome(_debriefing);
          if (_debriefing.type != UserData.DebriefingData.Type.Passed)
          {
            _state = State.Complete;
            return false;
          }
          GameCore.Session.TaskManager.addTask(new ShowWindowTask(EoUIRoot.get<LocationSuccessDebriefingWindow>(), true,
            () => SoundManager.Singleton.PlaySoundOneShot(MgSound.LOCATION_DEBRIEFING_SUCCESS_SHOW)));
          _state = State.ShowAbility;
          return false;

        case State.ShowAbility:
          if (_debriefing.ability == null || UserData.CurrentMissionData.OrbIsUsed)
          {
            _state = State.Complete;
            return false;
          }
          PassiveAbilityChangeWindow.showWithoutUnit();
          _state = State.WaitForOrb;
          return false;

        case State.WaitForOrb:
          // The orb window stays, or comes back from the creature table, until the orb is used.
          if (UserData.CurrentMissionData.OrbIsUsed) _state = State.Complete;
          return false;

        default:
          UserData.OnLocationComplete(false);
          return true;
      }
    }

    public override string getDebug()
    {
      return base.getDebug() + ", state: " + _state;
    }
  }
}
