// Stand-in for the game's server (not the game's real server): see Server.cs.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedTypes;
using static Spark;

namespace GameServer
{
    public partial class Player
    {
        /// <summary>The ids of the admin events of the events file that the player was given.</summary>
        [Member(101)] public List<string> AdminEventsGiven { get; set; } = new List<string>();
    }

    /// <summary>
    /// One event of the events file: its id (each player is given it once), the client ids of the
    /// players it is for, its type and its message as JSON, of the class the type carries.
    /// </summary>
    public class AdminEvent
    {
        public string id;
        public List<uint> players = new List<uint>();
        public EVENT_MESSAGE_TYPES msgType;
        public JToken message;
    }

    /// <summary>
    /// The events the server sends players itself (sender 0): the admin events the events file
    /// (GAME_SERVER_EVENTS) lists for a player, and what the server's parts hand out (the arena's
    /// season rewards). They go to the player's inbox when the client polls for its stored events.
    /// The events players post to the server (receiver 0) go to the part that takes their type.
    /// </summary>
    public class Events
    {
        readonly List<AdminEvent> _adminEvents = new List<AdminEvent>();

        /// <summary>The server's parts that have events for a player, asked at each poll.</summary>
        public readonly List<Action<Player>> Sources = new List<Action<Player>>();

        /// <summary>The parts that take the events posted to the server, by type; the others are only counted.</summary>
        public readonly Dictionary<EVENT_MESSAGE_TYPES, Action<Player, PlayerWebEventData>> Takers = new Dictionary<EVENT_MESSAGE_TYPES, Action<Player, PlayerWebEventData>>();

        public Events(string eventsFile)
        {
            if (!string.IsNullOrEmpty(eventsFile))
                _adminEvents = JsonConvert.DeserializeObject<List<AdminEvent>>(File.ReadAllText(eventsFile));
        }

        /// <summary>Puts an event from the server in the player's inbox, under the next inbox id.</summary>
        public static void Send(Player player, EVENT_MESSAGE_TYPES type, object message)
        {
            PlayerWebEventData e = new PlayerWebEventData
            {
                UId = Guid.NewGuid().ToString(),
                InboxId = ++player.LastInboxId,
                receiverId = player.ClientId,
                msgType = type,
            };
            e.serializeToBytes(message);
            player.Inbox.Add(Spark.Serialize(e));
        }

        /// <summary>Sends the player the admin events listed for it that it wasn't given yet, then what the parts have.</summary>
        public void HandOut(Player player)
        {
            foreach (AdminEvent e in _adminEvents)
            {
                if (!e.players.Contains(player.ClientId) || player.AdminEventsGiven.Contains(e.id))
                    continue;
                Type messageClass = PlayerWebEventData.MessageClass(e.msgType);
                Send(player, e.msgType, messageClass == null || e.message == null ? null : e.message.ToObject(messageClass));
                player.AdminEventsGiven.Add(e.id);
            }
            foreach (Action<Player> source in Sources)
                source(player);
        }

        /// <summary>An event the player posted to the server (the bytes of a PlayerWebEventData).</summary>
        public void Take(Player sender, byte[] bytes)
        {
            PlayerWebEventData e = Spark.Deserialize<PlayerWebEventData>(bytes);
            Action<Player, PlayerWebEventData> taker;
            if (e != null && Takers.TryGetValue(e.msgType, out taker))
                taker(sender, e);
        }
    }
}
