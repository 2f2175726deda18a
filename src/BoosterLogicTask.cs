/*
 * Refuses to run while the base check fails or a ShowWindowTask executes; handleTask returns
 * false, so TaskManager keeps it queued.
 */
using Logic;

public class BoosterLogicTask : Logic.LogicTask
{
  public BoosterLogicTask() : base()
  {
  }

  public override bool isExecuting { get; set; }

  public override bool canHandle()
  {
    if (!base.canHandle()) return false;

    if (GameCore.Session.TaskManager.hasTaskOfType<ShowWindowTask>(true)) return false;

    return true;
  }
  public override bool handleTask()
  {
	  return false;
  }
}
