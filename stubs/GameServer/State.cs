// Stand-in for the game's server (not the game's real server): see Server.cs.
using System;
using System.Collections.Generic;
using System.IO;
using static Spark;

namespace GameServer
{
    /// <summary>
    /// One account: its id and key, the social networks bound to it, what data sync stored for it,
    /// its friends and its inbox. The server's parts keep more of it in files of their own (Events.cs, PvP.cs).
    /// </summary>
    public partial class Player
    {
        [Member(1)] public uint ClientId { get; set; }
        [Member(2)] public byte[] Key { get; set; }
        [Member(3)] public string Name { get; set; }
        [Member(4)] public string Avatar { get; set; }

        /// <summary>Social network prefix to the player's id there.</summary>
        [Member(5)] public Dictionary<string, string> Social { get; set; } = new Dictionary<string, string>();

        /// <summary>The account this one was merged into, 0 if none.</summary>
        [Member(6)] public uint MergedInto { get; set; }

        /// <summary>Data sync blobs by name (UserStats, UnitCollection), as the client committed them, with the revision the server gave them.</summary>
        [Member(7)] public Dictionary<string, byte[]> Sync { get; set; } = new Dictionary<string, byte[]>();

        [Member(8)] public List<uint> Friends { get; set; } = new List<uint>();

        /// <summary>Players that asked this one to be friends.</summary>
        [Member(9)] public List<uint> FriendRequests { get; set; } = new List<uint>();

        /// <summary>Social ids the player invited to the game.</summary>
        [Member(10)] public List<string> InvitedSocialIds { get; set; } = new List<string>();

        /// <summary>The events sent to the player (PlayerWebEventData, as Spark bytes), by inbox id.</summary>
        [Member(11)] public List<byte[]> Inbox { get; set; } = new List<byte[]>();
        [Member(12)] public uint LastInboxId { get; set; }

        /// <summary>Unix time of the player's last request.</summary>
        [Member(13)] public int LastSeen { get; set; }

        [Member(14)] public SharedConsts.ABTestGroup Group { get; set; }

        /// <summary>How many events the player posted, and the last inbox id handed to the player.</summary>
        [Member(15)] public uint Sent { get; set; }
        [Member(16)] public uint Delivered { get; set; }
    }

    /// <summary>
    /// Content the server hands out by revision (remote data, offers, store layout, ...): what was
    /// set for it, nothing else.
    /// </summary>
    public class Document
    {
        [Member(1)] public int Revision { get; set; }
        [Member(2)] public byte[] Bytes { get; set; }
    }

    /// <summary>
    /// Everything the server keeps across runs, saved to the state file after each change.
    /// Sessions and login challenges are not kept: a restarted server asks the client to log in again.
    /// </summary>
    public class State
    {
        [Member(1)] public uint LastClientId { get; set; }
        [Member(2)] public List<Player> Players { get; set; } = new List<Player>();
        [Member(3)] public Dictionary<string, Document> Documents { get; set; } = new Dictionary<string, Document>();

        public Player Find(uint clientId)
        {
            return Players.Find(p => p.ClientId == clientId);
        }

        public Player FindSocial(string prefix, string socialId)
        {
            string id;
            return Players.Find(p => p.Social.TryGetValue(prefix, out id) && id == socialId);
        }

        public static State Load(string file)
        {
            if (file == null || !File.Exists(file))
                return new State();
            return Spark.Deserialize<State>(File.ReadAllBytes(file)) ?? new State();
        }

        public void Save(string file)
        {
            if (file == null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            File.WriteAllBytes(file, Spark.Serialize(this));
        }
    }
}
