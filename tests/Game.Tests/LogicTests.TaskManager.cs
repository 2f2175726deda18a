/*
 * Tests the TaskManager of a fresh LogicSession, which NewSession also installs as GameCore's
 * static session. Tasks added with addTask wait until the next proceedTasks merges them into the
 * running tasks, sorted by order. Each pass calls handleTask on tasks that are neither executing
 * nor held by a dependency, and a task returning true is marked removing and dropped on a later
 * pass. The tests cover ordering, removal timing, dependencies, exceptions and clearing.
 */
using System.Collections.Generic;
using System.Reflection;
using Logic;
using Xunit;

namespace Game.Tests
{
    // The task manager as LogicSession drives it: tasks are queued with addTask and stepped by
    // proceedTasks, once a frame. NewSession makes the session GameCore hands out, for the task
    // tests too.
    public class LogicTaskManagerTests
    {
        internal static TaskManager NewSession()
        {
            var session = new LogicSession(null);
            // GameCore's session is a private static field, set by reflection so code that reaches
            // the session through GameCore sees this one; each test replaces it.
            typeof(GameCore).GetField("_session", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, session);
            return session.TaskManager;
        }

        // A task that stays until told to finish, counting its steps.
        private class WaitingTask : LogicTask
        {
            public readonly List<string> log;
            public readonly string name;
            /// <summary>
            /// What handleTask returns; true lets the manager remove the task.
            /// </summary>
            public bool finish;

            public WaitingTask(List<string> log, string name)
            {
                this.log = log;
                this.name = name;
            }

            public override bool handleTask()
            {
                log.Add(name);
                return finish;
            }
        }

        [Fact]
        public void FirstCommitTask_RunsFromQueuedToFinished()
        {
            var tasks = NewSession();
            int calls = 0;
            // The callback runs only once, as the counts below show.
            var task = new UpdateCallbackTask(() => ++calls);

            tasks.addTask(task);
            Assert.True(tasks.hasTaskOfType<UpdateCallbackTask>());
            // Only queued, not yet executing, so the executing-only search misses it.
            Assert.False(tasks.hasTaskOfType<UpdateCallbackTask>(findExecutingOnly: true));
            Assert.Equal(0, calls);

            tasks.proceedTasks();
            Assert.Equal(1, calls);
            // Finishing marks the task isRemoving in the same pass; the next pass drops it without
            // running the callback again.
            Assert.True(task.isRemoving);

            tasks.proceedTasks();
            Assert.Equal(1, calls);
            Assert.False(tasks.hasTaskOfType<UpdateCallbackTask>());
        }

        [Fact]
        public void Tasks_RunByOrder_UnorderedAfterTheHighest()
        {
            var tasks = NewSession();
            var log = new List<string>();
            // b at order 1 runs before a at order 5.
            tasks.addTask(new WaitingTask(log, "a"), 5);
            tasks.addTask(new WaitingTask(log, "b"), 1);
            tasks.proceedTasks();

            // Added after the first pass, so both join on the second; lower orders run first,
            // giving b, d, a, then c.
            tasks.addTask(new WaitingTask(log, "c"));
            tasks.addTask(new WaitingTask(log, "d"), 3);
            tasks.proceedTasks();

            // c is numbered when it is merged: one past the highest order there, 6.
            Assert.Equal(new[] { "b", "a", "b", "d", "a", "c" }, log);
        }

        [Fact]
        public void RemovedTasks_AreNotHandledAgain()
        {
            var tasks = NewSession();
            var log = new List<string>();
            var second = new WaitingTask(log, "second");
            var executing = new WaitingTask(log, "executing");
            // Order 0 runs first and removes second, so second, at order 1, is skipped in that
            // same pass.
            tasks.addTask(new UpdateCallbackTask(() => second.removeTask()), 0);
            tasks.addTask(second, 1);
            tasks.addTask(executing, 2);
            var removedBeforeMerge = new WaitingTask(log, "removedBeforeMerge");
            tasks.addTask(removedBeforeMerge, 3);
            // Removed before any pass merges it, so it is never handled.
            removedBeforeMerge.removeTask();

            tasks.proceedTasks();
            // Removed by the task before it in the same pass: not handled in that pass.
            Assert.Equal(new[] { "executing" }, log);

            // An executing task is passed over without calling handleTask.
            executing.isExecuting = true;
            tasks.proceedTasks();
            // An executing task waits; the removed ones are gone.
            Assert.Equal(new[] { "executing" }, log);

            executing.isExecuting = false;
            executing.finish = true;
            // The first pass handles executing once more and it returns true; the second pass
            // drops it.
            tasks.proceedTasks();
            tasks.proceedTasks();
            Assert.Equal(new[] { "executing", "executing" }, log);
            Assert.False(tasks.hasTaskOfType<WaitingTask>());
        }

        [Fact]
        public void Dependencies_HoldATaskUntilTheyAreRemoved()
        {
            var tasks = NewSession();
            var depLog = new List<string>();
            var dependency = new WaitingTask(depLog, "dependency");
            var log = new List<string>();
            // The dependent task runs first at order 0, logs start and takes on the dependency,
            // which then holds it.
            tasks.addTask(new DependentTask(log, dependency), 0);
            tasks.addTask(dependency, 1);

            tasks.proceedTasks();
            tasks.proceedTasks();
            // The dependency runs on; the task that took it on waits.
            Assert.Equal(new[] { "start" }, log);
            // The dependency was handled in both passes.
            Assert.Equal(2, depLog.Count);

            dependency.finish = true;
            // Returning true marks the dependency removing, but the hold lasts until the
            // dependency is dropped; the dependent runs on the pass after.
            tasks.proceedTasks();
            Assert.Equal(new[] { "start" }, log);
            tasks.proceedTasks();
            Assert.Equal(new[] { "start", "after" }, log);
        }

        private class DependentTask : LogicTask
        {
            private readonly List<string> _log;
            private readonly LogicTask _dependency;

            public DependentTask(List<string> log, LogicTask dependency)
            {
                _log = log;
                _dependency = dependency;
            }

            public override bool handleTask()
            {
                // An empty log means the first call: take on the dependency and stay; any later
                // call finishes.
                if (_log.Count == 0)
                {
                    _log.Add("start");
                    // dependencies is LogicTask's own list; while it holds a task that is not yet
                    // removed, this task is not handled.
                    dependencies.Add(_dependency);
                    return false;
                }
                _log.Add("after");
                return true;
            }
        }

        private class ThrowingTask : LogicTask
        {
            public int calls;

            public override bool handleTask()
            {
                ++calls;
                // Throws on every call; calls shows the manager called it only once.
                throw new System.InvalidOperationException("Queue empty");
            }
        }

        // A task that throws passes the error on to the frame and is removed, so it does not throw
        // again each frame; the tasks after it run on the next pass.
        [Fact]
        public void ThrowingTask_IsRemoved_AndTheTasksAfterItRunOnTheNextPass()
        {
            var tasks = NewSession();
            var log = new List<string>();
            var throwing = new ThrowingTask();
            tasks.addTask(throwing, 0);
            tasks.addTask(new WaitingTask(log, "after"), 1);

            // The exception leaves proceedTasks, so the task at order 1 is not reached in this
            // pass.
            Assert.Throws<System.InvalidOperationException>(() => tasks.proceedTasks());
            Assert.Empty(log);
            tasks.proceedTasks();

            // Removed after throwing, so the second pass does not call it again.
            Assert.Equal(1, throwing.calls);
            Assert.Equal(new[] { "after" }, log);
            Assert.False(tasks.hasTaskOfType<ThrowingTask>());
        }

        [Fact]
        public void ClearTasks_DropsPendingAtOnceAndMergedOnTheNextPass()
        {
            var tasks = NewSession();
            var log = new List<string>();
            // Merged into the running tasks by the first pass below.
            tasks.addTask(new WaitingTask(log, "merged"));
            tasks.proceedTasks();
            tasks.addTask(new WaitingTask(log, "pending"));

            // The pending task is dropped at once, but the merged one is still found until the
            // next pass.
            tasks.clearTasks();
            Assert.True(tasks.hasTaskOfType<WaitingTask>(findExecutingOnly: false));
            tasks.proceedTasks();

            // The merged task was handled only on the first pass; the pass after clearTasks
            // dropped it unhandled, and the pending one never ran.
            Assert.Equal(new[] { "merged" }, log);
            Assert.False(tasks.hasTaskOfType<WaitingTask>());
        }
    }
}
