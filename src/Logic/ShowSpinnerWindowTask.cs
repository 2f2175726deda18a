using System.Collections.Generic;

namespace Logic
{
  /// <summary>
  /// The spinner shown while requests run. Each request starts it with itself as the key and stops
  /// it with the same key; one spinner stays up while any request still runs, with its label when
  /// any of them asked for the message.
  /// </summary>
  public class ShowSpinnerWindowTask : ShowWindowTask
  {
    private static readonly Dictionary<object, bool> s_requests = new Dictionary<object, bool>();
    private static ShowSpinnerWindowTask s_task;

    private SpinnerWindow _window { get { return _windowInstance as SpinnerWindow; } }

    private ShowSpinnerWindowTask()
      : base(EoUIRoot.get<SpinnerWindow>())
    {
    }

    public static void startSpinner(object requestObject, bool showMessage)
    {
      s_requests[requestObject] = showMessage;
      if (s_task == null || s_task.isRemoving)
      {
        s_task = new ShowSpinnerWindowTask();
        GameCore.Session.TaskManager.addTask(s_task);
      }
    }

    public static void stopSpinner(object requestObject)
    {
      if (!s_requests.Remove(requestObject) || s_requests.Count > 0 || s_task == null) return;

      var task = s_task;
      s_task = null;
      // A shown spinner removes its task when it has hidden; one not shown yet is dropped.
      if (task._window != null && !task._window.isIdle())
        task._window.hide(UIWindow.WindowMode.Animated);
      else
        task.removeTask();
    }

    public override bool handleTask()
    {
      if (_window != null) _window.showLabel = s_requests.ContainsValue(true);
      return base.handleTask();
    }
  }
}
