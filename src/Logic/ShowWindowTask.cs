using System;

namespace Logic
{
  /// <summary>
  /// Shows a window and lives as long as it is open: the window removes the task when it has
  /// hidden, and removing the task hides the window. It waits while its window is busy, and,
  /// unless made to ignore it, until the scene is in the Normal state.
  /// </summary>
  public class ShowWindowTask : LogicTask
  {
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ShowWindowTask));

    protected UIWindow _windowInstance;

    private bool _ignoreSceneState;

    private Action _onShow;

    /// <summary>
    /// onShow runs just before the window shows, to fill it.
    /// </summary>
    public ShowWindowTask(UIWindow window, bool ignoreSceneState = false, Action onShow = null)
    {
      _windowInstance = window;
      _ignoreSceneState = ignoreSceneState;
      _onShow = onShow;
    }

    public override bool canHandle()
    {
      if (!base.canHandle()) return false;
      if (!_ignoreSceneState && GameCore.Session.sceneState != SceneState.Normal) return false;
      return _windowInstance == null || _windowInstance.isIdle();
    }

    public override bool handleTask()
    {
      if (_windowInstance == null)
      {
        _log.Error("_windowInstance is null, removing the task...");
        return true;
      }

      if (_onShow != null) _onShow();
      _windowInstance.show(UIWindow.WindowMode.Animated, this);
      isExecuting = true;
      return false;
    }

    /// <summary>
    /// Removing the task while its window is open for it closes the window (a window that has hidden
    /// already ignores the hide).
    /// </summary>
    public override void removeTask()
    {
      base.removeTask();
      if (isExecuting && _windowInstance != null) _windowInstance.hide(UIWindow.WindowMode.Animated);
    }

    public override string getDebug()
    {
      return base.getDebug() + ", window: " + (_windowInstance != null ? _windowInstance.GetType().Name : "null");
    }
  }
}
