/*
 * Fetches the number of successful invites from the social service and caches it in one static
 * task shared by callers. The constructor is private, so tasks come only from
 * getCachedRequestOrCreate, which reuses the cached task unless it is missing, failed, pending but
 * no longer queued, or succeeded over CACHE_TIMEOUT seconds ago, and from forceRequestAndCache,
 * which replaces it unless a request is still in flight. handleTask sends the request once, the
 * reply callback sets state and count, and the next handleTask returns true.
 */
using UnityEngine;

namespace Logic {
    public class SocialRequestSuccessfulInvitesTask : Logic.LogicTask {
        public enum State {
            RequestCount,
            Success,
            Failure
        }

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(Logic.SocialRequestSuccessfulInvitesTask));

        protected static SocialRequestSuccessfulInvitesTask s_requestTask;


        private static readonly double CACHE_TIMEOUT = 300; // 5 minutes

        public State state { get; private set; }

        public override bool isExecuting { get; set; }

        public int successfulInvitesCount { get; private set; }

        protected float receivedTimeStamp { get; private set; }

        private SocialRequestSuccessfulInvitesTask() {

        }

        /// <summary>
        /// Only OK stores the count and its timestamp; any other code moves to Failure and leaves
        /// the previous count.
        /// </summary>
        void _onUserInvitesReceived(int count, SharedConsts.ServerResponseCodes code) {
            switch (code) {
                case SharedConsts.ServerResponseCodes.OK:
                    successfulInvitesCount = count;
                    receivedTimeStamp = Time.realtimeSinceStartup;
                    state = State.Success;
                    break;
                default:
                    state = State.Failure;
                    break;
            }
            
            isExecuting = false;
        }

        /// <summary>
        /// RequestCount issues the request and returns false with isExecuting set while the reply
        /// is pending.
        /// </summary>
        public override bool handleTask() {
            switch(state) {
                case State.RequestCount:
                    SocialServiceProxy.remoteInstance.getUserInvites(_onUserInvitesReceived);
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

        public static SocialRequestSuccessfulInvitesTask forceRequestAndCache() {
            // Reuses the task only while it is still pending and a task of this type is in the
            // task manager; otherwise the cache is cleared, so the call below always creates a new
            // request.
            if ( s_requestTask != null 
              && s_requestTask.state != State.Success
              && s_requestTask.state != State.Failure
              && GameCore.Session.TaskManager.hasTaskOfType<Logic.SocialRequestSuccessfulInvitesTask>(false)) {
                return s_requestTask;
            }

            s_requestTask = null;

            return getCachedRequestOrCreate();
        }

        public static SocialRequestSuccessfulInvitesTask getCachedRequestOrCreate() {
            if ( s_requestTask == null
              || s_requestTask.state == State.Failure
              || (!GameCore.Session.TaskManager.hasTaskOfType<Logic.SocialRequestSuccessfulInvitesTask>(false)
                  && s_requestTask.state != State.Success)
              || (  s_requestTask.state == State.Success
                 && s_requestTask.receivedTimeStamp + CACHE_TIMEOUT < Time.realtimeSinceStartup)) {
                s_requestTask = new SocialRequestSuccessfulInvitesTask();
                TaskManager tm = GameCore.Session.TaskManager;
                tm.addTask(s_requestTask);
            }
            return s_requestTask;
        }
    }


}
