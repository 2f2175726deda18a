using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SharedTypes;
using Xunit;

/// <summary>
/// The rating arena through the client's proxies and its own arena code, against the server stand-in
/// with the content shipped in data/Server: two players, each with a deck synced.
/// </summary>
public class ArenaTests : IDisposable
{
    readonly GameServer.Server _server;
    readonly WebClient _client;
    readonly PlayerKey _alpha, _beta;
    readonly PropertyInfo _userStats = typeof(DataSync).GetProperty("UserStats");

    public ArenaTests()
    {
        _server = new GameServer.Server(new GameServer.Settings
        {
            Port = 0,
            StateFile = null,
            DataFolder = "no-data",
            ContentFolder = Path.Combine(HostRun.RepositoryRoot(), "data", "Server"),
        });
        _server.Log = s => { };
        _server.Start();
        _client = new WebClient(_server);
        _alpha = SignUpWithDeck("Alpha", 1);
        _beta = SignUpWithDeck("Beta", 2);
        // The signed in player's stats, where the client buffers the events it posts (made with the game's parameters).
        DataLoader.Run(false);
        UnityEngine.ScriptableObject.CreateInstance<GameParamStorage>();
        DataSync.Base<UserStats> stats = new DataSync.Base<UserStats>("arena-tests.bin");
        typeof(DataSync.Base<UserStats>).GetField("m_workingCopy", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(stats, new UserStats());
        _userStats.SetValue(null, stats);
    }

    public void Dispose()
    {
        _userStats.SetValue(null, null);
        _client.Dispose();
        _server.Stop();
    }

    PlayerKey SignUpWithDeck(string name, int unitId)
    {
        PlayerKey key = _client.Register(name);
        UnitCollection collection = new UnitCollection { Deck = new[] { -1, 10 + unitId, -1 } };
        collection.Units.Add(new UnitInstance { UnitId = unitId, CollectionId = 10 + unitId });
        Assert.True(WebClient.Ask<bool>(done => DataSyncProxy.remoteInstance.CommitUnitCollection(Spark.Serialize(collection), done)));
        return key;
    }

    static PvPArenaPlayerInfo ArenaInfo(int pickEndTime = 0, int revision = 0)
    {
        return WebClient.Ask<PvPArenaPlayerInfo>(done => PvPManagerProxy.remoteInstance.onGetPvPArenaInfo(pickEndTime, revision, done));
    }

    /// <summary>A rating battle won, as Battle tells ArenaPvPManager, and the post of the events it buffered.</summary>
    void Win(uint enemyId)
    {
        Logic.ArenaPvPManager.onVictory(enemyId);
        List<PlayerWebEventData> buffer = UserData.Stats.ClientEventBuffer;
        Assert.Equal(SharedConsts.ServerResponseCodes.OK, WebClient.Ask<SharedConsts.ServerResponseCodes>(done =>
            EventManagerProxy.remoteInstance.postClientEvents(buffer, UserData.Stats.InboxCounters.Sent, status => done(status, status))));
        UserData.Stats.InboxCounters.Sent += (uint)buffer.Count;
        buffer.Clear();
    }

    /// <summary>
    /// Each player finds the other's deck in the arena's enemy list, and both stand in the local and
    /// the global leaderboard. A win gives the league's points once, however often it is posted, and
    /// the beaten enemy leaves the list.
    /// </summary>
    [Fact]
    public void TwoPlayersMeetInTheArenaAndAWinGivesTheLeaguesPointsOnce()
    {
        PvPArenaPlayerInfo info = ArenaInfo();
        ArmyDescription alpha = Assert.Single(info.enemyList.list);
        Assert.Equal(_alpha.clientId, alpha.armyId);
        Assert.Equal(1, alpha.deck[1].UnitId);
        foreach (Action<int, int, Action<List<LeaderboardRecord>, SharedConsts.ServerResponseCodes>> board in new Action<int, int, Action<List<LeaderboardRecord>, SharedConsts.ServerResponseCodes>>[]
            { LeaderboardsServiceProxy.remoteInstance.GetLocalRecords, LeaderboardsServiceProxy.remoteInstance.GetGlobalRecords })
            Assert.Equal(new[] { _alpha.clientId, _beta.clientId }, WebClient.Ask<List<LeaderboardRecord>>(done => board(0, 10, done)).Select(r => r.clientId));

        Win(_alpha.clientId);
        Win(_alpha.clientId);
        PvPArenaPlayerInfo after = ArenaInfo(info.arenaInfo.pickEndTime, info.enemyList.revision);
        Assert.Equal(1, after.playerLocalPoints);
        Assert.Equal(0, after.playerGlobalPosition);
        Assert.Empty(after.enemyList.list);
        // With the same pick and list as the server, the client is sent no list.
        Assert.Null(ArenaInfo(after.arenaInfo.pickEndTime, after.enemyList.revision).enemyList.list);

        _client.SignIn(_alpha);
        Assert.Equal(_beta.clientId, Assert.Single(ArenaInfo().enemyList.list).armyId);
        List<LeaderboardRecord> global = WebClient.Ask<List<LeaderboardRecord>>(done => LeaderboardsServiceProxy.remoteInstance.GetGlobalRecords(0, 10, done));
        Assert.Equal(new[] { _beta.clientId, _alpha.clientId }, global.Select(r => r.clientId));
        Assert.Equal(new[] { 1, 0 }, global.Select(r => r.scores));
    }

    /// <summary>
    /// Once a season has ended, each player with points there is sent, once, the reward of its place
    /// in its division (by its league's reward ranges), which the client keeps as its last arena
    /// reward, of goods that the content's goods list holds (the client drops a reward whose goods
    /// it lacks) with a mailbox text that the reward window shows as it is (with no "[?]", which only
    /// the mailbox fills in), in a league whose image the images bundle holds; the points won before
    /// a season decide its league, and so what a win is worth.
    /// </summary>
    [Fact]
    public void AnEndedSeasonRewardsEachPlaceOnceAndItsPointsDecideTheNextLeague()
    {
        int season = ArenaInfo().arenaInfo.seasonNum;
        _server.State.Find(_alpha.clientId).Arena.SeasonPoints[season - 1] = 12;
        _server.State.Find(_beta.clientId).Arena.SeasonPoints[season - 1] = 3;
        RemoteData content = WebClient.Ask<RemoteData>(done => RemoteDataServiceProxy.remoteInstance.GetRemoteData(done));
        LeagueData leagues = WebClient.Ask<LeagueData>(done => LeaderboardsServiceProxy.remoteInstance.GetLeagueData(done));
        Assert.All(leagues.leagues, league => Assert.Contains(content.imagesBundle.categories.SelectMany(c => c.links), link => link.id == league.imageLinkId));

        foreach (PlayerKey player in new[] { _alpha, _beta })
        {
            _client.SignIn(player);
            PlayerWebEventData reward = Assert.Single(WebClient.Ask<List<PlayerWebEventData>>(done => EventManagerProxy.remoteInstance.getStoredEvents(0, done)));
            Assert.Null(WebClient.Ask<List<PlayerWebEventData>>(done => EventManagerProxy.remoteInstance.getStoredEvents(reward.InboxId, done)));
            UserData.OnPvPArenaReward(reward);
            Assert.Equal(player == _alpha ? 1 : 2, UserData.Stats.LastPvpArenaReward.rank);
            Assert.Equal(player == _alpha ? 3 : 4, UserData.Stats.LastPvpArenaReward.goodsId);
            GoodsPackage goods = Assert.Single(content.goodsBundle.goodsList, g => g.goodsId == UserData.Stats.LastPvpArenaReward.goodsId);
            Assert.DoesNotContain("[?]", goods.mailboxDesc["en"]);
        }

        // Alpha's 12 points put it in the silver league, where a win is worth 2.
        _client.SignIn(_alpha);
        PvPArenaPlayerInfo info = ArenaInfo();
        Assert.Equal(1, info.playerLeagueId);
        Win(_beta.clientId);
        Assert.Equal(2, ArenaInfo().playerLocalPoints);
    }
}
