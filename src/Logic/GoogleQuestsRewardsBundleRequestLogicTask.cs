/*
 * Fetches the Google quests rewards bundle on the client and prepares it for display, and defines
 * the purchase task that claims one reward from it. The bundle task is a state machine stepped by
 * repeated handleTask calls: it starts a spinner, attaches a cached or new remote-data request as
 * a dependency, validates what arrives, loads the reward images into the cache, then invokes the
 * completion callback. isExecuting is true only while it waits for the image loader's callback.
 * The accept task takes a bundle task and checks that its completed quest matches the reward being
 * claimed.
 */
using EtherGUI;
using Ether.Events;
using Common.Logger;

using SharedTypes;
using System.Collections.Generic;
using System;
using Veltelix.Common;
using System.Linq;

namespace Logic
{
    public class GoogleQuestsRewardsBundleRequestLogicTask : LogicTask
    {
        public static int TASK_TIMEOUT = 10;
        public static int HACK_incrCounterBy = 0;

        private static readonly Logger _log = Logger.get(typeof (GoogleQuestsRewardsBundleRequestLogicTask), false);

        /// <summary>
        /// The normal order is Start, RequestBundle, Check, LoadImages, Completed, Abort; a failed
        /// validation jumps to Invalid.
        /// </summary>
        public enum State
        {
            Start,
            RequestBundle,
            LoadImages,
            Completed,
            Check,
            Abort,
            Invalid
        }
        public State state { get; protected set; }
        public GoogleRewards    rewardBundle { get; protected set; }
        /// <summary>
        /// Passed unchanged to onCompleted, and compared with reward.questId by
        /// GoogleRewardAcceptLogicTask.
        /// </summary>
        public string completedQuest { get; set; }

        protected Action<GoogleQuestsRewardsBundleRequestLogicTask, string> onCompleted;
        private LongOperationEventData _spinnerEvent;

        RequestRemoteDataTask task;
        
        public GoogleQuestsRewardsBundleRequestLogicTask(Action<GoogleQuestsRewardsBundleRequestLogicTask, string> onCompleted = null)
        {
            this.onCompleted = onCompleted;
            state = State.Start;
        }

        

        public override bool isExecuting { get; set; }

        public override bool hasTimeout
        {
            get { return true; }
        }

        public override int timeout
        {
            // Reads the static TASK_TIMEOUT on each access, so changing that field affects every
            // instance.
            get { return TASK_TIMEOUT; }
        }

        private void _setTaskAsInvalid()
        {
            state = State.Invalid;
            isExecuting = false;
        }

        /// <summary>
        /// Checks in order that the data exists, that it carries a rewards bundle and that no
        /// reward entry is null; only then is the bundle stored and the state moved to LoadImages.
        /// After a timeout it returns without changing state and leaves cleanup to removeTask.
        /// </summary>
        private void _onRewardBundleReceived(RemoteData bundle)
        {
            if (timedOut)
            {
                _log.Error("[GoogleQuests] Rewards receive timeout");
                return;
            }
            if (bundle == null)
            {
                _log.Error("[GoogleQuests] Remote data received is null");
                _setTaskAsInvalid();
                return;
            }
            if (bundle.googleRewards == null)
            {
                _log.Error("[GoogleQuests] Gquests data received is null");
                _setTaskAsInvalid();
                return;
            }
            List<GoogleQuestReward> rewards = bundle.googleRewards.QuestsRewards;

            // One null entry rejects the whole bundle: three rewards with one null give a count of
            // 1, and the task goes Invalid.
            if (rewards.Count(o => o == null) > 0)
            {
                _log.Error("[GoogleQuests] Rewards received has invalid reward");
                _setTaskAsInvalid();
                return;
            }
            
            rewardBundle = bundle.googleRewards;
            state = State.LoadImages;
            isExecuting = false;
        }

        /// <summary>
        /// Moves to Completed whatever success reports, so images that fail to load do not hold
        /// back the callback; a timed-out task keeps its state.
        /// </summary>
        private void _onImagesLoaded(bool success)
        {
            if (timedOut)
            {
                return;
            }
            state = State.Completed;
            isExecuting = false;
        }

        private void _startSpinner()
        {
            LogicTasksWrap.queueSpinnerWindowTask(this);
        }

        private void _stopSpinner()
        {
            LogicTasksWrap.stopSpinnerWindowTask(this);
        }

        public override bool canHandle()
        {
            return base.canHandle();
        }

        /// <summary>
        /// Returns true only from Abort, Invalid or a state not listed; every other branch returns
        /// false after moving on or waiting.
        /// </summary>
        public override bool handleTask()
        {
            switch (state)
            {
                case State.Start:
                    _startSpinner();
                    state = State.RequestBundle;
                    return false;
                case State.RequestBundle:
                    task = RequestRemoteDataTask.getCachedRequestOrCreate();
                    // The request is registered as a dependency before the switch to Check, which
                    // is where its remoteData is read.
                    dependencies.Add(task);
                    state = State.Check;
                    return false;
                case State.Check:
                    _onRewardBundleReceived(task.remoteData);
                    return false;
                case State.LoadImages:
                    string languageKey = TextStorage.Language.GetLanguageKey();
                    List<string> images = new List<string>();
                    images.AddRange(rewardBundle.QuestsRewards.Select(x => x.imageLinkId));
                    // Duplicate image ids are dropped, so rewards with ids a, a and b request only
                    // a and b.
                    images = images.Distinct().ToList();
                    isExecuting = true; // suspend until images load reaction
                    ImagesCache.Instance.LoadImagesToCache(images, _onImagesLoaded);
                    return false;
                case State.Completed:
                    if (onCompleted != null)
                    {
                        onCompleted(this, completedQuest);
                    }
                    else
                    {
                        UnityEngine.Debug.Log("[GoogleQuests] onCompleted null");
                    }
                    // Moving to Abort makes the next handleTask return true, so the callback runs
                    // only once.
                    state = State.Abort;
                    isExecuting = false;
                    return false;
                case State.Abort:
                case State.Invalid:
                    isExecuting = false;
                    return true;
                default:
                    isExecuting = false;
                    return true;
            }
        }

        /// <summary>
        /// Always stops the spinner queued in State.Start; on timeout it also marks the task
        /// Invalid and shows the slow connection message.
        /// </summary>
        public override void removeTask()
        {
            base.removeTask();
            _stopSpinner();
            if (timedOut)
            {
                state = State.Invalid;
                LogicTasksWrap.showSlowConnectionMsg();
            }
        }
    }

    public class GoogleRewardAcceptLogicTask : PurchaseLogicBaseTask
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(GoogleRewardAcceptLogicTask), false);
        public SharedTypes.GoogleQuestReward reward { get; private set; }
        public GoogleQuestsRewardsBundleRequestLogicTask bundleRequestLogicTask { get; private set; }

        /// <summary>
        /// The base call reads reward.goodsIdReward, so a null reward throws before this body runs.
        /// If the bundle task's completedQuest differs from reward.questId, this task starts in
        /// Failure.
        /// </summary>
        public GoogleRewardAcceptLogicTask(SharedTypes.GoogleQuestReward reward, GoogleQuestsRewardsBundleRequestLogicTask bundleRequestLogicTask)
            :base(reward.goodsIdReward, 1)
        {
            this.reward = reward;
            this.bundleRequestLogicTask = bundleRequestLogicTask;

            if (bundleRequestLogicTask.completedQuest != reward.questId)
            {
                state = State.Failure;
                return;
            }
        }

        protected override void Preprocess()
        {
        }

        protected override PurchaseSource purchaseSource { get { return PurchaseSource.GOOGLE_QUEST_REWARD; } }

        /// <summary>
        /// Only OSRequestFailure queues errorMessage for display; every other end state does
        /// nothing here.
        /// </summary>
        protected override void onTaskCompleted()
        {
            if (state == State.OSRequestFailure)
            {
                LogicTasksWrap.queueInfoMessageTask(errorMessage);
                return;
            }
        }
    }
}
