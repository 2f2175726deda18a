using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using asynctcpchat;
using ChatProtocol;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Players together on the server stand-in: the chat through the game's chat client and window.
    public class SocialTests : IDisposable
    {
        private readonly GameServer.Server _server;
        private readonly List<string> _log = new List<string>();

        public SocialTests()
        {
            _server = new GameServer.Server(new GameServer.Settings { Port = 0, StateFile = null, DataFolder = "no-data", ContentFolder = "no-data" });
            _server.Log = s => { lock (_log) _log.Add(s); };
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
            GameCore.ChatClient = null;
        }

        // A player of the server, signed in: the game's session is the player's, as after its login.
        private GameServer.Player SignIn(string name)
        {
            var player = new GameServer.Player { ClientId = ++_server.State.LastClientId, Name = name };
            _server.State.Players.Add(player);
            var session = new Logic.LogicSession(null);
            session.sessionData = new SharedTypes.SessionData { IdString = _server.OpenSession(player.ClientId).Id };
            session.AuthManager.UserAuthData = new UserAuthData { client_id = player.ClientId };
            typeof(GameCore).GetField("_session", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, session);
            GameCore.SetEOChatServiceAddr(_server.ChatAddress);
            return player;
        }

        // The game's chat client, connected as the signed-in player, once the chat server has it.
        private TCPChatClient JoinChat()
        {
            var client = new TCPChatClient();
            client.Connect();
            string joined = "chat: " + GameCore.clientId + " joined";
            WaitFor(() => { lock (_log) return _log.Contains(joined); });
            return client;
        }

        private static void WaitFor(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "the chat didn't answer");
                Engine.Step();
                System.Threading.Thread.Sleep(5);
            }
        }

        private static T Part<T>(GameObject window, ChatWindow chat, string field) where T : Component
        {
            var go = new GameObject(field);
            go.transform.parent = window.transform;
            go.AddComponent<BoxCollider>();
            var part = go.AddComponent<T>();
            typeof(ChatWindow).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(chat, part);
            return part;
        }

        // Two players in the chat: what one sends through the game's chat client shows as a row of
        // the other's chat window (the sender's id, name and text), and what the other types in the
        // window and sends with its button reaches the first.
        [Fact]
        public void Chat_AMessageOfOnePlayerShowsInTheOthersWindow_AndTheReplyComesBack()
        {
            GameServer.Player ann = SignIn("Ann");
            TCPChatClient annChat = JoinChat();
            GameServer.Player bob = SignIn("Bob");
            GameCore.ChatClient = JoinChat();

            var root = new GameObject("ui root");
            EoUIRoot.uiRoot = root.AddComponent<UIRoot>();
            var go = new GameObject("ChatWindow");
            go.SetActive(false);
            go.transform.parent = root.transform;
            var window = go.AddComponent<ChatWindow>();
            window.createBackgroundCollider = false;
            window.animationType = UIWindow.AnimationType.None;
            Part<UIButton2>(go, window, "_openButton");
            Part<UIButton2>(go, window, "_closeButton");
            var send = Part<UIButton2>(go, window, "_sendButton");
            Part<UIForm>(go, window, "_chatPanel");
            var table = Part<UITable>(go, window, "_entryTable");
            var input = Part<UIInput>(go, window, "_input");
            var row = Part<ChatEntry>(go, window, "_entryPrefab");
            foreach (string label in new[] { "_nameLabel", "_textLabel" })
                typeof(ChatEntry).GetField(label, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(row, new GameObject(label).AddComponent<UILabel>());
            var camera = new GameObject("ui camera").AddComponent<Camera>().gameObject.AddComponent<UICamera>();
            go.SetActive(true);
            window.show(UIWindow.WindowMode.NotAnimated);

            try
            {
                Assert.True(annChat.Send("Ann", "hello Bob"));
                WaitFor(() => table.GetComponentsInChildren<ChatEntry>().Length == 1);
                ChatEntry shown = table.GetComponentsInChildren<ChatEntry>()[0];
                Assert.Equal(ann.ClientId, shown.clientId);
                Assert.Equal("Ann", shown.clientName);
                Assert.Equal("hello Bob", shown.text);

                ScriptableObject.CreateInstance<GameParamStorage>();
                var stats = new DataSync.Base<UserStats>("stats.bin");
                typeof(DataSync.Base<UserStats>).GetField("m_workingCopy", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stats, new UserStats { PlayerName = "Bob" });
                typeof(DataSync).GetProperty("UserStats").SetValue(null, stats);
                input.value = "hi Ann";
                camera.SimulateOnClickEvent(send.gameObject);
                Assert.Equal(string.Empty, input.value);
                ChatPacket reply = null;
                WaitFor(() => annChat.TryReceive(out reply) && reply.ClientId == bob.ClientId);
                Assert.Equal("Bob", reply.ClientName);
                Assert.Equal("hi Ann", reply.Text);
            }
            finally
            {
                annChat.Leave();
                GameCore.ChatClient.Leave();
                EoUIRoot._activeWindows.Clear();
                UnityEngine.Object.DestroyImmediate(root);
                UnityEngine.Object.DestroyImmediate(camera.gameObject);
            }
        }

        // The chat server's rules: a muted player's message goes to nobody, the sender included,
        // while the others' still go round; a join with a session the player doesn't have is refused.
        [Fact]
        public void Chat_AMutedPlayersMessageReachesNobody_AndAJoinNeedsThePlayersSession()
        {
            GameServer.Player ann = SignIn("Ann");
            _server.Settings.ChatMuted.Add(ann.ClientId);
            TCPChatClient annChat = JoinChat();
            SignIn("Bob");
            TCPChatClient bobChat = JoinChat();
            try
            {
                annChat.Send("Ann", "muted");
                bobChat.Send("Bob", "heard");
                ChatPacket first = null;
                WaitFor(() => annChat.TryReceive(out first));
                Assert.Equal("heard", first.Text);
                WaitFor(() => bobChat.TryReceive(out first));
                Assert.Equal("heard", first.Text);

                SignIn("Eve");
                GameCore.Session.sessionData.IdString = "not a session";
                var eveChat = new TCPChatClient();
                eveChat.Connect();
                WaitFor(() => { lock (_log) return _log.Exists(l => l.StartsWith("chat: join refused")); });
            }
            finally
            {
                annChat.Leave();
                bobChat.Leave();
            }
        }
    }
}
