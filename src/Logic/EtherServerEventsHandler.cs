using System;
using System.Collections.Generic;
using SharedTypes;

namespace Logic
{
  /// <summary>
  /// Applies the events the server stores for the player (gifts, admin changes, rewards, friend
  /// requests) through the handlers registered for each message type.
  /// </summary>
  public static class EtherServerEventsHandler
  {
    /// <summary>
    /// Handlers by message type; a type with none reads null, so handlers are added with +=.
    /// </summary>
    public class HandlerTable
    {
      private readonly Dictionary<EVENT_MESSAGE_TYPES, Action<PlayerWebEventData>> _handlers =
        new Dictionary<EVENT_MESSAGE_TYPES, Action<PlayerWebEventData>>();

      public Action<PlayerWebEventData> this[EVENT_MESSAGE_TYPES type]
      {
        get
        {
          Action<PlayerWebEventData> handler;
          return _handlers.TryGetValue(type, out handler) ? handler : null;
        }
        set { _handlers[type] = value; }
      }
    }

    public static readonly HandlerTable Handlers = new HandlerTable();

    /// <summary>
    /// True when the event was applied; an event whose type has no handler yet stays stored.
    /// </summary>
    public static bool Handle(PlayerWebEventData evt)
    {
      var handler = Handlers[evt.msgType];
      if (handler == null) return false;
      handler(evt);
      return true;
    }
  }
}
