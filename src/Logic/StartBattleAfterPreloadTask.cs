namespace Logic
{
  /// <summary>
  /// Starts the battle entered from the world once its arena scene is preloaded: shows the arena's
  /// objects and creates the ArenaMain that runs the battle on them.
  /// </summary>
  public class StartBattleAfterPreloadTask : AdventureTask
  {
    private readonly string _arenaName;

    public StartBattleAfterPreloadTask(string arenaName)
    {
      _arenaName = arenaName;
    }

    public override bool handleTask()
    {
      if (base.handleTask()) return true;

      LoadSceneTask.ManageBattleSceneObjects(LoadSceneTask.BATTLE_SCENE_ACTION.BSC_ACTIVATE);
      Battle.CreateArenaMain(_arenaName);
      return true;
    }

    public override string getDebug()
    {
      return base.getDebug() + ", arena: " + _arenaName;
    }
  }
}
