// Stand-in for the game's server (not the game's real server): see Server.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SharedTypes;
using static Spark;

namespace GameServer
{
    public partial class Player
    {
        [Member(102)] public ArenaRecord Arena { get; set; } = new ArenaRecord();
    }

    /// <summary>A player's arena: the points won in each season, and the enemies of the pick it was last given.</summary>
    public class ArenaRecord
    {
        [Member(1)] public Dictionary<int, int> SeasonPoints { get; set; } = new Dictionary<int, int>();
        [Member(2)] public int PickSeason { get; set; }
        [Member(3)] public int PickNum { get; set; }
        /// <summary>The client ids of the pick's enemies not beaten yet.</summary>
        [Member(4)] public List<uint> Enemies { get; set; } = new List<uint>();
        /// <summary>Counts the changes of the enemy list: a new pick, an enemy beaten.</summary>
        [Member(5)] public int EnemyListRevision { get; set; }
        /// <summary>The last season whose reward the player was sent.</summary>
        [Member(6)] public int RewardedSeason { get; set; }

        public int Points(int season)
        {
            int points;
            return SeasonPoints.TryGetValue(season, out points) ? points : 0;
        }

        public int PointsBefore(int season)
        {
            return SeasonPoints.Where(p => p.Key < season).Sum(p => p.Value);
        }
    }

    /// <summary>
    /// The arena's times and rules, from PvPArena.json in the content folder: the first season's start
    /// (Unix seconds), the length of a season and of a pick, how many enemies a pick has, how many
    /// players a division holds, how many armies a streamed set holds, and the points a player needs
    /// before a season to play it in each league (by league id).
    /// </summary>
    public class ArenaSettings
    {
        public int seasonStart;
        public int seasonLength = 7 * 24 * 3600;
        public int pickLength = 4 * 3600;
        public int enemies = 5;
        public int divisionSize = 50;
        public int streamedArmies = 10;
        public Dictionary<int, int> leagueMinPoints = new Dictionary<int, int>();
    }

    /// <summary>
    /// The rating arena and the PvP armies, computed from the players the server keeps: the season
    /// and pick from the time, a player's league from the points won before the season, divisions of
    /// a league's players in the order they came, the leaderboards from the points, the enemies from
    /// the other players' decks (as they synced their unit collections). A won rating battle, posted
    /// as a PVP_ARENA_VICTORY event with the beaten army's id, gives the league's points once per
    /// enemy of the pick; an ended season sends each player with points the reward of its place in
    /// its division (PVP_ARENA_REWARD).
    /// </summary>
    public class Arena
    {
        const string LeagueDocument = "LeaderboardsService/GetLeagueData";

        // UserStats' members PlayerName, CurrentMissionId, CompletedMissions, MaxUnlockedMainMissionId and Avatar.
        internal class StatsView
        {
            [Member(3)] public string PlayerName { get; set; }
            [Member(39)] public int CurrentMissionId { get; set; }
            [Member(40)] public List<int> CompletedMissions { get; set; }
            [Member(49)] public int MaxUnlockedMainMissionId { get; set; }
            [Member(52)] public string Avatar { get; set; }
        }

        readonly Server _server;
        readonly ArenaSettings _settings;

        Arena(Server server, ArenaSettings settings)
        {
            _server = server;
            _settings = settings;
        }

        State State { get { return _server.State; } }

        public static void Register(Server server, Events events)
        {
            string file = Path.Combine(server.Settings.ContentFolder ?? string.Empty, "PvPArena.json");
            Arena arena = new Arena(server, File.Exists(file) ? JsonConvert.DeserializeObject<ArenaSettings>(File.ReadAllText(file)) : new ArenaSettings());
            server.Add("PvPManager/onGetPvPArenaInfo", arena.GetArenaInfo);
            server.Add("LeaderboardsService/GetLocalRecords", arena.GetLocalRecords);
            server.Add("LeaderboardsService/GetGlobalRecords", arena.GetGlobalRecords);
            server.Add("LeaderboardsService/GetFriendRecords", arena.GetFriendRecords);
            server.Add("PvPManager/GetStreamedSetForApvp", arena.GetStreamedSet);
            events.Takers[EVENT_MESSAGE_TYPES.PVP_ARENA_VICTORY] = arena.OnVictory;
            events.Sources.Add(arena.SendSeasonRewards);
        }

        #region Time

        /// <summary>The season at a time, counted from 1; 0 before the first one.</summary>
        int Season(int time)
        {
            return time < _settings.seasonStart ? 0 : (time - _settings.seasonStart) / _settings.seasonLength + 1;
        }

        int SeasonEnd(int season)
        {
            return _settings.seasonStart + season * _settings.seasonLength;
        }

        /// <summary>The season and the pick in it now, each with its end.</summary>
        PvPArenaInfo Now()
        {
            int now = Services.Now();
            int season = Season(now);
            if (season == 0)
                return new PvPArenaInfo { seasonEndTime = _settings.seasonStart, pickEndTime = _settings.seasonStart };
            int begin = SeasonEnd(season - 1);
            int pick = (now - begin) / _settings.pickLength + 1;
            return new PvPArenaInfo
            {
                seasonNum = season,
                seasonEndTime = SeasonEnd(season),
                pickNum = pick,
                pickEndTime = Math.Min(begin + pick * _settings.pickLength, SeasonEnd(season)),
            };
        }

        #endregion

        #region Players

        /// <summary>The players in the arena: those who synced a unit collection, and the one asking, in the order they came.</summary>
        List<Player> Members(Player asking)
        {
            return State.Players.Where(p => p == asking || (p.MergedInto == 0 && p.Sync.ContainsKey("UnitCollection"))).OrderBy(p => p.ClientId).ToList();
        }

        LeagueData Leagues()
        {
            Document document;
            return State.Documents.TryGetValue(LeagueDocument, out document) ? Spark.Deserialize<LeagueData>(document.Bytes) : new LeagueData();
        }

        /// <summary>The league a player plays a season in: the highest whose points it had won before the season.</summary>
        LeagueInfo League(LeagueData leagues, Player player, int season)
        {
            int before = player.Arena.PointsBefore(season);
            return leagues.leagues.Where(l => MinPoints(l) <= before).OrderBy(MinPoints).LastOrDefault();
        }

        int MinPoints(LeagueInfo league)
        {
            int min;
            _settings.leagueMinPoints.TryGetValue(league.Id, out min);
            return min;
        }

        int LeagueId(LeagueData leagues, Player player, int season)
        {
            LeagueInfo league = League(leagues, player, season);
            return league == null ? 0 : league.Id;
        }

        /// <summary>The players of the player's league and division in a season, with the division's number.</summary>
        List<Player> Division(LeagueData leagues, Player player, int season, out int division)
        {
            int leagueId = LeagueId(leagues, player, season);
            List<Player> league = Members(player).Where(p => LeagueId(leagues, p, season) == leagueId).ToList();
            int size = Math.Max(1, _settings.divisionSize);
            division = league.IndexOf(player) / size;
            return league.Skip(division * size).Take(size).ToList();
        }

        static List<Player> Ranked(IEnumerable<Player> players, Func<Player, int> points)
        {
            return players.OrderByDescending(points).ThenBy(p => p.ClientId).ToList();
        }

        static int Total(Player player)
        {
            return player.Arena.SeasonPoints.Values.Sum();
        }

        internal static StatsView Stats(Player player)
        {
            byte[] stats;
            return player.Sync.TryGetValue("UserStats", out stats) ? Spark.Deserialize<StatsView>(stats) : new StatsView();
        }

        /// <summary>The deck the player synced, slot by slot (an empty slot is null).</summary>
        static List<UnitInstance> Deck(Player player)
        {
            byte[] bytes;
            if (!player.Sync.TryGetValue("UnitCollection", out bytes))
                return new List<UnitInstance>();
            UnitCollection collection = Spark.Deserialize<UnitCollection>(bytes);
            return collection.Deck.Select(id => collection.Units.Find(u => u != null && u.CollectionId == id)).ToList();
        }

        internal static ArmyDescription Army(Player player)
        {
            StatsView stats = Stats(player);
            string fbid;
            player.Social.TryGetValue("fb", out fbid);
            return new ArmyDescription
            {
                armyId = player.ClientId,
                armyName = string.IsNullOrEmpty(stats.PlayerName) ? player.Name : stats.PlayerName,
                armyIcon = string.IsNullOrEmpty(stats.Avatar) ? player.Avatar : stats.Avatar,
                fbid = fbid,
                deck = Deck(player),
            };
        }

        List<LeaderboardRecord> Records(List<Player> ranked, Func<Player, int> points)
        {
            List<LeaderboardRecord> records = new List<LeaderboardRecord>();
            foreach (Player player in ranked)
            {
                ArmyDescription army = Army(player);
                records.Add(new LeaderboardRecord
                {
                    clientId = player.ClientId,
                    playerName = army.armyName,
                    position = records.Count,
                    scores = points(player),
                    army = army.deck,
                    avatar = army.armyIcon,
                });
            }
            return records;
        }

        #endregion

        #region Picks and victories

        /// <summary>
        /// The pick's enemies, chosen when the player first asks in a pick: the other players with a
        /// deck whose points are nearest the player's.
        /// </summary>
        void UpdatePick(Player player, PvPArenaInfo now)
        {
            ArenaRecord arena = player.Arena;
            if (arena.PickSeason == now.seasonNum && arena.PickNum == now.pickNum)
                return;
            arena.PickSeason = now.seasonNum;
            arena.PickNum = now.pickNum;
            arena.Enemies = now.seasonNum == 0 ? new List<uint>() : Members(player)
                .Where(p => p != player && Deck(p).Any(u => u != null))
                .OrderBy(p => Math.Abs(Total(p) - Total(player))).ThenBy(p => p.ClientId)
                .Take(_settings.enemies).Select(p => p.ClientId).ToList();
            arena.EnemyListRevision++;
        }

        /// <summary>A rating battle won against an enemy of the pick: the player's league's points, once.</summary>
        void OnVictory(Player player, PlayerWebEventData victory)
        {
            object enemyId = victory.deserializeFromBytes();
            PvPArenaInfo now = Now();
            UpdatePick(player, now);
            if (!(enemyId is uint) || !player.Arena.Enemies.Remove((uint)enemyId))
                return;
            LeagueInfo league = League(Leagues(), player, now.seasonNum);
            player.Arena.SeasonPoints[now.seasonNum] = player.Arena.Points(now.seasonNum) + (league == null ? 1 : league.pvpPoints);
            player.Arena.EnemyListRevision++;
        }

        /// <summary>
        /// The reward of each ended season the player won points in: the goods of its place in its
        /// division, by the ranges of its league's rewards.
        /// </summary>
        void SendSeasonRewards(Player player)
        {
            int season = Season(Services.Now());
            LeagueData leagues = Leagues();
            foreach (int ended in player.Arena.SeasonPoints.Keys.Where(s => s > player.Arena.RewardedSeason && s < season && player.Arena.Points(s) > 0).OrderBy(s => s).ToList())
            {
                LeagueInfo league = League(leagues, player, ended);
                int division;
                int place = Ranked(Division(leagues, player, ended, out division), p => p.Arena.Points(ended)).IndexOf(player);
                int offset = 0;
                foreach (LeagueReward reward in league == null ? new List<LeagueReward>() : league.leagueRewards)
                {
                    if (offset + reward.count > place)
                    {
                        Events.Send(player, EVENT_MESSAGE_TYPES.PVP_ARENA_REWARD, new PvPArenaRewardMessage
                        {
                            goodsId = reward.goodId,
                            timeStamp = SeasonEnd(ended),
                            rank = place + 1,
                            leagueName = league.name,
                        });
                        break;
                    }
                    offset += reward.count;
                }
            }
            player.Arena.RewardedSeason = Math.Max(player.Arena.RewardedSeason, season - 1);
        }

        #endregion

        #region Calls

        /// <summary>
        /// The player's arena now. The enemy list is left out (null) when the client has it: the pick
        /// end time and the list revision it sent are the server's.
        /// </summary>
        Reply GetArenaInfo(Call c)
        {
            int clientPickEndTime = c.Arg<int>();
            int clientRevision = c.Arg<int>();
            PvPArenaInfo now = Now();
            UpdatePick(c.Player, now);
            LeagueData leagues = Leagues();
            int division;
            List<Player> local = Ranked(Division(leagues, c.Player, now.seasonNum, out division), p => p.Arena.Points(now.seasonNum));
            List<Player> global = Ranked(Members(c.Player), Total);
            ArenaRecord arena = c.Player.Arena;
            bool clientHasList = clientPickEndTime == now.pickEndTime && clientRevision == arena.EnemyListRevision;
            _server.Log("arena: " + Army(c.Player).armyName + " has " + arena.Points(now.seasonNum) + " points, place " + (local.IndexOf(c.Player) + 1)
                + ", enemies: " + string.Join(", ", arena.Enemies.Select(id => State.Find(id)).Where(p => p != null).Select(p => Army(p).armyName)));
            return Reply.Ok(new PvPArenaPlayerInfo
            {
                arenaInfo = now,
                playerLeagueId = LeagueId(leagues, c.Player, now.seasonNum),
                playerLocalPoints = arena.Points(now.seasonNum),
                playerLocalPosition = local.IndexOf(c.Player),
                playerGlobalPoints = Total(c.Player),
                playerGlobalPosition = global.IndexOf(c.Player),
                playerDivisionId = division,
                enemyList = new PvPArenaPlayerInfo.EnemyList
                {
                    revision = arena.EnemyListRevision,
                    list = clientHasList ? null : arena.Enemies.Select(id => State.Find(id)).Where(p => p != null).Select(Army).ToList(),
                },
            });
        }

        /// <summary>A page of the records; past the last one, NoData, which the client takes as the list's end.</summary>
        Reply Page(List<LeaderboardRecord> records, int skip, int count)
        {
            List<LeaderboardRecord> page = Logged(records.Skip(Math.Max(skip, 0)).Take(Math.Max(count, 0)).ToList());
            return page.Count > 0 ? Reply.Ok(page) : Reply.Status(SharedConsts.ServerResponseCodes.NoData);
        }

        /// <summary>A leaderboard page as the server answers it, logged: each place, name and points.</summary>
        List<LeaderboardRecord> Logged(List<LeaderboardRecord> records)
        {
            if (records.Count > 0)
                _server.Log("leaderboard: " + string.Join(", ", records.Select(r => (r.position + 1) + ". " + r.playerName + " " + r.scores)));
            return records;
        }

        /// <summary>The player's division this season, by the season's points: a page of it.</summary>
        Reply GetLocalRecords(Call c)
        {
            int skip = c.Arg<int>();
            int count = c.Arg<int>();
            int season = Season(Services.Now());
            int division;
            Func<Player, int> points = p => p.Arena.Points(season);
            return Page(Records(Ranked(Division(Leagues(), c.Player, season, out division), points), points), skip, count);
        }

        /// <summary>All the arena's players, by the points of all seasons: a page of them.</summary>
        Reply GetGlobalRecords(Call c)
        {
            int skip = c.Arg<int>();
            int count = c.Arg<int>();
            return Page(Records(Ranked(Members(c.Player), Total), Total), skip, count);
        }

        /// <summary>The player's friends, by the points of all seasons (the client adds the player).</summary>
        Reply GetFriendRecords(Call c)
        {
            List<Player> friends = c.Player.Friends.Select(id => State.Find(id)).Where(p => p != null).ToList();
            return Reply.Ok(Logged(Records(Ranked(friends, Total), Total)));
        }

        /// <summary>
        /// Armies for a mission's PvP battles: the decks of the other players who are on the mission or
        /// have completed it, the last seen first.
        /// </summary>
        Reply GetStreamedSet(Call c)
        {
            int missionId = c.Arg<int>();
            return Reply.Ok(Members(c.Player)
                .Where(p => p != c.Player && Deck(p).Any(u => u != null))
                .Where(p =>
                {
                    StatsView stats = Stats(p);
                    return stats.CurrentMissionId == missionId || (stats.CompletedMissions != null && stats.CompletedMissions.Contains(missionId));
                })
                .OrderByDescending(p => p.LastSeen)
                .Take(_settings.streamedArmies).Select(Army).ToList());
        }

        #endregion
    }
}
