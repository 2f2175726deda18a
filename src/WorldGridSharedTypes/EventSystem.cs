using System;
using System.Collections;
using System.Collections.Generic;

namespace WorldGridSharedTypes
{
	/// <summary>
	/// The side of an event system that others listen on: one listener per event type.
	/// </summary>
	public interface IEventSystem
	{
		void SetListener(GameEventType eventType, Action<EventBase> listener);
	}

	/// <summary>
	/// Hands each event to the listener set for its type. Setting a listener replaces the one
	/// before it, and setting null removes it; an event without a listener is dropped.
	/// </summary>
	public class EventSystem : IEventSystem
	{
		private readonly Dictionary<GameEventType, Action<EventBase>> m_listeners = new Dictionary<GameEventType, Action<EventBase>>();

		public void SetListener(GameEventType eventType, Action<EventBase> listener)
		{
			if (listener == null)
			{
				m_listeners.Remove(eventType);
				return;
			}
			m_listeners[eventType] = listener;
		}

		public void Invoke(GameEventType eventType)
		{
			Invoke(new EventBase(eventType, null));
		}

		public void Invoke(GameEventType eventType, Hashtable eventParams)
		{
			Invoke(new EventBase(eventType, eventParams));
		}

		public void Invoke(EventBase evt)
		{
			Action<EventBase> listener;
			if (m_listeners.TryGetValue(evt.Type, out listener))
			{
				listener(evt);
			}
		}
	}
}
