/*
 * Runs one shared request for game coefficients through the session task manager. Callers get the
 * task from getCachedRequestOrCreate or forceRequestAndCache. Both keep a single instance in
 * s_requestTask and register any new one with the task manager. handleTask asks
 * GameCoefficientsCache for the data and returns true once finished. The cache callback moves
 * state from Start to Success or Failure, and on success publishes the coefficients to the shared
 * instance and to LocalData.
 */
using UnityEngine;
using System;
using Common.Logger;

namespace Logic
{
    public class GameCoefficientsRequestLogicTask : LogicTask
    {
        private static readonly Logger _log = Logger.get(typeof(GameCoefficientsRequestLogicTask));

        public override bool isExecuting { get; set; }
        
        public enum State
        {
            Start = 0,
            Success,
            Failure
        }
        public State state { get; protected set; }

        #region Constructors
        /// <summary>
        /// The one task the static accessors hand out and reuse. The constructor is private, so
        /// instances come only from those accessors.
        /// </summary>
        protected static GameCoefficientsRequestLogicTask s_requestTask = null;
        private GameCoefficientsRequestLogicTask()
        {
            state = State.Start;
        }
        #endregion

        #region Setters
        #endregion
        #region Getters
        #endregion
        
        private void _setTaskAsInvalid()
        {
            state = State.Failure;
            isExecuting = false;
        }

        private void _onDataReceived(SharedTypes.GameCoefficients data) 
        {
            // A null payload ends the task as Failure, so the next getCachedRequestOrCreate call
            // starts over with a new task.
            if (data == null) 
            {
                _log.Error("GameCoefficients data received is null");
                _setTaskAsInvalid();
                return;
            }

            SharedTypes.GameCoefficients.Instance = data;
            // The end time is now plus the remaining offline time, both in the unit
            // convertDateTimeToUnixTime returns. For example, now 1000 and remaining 300 give
            // 1300.
            SharedTypes.GameCoefficients.Instance.OfflineEndTime = SharedTypes.TimeManager.convertDateTimeToUnixTime(DateTime.UtcNow) + SharedTypes.GameCoefficients.Instance.OfflineTimeRemaining;
            // LocalData is given the same instance just stored as the shared coefficients.
            LocalData.Instance.OfflineGameCoeff = SharedTypes.GameCoefficients.Instance;
            state = State.Success;
            isExecuting = false;
        }
        public override bool handleTask()
        {
            switch(state)
            {
            case State.Start:
                // Each call made while state is still Start issues GetData. Only the callback
                // moves state on, and the call after that returns true.
                GameCoefficientsCache.Instance.GetData(_onDataReceived);
                isExecuting = true;
                break;
            case State.Success:
            case State.Failure:
                isExecuting = false;
                return true;

            default:
                isExecuting = false;
                return true;
            }

            return false;
        }
        
        public static GameCoefficientsRequestLogicTask forceRequestAndCache()
        {
            // A task that is still in flight (not finished and still known to the task manager) is
            // returned instead of a second request. Otherwise the old task is dropped, so the call
            // below creates and registers a new one.
            if(s_requestTask != null &&
                s_requestTask.state != State.Success &&
                s_requestTask.state != State.Failure &&
                GameCore.Session.TaskManager.hasTaskOfType<GameCoefficientsRequestLogicTask>(false))
            {
                return s_requestTask;
            }

            s_requestTask = null;

            return getCachedRequestOrCreate();
        }
        
        public static GameCoefficientsRequestLogicTask getCachedRequestOrCreate()
        {
            // A new task is made when none exists, when the last one failed, or when it is neither
            // registered with the task manager nor successful. A successful task is returned as
            // is, even after it leaves the manager.
            if(s_requestTask == null || //need new 
                s_requestTask.state == State.Failure || //start over
                !(GameCore.Session.TaskManager.hasTaskOfType<GameCoefficientsRequestLogicTask>(false) ||
                 s_requestTask.state == State.Success))
            {
                s_requestTask = new GameCoefficientsRequestLogicTask();
                GameCore.Session.TaskManager.addTask(s_requestTask);
            }
            return s_requestTask;
        }

    }
}
