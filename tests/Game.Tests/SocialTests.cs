using System;
using System.Collections.Generic;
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
        private readonly WebClient _client;
        private readonly Dictionary<uint, Logic.LogicSession> _sessions = new Dictionary<uint, Logic.LogicSession>();

        public SocialTests()
        {
            _server = new GameServer.Server(new GameServer.Settings { Port = 0, StateFile = null, DataFolder = "no-data", ContentFolder = "no-data" });
            _server.Log = s => { lock (_log) _log.Add(s); };
            _server.Start();
            _client = new WebClient(_server);
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.Stop();
            GameCore.ChatClient = null;
        }

        // A new player, registered and signed in, in a game session of its own, as after its login.
        private GameServer.Player SignIn(string name)
        {
            var session = new Logic.LogicSession(null);
            typeof(GameCore).GetField("_session", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, session);
            uint clientId = _client.Register(name).clientId;
            _sessions[clientId] = session;
            GameCore.SetEOChatServiceAddr(_server.ChatAddress);
            return _server.State.Find(clientId);
        }

        // The game plays as this player: its session, and the key its requests are signed with.
        private void Use(GameServer.Player player)
        {
            typeof(GameCore).GetField("_session", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, _sessions[player.ClientId]);
            Integrity.SessionHash.Key = _sessions[player.ClientId].sessionData.Key;
        }

        // The game's chat client, connected as the signed-in player, once the chat server has it.
        private TCPChatClient JoinChat()
        {
            var client = new TCPChatClient();
            client.Connect();
            string joined = "chat: " + GameCore.clientId + " joined";
            WebClient.WaitFor(() => { lock (_log) return _log.Contains(joined); });
            return client;
        }

        // The player's stats, as data sync keeps them: what the game sends about the player.
        private static void Stats(string name)
        {
            ScriptableObject.CreateInstance<GameParamStorage>();
            var stats = new DataSync.Base<UserStats>("stats.bin");
            typeof(DataSync.Base<UserStats>).GetField("m_workingCopy", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stats, new UserStats { PlayerName = name });
            typeof(DataSync).GetProperty("UserStats").SetValue(null, stats);
        }

        // Ann and Bob signed in; Ann's game sends Bob something (an event to him) and posts it.
        private (GameServer.Player, GameServer.Player) AnnSendsToBob(Action<uint> send)
        {
            GameServer.Player bob = SignIn("Bob");
            GameServer.Player ann = SignIn("Ann");
            Stats("Ann");
            send(bob.ClientId);
            PostEvents();
            return (ann, bob);
        }

        // What the game's events manager does on its cycle: posts the events waiting in the stats.
        private static void PostEvents()
        {
            SharedConsts.ServerResponseCodes? posted = null;
            EventManagerProxy.remoteInstance.postClientEvents(UserData.Stats.ClientEventBuffer, 0, s => posted = s);
            WebClient.WaitFor(() => posted != null);
        }

        private static List<SharedTypes.PlayerWebEventData> StoredEvents()
        {
            return WebClient.Ask<List<SharedTypes.PlayerWebEventData>>(done => EventManagerProxy.remoteInstance.getStoredEvents(0, done));
        }

        private static SharedTypes.FriendInfoLists FriendLists()
        {
            return WebClient.Ask<SharedTypes.FriendInfoLists>(done => SocialServiceProxy.remoteInstance.getFriendLists(done));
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
                WebClient.WaitFor(() => table.GetComponentsInChildren<ChatEntry>().Length == 1);
                ChatEntry shown = table.GetComponentsInChildren<ChatEntry>()[0];
                Assert.Equal(ann.ClientId, shown.clientId);
                Assert.Equal("Ann", shown.clientName);
                Assert.Equal("hello Bob", shown.text);

                Stats("Bob");
                input.value = "hi Ann";
                camera.SimulateOnClickEvent(send.gameObject);
                Assert.Equal(string.Empty, input.value);
                ChatPacket reply = null;
                WebClient.WaitFor(() => annChat.TryReceive(out reply) && reply.ClientId == bob.ClientId);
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
                WebClient.WaitFor(() => annChat.TryReceive(out first));
                Assert.Equal("heard", first.Text);
                WebClient.WaitFor(() => bobChat.TryReceive(out first));
                Assert.Equal("heard", first.Text);

                SignIn("Eve");
                GameCore.Session.sessionData.IdString = "not a session";
                var eveChat = new TCPChatClient();
                eveChat.Connect();
                WebClient.WaitFor(() => { lock (_log) return _log.Exists(l => l.StartsWith("chat: join refused")); });
            }
            finally
            {
                annChat.Leave();
                bobChat.Leave();
            }
        }

        // A friend request: Ann asks Bob (the game's SocialManager puts the invite among the events it
        // posts), Bob gets it with his events and accepts it (the manager's next sync answers the
        // server); then both are friends in the lists the server gives them, and each is told so.
        [Fact]
        public void FriendRequest_AcceptedByTheOther_MakesBothFriends()
        {
            var (ann, bob) = AnnSendsToBob(id => GameCore.Session.SocialManager.SendFriendRequest(id));

            Use(bob);
            var invite = (SharedTypes.FriendInvaiteEventMessage)StoredEvents().Find(e => e.msgType == SharedTypes.EVENT_MESSAGE_TYPES.FRIEND_INVITE).deserializeFromBytes();
            Assert.Equal(ann.ClientId, invite.SenderInfo.friend_Id);
            GameCore.Session.SocialManager.AcceptFriendInvite(invite.SenderInfo.friend_Id);
            GameCore.Session.SocialManager.ProceedSyncCheck(1, 1);
            WebClient.WaitFor(() => bob.Friends.Contains(ann.ClientId));

            foreach (GameServer.Player player in new[] { ann, bob })
            {
                Use(player);
                SharedTypes.FriendInfoLists lists = FriendLists();
                Assert.Equal(player == ann ? bob.ClientId : ann.ClientId, Assert.Single(lists.friendList).friend_Id);
                Assert.Empty(lists.PendingRequests);
                Assert.Contains(StoredEvents(), e => e.msgType == SharedTypes.EVENT_MESSAGE_TYPES.FRIEND_UPDATE);
            }
        }

        // Gifts count for the day they are sent in: the friend lists give the sender today's gifts
        // (how many, to whom), and a new day starts with none.
        [Fact]
        public void Gifts_CountForTheDayTheyAreSentIn()
        {
            var (ann, bob) = AnnSendsToBob(id => GameCore.Session.SocialManager.SendGift(id));

            SharedTypes.FriendInfoLists lists = FriendLists();
            Assert.Equal(1, lists.Restrictions.GiftCounter);
            Assert.Equal(bob.ClientId, Assert.Single(lists.Restrictions.GiftedFriends));
            Assert.True(lists.Restrictions.TimeStamp > GameServer.Services.Now());

            ann.Gifts.TimeStamp = GameServer.Services.Now() - 1;
            lists = FriendLists();
            Assert.Equal(0, lists.Restrictions.GiftCounter);
            Assert.Empty(lists.Restrictions.GiftedFriends);
        }
    }
}
