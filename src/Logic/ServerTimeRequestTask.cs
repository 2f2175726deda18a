/*
 * Requests the server time and records the local uptime, rounded to seconds, when the reply
 * arrives. currentTime can then extrapolate the server clock by the local seconds elapsed since
 * the reply, and getTimerString turns the time left before a deadline into text. A static cache
 * shares one task. The cache rules match the inactivity request: a pending task still queued is
 * kept, a failed one or one no longer in the manager is replaced, and forcing drops a successful
 * one too.
 */
using UnityEngine;
using static SharedConsts;
using Common.Logger;
using Veltelix.Common;

namespace Logic
{
    public class ServerTimeRequestTask : LogicTask
    {
        public enum State
        {
            Request,
            Success,
            Failure
        }

        protected static ServerTimeRequestTask s_requestTask;
        private static readonly Logger _log = Logger.get(typeof(ServerTimeRequestTask));

        private ServerTimeRequestTask()
        {
        }

        public State state { get; private set; }
        public override bool isExecuting { get; set; }

        /// <summary>
        /// Reads false again after a forced request replaces the cached task, until the new reply
        /// succeeds.
        /// </summary>
        public static bool timeReceived
        {
            get
            {
                return s_requestTask != null && s_requestTask.state == State.Success;
            }
        }

        public int serverTime { get; private set; }
        public int localTimeSinceStartup { get; private set; }

        /// <summary>
        /// Example: if serverTime is 1000 and was received at local second 50, then at local second
        /// 80 this returns 1030. Before any reply, both fields are 0 and this gives the rounded
        /// local uptime.
        /// </summary>
        public int currentTime
        {
            get
            {
                return serverTime + (Mathf.RoundToInt(Time.realtimeSinceStartup) - localTimeSinceStartup);
            }
        }

        /// <summary>
        /// Example: 3725 seconds left gives hours 1, minutes 2, seconds 5, so the text is
        /// "01:02:05". With 200000 seconds left, hours is 55 and days is 2, so days_hours_left is
        /// used with 2 and 7. 604800 seconds (7 days) or more uses weeks_left.
        /// </summary>
        public string getTimerString(int timeLimit)
        {
            int totalSeconds = timeLimit-currentTime;

            if (totalSeconds <= 0)
                return "00:00:00";

            int hours = totalSeconds/3600;

            int days = hours/24;
            int weeks = days/7;

            int minutes = (totalSeconds - hours*3600)/60;
            int seconds = totalSeconds - hours*3600 - minutes*60;
		    
            if (weeks > 0)
                return TextStorage.ParseAndFormat("weeks_left", weeks);
            else if (days > 0)
                return TextStorage.ParseAndFormat("days_hours_left", days, hours - 24*days);
            else
                return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
        }

        private void _onServerTimeReceived(int serverTime, ServerResponseCodes code)
        {
            switch (code)
            {
                case ServerResponseCodes.OK:
                    this.serverTime = serverTime;
                    // Taken at reception, so currentTime counts elapsed time from the reply
                    // onward.
                    localTimeSinceStartup = Mathf.RoundToInt(Time.realtimeSinceStartup);
                    state = State.Success;
                    break;
                default:
                    state = State.Failure;
                    break;
            }
            isExecuting = false;
        }

        public sealed override bool handleTask()
        {
            while (true)
            {
                if (_handleTaskInternal())
                {
                    return true;
                }
                if (!canHandle())
                {
                    return false;
                }
            }
        }

        private bool _handleTaskInternal()
        {
            switch (state)
            {
                case State.Request:
                    // Set before the call, so that a synchronous callback's reset is not
                    // overwritten.
                    isExecuting = true;
                    OffersProcessor.Instance.RequestTime(_onServerTimeReceived);
                    break;
                default:
                    isExecuting = false;
                    return true;
                case State.Success:
                case State.Failure:
                    isExecuting = false;
                    return true;
            }
            // False keeps the task unfinished until the callback sets Success or Failure.
            return false;
        }

        public static ServerTimeRequestTask forceRequestAndCache()
        {
            if ((s_requestTask != null) && (s_requestTask.state != State.Success) && (s_requestTask.state != State.Failure) && GameCore.Session.TaskManager.hasTaskOfType<ServerTimeRequestTask>())
            {
                return s_requestTask;
            }
            s_requestTask = null;
            return ServerTimeRequestTask.getCachedRequestOrCreate();
        }

        public static ServerTimeRequestTask getCachedRequestOrCreate()
        {
            if ((s_requestTask == null) || (s_requestTask.state == State.Failure) || ((s_requestTask.state != State.Success) && !GameCore.Session.TaskManager.hasTaskOfType<ServerTimeRequestTask>()))
            {
                s_requestTask = new ServerTimeRequestTask();
                GameCore.Session.TaskManager.addTask(s_requestTask);
            }
            return s_requestTask;
        }
    }


}
