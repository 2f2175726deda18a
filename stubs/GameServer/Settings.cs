// Stand-in for the game's server (not the game's real server): see Server.cs.
using System;
using System.Collections.Generic;
using System.IO;

namespace GameServer
{
    /// <summary>
    /// What the server stand-in is told at start. FromEnvironment reads GAME_SERVER_PORT,
    /// GAME_SERVER_VERSION, GAME_SERVER_DATA, GAME_DATA_BUNDLE_VERSION, GAME_SERVER_CONTENT,
    /// GAME_SERVER_STATE, GAME_CHAT_PORT, GAME_CHAT_ADDRESS, GAME_CHAT_MUTED and GAME_SERVER_EVENTS.
    /// </summary>
    public class Settings
    {
        /// <summary>The port on 127.0.0.1; 0 takes a free one.</summary>
        public int Port = 8082;

        /// <summary>The protocol version the server speaks; the client sends its own with each request.</summary>
        public string ServerVersion = "1";

        /// <summary>
        /// The folder of the game data bundle the server hands out (the files that the client's data loaders read):
        /// by default the game's built-in data, shipped with the code.
        /// </summary>
        public string DataFolder = "data/Resources";

        /// <summary>The version of that bundle; the client downloads it when it is newer than the one it has.</summary>
        public int DataBundleVersion = 2;

        /// <summary>The folder of the content the server starts with (remote data, game coefficients), one JSON file each.</summary>
        public string ContentFolder = "data/Server";

        /// <summary>The file the players are kept in between runs; null keeps them in memory only.</summary>
        public string StateFile;

        /// <summary>The port of the chat server stand-in on 127.0.0.1; 0 takes a free one.</summary>
        public int ChatPort;

        /// <summary>The chat server ("host:port") that logins are pointed at; empty for the chat stand-in.</summary>
        public string ChatAddress = string.Empty;

        /// <summary>The players (client ids) whose chat messages are muted.</summary>
        public List<uint> ChatMuted = new List<uint>();

        /// <summary>The file of the admin events the server sends players (see Events); null sends none.</summary>
        public string EventsFile;

        public static Settings FromEnvironment()
        {
            Settings s = new Settings();
            s.Port = Int("GAME_SERVER_PORT", s.Port);
            s.ServerVersion = Text("GAME_SERVER_VERSION", s.ServerVersion);
            s.DataFolder = Text("GAME_SERVER_DATA", s.DataFolder);
            s.DataBundleVersion = Int("GAME_DATA_BUNDLE_VERSION", s.DataBundleVersion);
            s.ContentFolder = Text("GAME_SERVER_CONTENT", s.ContentFolder);
            s.StateFile = Text("GAME_SERVER_STATE", Path.Combine(Path.GetTempPath(), "GameServer", "state.bin"));
            s.ChatPort = Int("GAME_CHAT_PORT", s.ChatPort);
            s.ChatAddress = Text("GAME_CHAT_ADDRESS", s.ChatAddress);
            foreach (string id in Text("GAME_CHAT_MUTED", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                s.ChatMuted.Add(uint.Parse(id.Trim()));
            s.EventsFile = Text("GAME_SERVER_EVENTS", s.EventsFile);
            return s;
        }

        static string Text(string variable, string otherwise)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? otherwise : value;
        }

        static int Int(string variable, int otherwise)
        {
            int value;
            return int.TryParse(Environment.GetEnvironmentVariable(variable), out value) ? value : otherwise;
        }
    }
}
