namespace Logic
{
  /// <summary>
  /// A task that spawns an invader after a battle. The battle end tasks wait while one is queued,
  /// and nothing in this code queues one, so it only finishes when handled.
  /// </summary>
  public class TrySpawnInvaderTask : LogicTask
  {
  }

  /// <summary>
  /// A task of a chest collected in battle. The battle end code removes queued ones before it
  /// goes on, and nothing in this code queues one, so it only finishes when handled.
  /// </summary>
  public class ChestCollectedTask : LogicTask
  {
  }
}
