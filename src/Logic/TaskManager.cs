/*
 * Keeps an ordered list of LogicTasks and runs them once per call to proceedTasks. New tasks wait
 * in a staging list until the next pass, where they receive an order and are merged. Removal is
 * deferred: a task asks to be removed through a callback into _tasksToRemove, and that list is
 * applied at the start of the following pass, so a pass never changes _tasks while iterating it.
 * AdventureTask narrows canHandle to normal adventure or lobby scenes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;



namespace Logic
{
  public class TaskManager
  {
    /// <summary>
    /// Active tasks; after each merge, every entry has an order value, which the sort and the next
    /// order calculation rely on.
    /// </summary>
    private List<LogicTask> _tasks = new List<LogicTask>();
    private List<LogicTask> _newTasks = new List<LogicTask>();

    private object _taskLock = new object();

    List<LogicTask> _tasksToRemove = new List<LogicTask>();
    object _removeTaskLock = new object();

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(TaskManager));

    /// <summary>
    /// Clears all three lists at once, without locks and without marking tasks as removing.
    /// </summary>
    internal void clearTasksInternal()
    {
      _tasks.Clear();
      _newTasks.Clear();
      _tasksToRemove.Clear();
    }

    /// <summary>
    /// Pending tasks are dropped at once, but active ones are only queued for removal and stay in
    /// _tasks until the next proceedTasks.
    /// </summary>
    public void clearTasks()
    {
      _newTasks.Clear();
      foreach(var task in _tasks)
      {
        _taskRemoving(task);
      }
    }

    void _proceedRemovingTasks()
    {
      lock (_removeTaskLock)
      {
        foreach (var task in _tasksToRemove) _tasks.Remove(task);
        _tasksToRemove.Clear();
      }
    }

    public void proceedTasks()
	  {
      _proceedRemovingTasks();

      lock (_taskLock)
      {

        foreach (var task in _newTasks)
        {
          // Tasks marked as removing before their first pass are discarded without being merged.
          if (task.isRemoving) continue;
          if (!task.order.HasValue)
          {
            // A task added without an order goes after the current maximum: orders 0 and 3 give 4,
            // and an empty list gives -1 + 1 = 0.
            task.order = _tasks.Select(t => t.order.Value).DefaultIfEmpty(-1).Max() + 1;
          }
          _tasks.Add(task);
        }
        _newTasks.Clear();
        // List.Sort is not stable, so tasks with equal order may run in any relative order.
        _tasks.Sort((t1, t2) => t1.order.Value.CompareTo(t2.order.Value));
        foreach (var task in _tasks)
        {
          // Timed-out tasks are removed without being handled.
          if (task.timedOut)
          {
            task.removeTask();
            continue;
          }
          if (task.canHandle())
          {
            var remove = false;

            try
            {
              // The timeout clock starts on the first pass where canHandle is true, not when the
              // task was added.
              if (task.hasTimeout && task.startTime == LogicTask.START_TIME_DEFAULT)
              {
                task.startTime = Time.realtimeSinceStartup;
              }
              remove = task.handleTask();
            }
            catch (Exception ex)
            {
              remove = true;
              _log.ErrorA("Error executing task.", ex);
              // The task that threw is removed before the rethrow. Rethrowing ends this pass;
              // tasks after this one are not handled until the next call.
              task.removeTask();
              throw ex;
            }

            // Removed tasks stay in _tasks for the rest of this pass; _tasks only shrinks in
            // _proceedRemovingTasks or clearTasksInternal.
            if (remove)
            {
              task.removeTask();
            }
          }
        }
      }
    }

    /// <summary>
    /// Only looks at merged tasks; pending ones in _newTasks are never executing.
    /// </summary>
    public bool hasExecutingTask(uint flags)
    {
      foreach (var task in _tasks)
      {
        if (task.isExecuting && task.hasFlags(flags)) return true;
      }
      return false;
    }

    public bool hasExecutingTask<T>(uint flags) where T : class
    {
      foreach (var task in _tasks)
      {
        if (task.isExecuting && task.hasFlags(flags) && task as T != null) return true;
      }
      return false;
    }

    /// <summary>
    /// Looks for a task of type T that is not also of type ignored. Here findExecutingOnly only
    /// limits the search to _tasks and does not check isExecuting.
    /// </summary>
    public bool hasTaskOfType<T,ignored>(bool findExecutingOnly = false) where T : class where ignored : class
    {
      var ret = null != _tasks.Find(task => task as T != null && !(task as ignored != null));
      if(!findExecutingOnly)
      {
        ret |= null != _newTasks.Find(task => task as T != null && !(task as ignored != null));
      }
      return ret;
    }

    public bool hasTaskOfType<T>(bool findExecutingOnly = false) where T : class
    {
      bool ret = false;
      bool executing = false;
      foreach (var task in _tasks)
      {
        ret |= task as T != null;
        executing |= task as T != null && task.isExecuting;
      }
      foreach (var task in _newTasks)
      {
        ret |= task as T != null;
      }

      // With findExecutingOnly, the result needs an executing T in _tasks; pending matches count
      // only when it is false.
      return ret && (!findExecutingOnly ? true : executing);
    }


    void _taskRemoving (LogicTask task)
    {
      lock (_removeTaskLock)
      {
        _tasksToRemove.Add(task);
      }
    }
    internal void addTask(LogicTask task, int? order = null)
    {
      if (task == null)
      {
        _log.ErrorA("Task is null");
        return;
      }
      // A null order is filled in when the task is merged during proceedTasks.
      task.order = order;
      lock (_taskLock)
      {
        task.setRemovingCallback(_taskRemoving);
        _newTasks.Add(task);
      }
    }

    /// <summary>
    /// Matching active tasks are marked through removeTask and leave on a later pass; matching
    /// pending tasks are dropped immediately.
    /// </summary>
    internal void removeTasks(Predicate<LogicTask> func)
    {
      lock (_taskLock)
      {
        var found = _tasks.FindAll(func);
        if (found != null)
        {
          foreach (var t in found)
          {
            t.removeTask();
          }
        }
        _newTasks.RemoveAll(func);
      }
    }

    /// <summary>
    /// Reads all three lists without taking either lock.
    /// </summary>
    public string getDebug()
    {
      StringBuilder sb = new StringBuilder();

      Action<LogicTask> taskInfo = (LogicTask t) =>
      {
        sb.Append("\t").AppendFormat("type: {0}, isExecuting: {1}, isRemoving: {2}, {3}",
          t.GetType(), t.isExecuting, t.isRemoving, t.getDebug()).AppendLine();
      };

      sb.AppendLine("_newTasks");
      foreach (var task in _newTasks) taskInfo(task);
      sb.AppendLine().AppendLine("_tasks");
      foreach (var task in _tasks) taskInfo(task);
      sb.AppendLine().AppendLine("_tasksToRemove");
      foreach (var task in _tasksToRemove) taskInfo(task);

      return sb.ToString();
    }
  }

  public abstract class AdventureTask : LogicTask
  {
    protected AdventureTask()
      : base()
    {
    }

    /// <summary>
    /// Also requires the session to be in Adventure or Lobby mode with the scene state Normal.
    /// </summary>
    public override bool canHandle()
    {
      if (!base.canHandle()) return false;
      var session = GameCore.Session;
      var State = session.sceneState;
      var Mode = session.sceneMode;
      if (Mode != SceneMode.Adventure && Mode != SceneMode.Lobby) return false;

      return State == SceneState.Normal;
    }
  }
}
