/*
 * Drives the mission map's bottom bar: a back button, an events button with a count badge, a
 * `_facebookButton`, and an ether wind panel with a countdown. Whether each button is shown is
 * kept in an `*IsActive` flag, and the flag only changes together with an enable or disable
 * animation. The events come from `EventBundleRequestLogicTask`: `tryAndSendEventBundleRequest`
 * starts a request, `_onEventBundleRequestCompleted` stores the filtered events and a server-time
 * sample, and `onWindowUpdate` recounts them every few seconds and asks again every few minutes.
 * Online and offline events arrive through `onEvent`, which updates the events button and
 * re-checks the `_facebookButton`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logic;
using UnityEngine;
using SharedTypes;

public class MissionMapBottomPanel : UIWindow
{
    /// <summary>
    /// Animation events registered in `onInitEvents`; the events and `_facebookButton` pairs are
    /// played whenever the matching `*IsActive` flag changes, and sampled on show.
    /// </summary>
    static readonly UIForm.Event EVT_EVENTS_ENABLED = UIForm.Event.get("MM_EVENTS_ENABLED");
    static readonly UIForm.Event EVT_EVENTS_DISABLED = UIForm.Event.get("MM_EVENTS_DISABLED");
    static readonly UIForm.Event EVT_FACEBOOK_BUTTON_ENABLED = UIForm.Event.get("MM_FACEBOOK_BUTTON_ENABLED");
    static readonly UIForm.Event EVT_FACEBOOK_BUTTON_DISABLED = UIForm.Event.get("MM_FACEBOOK_BUTTON_DISABLED");
    static readonly UIForm.Event EVT_GOOGLE_PLAY_BUTTON_ENABLED = UIForm.Event.get("MM_GOOGLE_PLAY_BUTTON_ENABLED");
    static readonly UIForm.Event EVT_GOOGLE_PLAY_BUTTON_DISABLED = UIForm.Event.get("MM_GOOGLE_PLAY_BUTTON_DISABLED");

    [SerializeField] UIButton2 _backButton;
    [SerializeField] UIButton2 _eventsButton;
    [SerializeField] UIButton2 _facebookButton;
    [SerializeField] UILabel _countEvents;

    [SerializeField] GameObject _etherWindPanel;
    [SerializeField][GameTag(Tag_UIWidget.MissionMap_EtherWind)] UISprite _etherWindIcon;
    [SerializeField] UILabel _etherWindCount;
    [SerializeField] UILabel _etherWindTimer;
    [SerializeField] UILabel _etherWindOfflineLabel;
    [SerializeField] UIButton2 _etherWindButton;

    /// <summary>
    /// Record which animation of each pair was played last, so an animation plays only when the
    /// wanted state differs from the current one.
    /// </summary>
    bool _eventsButtonIsActive;
    bool _facebookButtonIsActive;
    /// <summary>
    /// Set from the task's start callback and cleared when the request completes or the window is
    /// shown; while it is set, `tryAndSendEventBundleRequest` does nothing.
    /// </summary>
    bool _eventBundleRequestSent;
    Action check = () => { };
    /// <summary>
    /// Events from the last completed request that returned at least one event; null until then,
    /// and left unchanged when a later request returns none.
    /// </summary>
    List<MissionEventData> m_eventsList;
    /// <summary>
    /// Seconds between recounts of `m_eventsList` in `onWindowUpdate`.
    /// </summary>
    float m_checkEventsPeriod = 3.0f;
    /// <summary>
    /// Server time sample used to turn local realtime into server time when checking event windows.
    /// </summary>
    ServerTimeRequestTask m_serverTimeRequest;
    /// <summary>
    /// Seconds between periodic event bundle requests.
    /// </summary>
    float m_downloadEventsPeriod = 300.0f;
    float m_nextTime;
    /// <summary>
    /// Starts at 0, so the first update sends a request unless one is already pending.
    /// </summary>
    float m_nextTimeEventsRequest;
    
    void _onClickBackButton(GameObject go)
    {
        EoUIRoot.get<MissionMap>().hide(WindowMode.Animated);
    }
    
    public Vector3 etherWindIconPosition {
        get { return _etherWindIcon.transform.position; }
    }

    /// <summary>
    /// Completion callback for the request started in `tryAndSendEventBundleRequest`. On a
    /// Completed task with at least one filtered event, it stores the events and the time sample,
    /// shows the events button if it was hidden, and sets the badge. Any other outcome hides the
    /// button. The sent flag is cleared last, so the next request can go out.
    /// </summary>
    private void _onEventBundleRequestCompleted()
    {
        // Returning here skips the reset of `_eventBundleRequestSent` at the end, so further
        // requests stay blocked until `onWindowShow` clears the flag.
        if (isIdle()) return;
        EventBundleRequestLogicTask.State state = EventBundleRequestLogicTask.currentTask.state;
        if (state == EventBundleRequestLogicTask.State.Completed && EventBundleRequestLogicTask.currentTask.filteredEvents.Count > 0)
        {
            m_serverTimeRequest = EventBundleRequestLogicTask.currentTask.serverTimeRequest;
            m_eventsList = EventBundleRequestLogicTask.currentTask.filteredEvents;
            if (!_eventsButtonIsActive)
            {
                playAnimation(EVT_EVENTS_ENABLED, true, true);
                _eventsButtonIsActive = true;
            }
            _countEvents.text = EventBundleRequestLogicTask.currentTask.filteredEvents.Count.ToString();
        }
        else
        {
            if (_eventsButtonIsActive)
            {
                playAnimation(EVT_EVENTS_DISABLED, true, true);
                _eventsButtonIsActive = false;
            }
        }
        _eventBundleRequestSent = false;
    }

    /// <summary>
    /// The flag is set in the task's start callback, not here, so it only blocks new calls once the
    /// task has reported that it started.
    /// </summary>
    private void tryAndSendEventBundleRequest()
    {
        if (_eventBundleRequestSent) return;
        EventBundleRequestLogicTask.onStartTheTask(() => {
            _eventBundleRequestSent = true;
        }, _onEventBundleRequestCompleted);
    }

    /// <summary>
    /// The button is due once the furthest unlocked main mission is at or past the configured
    /// unlock mission, comparing episode first and then main mission index. It also requires being
    /// online and authorized and not yet connected. Example: with the unlock mission at episode 2,
    /// index 5, a player at episode 2 index 5 or at episode 3 index 0 qualifies, but one at episode
    /// 2 index 4 does not. If either lookup returns null, the button stays hidden.
    /// </summary>
    private void updateFacebookButtonState()
    {
        GameMission maxUnlockedMission = GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId);
        GameMission fbMission = GameMission.Get(GameParamStorage.socParams.fbUnlockMissiionId);
        bool showFacebookButton = false;
        if (maxUnlockedMission != null && fbMission != null)
        {
            int maxUnlockedMissionEpisode = maxUnlockedMission.episodeIndex;
            int fbMissionEpisode = fbMission.episodeIndex;
            int maxUnlockedMissionIndex = maxUnlockedMission.mainMissionIndex;
            int fbMissionIndex = fbMission.mainMissionIndex;
            showFacebookButton = maxUnlockedMissionEpisode > fbMissionEpisode ||
                maxUnlockedMissionEpisode == fbMissionEpisode && maxUnlockedMissionIndex >= fbMissionIndex;
        }
        showFacebookButton &= OnlineStatus.isOnlineAndAuthorized &&
            !UserData.Stats.UserAchievmentsStorage.FacebookConnected;
        // Each of the two checks plays an animation only when the state really changes, so calling
        // this repeatedly is harmless.
        if (_facebookButtonIsActive && !showFacebookButton)
        {
            playAnimation(EVT_FACEBOOK_BUTTON_DISABLED, true, true);
            _facebookButtonIsActive = false;
        }
        if (!_facebookButtonIsActive && showFacebookButton)
        {
            playAnimation(EVT_FACEBOOK_BUTTON_ENABLED, true, true);
            _facebookButtonIsActive = true;
        }
    }

    /// <summary>
    /// Shows the saved button states without animating by sampling the last frame of the current
    /// animation. It then clears the sent flag so an earlier pending request can't block the new
    /// one, and refreshes the `_facebookButton` and the ether wind panel. The back button is shown
    /// only while the world is in the Building state.
    /// </summary>
    protected override void onWindowShow()
    {
        UIForm.ui_setActiveRec(_backButton, EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Building);
        sampleAnimation(_facebookButtonIsActive ? EVT_FACEBOOK_BUTTON_ENABLED : EVT_FACEBOOK_BUTTON_DISABLED,
            UIForm.SampleMethod.LastFrame, true);
        sampleAnimation(_eventsButtonIsActive ? EVT_EVENTS_ENABLED : EVT_EVENTS_DISABLED,
            UIForm.SampleMethod.LastFrame, true);
        _eventBundleRequestSent = false;
        tryAndSendEventBundleRequest();
        updateFacebookButtonState();
        UIForm.ui_setActiveRec(_etherWindPanel, UserData.Stats.EtherWindEnabled);
    }

    protected override void onAwake()
    {
        // Back hides both the mission map and this panel.
        _backButton.onAction += delegate() {
            EoUIRoot.get<MissionMap>().hide(WindowMode.Animated);
            this.hide(WindowMode.Animated);
        };
        _facebookButton.onAction += () => GameCore.Session.TaskManager.addTask(new ShowFacebookOfferWindowTask(),
            null);
        // If an event is in progress (`currentEventId` is not -1), the player is asked first:
        // submit hides the map to continue that event, and cancel opens event selection. Otherwise
        // selection opens at once.
        _eventsButton.onAction += () => {
            if (UserData.Stats.currentEventId != -1)
            {
                string msg = Veltelix.Common.TextStorage.GetText("have_active_event");
                string submitText = Veltelix.Common.TextStorage.GetText("continue_event");
                string cancelText = Veltelix.Common.TextStorage.GetText("select_event");
                EtherGUI.LogicTasksWrap.queueDialogMessageTask(msg,
                    submitText,
                    cancelText,
                    () => EoUIRoot.get<MissionMap>().hide(WindowMode.Animated),
                    () => {
                        Kontagent.InterfaceLog.OnEventInviteShow();
                        EventBundleRequestLogicTask.onEventsButtonClicked();
                    });
            }
            else
            {
                Kontagent.InterfaceLog.OnEventInviteShow();
                EventBundleRequestLogicTask.onEventsButtonClicked();
            }
        };
        // The ether wind offer opens only when online with a valid session; otherwise an offline
        // info message is queued.
        _etherWindButton.onAction += () =>
        {
            if (RemoteWebService.IsOnline && GameCore.Session.IsValid)
            {
                OffersLogic.triggerEtherWindOfferSlot();
            }
            else
            {
                EtherGUI.LogicTasksWrap.queueInfoMessageTask(Veltelix.Common.TextStorage.GetText("ew_offline"), string.Empty, string.Empty, null);
            }
        };
    }
    
    /// <summary>
    /// Going offline hides the events button unless a request is still pending; going online tries
    /// a new request. Every event, related or not, re-checks the `_facebookButton`, because its
    /// rule depends on online state.
    /// </summary>
    protected override void onEvent(UIForm.Event evt, params object[] args)
    {
        if (evt == EoUIRoot.EVT_GAME_IS_OFFLINE)
        {
            if (!_eventBundleRequestSent && _eventsButtonIsActive)
            {
                playAnimation(EVT_EVENTS_DISABLED, true, true);
                _eventsButtonIsActive = false;
            }
        } else if (evt == EoUIRoot.EVT_GAME_IS_ONLINE)
        {
            tryAndSendEventBundleRequest();
        }
        updateFacebookButtonState();
    }

    /// <summary>
    /// Registers all six animation events with the form.
    /// </summary>
    protected override void onInitEvents()
    {
        registerEvent(EVT_EVENTS_DISABLED);
        registerEvent(EVT_EVENTS_ENABLED);
        registerEvent(EVT_FACEBOOK_BUTTON_DISABLED);
        registerEvent(EVT_FACEBOOK_BUTTON_ENABLED);
        registerEvent(EVT_GOOGLE_PLAY_BUTTON_DISABLED);
        registerEvent(EVT_GOOGLE_PLAY_BUTTON_ENABLED);
    }
    
    /// <summary>
    /// Three independent parts run each frame: the periodic recount of stored events, the periodic
    /// re-request, and the ether wind panel refresh.
    /// </summary>
    protected override void onWindowUpdate()
    {
        if (m_eventsList != null && m_eventsList.Count > 0 && Time.time > m_nextTime)
        {
            m_nextTime = Time.time + m_checkEventsPeriod;
            // Estimates server time as the sampled server time plus the local seconds elapsed
            // since the sample. Example: serverTime 1000 sampled at localTimeSinceStartup 50; at
            // realtimeSinceStartup 80.4 this gives 1000 + 80 - 50 = 1030.
            int currentTime = m_serverTimeRequest.serverTime +
                              Mathf.RoundToInt(Time.realtimeSinceStartup) -
                              m_serverTimeRequest.localTimeSinceStartup;
            int playerEffect = UserData.UnitCollection.GetDeckMaxEffect();

            // An event counts if it is infinite or the current time lies within its start and end
            // (both inclusive). The deck's max effect must also be within its level range, and the
            // furthest unlocked main mission within its mission range. Finally, it must be
            // repeatable or not yet completed.
            int count = m_eventsList.Where(e =>
                (e.isInfinite || e.startTime <= currentTime && e.endTime >= currentTime) &&
                (e.minLvl <= playerEffect && e.maxLvl >= playerEffect) &&
                GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId).inRange(
                    e.minUnlockedMission, e.maxUnlockedMission) &&
                (e.repeatable || !UserData.Stats.completedEvents.Contains(e.eventId))).ToList().Count();
            Debug.LogError("Update: " + count);
            
            _countEvents.text = count.ToString();
            // A zero count hides the button, but a non-zero count never shows it again here; only
            // `_onEventBundleRequestCompleted` does that.
            if (count == 0 && _eventsButtonIsActive)
            {
                _eventsButtonIsActive = false;
                playAnimation(EVT_EVENTS_DISABLED, true, true);
            }
        }
        // Runs whether or not any events are stored, so requests keep going out every
        // `m_downloadEventsPeriod` seconds.
        if (Time.time > m_nextTimeEventsRequest)
        {
            m_nextTimeEventsRequest = Time.time + m_downloadEventsPeriod;
            if (!_eventBundleRequestSent)
            {
                tryAndSendEventBundleRequest();
            }
        }

        // The panel is refreshed only while its count label is active, which `onWindowShow` ties
        // to `EtherWindEnabled`.
        if (UIForm.ui_isActive(_etherWindCount))
        {
            _etherWindCount.text = UserData.Stats.EtherWind.ToString();
            if (UserData.EtherWindTimer.IsActive)
            {
                UIForm.ui_setActiveRec(_etherWindTimer, true);
                // Splits the remaining seconds into hours, minutes and seconds using integer
                // division. Example: 3725 gives 1 h, 2 min, 5 s, shown as 01:02:05.
                var secondsLeft = UserData.EtherWindTimer.TimeLeft;
                var hours = secondsLeft / 3600;
                secondsLeft -= hours * 3600;
                var minutes = secondsLeft / 60;
                secondsLeft -= minutes * 60;
                _etherWindTimer.text = string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, secondsLeft); 
                if (_etherWindOfflineLabel.enabled)
                {
                    UIForm.ui_setActiveRec(_etherWindOfflineLabel, false);
                }
            } else
            {
                UIForm.ui_setActiveRec(_etherWindTimer, false);
                // With no active timer, the offline label is shown only while server time has not
                // yet been received.
                UIForm.ui_setActiveRec(_etherWindOfflineLabel, !ServerTimeRequestTask.timeReceived);
            }
        }
    }
}
