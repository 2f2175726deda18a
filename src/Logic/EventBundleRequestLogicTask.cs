/*
 * Logic task state machine that fetches the event bundle, gets the server time and filters events
 * for the current player. It then preloads the images of the remaining events and may show the
 * event window. The static currentTask holds the single live task, and onStartTheTask replaces it
 * only once it is Completed or Invalid. The task manager drives handleTask; each state either
 * advances at once, adds a dependency task for remote data or server time, or waits on an image
 * callback with isExecuting held true. Clicking the events button before completion sets a flag,
 * so the window opens when ShowWindow is reached.
 */
using System;
using System.Collections.Generic;
using EtherGUI;
using Ether.Events;
using static GameCore;
using System.Linq;
using UnityEngine;
using Common.Logger;
using SharedTypes;
using Logic;

namespace Logic {
    public class EventBundleRequestLogicTask : LogicTask {
        #region Static
        private static readonly Logger _log = Logger.@get(typeof(EventBundleRequestLogicTask));
        /// <summary>
        /// Returned by timeout; being public and static, changing it affects every task.
        /// </summary>
        public static int TASK_TIMEOUT = 10;

        public enum State {
            Start,
            RequestEventBundle,
            RequestServerTime,
            CheckServerTime,
            CheckBundle,
            FilterEvents,
            LoadImages,
            ShowWindow,
            Completed,
            Invalid
        }

        public static EventBundleRequestLogicTask currentTask { get; private set; }

        /// <summary>
        /// startedCallback fires only when a new task is created. A call while a task is still
        /// running does nothing, and the callbacks passed to it are dropped.
        /// </summary>
        public static void onStartTheTask(Action startedCallback, Action completedCallback) {
            if (currentTask == null || currentTask.state == State.Completed || currentTask.state == State.Invalid) {
                currentTask = new EventBundleRequestLogicTask();
                currentTask._onCompletedAction = completedCallback;

                Session.TaskManager.addTask(currentTask);

                startedCallback();
            }
        }

        /// <summary>
        /// Completed shows the window at once from stored results. Any other running state except
        /// ShowWindow starts the spinner and sets the flag that ShowWindow reads. With no task, or
        /// with Invalid or ShowWindow, nothing happens.
        /// </summary>
        public static void onEventsButtonClicked() {
            if (currentTask != null) {
                if (currentTask.state == State.Completed) {
                    currentTask._onShowWindow();
                } else if (currentTask.state != State.Invalid && currentTask.state != State.ShowWindow) {
                    currentTask._startSpinner();
                    currentTask._showWindowOnCompleted = true;
                }
            }
        }
        #endregion

        private Ether.Events.LongOperationEventData _spinnerEvent;
        private Action _onCompletedAction;
        private bool _showWindowOnCompleted;
        /// <summary>
        /// Remote data dependency; its remoteData is read in CheckBundle.
        /// </summary>
        private RequestRemoteDataTask task;
        private EventBundleRequestLogicTask() {
            state = State.Start;
        }

        #region Overriden methods
        public override bool isExecuting { get; set; }
        public override bool hasTimeout { get { return true; } }
        public override int timeout { get { return TASK_TIMEOUT; } }
        #endregion

        #region Properties
        public State state { get; private set; }

        public ServerTimeRequestTask serverTimeRequest { get; private set; }

        protected GameEventData eventBundle { get; set; }

        public List<MissionEventData> filteredEvents { get; private set; }

        #endregion

        private void _startSpinner() {
            LogicTasksWrap.queueSpinnerWindowTask(this);
        }

        private void _stopSpinner() {
            LogicTasksWrap.stopSpinnerWindowTask(this);
        }

        /// <summary>
        /// Invalid is handled like Completed on the next pass, so the completion callback still
        /// runs.
        /// </summary>
        private void _setTaskAsInvalid() {
            state = State.Invalid;
            isExecuting = false;
        }

        /// <summary>
        /// Marks the task Invalid on a null bundle, null eventData, null gameEpisodes list, or any
        /// null entry. It then removes, in place, entries whose mission is unknown, whose mission's
        /// episode is not of Event type, or whose platforms are not supported. For example, 5
        /// entries with one mission in a Normal episode leave 4.
        /// </summary>
        private void _onEventBundleReceived(RemoteData bundle) {
            // A timed-out task ignores late results and leaves its state unchanged.
            if (timedOut)
                return;

            if (bundle == null) {
                _log.Error("RemoteData received is null");
                _setTaskAsInvalid();
                return;
            }

            if (bundle.eventData == null) {
                _log.Error("Event data received is null");
                _setTaskAsInvalid();
                return;
            }

            if (bundle.eventData.gameEpisodes == null) {
                _log.Error("GameEventData received has an invalid event list");
                _setTaskAsInvalid();
                return;
            }

            if (bundle.eventData.gameEpisodes.Count(e => e == null) > 0) {
                _log.Error("GameEventData received has invalid offers");
                _setTaskAsInvalid();
                return;
            }

            // filter out events that are not event missions or not supported on the current platform
            bundle.eventData.gameEpisodes.RemoveAll(e => {
                GameEpisode episode;
                // The order matters: Exist is checked before Get, so a missing mission id never
                // reaches GameMission.Get.
                return !GameMission.Exist(e.missionId) || (episode = GameMission.Get(e.missionId).episode).type != GameEpisode.Type.Event
                    || !PlatformChecker.isCurrentPlatformSupported(e.platforms);
            });

            eventBundle = bundle.eventData;

            state = State.RequestServerTime;
            isExecuting = false;
        }

        /// <summary>
        /// success is not inspected, so a failed load still moves on to ShowWindow.
        /// </summary>
        private void _onImagesLoaded(bool success) {
            if (timedOut)
                return;

            state = State.ShowWindow;
            isExecuting = false;
        }

        /// <summary>
        /// Re-applies the filters at click time with a fresh server time estimate and an extra
        /// archived check, gated by BundleLoader.AreAdditionalBundlesCached. The estimate is
        /// serverTime plus rounded seconds since startup minus the startup seconds recorded at
        /// fetch; for example, 1000 + 250 - 200 = 1050. This method is only called in Completed or
        /// ShowWindow, both reached after RequestServerTime, so serverTimeRequest is set.
        /// </summary>
        private void _onShowWindow() {
            var playerEffect = UserData.UnitCollection.GetDeckMaxEffect();
            var serverTime = this.serverTimeRequest.serverTime + Mathf.RoundToInt(Time.realtimeSinceStartup) - this.serverTimeRequest.localTimeSinceStartup;
            var isUnlocked = BundleLoader.AreAdditionalBundlesCached();
            EoUIRoot.get<EventWindow>().eventList = isUnlocked
                ? this.filteredEvents
                    .Where(e => {
                        return !e.archived &&
                            (e.isInfinite || (e.startTime <= serverTime && e.endTime >= serverTime)) &&
                            (e.minLvl <= playerEffect && e.maxLvl >= playerEffect) &&
                            (GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId).inRange(e.minUnlockedMission, e.maxUnlockedMission)) &&
                            (e.repeatable || !UserData.Stats.completedEvents.Contains(e.eventId));
                    })
                    .ToList()
                    .AsReadOnly()
                : new List<MissionEventData>().AsReadOnly();
            // The window receives the raw fetch values rather than the adjusted serverTime
            // computed above.
            EoUIRoot.get<EventWindow>().serverTime = this.serverTimeRequest.serverTime;
            EoUIRoot.get<EventWindow>().localTimeSinceStartup = this.serverTimeRequest.localTimeSinceStartup;
            EoUIRoot.get<EventWindow>().show();
        }

        #region Overriden methods
        /// <summary>
        /// Runs states back to back in one call until a terminal state returns true, or until
        /// canHandle() reports false, in which case it returns false so it is called again later.
        /// </summary>
        public sealed override bool handleTask() {
            while (true) {
                if (this._handleTaskInternal())
                    return true;

                if (!this.canHandle())
                    break;
            }

            return false;
        }

        /// <summary>
        /// Returns true only for Invalid, Completed or an unlisted state; every other state returns
        /// false after updating state or isExecuting.
        /// </summary>
        private bool _handleTaskInternal() {
            switch (state) {
                case State.Start:
                    state = State.RequestEventBundle;
                    return false;

                case State.RequestEventBundle:
                    // Registered as a dependency before moving to CheckBundle, which reads its
                    // remoteData.
                    this.task =  RequestRemoteDataTask.getCachedRequestOrCreate();
                    this.dependencies.Add(this.task);

                    state = State.CheckBundle;
                    return false;

                case State.CheckBundle:
                    // Sets RequestServerTime or Invalid; a timed-out task stays in CheckBundle.
                    this._onEventBundleReceived(this.task.remoteData);
                    return false;

                case State.RequestServerTime:
                    this.serverTimeRequest = ServerTimeRequestTask.getCachedRequestOrCreate();
                    this.dependencies.Add(this.serverTimeRequest);

                    state = State.CheckServerTime;
                    isExecuting = false;
                    return false;

                case State.CheckServerTime:
                    // Any state other than Success marks the task Invalid.
                    if (this.serverTimeRequest.state == ServerTimeRequestTask.State.Success) {
                        state = State.FilterEvents;
                        isExecuting = false;
                    } else {
                        _setTaskAsInvalid();
                    }

                    return false;

                // Keeps an event only when all of these hold: it is infinite or serverTime lies
                // within its start and end times inclusive; the deck max effect lies within minLvl
                // and maxLvl inclusive; the highest unlocked main mission is in the event's
                // mission range; and it is repeatable or not yet completed. For example, startTime
                // 100, endTime 200 and serverTime 200 keep it.
                case State.FilterEvents:
                    var playerEffect = UserData.UnitCollection.GetDeckMaxEffect();
                    var serverTime = this.serverTimeRequest.serverTime + Mathf.RoundToInt(Time.realtimeSinceStartup) - this.serverTimeRequest.localTimeSinceStartup;
                    Debug.Log("Unfiltered: " + this.eventBundle.gameEpisodes.Count);
                    Debug.Log("playerEffect: " + playerEffect);
                    Debug.Log("serverTime: " + serverTime);
                    Debug.Log("AreAdditionalUnitsUnlocked: " + UnitData.AreAdditionalUnitsUnlocked());
                    // When additional units are not unlocked, no event passes.
                    this.filteredEvents = UnitData.AreAdditionalUnitsUnlocked()
                        ? this.eventBundle.gameEpisodes
                            .Where(e => {
                                return (e.isInfinite || (e.startTime <= serverTime && e.endTime >= serverTime)) &&
                                    (e.minLvl <= playerEffect && e.maxLvl >= playerEffect) &&
                                    (GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId).inRange(e.minUnlockedMission, e.maxUnlockedMission)) &&
                                    (e.repeatable || !UserData.Stats.completedEvents.Contains(e.eventId));
                            })
                            .ToList()
                        : new List<MissionEventData>();

                    Debug.LogError("Count: " + this.filteredEvents.Count);

                    // With no events left, image loading and the window are skipped and the task
                    // goes straight to Completed.
                    if (this.filteredEvents.Count > 0) {
                        state = State.LoadImages;
                        isExecuting = false;
                    } else {
                        state = State.Completed;
                        isExecuting = false;
                    }

                    return false;

                case State.LoadImages:
                    var language = Veltelix.Common.LanguageExtensions.GetLanguageKey(Veltelix.Common.TextStorage.Language);
                    var eventImagesNames = new List<string>();
                    eventImagesNames.AddRange(filteredEvents.Select(x => x.imageLinkId));
                    // isExecuting stays true until _onImagesLoaded moves the task to ShowWindow
                    // and clears it.
                    this.isExecuting = true;
                    ImagesCache.Instance.LoadImagesToCache(eventImagesNames, this._onImagesLoaded);
                    return false;

                case State.ShowWindow:
                    // The window opens only if the events button was clicked while the task ran;
                    // otherwise the results wait for a later click in Completed.
                    if (_showWindowOnCompleted) {
                        _onShowWindow();
                    }
                    state = State.Completed;
                    isExecuting = false;
                    return false;

                case State.Invalid:
                case State.Completed:
                    // Runs for both success and failure; Invalid falls through to the same code.
                    if (_onCompletedAction != null) _onCompletedAction();
                    isExecuting = false;
                    return true;

                default:
                    isExecuting = false;
                    return true;
            }
        }

        /// <summary>
        /// The spinner is stopped whenever the task is removed. A timed-out task is marked Invalid,
        /// so later clicks are ignored and onStartTheTask can create a new task.
        /// </summary>
        public override void removeTask() {
            base.removeTask();

            _stopSpinner();

            if (timedOut)
                state = State.Invalid;
        }
        #endregion
    }
}
