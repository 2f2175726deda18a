using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Logic
{
  /// <summary>
  /// A unit of work run by the TaskManager. The manager queues it with addTask, merges it at its
  /// order on the next proceedTasks, calls handleTask on each pass where canHandle allows it, and
  /// drops it once handleTask returns true, it times out or removeTask is called.
  /// </summary>
  public abstract class LogicTask
  {
    /// <summary>
    /// Flag of tasks that run before the others; asked for with TaskManager.hasExecutingTask.
    /// </summary>
    public const uint HIGH_PRIORITY = 1u << 0;

    /// <summary>
    /// startTime until the manager first handles a task that has a timeout.
    /// </summary>
    public const float START_TIME_DEFAULT = -1f;

    private Action<LogicTask> _removingCallback;

    /// <summary>
    /// Tasks this one waits for: it is not handled until each of them has been removed from the
    /// task manager.
    /// </summary>
    protected readonly List<LogicTask> dependencies = new List<LogicTask>();

    protected LogicTask()
    {
      startTime = START_TIME_DEFAULT;
    }

    /// <summary>
    /// Place among the manager's tasks, lowest first; null until the manager numbers it.
    /// </summary>
    public int? order { get; set; }

    public uint flags { get; set; }

    /// <summary>
    /// True while the task waits for something outside the manager (a window, a server answer);
    /// the manager does not handle it again until it is cleared.
    /// </summary>
    public virtual bool isExecuting { get; set; }

    public bool isRemoving { get; private set; }

    public virtual bool hasTimeout { get { return false; } }

    /// <summary>
    /// Seconds the task may take from its first handling, when hasTimeout is set.
    /// </summary>
    public virtual int timeout { get { return 0; } }

    /// <summary>
    /// Time.realtimeSinceStartup when the manager first handled the task.
    /// </summary>
    public float startTime { get; set; }

    public bool timedOut
    {
      get
      {
        return hasTimeout && startTime != START_TIME_DEFAULT &&
          Time.realtimeSinceStartup - startTime >= timeout;
      }
    }

    public bool hasFlags(uint flags)
    {
      return (this.flags & flags) == flags;
    }

    internal void setRemovingCallback(Action<LogicTask> callback)
    {
      _removingCallback = callback;
    }

    /// <summary>
    /// A task is handled while it is not removed, not executing and all its dependencies are done.
    /// </summary>
    public virtual bool canHandle()
    {
      if (isRemoving || isExecuting) return false;
      return dependencies.All(d => d.isRemoving);
    }

    /// <summary>
    /// One step of the task; true when it is finished and can be removed. The base step is
    /// finished once the task has been removed or has timed out, so overrides stop there.
    /// </summary>
    public virtual bool handleTask()
    {
      return isRemoving || timedOut;
    }

    /// <summary>
    /// Marks the task removed and hands it to its manager, which drops it on its next pass. A task
    /// removed before it is added never enters the manager.
    /// </summary>
    public virtual void removeTask()
    {
      isRemoving = true;
      if (_removingCallback != null) _removingCallback(this);
    }

    public virtual string getDebug()
    {
      return string.Format("order: {0}, flags: {1}, dependencies: {2}", order, flags, dependencies.Count);
    }
  }
}
