/*
 * Exchanges player events with a web server on a timer. Each ProceedWebServerEvents call counts
 * down by deltaTime, and when the countdown expires or updateImmediate is set it runs one cycle:
 * it resyncs inbox counters if an earlier response reported a logic error, otherwise fetches
 * stored events newer than InboxCounters.Received and queues them as tasks, and posts buffered
 * client events not already in flight. lockOnGet and lockOnPost keep at most one fetch and one
 * post outstanding between send and callback. AddEvent tags an event with a GUID and appends it to
 * ClientEventBuffer, from which successful posts remove it.
 */
using System.Linq;
using Common.Logger;
using static GameCore;
using SharedTypes;
using System;
using System.Collections.Generic;
using Ether;
using Logger = Common.Logger.Logger;

namespace Logic
{
	public class WebServerEventsManager
    {
		static Logger  _log = Logger.get(typeof(WebServerEventsManager));

		public const double DEFAULT_CHECK_WEB_SERVER_EVENTS_CYCLE = 10.0f;
        private double checkWebServerEventsCycle = DEFAULT_CHECK_WEB_SERVER_EVENTS_CYCLE;
        private double _checkEventsIn;

	    public double eventCheckPeriod {
	        get {
	            return checkWebServerEventsCycle;
	        }
	        set {
	            checkWebServerEventsCycle = value;
                // Clamps the remaining countdown into 0..value, so shortening the period from 10
                // to 3 with 7 left leaves 3, and a negative remainder becomes 0.
                _checkEventsIn = clampD(_checkEventsIn,0,value);
	        }
	    }

        public bool updateImmediate { get; set; }
        /// <summary>
        /// Buffered events whose post has not answered yet; the post step skips them so the same
        /// event is not sent twice at once.
        /// </summary>
        List<PlayerWebEventData> _eventsBeingHandled = new List<PlayerWebEventData>();
        /// <summary>
        /// Set when either request returns LogicError; while true, each cycle only resyncs
        /// counters.
        /// </summary>
        bool needSync = false;

        bool lockOnPost = false;
        bool lockOnGet = false;

        private double clampD(double value , double min, double max) {
            if (value < min)
                return min;
            else if (value > max)
                return max;
            else return value;
        }

	    public double checkEventsIn {
	        set { _checkEventsIn = value; }
	    }

		public void AddEvent(SharedTypes.PlayerWebEventData evt)
		{
		    evt.UId = System.Guid.NewGuid().ToString();
			UserData.Stats.ClientEventBuffer.Add(evt);	
		}

		/// <summary>
		/// Resets the locks, in-flight set and period, but not needSync or the current countdown.
		/// </summary>
		public void Clear()
		{
		    lockOnPost = false;
            lockOnGet = false;
			checkWebServerEventsCycle = DEFAULT_CHECK_WEB_SERVER_EVENTS_CYCLE;
            _eventsBeingHandled.Clear();
		}


		// Process periodic web server events (sent to client by other players, for example)
		public void ProceedWebServerEvents(double deltaTime, double time)
        {
			// Counts down before the DataSync check, so an expired timer fires on the first call
			// after initialization.
			_checkEventsIn -= deltaTime;

            if (!DataSync.IsInit)
                return;

		    if (_checkEventsIn <= 0.0 || updateImmediate) {
				updateImmediate = false;
				// Reset before the counter and session checks, so a failed check waits a full
				// period before retrying.
				_checkEventsIn = checkWebServerEventsCycle;
                if (UserData.Stats.InboxCounters == null || !GameCore.Session.IsValid)
                    return;
                
                // The resync replaces the counters only on OK; on any other status needSync stays
                // set and the next cycle tries again, skipping fetch and post meanwhile.
                if(needSync) {
                    EventManagerProxy.remoteInstance.syncInboxCounters((res, status) => {
                        switch(status) {
                            case SharedConsts.ServerResponseCodes.OK:
                                UserData.Stats.InboxCounters = res;
                                needSync = false;
                                break;
                                default:
                                break;
                        }
                    });
                    return;
                }

                if (GameCore.Session.sessionData != null && !lockOnGet)
                {
                    lockOnGet = true;
                    EventManagerProxy.remoteInstance.getStoredEvents(UserData.Stats.InboxCounters.Received, (res, status) => {
                        switch(status) {
                            case SharedConsts.ServerResponseCodes.LogicError:
                                UnityEngine.Debug.LogError("Get stored events error: clienet thinks he's got more msgs than he actually does");
                                needSync = true;
                                break;
                            case SharedConsts.ServerResponseCodes.NoData:
                                break;
                            case SharedConsts.ServerResponseCodes.OK:
                                // Drops events already counted, then advances Received to the
                                // highest id: with Received 5 and ids 4, 6, 7, event 4 is dropped,
                                // 6 and 7 are queued and Received becomes 7.
                                res.RemoveAll(x => x.InboxId <= UserData.Stats.InboxCounters.Received);
                                if(res.Count >0) {
                                    onPopStoredEvents(res);
                                    UserData.Stats.InboxCounters.Received = res.Max(e => e.InboxId);
                                }
                                break;
                            default:
                                UnityEngine.Debug.LogWarning("Get stored events status: " + status);
                                break;
                        }
                        lockOnGet = false;
                    });
                }
                else if (lockOnGet)
                    UnityEngine.Debug.LogWarning("getStoredEvents locked");
				
				if (UserData.IsInit && !lockOnPost)
                {
                    lockOnPost = true;
                    // The live buffer list, so removals in the callback change ClientEventBuffer
                    // itself.
                    List<PlayerWebEventData> buffer = UserData.Stats.ClientEventBuffer;
                    List<PlayerWebEventData> currentEvents = new List<PlayerWebEventData>();
                    for (int i = 0; i < buffer.Count; i++) {
                        if (!_eventsBeingHandled.Contains(buffer[i])) {
                            currentEvents.Add(buffer[i]);
                            _eventsBeingHandled.Add(buffer[i]);
                            _log.Debug("Event sent to server: {0}", buffer[i].msgType);
                        }
                    }
                    if (currentEvents.Count>0) {
                        EventManagerProxy.remoteInstance.postClientEvents(currentEvents, UserData.Stats.InboxCounters.Sent, (status) => {
                            // Each event leaves the in-flight set whatever the status; only OK
                            // adds one to Sent per event and removes it from the buffer, so three
                            // accepted events raise Sent by 3, while others stay buffered for the
                            // next cycle.
                            for (int i = 0; i < currentEvents.Count; i++) {
                                _eventsBeingHandled.Remove(currentEvents[i]);
                                switch(status) {
                                    case SharedConsts.ServerResponseCodes.OK:
                                        UserData.Stats.InboxCounters.Sent++;
                                        buffer.Remove(currentEvents[i]);
                                        _log.Debug("Event handled OK: {0}", currentEvents[i].msgType);
                                        break;
                                    case SharedConsts.ServerResponseCodes.LogicError:
                                        UnityEngine.Debug.LogError("Post events error: clienet thinks he's better sender than he actually is");
                                        needSync = true;
                                        break;
                                    default:
                                        UnityEngine.Debug.LogWarning("Post events status: " + status);
                                        break;
                                }
                            }
                            lockOnPost = false;
                        });
                    }
                    else
                        lockOnPost = false;
	            }
                else if (lockOnPost)
                    UnityEngine.Debug.LogWarning("postClientEvents locked");
			}
		}


        /// <summary>
        /// Queues the event as a StoredEventTask rather than handling it inside the response
        /// callback.
        /// </summary>
        internal void onPopStoredEvent(PlayerWebEventData evt)
        {
            Session.TaskManager.addTask(new StoredEventTask(evt));
        }

        public void onPopStoredEvents(List<PlayerWebEventData> events) {
            if(events!=null && events.Count > 0)
            foreach(PlayerWebEventData evt in events)
            {
                onPopStoredEvent(evt);
            }
        }

        internal bool processStoredEvent(PlayerWebEventData _event)
        {
            return EtherServerEventsHandler.Handle(_event);
        }

	}
}
