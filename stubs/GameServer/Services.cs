// Stand-in for the game's server (not the game's real server): see Server.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using SharedTypes;

namespace GameServer
{
    /// <summary>
    /// The methods of the services, as the client's *ServiceProxy classes call them: the arguments in
    /// the order the proxy writes them, the answer of the type it reads.
    /// </summary>
    public class Services
    {
        // The social network prefixes of SharedTypes.SocialType.
        const string Facebook = "fb", Guest = "guest";
        static readonly string[] s_prefixes = { Facebook, "gc", "gpgs", Guest, "ingame" };

        // PlayerWebEventData's members.
        const ushort EventInboxId = 1, EventSender = 2, EventReceiver = 3;
        // UserStats' members.
        const ushort StatsGold = 4, StatsEther = 6;

        readonly Server _server;
        readonly Events _events;
        /// <summary>The last challenge given to each client, until it answers it.</summary>
        readonly Dictionary<uint, byte[]> _challenges = new Dictionary<uint, byte[]>();

        /// <summary>The settings handed to each client at login.</summary>
        public static gmtool.ClientConfig ClientConfig = new gmtool.ClientConfig();

        Services(Server server)
        {
            _server = server;
            _events = new Events(server.Settings.EventsFile);
        }

        State State { get { return _server.State; } }

        public static int Now()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public static byte[] RandomBytes(int count)
        {
            return RandomNumberGenerator.GetBytes(count);
        }

        public static void Register(Server server)
        {
            Services s = new Services(server);

            server.Add("AuthService/Reg", s.Reg, false);
            server.Add("AuthService/GetMergedKeys", s.GetMergedKeys, false);
            server.Add("AuthService/AuthRequest", s.AuthRequest, false);
            server.Add("AuthService/AuthChallangeResponse", s.AuthChallangeResponse, false);

            server.Add("Info/CheckOK", c => Reply.Ok(), false);
            server.Add("Info/GetServerInfo", c => Reply.Ok("Game server stand-in " + server.Settings.ServerVersion + " at " + server.Address + ", " + s.State.Players.Count + " players"), false);
            server.Add("Info/GetServerVersion", c => Reply.Ok(server.Settings.ServerVersion), false);
            server.Add("Info/GetServerAddress", c => Reply.Ok(server.Address), false);
            server.Add("Benchmark/Ping", c => Reply.Ok(Now().ToString()), false);

            server.Add("ClientConfigService/GetClientConfig", c => Reply.Ok(ClientConfig));
            server.Add("GameDataBundleService/getGameDataBundleDescriptor", s.GetGameDataBundleDescriptor, false);

            server.Add("DataSync/Ping", c => Reply.Ok());
            server.Add("DataSync/GetUserStats", c => s.GetSync(c, "UserStats"));
            server.Add("DataSync/GetUnitCollection", c => s.GetSync(c, "UnitCollection"));
            server.Add("DataSync/CommitUserStats", c => s.CommitSync(c, "UserStats"));
            server.Add("DataSync/CommitUnitCollection", c => s.CommitSync(c, "UnitCollection"));

            server.Add("EventManager/syncInboxCounters", s.SyncInboxCounters);
            server.Add("EventManager/getStoredEvents", c => { s._events.HandOut(c.Player); return s.GetStoredEvents(c); });
            server.Add("EventManager/postClientEvents", s.PostClientEvents);

            // Server time, in Unix seconds: ItemMall's as a double, the others' as an int.
            server.Add("ItemMallService/GetServerTime", c => Reply.Ok((double)Now()));
            server.Add("OffersService/GetServerTime", c => Reply.Ok(Now()), false);
            server.Add("RateUsService/GetServerTime", c => Reply.Ok(Now()));
            server.Add("GameEventsService/GetCurrentTime", c => Reply.Ok(Now()));
            server.Add("OffersService/GetInactivityTime", s.GetInactivityTime);

            // Content handed out by revision: the document set for it, and whether a revision is its.
            s.Content("ItemMallService/GetStoreLayout", null);
            s.Content("OffersService/GetOfferBundle", "OffersService/ValidateOffer");
            s.Content("RateUsService/GetRateUs", "RateUsService/ValidateRateUs");
            s.Content("RemoteDataService/GetRemoteData", "RemoteDataService/ValidateRevision");
            s.Content("GameEventsService/GetGameEventsData", "GameEventsService/ValidateEventsRevision");
            s.Content("GoogleQuestsRewardsService/GetGoogleQuestsRewards", "GoogleQuestsRewardsService/ValidateRevision");
            s.Content("FBRewardsService/GetFBRewards", "FBRewardsService/ValidateRevision");
            s.Content("LeaderboardsService/GetLeagueData", "LeaderboardsService/ValidateLeagueDataRevision");
            s.Content("GameCoefficientsService/GetGameCoefficients", "GameCoefficientsService/ValidateGameCoefficientsRevision");
            server.Add("GameCoefficientsService/ValidateGameCoefficients",
                c => s.Validate(c, "GameCoefficientsService/GetGameCoefficients", c.Arg<RevisionData>().revision));

            // Lists the server was given (armies to fight).
            server.Add("PvPManager/GetSetForApvp", c => s.Document("PvPManager/GetSetForApvp"));
            server.Add("PvPManager/onSearchEnemyForAsyncPvp", c => s.Document("PvPManager/onSearchEnemyForAsyncPvp"));
            server.Add("PvPManager/onSpawnBossInvader", c => s.Document("PvPManager/onSpawnBossInvader"));
            // The arena, its leaderboards and the streamed armies, from the players.
            Arena.Register(server, s._events);

            server.Add("SocialService/Merge", s.Merge, false);
            server.Add("SocialService/GetMergeBundle", s.GetMergeBundle);
            server.Add("SocialService/AddSocialNetwork", s.AddSocialNetwork);
            server.Add("SocialService/RemoveSocialNetwork", s.RemoveSocialNetwork);
            server.Add("SocialService/AddFriend", s.AddFriend);
            server.Add("SocialService/RemoveFriend", s.RemoveFriend);
            server.Add("SocialService/DeclineInvite", s.DeclineInvite);
            server.Add("SocialService/UpdateFriendList", s.UpdateFriendList);
            server.Add("SocialService/AddInvitedFriends", s.AddInvitedFriends);
            server.Add("SocialService/getUserInvites", s.GetUserInvites);
            server.Add("SocialService/uploadImage", c => Reply.Ok(server.KeepImage(c.Arg<byte[]>())));
            server.Add("SocialService/GetSocialData", s.GetSocialData);
            server.Add("SocialService/getFriendLists", s.GetFriendLists);
            server.Add("SocialService/addPlayerFB", SocialCalls.AddPlayerFB);
            server.Add("SocialService/CleanParseInstalls", SocialCalls.CleanParseInstalls);
            server.Add("SocialService/SendMePush", SocialCalls.SendMePush);

            s.LoadContent(server.Settings.ContentFolder);
            RemoteDataParts.Register(server);
        }

        /// <summary>The content the server hands out that a file of the content folder can hold, and its class.</summary>
        static readonly Dictionary<string, Type> s_contentTypes = new Dictionary<string, Type>
        {
            { "RemoteDataService/GetRemoteData", typeof(RemoteData) },
            { "GameCoefficientsService/GetGameCoefficients", typeof(GameCoefficients) },
            { "LeaderboardsService/GetLeagueData", typeof(LeagueData) },
        };

        /// <summary>
        /// The content of the folder (SERVICE.METHOD.json, the object as JSON) that the server doesn't
        /// hold yet, under the revision the object has.
        /// </summary>
        void LoadContent(string folder)
        {
            foreach (KeyValuePair<string, Type> content in s_contentTypes)
            {
                string file = Path.Combine(folder ?? string.Empty, content.Key.Replace('/', '.') + ".json");
                if (State.Documents.ContainsKey(content.Key) || !File.Exists(file))
                    continue;
                IVersioned value = (IVersioned)Newtonsoft.Json.JsonConvert.DeserializeObject(File.ReadAllText(file), content.Value);
                _server.SetDocument(content.Key, value.Revision, Spark.Serialize<object>(value));
            }
        }

        #region Auth

        Reply Reg(Call c)
        {
            string prefix = c.Arg<string>();
            string socialId = c.Arg<string>();
            string name = c.Arg<string>();
            string avatar = c.Arg<string>();
            bool restart = c.Arg<bool>();

            if (Array.IndexOf(s_prefixes, prefix) < 0)
                return Reply.Status(SharedConsts.ServerResponseCodes.BadPrefix);

            // A social id already known logs in to its account again, unless the player restarts:
            // then the id moves to a new account.
            bool social = prefix != Guest && !string.IsNullOrEmpty(socialId);
            Player known = social ? State.FindSocial(prefix, socialId) : null;
            if (known != null && !restart)
                return Reply.Ok(KeyOf(Follow(known)));
            if (known != null)
                known.Social.Remove(prefix);

            Player player = new Player
            {
                ClientId = ++State.LastClientId,
                Key = RandomBytes(32),
                Name = name,
                Avatar = avatar,
                LastSeen = Now(),
            };
            // Players are split between the two test groups as they come.
            player.Group = player.ClientId % 2 == 1 ? SharedConsts.ABTestGroup.A : SharedConsts.ABTestGroup.B;
            if (social)
            {
                player.Social[prefix] = socialId;
                player.SocialNames[prefix] = name;
            }
            State.Players.Add(player);
            return Reply.Ok(KeyOf(player));
        }

        static PlayerKey KeyOf(Player player)
        {
            return new PlayerKey { clientId = player.ClientId, key = player.Key };
        }

        Player Follow(Player player)
        {
            while (player != null && player.MergedInto != 0)
                player = State.Find(player.MergedInto);
            return player;
        }

        Reply GetMergedKeys(Call c)
        {
            Player player = State.Find(c.Arg<uint>());
            if (player == null)
                return Reply.Status(SharedConsts.ServerResponseCodes.UnknownClientId);
            if (player.MergedInto == 0)
                return Reply.Status(SharedConsts.ServerResponseCodes.NoData);
            return Reply.Ok(KeyOf(Follow(player)));
        }

        Reply AuthRequest(Call c)
        {
            uint clientId = c.Arg<uint>();
            Player player = State.Find(clientId);
            if (player == null)
                return Reply.Status(SharedConsts.ServerResponseCodes.UnknownClientId);
            if (player.MergedInto != 0)
                return Reply.Status(SharedConsts.ServerResponseCodes.Merged);

            byte[] challenge = RandomBytes(16);
            _challenges[clientId] = challenge;
            return Reply.Ok(new AuthResponse
            {
                Challange = challenge,
                WebServerAddrs = _server.Address,
                ChatServerAddrs = _server.ChatAddress,
                ChatMute = _server.Settings.ChatMuted.Contains(clientId),
                ClientConfig = ClientConfig,
                CDNServerAddrs = _server.CdnAddress,
                ABinfo = new ABGroupInfo { group = player.Group },
                clientIP = c.From == null ? string.Empty : c.From.Address.ToString(),
            });
        }

        /// <summary>The client answers the challenge with its hash under the account key: then a session opens.</summary>
        Reply AuthChallangeResponse(Call c)
        {
            uint clientId = c.Arg<uint>();
            byte[] answer = c.Arg<byte[]>();
            Player player = State.Find(clientId);
            if (player == null)
                return Reply.Status(SharedConsts.ServerResponseCodes.UnknownClientId);

            byte[] challenge;
            if (!_challenges.TryGetValue(clientId, out challenge))
                return Reply.Status(SharedConsts.ServerResponseCodes.WrongChallangeResponse);
            _challenges.Remove(clientId);
            if (!Integrity.cmpHash(answer, new Integrity.Hash { Key = player.Key }.calculateHash(challenge)))
                return Reply.Status(SharedConsts.ServerResponseCodes.WrongChallangeResponse);

            Session session = _server.OpenSession(clientId);
            return Reply.Ok(new SessionData { IdString = session.Id, Key = session.Key });
        }

        #endregion

        Reply GetGameDataBundleDescriptor(Call c)
        {
            if (!Directory.Exists(_server.Settings.DataFolder))
                return Reply.Status(SharedConsts.ServerResponseCodes.NoData);
            return Reply.Ok(new AssetBundleData { version = _server.Settings.DataBundleVersion, CDNServer = _server.CdnAddress });
        }

        #region Data sync

        Reply GetSync(Call c, string name)
        {
            byte[] data;
            if (!c.Player.Sync.TryGetValue(name, out data))
                return Reply.Status(SharedConsts.ServerResponseCodes.NoData);
            return Reply.Raw(data);
        }

        /// <summary>
        /// A commit is taken when it was made on the revision the server has (0 before the first one);
        /// the server keeps it under the next revision, as the client counts it. Any other is refused
        /// (false), and the client then fetches the server's copy.
        /// </summary>
        Reply CommitSync(Call c, string name)
        {
            byte[] data = c.Arg<byte[]>();
            byte[] stored;
            int revision = c.Player.Sync.TryGetValue(name, out stored) ? SyncBlob.GetRevision(stored) : 0;
            if (data == null || SyncBlob.GetRevision(data) != revision)
                return Reply.Ok(false);
            c.Player.Sync[name] = SyncBlob.WithRevision(data, revision + 1);
            Reply reply = Reply.Ok(true);
            // The committed stats' gold and ether on the console.
            if (name == "UserStats")
                reply.Note = " (gold " + SyncBlob.GetUInt(data, StatsGold) + ", ether " + SyncBlob.GetUInt(data, StatsEther) + ")";
            return reply;
        }

        #endregion

        #region Events

        Reply SyncInboxCounters(Call c)
        {
            return Reply.Ok(new InboxCounters { Received = c.Player.Delivered, Sent = c.Player.Sent });
        }

        Reply GetStoredEvents(Call c)
        {
            uint lastReceived = c.Arg<uint>();
            if (lastReceived > c.Player.LastInboxId)
                return Reply.Status(SharedConsts.ServerResponseCodes.LogicError);
            List<byte[]> events = c.Player.Inbox.FindAll(e => SyncBlob.GetUInt(e, EventInboxId) > lastReceived);
            if (events.Count == 0)
                return Reply.Status(SharedConsts.ServerResponseCodes.NoData);
            c.Player.Delivered = Math.Max(c.Player.Delivered, SyncBlob.GetUInt(events[events.Count - 1], EventInboxId));
            return Reply.Raw(SyncBlob.JoinList(events));
        }

        /// <summary>
        /// Each event goes to its receiver's inbox. Events to the server (receiver 0) are counted as sent
        /// and go to the part that takes their type (a won arena battle); the others, such as an order to
        /// validate, go no further: the stand-in has no billing, so none is answered.
        /// </summary>
        Reply PostClientEvents(Call c)
        {
            List<byte[]> events = SyncBlob.SplitList(c.RawArg()) ?? new List<byte[]>();
            uint lastPosted = c.Arg<uint>();
            if (lastPosted != c.Player.Sent)
                return Reply.Status(SharedConsts.ServerResponseCodes.LogicError);
            foreach (byte[] e in events)
            {
                uint receiverId = SyncBlob.GetUInt(e, EventReceiver);
                Player receiver = receiverId == 0 ? null : State.Find(receiverId);
                if (receiver != null)
                {
                    byte[] delivered = SyncBlob.WithUInt(e, EventSender, c.Player.ClientId);
                    receiver.Inbox.Add(SyncBlob.WithUInt(delivered, EventInboxId, ++receiver.LastInboxId));
                    SocialCalls.Delivered(c.Player, receiver, e);
                }
                else if (receiverId == 0)
                    _events.Take(c.Player, e);
                c.Player.Sent++;
            }
            return Reply.Ok();
        }

        #endregion

        Reply GetInactivityTime(Call c)
        {
            Player hero = State.Find(c.Arg<uint>());
            if (hero == null)
                return Reply.Status(SharedConsts.ServerResponseCodes.UnknownClientId);
            return Reply.Ok(Now() - hero.LastSeen);
        }

        #region Content

        void Content(string get, string validate)
        {
            _server.Add(get, c => Document(get));
            if (validate != null)
                _server.Add(validate, c => Validate(c, get, c.Arg<int>()));
        }

        Reply Document(string name)
        {
            Document document;
            if (!State.Documents.TryGetValue(name, out document))
                return Reply.Status(SharedConsts.ServerResponseCodes.NoData);
            return Reply.Raw(document.Bytes);
        }

        Reply Validate(Call c, string name, int revision)
        {
            Document document;
            return Reply.Ok(State.Documents.TryGetValue(name, out document) && document.Revision == revision);
        }

        #endregion

        #region Social

        Reply Merge(Call c)
        {
            Player mine = State.Find(c.Arg<uint>());
            string prefix = c.Arg<string>();
            string socialId = c.Arg<string>();
            string name = c.Arg<string>();
            bool mineIsChosen = c.Arg<bool>();
            Player other = State.FindSocial(prefix, socialId);
            if (mine == null || other == null)
                return Reply.Status(SharedConsts.ServerResponseCodes.UnknownClientId);
            if (other == mine)
                return Reply.Ok();

            // The account not chosen is merged into the chosen one, which keeps the social id.
            Player kept = mineIsChosen ? mine : other;
            Player dropped = mineIsChosen ? other : mine;
            dropped.Social.Remove(prefix);
            kept.Social[prefix] = socialId;
            kept.SocialNames[prefix] = name;
            dropped.MergedInto = kept.ClientId;
            return Reply.Ok();
        }

        Reply GetMergeBundle(Call c)
        {
            string prefix = c.Arg<string>();
            string socialId = c.Arg<string>();
            Player other = State.FindSocial(prefix, socialId);
            if (other == null)
                return Reply.Status(SharedConsts.ServerResponseCodes.NoData);
            return Reply.Ok(new MergeBundle
            {
                mine = SocialCalls.Info(c.Player),
                other = SocialCalls.Info(other),
            });
        }

        Reply AddSocialNetwork(Call c)
        {
            string prefix = c.Arg<string>();
            string socialId = c.Arg<string>();
            string name = c.Arg<string>();
            if (Array.IndexOf(s_prefixes, prefix) < 0)
                return Reply.Status(SharedConsts.ServerResponseCodes.BadPrefix);
            Player owner = State.FindSocial(prefix, socialId);
            if (owner != null && owner != c.Player)
                return Reply.Status(SharedConsts.ServerResponseCodes.UsedSocial);
            string bound;
            if (c.Player.Social.TryGetValue(prefix, out bound) && bound != socialId)
                return Reply.Status(SharedConsts.ServerResponseCodes.LogicError);
            c.Player.Social[prefix] = socialId;
            c.Player.SocialNames[prefix] = name;
            return Reply.Ok();
        }

        Reply RemoveSocialNetwork(Call c)
        {
            string prefix = c.Arg<string>();
            c.Player.Social.Remove(prefix);
            c.Player.SocialNames.Remove(prefix);
            return Reply.Ok();
        }

        /// <summary>A friend request, or the answer to one: two players who asked each other are friends.</summary>
        Reply AddFriend(Call c)
        {
            c.Arg<string>();
            Player friend = State.Find(c.Arg<uint>());
            if (friend == null || friend == c.Player)
                return Reply.Status(SharedConsts.ServerResponseCodes.UnknownClientId);
            MakeFriends(c.Player, friend);
            return Reply.Ok();
        }

        static void MakeFriends(Player player, Player friend)
        {
            if (player.Friends.Contains(friend.ClientId))
                return;
            if (player.FriendRequests.Contains(friend.ClientId))
                SocialCalls.Befriend(player, friend);
            else if (!friend.FriendRequests.Contains(player.ClientId))
            {
                friend.FriendRequests.Add(player.ClientId);
            }
        }

        Reply RemoveFriend(Call c)
        {
            uint friendId = c.Arg<uint>();
            c.Player.Friends.Remove(friendId);
            Player friend = State.Find(friendId);
            if (friend != null && friend.Friends.Remove(c.Player.ClientId))
                Events.Send(friend, EVENT_MESSAGE_TYPES.FRIEND_UPDATE, null);
            return Reply.Ok();
        }

        Reply DeclineInvite(Call c)
        {
            c.Player.FriendRequests.Remove(c.Arg<uint>());
            return Reply.Ok();
        }

        /// <summary>The player's friends on a social network who play too become friends in the game.</summary>
        Reply UpdateFriendList(Call c)
        {
            string prefix = c.Arg<string>();
            List<string> socialIds = c.Arg<List<string>>() ?? new List<string>();
            foreach (string socialId in socialIds)
            {
                Player friend = State.FindSocial(prefix, socialId);
                if (friend != null && friend != c.Player)
                    SocialCalls.Befriend(c.Player, friend);
            }
            return Reply.Ok();
        }

        Reply AddInvitedFriends(Call c)
        {
            foreach (string socialId in c.Arg<List<string>>() ?? new List<string>())
                if (!c.Player.InvitedSocialIds.Contains(socialId))
                    c.Player.InvitedSocialIds.Add(socialId);
            return Reply.Ok();
        }

        /// <summary>The player's accounts on the social networks, under the player's name there.</summary>
        Reply GetSocialData(Call c)
        {
            SocialAggregator data = new SocialAggregator();
            string id;
            if (c.Player.Social.TryGetValue(Facebook, out id))
                data.fb = new FacebookData { id = id, name = SocialName(c.Player, Facebook) };
            if (c.Player.Social.TryGetValue("gc", out id))
                data.gc = new GameCenterData { id = id, name = SocialName(c.Player, "gc") };
            if (c.Player.Social.TryGetValue("gpgs", out id))
                data.gpgs = new GameServicesData { id = id, name = SocialName(c.Player, "gpgs") };
            return Reply.Ok(data);
        }

        static string SocialName(Player player, string prefix)
        {
            string name;
            return player.SocialNames.TryGetValue(prefix, out name) ? name : null;
        }

        /// <summary>
        /// The player's friends, each with the furthest main mission unlocked and the deck (from what
        /// they synced), the friend requests the player sent that wait for an answer, and the gifts the
        /// player sent today.
        /// </summary>
        Reply GetFriendLists(Call c)
        {
            FriendInfoLists lists = new FriendInfoLists { Restrictions = SocialCalls.GiftsToday(c.Player) };
            foreach (uint friendId in c.Player.Friends)
            {
                Player friend = State.Find(friendId);
                if (friend != null)
                    lists.friendList.Add(SocialCalls.Info(friend));
            }
            foreach (Player other in State.Players)
                if (other.FriendRequests.Contains(c.Player.ClientId))
                    lists.PendingRequests.Add(new PendingRequestInfo { id = other.ClientId, name = other.Name });
            return Reply.Ok(lists);
        }

        /// <summary>How many of the friends the player invited on Facebook have come to play.</summary>
        Reply GetUserInvites(Call c)
        {
            int count = 0;
            foreach (string socialId in c.Player.InvitedSocialIds)
                if (State.FindSocial(Facebook, socialId) != null)
                    count++;
            return Reply.Ok(count);
        }

        #endregion
    }
}
