/*
 * Singleton that forwards event requests to the remote game events service proxy and passes each
 * reply to the caller's callback. It covers three requests: fetching event data, checking a data
 * revision, and fetching the server time. The response codes from the service are not passed on to
 * callers.
 */
using System;
using System.Runtime.ExceptionServices;
using Logic;
using static SharedConsts;
using SharedTypes;
using UnityEngine;

internal class EventsProcessor {
    private static EventsProcessor m_instance;
    private EventsProcessor() {
    }

    /// <summary>
    /// The instance is created on first access and reused after that.
    /// </summary>
    public static EventsProcessor Instance {
        get {
            if (m_instance == null) {
                m_instance = new EventsProcessor();
            }
            return m_instance;
        }
    }

    public void RequestEventsData(Action<GameEventData> onGetEventData) {
        GameEventsServiceProxy.remoteInstance.GetGameEventsData(
                (GameEventData gameEventData, ServerResponseCodes resp) => {
                    Debug.LogError("resp: " + resp);
                    onGetEventData(gameEventData);
                }
            );
    }

    /// <summary>
    /// A null gameData calls the callback with false straight away, with no service call; otherwise
    /// the callback gets the service's answer for gameData.Revision.
    /// </summary>
    public void ValidateEventsData(GameEventData gameData, Action<bool> onValidateEventData) {
        if (gameData != null) {
            GameEventsServiceProxy.remoteInstance.ValidateEventsRevision(gameData.Revision,
                (isActual, resp) => {
                    onValidateEventData(isActual);
                });
        } else {
            onValidateEventData(false);
        }
    }

    public void RequestTime(Action<int> onGetServerTime) {
        GameEventsServiceProxy.remoteInstance.GetCurrentTime(
            (time, resp) => {
                onGetServerTime(time);
            });
    }

}
