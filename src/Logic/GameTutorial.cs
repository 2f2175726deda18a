/// <summary>
/// The state of the tutorial around the player's data: whether it is in force (Enabled, set anew
/// when the data is reset or the campaign restarts, until the tutorial is completed), whether it
/// holds the camera, and the arena tutorial, which runs while its mission is played.
/// </summary>
public static class GameTutorial
{
    public enum ArenaState
    {
        NotStarted,
        Started,
        Completed
    }

    /// <summary>
    /// Raised when the tutorial changes, so that players who have not finished an older one start
    /// it again.
    /// </summary>
    private const int TUTORIAL_VERSION = 1;

    public static bool Enabled { get; set; }

    /// <summary>
    /// Set by the tutorial's steps while the player may not move the camera.
    /// </summary>
    public static bool CameraLocked { get; set; }

    public static ArenaState CurrentArenaState { get; private set; }

    /// <summary>
    /// The player is in the very first tutorial, before any mission was played through.
    /// </summary>
    public static bool IsFirstTutorial
    {
        get { return Enabled && !UserData.Stats.FirstTutorialCompleted; }
    }

    public static int GetTutorialVersion()
    {
        return TUTORIAL_VERSION;
    }

    public static void OnLobbyEnter()
    {
        Enabled = !UserData.Stats.TutorialCompleted;
    }

    public static void OnMissionEnter()
    {
        if (UserData.CurrentMission != null &&
            UserData.CurrentMission.Id == GameParamStorage.mgCommonParam.ArenaTutorialMissionId &&
            !UserData.Stats.ArenaTutorialCompleted)
        {
            CurrentArenaState = ArenaState.Started;
            // The world's panels were shown before the mission was entered: they read the state again.
            EoUIRoot.fireUpdateEvent();
        }
    }

    public static void OnMissionExit()
    {
        CameraLocked = false;
        if (CurrentArenaState == ArenaState.Started)
            CurrentArenaState = UserData.Stats.ArenaTutorialCompleted ? ArenaState.Completed : ArenaState.NotStarted;
    }

    public static void OnComplete()
    {
        UserData.Stats.FirstTutorialCompleted = true;
        UserData.Stats.TutorialCompleted = true;
        Enabled = false;
        CameraLocked = false;
    }

    public static void OnRestart()
    {
        CameraLocked = false;
        CurrentArenaState = ArenaState.NotStarted;
    }

    /// <summary>
    /// Mends a tutorial that is stuck behind the player's progress: played missions end the first
    /// tutorial, and the tutorial's last mission ends the tutorial.
    /// </summary>
    public static void TryFix()
    {
        if (UserData.Stats.CompletedMissions.Count != 0)
            UserData.Stats.FirstTutorialCompleted = true;
        if (!UserData.Stats.TutorialCompleted &&
            UserData.Stats.CompletedMissions.Contains(GameParamStorage.mgCommonParam.TutorialCompleteMissionId))
            OnComplete();
    }
}
