using System.Linq;
using UnityEngine;
using WorldGridSharedTypes;

namespace Logic
{
  /// <summary>
  /// Moves the world camera onto the pattern that the newest pattern quest laid on the island,
  /// once the quest's windows are closed; it ends when the camera is there, or at once when the
  /// island holds no pattern.
  /// </summary>
  public class ForusCameraOnPatternTask : AdventureTask
  {
    private bool _arrived;

    public override bool canHandle()
    {
      if (!base.canHandle()) return false;
      if (EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.Building) return false;
      return !GameCore.Session.TaskManager.hasTaskOfType<ShowWindowTask>();
    }

    public override bool handleTask()
    {
      if (base.handleTask() || _arrived) return true;

      var patternBlocks = UserData.CurrentPatternInfo;
      if (patternBlocks.Count == 0) return true;

      int patternId = patternBlocks.Max(b => b.PatternId);
      var positions = patternBlocks.Where(b => b.PatternId == patternId)
        .Select(b => WorldGridMono.GridManagerMono.GridPosToWorldPos(new GridItemPos(b.X, b.Y))).ToList();
      Vector3 center = positions.Aggregate(Vector3.zero, (sum, p) => sum + p) / positions.Count;

      isExecuting = true;
      MetagameGui.MainCamera.MoveTo(center, GameParamStorage.mgEffectsParam.questCompletedCameraDuration,
        GameParamStorage.mgEffectsParam.autoBuildMoveEaseCurve, () =>
        {
          _arrived = true;
          isExecuting = false;
        });
      return false;
    }
  }
}
