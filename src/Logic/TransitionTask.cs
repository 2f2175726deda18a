using System;

namespace Logic
{
  /// <summary>
  /// Changes the scene behind the transition screen: it shows the transition window, waits until
  /// it covers the screen, then runs the change. Whoever is done with the new scene hides the
  /// window.
  /// </summary>
  public class TransitionTask : LogicTask
  {
    private readonly Action _action;
    private bool _shown;

    public TransitionTask(Action action)
    {
      _action = action;
    }

    public static void addTransitionTask(Action action)
    {
      GameCore.Session.TaskManager.addTask(new TransitionTask(action));
    }

    public override bool handleTask()
    {
      if (base.handleTask()) return true;

      var window = EoUIRoot.get<TransitionEffectWindow>();
      if (!_shown)
      {
        _shown = true;
        window.show(UIWindow.WindowMode.Animated);
      }
      if (!window.isActive()) return false;

      if (_action != null) _action();
      return true;
    }
  }
}
