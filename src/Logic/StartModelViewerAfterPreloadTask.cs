namespace Logic
{
  /// <summary>
  /// Opens the model viewer once the arena scene it shows the creatures on is preloaded.
  /// </summary>
  public class StartModelViewerAfterPreloadTask : AdventureTask
  {
    public override bool handleTask()
    {
      if (base.handleTask()) return true;

      LoadSceneTask.ManageBattleSceneObjects(LoadSceneTask.BATTLE_SCENE_ACTION.BSC_ACTIVATE);
      EoUIRoot.get<ModelViewerWindow>().initAnimationViewer();
      return true;
    }
  }
}
