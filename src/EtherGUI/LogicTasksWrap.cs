/*
 * Builds UI tasks and hands them to the current game session's task manager, which runs them. The
 * tasks cover info and dialog messages, boss quest windows and unit windows. Each queue method
 * first asserts that a session exists. It then configures a task through setters or a
 * ShowUnitWindowTask factory, adds it, and returns it so the caller can keep a reference. Story
 * dialogs and spinners bypass the session's task manager and go through static calls on their own
 * task classes. The session is read from GameCore on every call and is never cached.
 */
using EtherGUI;
using Veltelix.Common;
using Logic;
using System;

namespace EtherGUI
{
    public static class LogicTasksWrap
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(LogicTasksWrap));

        /// <summary>
        /// This is a property rather than a stored field, so each call sees whatever session
        /// GameCore holds at that moment.
        /// </summary>
        private static LogicSession _session
        {
            get { return GameCore.Session; }
        }

        /// <summary>
        /// Queues an info message with a localized header and body and an empty button caption.
        /// </summary>
        public static void showSlowConnectionMsg()
        {
            string errorHeaderText = TextStorage.GetText("MsgSlowCollectionTitle");

            queueInfoMessageTask(TextStorage.GetText("MsgCannotLoadData"), string.Empty, errorHeaderText);
        }

        public static InfoMessageTask queueInfoMessageTask(string text, string buttonText = "", string headerText = "", Action clickHandler = null)
        {
            _log.Assert(_session != null, "Game session is null");

            // All setters run before addTask, so the task is fully configured when the manager
            // first receives it. The default empty strings and null handler are passed through to
            // the setters unchanged.
            InfoMessageTask t = new Logic.InfoMessageTask();
            t.setOkText(buttonText);
            t.setSimpleText(text);
            t.setHeaderText(headerText);
            t.setHandler(clickHandler);
            _session.TaskManager.addTask(t);
            return t;
        }

        /// <summary>
        /// This is a two-button dialog. Unlike queueInfoMessageTask, its text parameters default to
        /// null rather than to empty strings.
        /// </summary>
        public static DialogMessageTask queueDialogMessageTask(string text, string buttonOkText = null, string buttonCancelText = null, Action clickOkHandler = null, Action clickCancelHandler = null)
        {
            _log.Assert(_session != null, "Game session is null");

            DialogMessageTask t = new DialogMessageTask();
            t.setSimpleText(text);
            t.setOkHandler(clickOkHandler);
            t.setCancelHandler(clickCancelHandler);
            t.setOkText(buttonOkText);
            t.setCancelText(buttonCancelText);
            _session.TaskManager.addTask(t);
            return t;
        }

        public static void queueStoryDialogMessageTask(
            int id, StoryDialogMessageTask.Type type, float delay = 0, Action onCloseCallback = null)
        {
            _log.Assert(_session != null, "Game session is null");

            // Story dialogs register themselves through StoryDialogMessageTask.addTask rather than
            // this session's task manager, so no task is returned.
            StoryDialogMessageTask.addTask(id, type, delay, onCloseCallback);
        }

        public static ShowQuestWindowTask queueBossQuestWindowTask(
            int bossId, ShowQuestWindowTask.InformationType infoType, float delay = .0f)
        {
            _log.Assert(_session != null, "Game session is null");

            // At most one quest window task is queued at a time. If the manager already holds any
            // ShowQuestWindowTask, nothing is added and null is returned, so callers must handle a
            // null result.
            if (!_session.TaskManager.hasTaskOfType<ShowQuestWindowTask>())
            {
                var task = new ShowQuestWindowTask(bossId, infoType, delay);
                _session.TaskManager.addTask(task);
                return task;
            }
            return null;
        }

        public static ShowUnitWindowTask queueMetagameUnitWindow(UnitInstance unitInstance, 
            bool isAnimated = false, Action<int> onUnitSold = null, bool showAndDeactivate = false, bool canSlide = true)
        {
            _log.Assert(_session != null, "Game session is null!");

            // The four unit window methods differ only in which ShowUnitWindowTask factory builds
            // the task; each adds the task and returns it.
            ShowUnitWindowTask task = ShowUnitWindowTask.getForMetagame(unitInstance, isAnimated, onUnitSold, showAndDeactivate, canSlide);
            _session.TaskManager.addTask(task);

            return task;
        }

        public static ShowUnitWindowTask queueBattleUnitWindow(Veltelix.Battle.Unit unit, ArenaMain arenaMain)
        {
            _log.Assert(_session != null, "Game session is null!");

            ShowUnitWindowTask task = ShowUnitWindowTask.getForBattle(unit, arenaMain);
            _session.TaskManager.addTask(task);

            return task;
        }

        public static ShowUnitWindowTask queueFusionSelectionUnitWindow(UnitInstance unitInstance, 
            bool isAnimated = false, Action<int> onUnitSold = null, bool showAndDeactivate = false)
        {
            _log.Assert(_session != null, "Game session is null!");

            ShowUnitWindowTask task = ShowUnitWindowTask.getForFusionSelection(unitInstance, isAnimated, onUnitSold, showAndDeactivate);
            _session.TaskManager.addTask(task);

            return task;
        }

        public static ShowUnitWindowTask queueFusionUnitWindow(UnitInstance unitInstance, 
            bool isAnimated = false, Action<int> onUnitSold = null, bool showAndDeactivate = false)
        {
            _log.Assert(_session != null, "Game session is null!");

            ShowUnitWindowTask task = ShowUnitWindowTask.getForFusion(unitInstance, isAnimated, onUnitSold, showAndDeactivate);
            _session.TaskManager.addTask(task);

            return task;
        }

        /// <summary>
        /// A spinner is identified by requestObject, and stopSpinnerWindowTask passes that same
        /// object to stopSpinner to end it.
        /// </summary>
        public static void queueSpinnerWindowTask(object requestObject, bool showMessage = false)
        {
            ShowSpinnerWindowTask.startSpinner(requestObject, showMessage);
        }
        public static void stopSpinnerWindowTask(object requestObject, bool showMessage = false)
        {
            ShowSpinnerWindowTask.stopSpinner(requestObject);
        }
    }
}
