/*
 * Delivers events to listeners keyed by each event's exact runtime type. A synchronous system
 * handles every event inside dispatch. An async one queues events until update drains them, unless
 * forceSync is passed. Each type maps to one Listener, which keeps the combined delegate for later
 * add and remove calls and a wrapper that casts the base event back to the subscribed type. Events
 * already marked handled are skipped, and every event processed here is marked handled whether or
 * not a listener existed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Common.Logger;

namespace Logic
{
public class EventSystem<T> where T : EventObjectBase
{
    private static readonly Logger _log = Logger.get(typeof(EventSystem<T>));

    private bool                                                _isAsync;
    private List<T>                                             _events;
    private Dictionary<Type, EventSystem<T>.Listener>           _listeners;

    public EventSystem(bool isAsync)
    {
        _isAsync = isAsync;

        _events     = new List<T>();
        _listeners  = new Dictionary<Type, EventSystem<T>.Listener>();
    }

    private void _handleEvent(T evt)
    {
        if (evt.isHandled)
            return;

        Type type = evt.GetType();
        // The lookup uses the exact runtime type, so a listener added for a base event type is not
        // called for a derived event.
        if (_listeners.ContainsKey(type))
        {
            //  Notify all listeners about this event
            _listeners[type].callableWrapper(evt);
        }

        // The event is marked even when it had no listener, so dispatching it again does nothing.
        evt.setHandled();
    }

    public void dispatch(T evt, bool forceSync = false)
    {
        if (!evt.isValid)
        {
            _log.Error("Trying to dispatch an invalid event, type={0}", evt.GetType().ToString());
            return;
        }

        if (_isAsync && !forceSync)
        {
            _events.Add(evt);
        }
        else
        {
            _handleEvent(evt);
        }
    }

    public void update()
    {
        if (!_isAsync)
            return;

        // Count is re-read on each pass, so events dispatched by listeners during this loop are
        // appended and handled in the same update before the list is cleared.
        for (int i = 0; i < _events.Count; i++)
        {
            _handleEvent(_events[i]);
        }

        _events.Clear();
    }

    public void addListener<TEventType>(Action<TEventType> listener) where TEventType : T
    {
        Type type = typeof(TEventType);

        if (listener == null)
        {
            _log.Error("Trying to add a null listener for the event '{0}'", type.ToString());
            return;
        }

        if (_listeners.ContainsKey(type))
        {
            // Removing before adding keeps one subscription per delegate and moves it to the end.
            // With A and B subscribed, adding A again leaves B then A.
            Action<TEventType> combinedListener = (_listeners[type].listener as Action<TEventType>) - listener + listener;

            // Delegates are immutable, so the wrapper is rebuilt around the new combined delegate
            // and the whole entry is replaced.
            Action<T> wrapper = (eventObj) =>
            {
                combinedListener((TEventType)eventObj);
            };
            _listeners[type] = new Listener(combinedListener, wrapper);
        }
        else
        {
            Action<T> wrapper = (eventObj) =>
            {
                listener((TEventType)eventObj);
            };
            _listeners[type] = new Listener(listener, wrapper);
        }
    }

    public void removeListener<TEventType>(Action<TEventType> listener) where TEventType : T
    {
        Type type = typeof(TEventType);
        if (listener == null)
        {
            _log.Error("Trying to remove a null listener");
            return;
        }

        if (!_listeners.ContainsKey(type))
            return;

        Action<TEventType> combinedListener = (_listeners[type].listener as Action<TEventType>) - listener;
        // When nothing is left the entry is removed, so _handleEvent finds no key for that type.
        // Removing a delegate that was never added leaves the combination unchanged.
        if (combinedListener != null)
        {
            Action<T> wrapper = (eventObj) =>
            {
                combinedListener((TEventType)eventObj);
            };
            _listeners[type] = new Listener(combinedListener, wrapper);
        }
        else
        {
            _listeners.Remove(type);
        }
    }

    public void removeAllListeners<TEventType>() where TEventType : T
    {
        Type type = typeof(TEventType);
        _listeners.Remove(type);
    }

    public void clear()
    {
        // Queued events are dropped without being handled.
        _events.Clear();
        _listeners.Clear();
    }

    /// <summary>
    /// The listener is stored as a MulticastDelegate so that Action types for different events fit
    /// in one dictionary; add and remove cast it back with as.
    /// </summary>
    private class Listener
    {
        public Listener(MulticastDelegate listener, Action<T> callableWrapper)
        {
            this.listener           = listener;
            this.callableWrapper    = callableWrapper;
        }

        public MulticastDelegate    listener            { get; private set; }
        public Action<T>            callableWrapper     { get; private set; }
    }
}
}
