using System;
using System.Collections.Generic;
using System.Reflection;
using asynctcpchat;
using ChatProtocol;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Players together on the server stand-in: the chat through the game's chat client and window, friend
    // requests and gifts through the social window (the game's windows as the host's windows scene has them).
    public class SocialTests : IDisposable
    {
        private readonly GameServer.Server _server;
        private readonly List<string> _log = new List<string>();
        private readonly WebClient _client;
        private readonly Dictionary<uint, Logic.LogicSession> _sessions = new Dictionary<uint, Logic.LogicSession>();
        private string _params;
        private GameObject _uiRoot;
        private UICamera _camera;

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
            if (_uiRoot != null)
            {
                Windows().Clear();
                EoUIRoot._activeWindows.Clear();
                UnityEngine.Object.DestroyImmediate(_uiRoot);
                UnityEngine.Object.DestroyImmediate(_camera.gameObject);
            }
            if (_params != null)
                System.IO.Directory.Delete(_params, true);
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

        // Two players in the chat: the first with a chat client of its own, the second, whose game
        // plays, with the game's and its chat window open.
        private (GameServer.Player, TCPChatClient, GameServer.Player, ChatWindow) InTheChat(string first, string second)
        {
            GameServer.Player firstPlayer = SignIn(first);
            TCPChatClient firstChat = JoinChat();
            GameServer.Player secondPlayer = SignIn(second);
            GameCore.ChatClient = JoinChat();
            ChatWindow window = Window<ChatWindow>();
            window.show(UIWindow.WindowMode.NotAnimated);
            Tap(window, "_openButton");
            return (firstPlayer, firstChat, secondPlayer, window);
        }

        // Ann and Bob, friends on the server; Ann's game has her friends list and shows it in the social window.
        private (GameServer.Player, GameServer.Player, SocialWindow) FriendsInAnnsSocialWindow()
        {
            GameServer.Player bob = SignIn("Bob");
            GameServer.Player ann = SignIn("Ann");
            GameServer.SocialCalls.Befriend(ann, bob);
            Stats("Ann");
            ShippedParams();
            GameCore.Session.SocialManager.friendLists = FriendLists();
            SocialWindow social = Window<SocialWindow>();
            social.show(UIWindow.WindowMode.NotAnimated);
            Engine.Step();
            return (ann, bob, social);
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

        // The windows scene's window of the class, as the host builds it, under a UI root and
        // registered as the game finds it (EoUIRoot.get).
        private T Window<T>() where T : UIWindow
        {
            if (_uiRoot == null)
            {
                HostRun.GameConstPrefabs();
                _uiRoot = new GameObject("ui root");
                EoUIRoot.uiRoot = _uiRoot.AddComponent<UIRoot>();
                _camera = new GameObject("ui camera").AddComponent<Camera>().gameObject.AddComponent<UICamera>();
            }
            var window = (T)typeof(Program).GetMethod("Window", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { typeof(T) });
            window.transform.parent = _uiRoot.transform;
            Windows()[typeof(T)] = window;
            return window;
        }

        private static Dictionary<Type, UIWindow> Windows()
        {
            return (Dictionary<Type, UIWindow>)typeof(EoUIRoot).GetField("_instances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        // A user's tap on the shown object at the end of the path, through the UI camera.
        private void Tap(Component window, string path)
        {
            Transform found = Array.Find(window.GetComponentsInChildren<Transform>(), t => t.gameObject.activeInHierarchy && ("/" + Path(t)).EndsWith("/" + path));
            Assert.True(found != null, "not shown: " + path);
            _camera.SimulateOnClickEvent(found.gameObject);
            Engine.Step();
        }

        private static string Path(Transform t)
        {
            return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
        }

        // The player's game takes the event of the type sent to the player (with the game's handler of
        // it), and the player accepts it among the messages of the social window.
        private void Accept(SocialWindow social, GameServer.Player player, SharedTypes.EVENT_MESSAGE_TYPES type, Action<SharedTypes.PlayerWebEventData> handler)
        {
            Use(player);
            Stats(player.Name);
            handler(StoredEvents().Find(e => e.msgType == type));
            social.show(UIWindow.WindowMode.NotAnimated);
            Engine.Step();
            Tap(social, "SocialWindow/_messagesButton");
            Tap(social, "_acceptButton");
        }

        // The game parameters shipped in data/Resources (a copy, as the engine keeps an asset it
        // loaded from a file).
        private void ShippedParams()
        {
            _params = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "social-tests-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_params, "Serialized"));
            System.IO.File.Copy(System.IO.Path.Combine(HostRun.RepositoryRoot(), "data", "Resources", "Serialized", "GameParamStorage.asset"), System.IO.Path.Combine(_params, "Serialized", "GameParamStorage.asset"));
            string resources = Engine.ResourcesPath;
            Engine.ResourcesPath = _params;
            Resources.Load("Serialized/GameParamStorage", typeof(ScriptableObject));
            Engine.ResourcesPath = resources;
        }

        // Two players in the chat: what one sends through the game's chat client shows as a row of
        // the other's chat window (the sender's id, name and text), and what the other types in the
        // window and sends with its button reaches the first.
        [Fact]
        public void Chat_AMessageOfOnePlayerShowsInTheOthersWindow_AndTheReplyComesBack()
        {
            var (ann, annChat, bob, window) = InTheChat("Ann", "Bob");

            try
            {
                Assert.True(annChat.Send("Ann", "hello Bob"));
                WebClient.WaitFor(() => window.GetComponentsInChildren<ChatEntry>().Length == 1);
                ChatEntry shown = window.GetComponentInChildren<ChatEntry>();
                Assert.Equal(ann.ClientId, shown.clientId);
                Assert.Equal("Ann", shown.clientName);
                Assert.Equal("hello Bob", shown.text);

                Stats("Bob");
                Tap(window, "_input");
                Engine.SetInputString("hi Ann");
                Engine.Step();
                Tap(window, "_sendButton");
                Assert.Equal(string.Empty, window.GetComponentInChildren<UIInput>().value);
                ChatPacket reply = null;
                WebClient.WaitFor(() => annChat.TryReceive(out reply) && reply.ClientId == bob.ClientId);
                Assert.Equal("Bob", reply.ClientName);
                Assert.Equal("hi Ann", reply.Text);
            }
            finally
            {
                annChat.Leave();
                GameCore.ChatClient.Leave();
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

        // A friend request from the chat: Ann taps the name on Bob's message in her chat window and
        // picks "add to friends" in the menu that opens; Bob finds the request among his messages in
        // the social window and accepts it; then each one's friends list shows the other.
        [Fact]
        public void FriendRequest_FromTheChatsMenu_AcceptedAmongTheMessages_BothListTheOther()
        {
            var (bob, bobChat, ann, chat) = InTheChat("Bob", "Ann");
            Stats("Ann");
            Window<ChatPopupMenu>();
            SocialWindow social = Window<SocialWindow>();
            try
            {
                bobChat.Send("Bob", "hi");
                WebClient.WaitFor(() => chat.GetComponentInChildren<ChatEntry>() != null);
                Tap(chat, "_nameLabel");
                WebClient.WaitFor(() => EoUIRoot.get<ChatPopupMenu>().isActive());
                Tap(EoUIRoot.get<ChatPopupMenu>(), "_addToFriendsOrSendGiftItem");
                PostEvents();

                Accept(social, bob, SharedTypes.EVENT_MESSAGE_TYPES.FRIEND_INVITE, UserData.OnFriendInvite);
                GameCore.Session.SocialManager.ProceedSyncCheck(1, 1);
                WebClient.WaitFor(() => bob.Friends.Contains(ann.ClientId));
            }
            finally
            {
                bobChat.Leave();
                GameCore.ChatClient.Leave();
            }
            foreach (GameServer.Player player in new[] { ann, bob })
            {
                Use(player);
                GameCore.Session.SocialManager.friendLists = FriendLists();
                social.hide(UIWindow.WindowMode.NotAnimated);
                social.show(UIWindow.WindowMode.NotAnimated);
                Engine.Step();
                Assert.Equal(player == ann ? "Bob" : "Ann", social.GetComponentInChildren<FriendListNodePanel>().GetComponentInChildren<UILabel>().text);
            }
        }

        // A gift from the friends list: Ann taps the gift button of her friend Bob's row in the social
        // window, and it is off then (one gift a friend a day); Bob finds the gift among his messages
        // and accepts it: five friend points.
        [Fact]
        public void Gift_SentFromAFriendsRow_AcceptedAmongTheMessages_GivesFriendPoints()
        {
            var (ann, bob, social) = FriendsInAnnsSocialWindow();

            Tap(social, "smallPanel/_sendGiftButton");
            PostEvents();
            Assert.False(social.GetComponentInChildren<FriendListNodePanel>().sendGiftButton.isEnabled);

            social.hide(UIWindow.WindowMode.NotAnimated);
            Accept(social, bob, SharedTypes.EVENT_MESSAGE_TYPES.FRIEND_GIFT, UserData.OnFriendGift);
            Assert.Equal(5, UserData.Stats.GetResource(SharedTypes.UserResource.FRIENDS_POINTS));
            Assert.Empty(UserData.Stats.MailBox.Entries);
        }

        // Ann removes her friend Bob with the remove button of his row (opened) in the social window: the row goes, and the
        // server, told of it, keeps neither as the other's friend, so the friend lists it gives them bring none back.
        [Fact]
        public void Friend_RemovedFromItsRow_IsNoMoreAFriendOfEitherOnTheServer()
        {
            var (ann, bob, social) = FriendsInAnnsSocialWindow();

            Tap(social, "expandCollider");
            Tap(social, "_bigPanelPrefab(Clone)/_removeButton");
            Assert.Null(social.GetComponentInChildren<FriendListNodePanel>());
            WebClient.WaitFor(() => !ann.Friends.Contains(bob.ClientId));
            Assert.Empty(FriendLists().friendList);
            Use(bob);
            Assert.Empty(FriendLists().friendList);
        }

        // A letter that comes while the social panel's letters tab is open gets a row of its own there.
        [Fact]
        public void SocialPanel_ALetterComingWhileTheLettersTabIsOpen_GetsARow()
        {
            SignIn("Ann");
            Stats("Ann");
            ShippedParams();
            GameCore.Session.SocialManager.friendLists = FriendLists();
            SocialPanelWindow panel = Window<SocialPanelWindow>();
            panel.show(UIWindow.WindowMode.NotAnimated);
            Engine.Step();
            Tap(panel, "_lettersTab");

            UserData.Stats.MailBox.Add(new MailboxEntry { MessageType = MailboxEntry.Type.Gift });
            Assert.Single(panel.GetComponentsInChildren<MessageboxNode>());
        }
    }
}
