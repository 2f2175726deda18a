using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static Spark;

/// <summary>
/// The shop's, the events' and the platform quests' jobs as a player does them: the host run with the player's
/// input on the server stand-in, and what the server keeps of the player afterwards.
/// </summary>
public class ShopJobTests : IDisposable
{
    readonly string _folder = Path.Combine(Path.GetTempPath(), "shop-job-tests-" + Guid.NewGuid().ToString("N"));
    GameServer.Server _server;

    // What the tests read of UserStats, as it is synced.
    class Stats
    {
        [Member(4)] public int Gold { get; set; }
        [Member(6)] public int Ether { get; set; }
        [Member(39)] public int CurrentMissionId { get; set; }
        [Member(58)] public Mailbox MailBox { get; set; }
        [Member(62)] public int CurrentEventId { get; set; }
    }

    public void Dispose()
    {
        _server?.Stop();
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    /// <summary>The server on the shipped data and content, with the shipped admin events if asked.</summary>
    void Start(bool adminEvents)
    {
        _server = HostRun.Server(adminEvents ? Path.Combine(HostRun.RepositoryRoot(), "data", "Server", "AdminEvents.json") : null);
    }

    /// <summary>The player's run with the input lines (the Google Play user signed in); its console, which shows no exception.</summary>
    List<string> Play(int frames, string[] input, params (string, string)[] settings)
    {
        Directory.CreateDirectory(_folder);
        string file = Path.Combine(_folder, "input.txt");
        File.WriteAllLines(file, input);
        List<string> console = HostRun.Run(_server, _folder, frames, file, settings.Append(("GOOGLE_PLAY_USER_ID", "gp-tester")).ToArray());
        Assert.DoesNotContain(console, line => line.StartsWith("Exception") || line.StartsWith("Host: never shown"));
        return console;
    }

    Stats Synced(out UnitCollection units)
    {
        GameServer.Player player = Assert.Single(_server.State.Players);
        units = Deserialize<UnitCollection>(player.Sync["UnitCollection"]);
        return Deserialize<Stats>(player.Sync["UserStats"]);
    }

    /// <summary>
    /// A new player in mission 1's world buys the assassin for 20 gold in the shop: the gold is paid, the letter
    /// comes, its creature is unpacked and its card closed, and the server keeps the player's third assassin and no letter.
    /// </summary>
    [Fact]
    public void AGoldBuyInTheShop_PaysTheGoldAndUnpacksTheCreatureIntoTheCollection()
    {
        Start(false);
        Play(1800, new[]
        {
            "tap NotificationWindow/_dragPanel/Page/_closeButton", "tap StoryWindow/Background Collider",
            "tap Nodes/missionMapNormalNodePrefab(Clone)", "tap StoryWindow/Background Collider", "wait 20",
            "tap StoryWindow/Background Collider", "tap MissionBriefingWindow/_startButton", "wait 300",
            "tap MetagameBottomPanel/_shopButton", "tap ShopWindow/Category_0", "tap PackageItem_0/_buyButton", "wait 60",
            "tap ShopWindow/_closeButton", "tap QuestProgressWindow/_okButton", "tap GoodsUnpackWindow/m_slots0/m_meshRenderer",
            "wait 100", "tap UnitWindowRoot/_backgroundCollider", "wait 300",
        });

        Stats stats = Synced(out UnitCollection units);
        // Mission 1 starts the player with 20 gold.
        Assert.Equal(0, stats.Gold);
        Assert.Empty(stats.MailBox.Entries);
        Assert.Equal(6, units.Units.Count);
        Assert.Equal(3, units.Units.Count(u => u.UnitId == 2));
    }

    /// <summary>
    /// A new player in mission 1's world buys the wooden booster in the shop (a copy of the content at 12 gold): the
    /// gold is paid, the booster shows, a swipe spins its rings open, a creature of its loot table comes out and its
    /// card closes, and the server keeps the player's sixth creature and no letter. The back key spins the waiting rings as a swipe does.
    /// </summary>
    [Theory]
    [InlineData("swipe TopRing -100")]
    [InlineData("key Escape")]
    public void ABoosterBoughtInTheShop_OpensIntoACreatureOfTheCollection(string spin)
    {
        _server = HostRun.Server(null, HostRun.CopyOfTheShipped("Server", _folder, "RemoteDataService.GetRemoteData.json",
            "\"cost\": 30, \"baseCost\": 30", "\"cost\": 12, \"baseCost\": 12"));
        Play(1800, new[]
        {
            "tap NotificationWindow/_dragPanel/Page/_closeButton", "tap StoryWindow/Background Collider",
            "tap Nodes/missionMapNormalNodePrefab(Clone)", "tap StoryWindow/Background Collider", "wait 20",
            "tap StoryWindow/Background Collider", "tap MissionBriefingWindow/_startButton", "wait 300",
            "tap QuestProgressWindow/_okButton", "tap MetagameBottomPanel/_shopButton", "tap ShopWindow/Category_0",
            "tap PackageItem_1/_buyButton", "wait 60", spin, "wait 200", "tap UnitWindowRoot/_backgroundCollider", "wait 300",
        });

        Stats stats = Synced(out UnitCollection units);
        Assert.Equal(8, stats.Gold);
        Assert.Empty(stats.MailBox.Entries);
        Assert.Equal(6, units.Units.Count);
    }

    /// <summary>The admin events' player after a first run that unlocks mission 2 (so the tutorial is complete).</summary>
    void AReturningPlayer()
    {
        Start(true);
        Play(400, new[] { "wait 300" });
    }

    /// <summary>
    /// A returning player, at the third start, opens the events on the mission map as it shows and plays the event: its
    /// mission's world loads, and the server keeps mission 20 of event 1 as the player's current one. The map asks for
    /// the events before the start's login has a session, so the remote data come from the copy kept at the last start
    /// (the events were lost, and the button did nothing).
    /// </summary>
    [Fact]
    public void TheEventWindowsPlayButton_StartsTheEventMission()
    {
        AReturningPlayer();
        Play(400, new[] { "wait 300" });
        List<string> console = Play(900, new[]
        {
            "tap MissionMapBottomPanel/_eventsButton", "wait 30", "tap EventWindow/_dragPanel/Page/_playButton", "wait 300",
        });

        Assert.Contains("Host: loading scene methagame", console.SkipWhile(line => !line.EndsWith("_playButton")));
        Stats stats = Synced(out UnitCollection units);
        Assert.Equal(20, stats.CurrentMissionId);
        Assert.Equal(1, stats.CurrentEventId);
    }

    /// <summary>
    /// A returning player who has completed the Google Play quest opens the quests from the mission map and
    /// accepts the reward: the quest is claimed and its 50 ether are the player's, the letter unpacked. At the next
    /// start, on another device (a fresh persistent folder, whose cache is its own), the claimed quest, still
    /// completed, brings no reward: the platform keeps the user's claims.
    /// </summary>
    [Fact]
    public void ACompletedGoogleQuestsReward_IsTakenFromTheQuestsButtonOnce()
    {
        AReturningPlayer();
        int ether = Synced(out UnitCollection units).Ether;
        List<string> console = Play(1200, new[]
        {
            "wait 300", "tap NotificationWindow/_dragPanel/Page/_closeButton", "tap StoryWindow/Background Collider",
            "tap GoogleServicesMenu/_button", "tap GoogleServicesMenu/_questsButton", "tap GoogleQuestRewardWindow/_acceptButton",
            "tap GoodsUnpackWindow/m_slots0/m_meshRenderer", "wait 200",
        }, ("GOOGLE_PLAY_COMPLETED_QUESTS", "first_quest"));

        Assert.Contains("Google Play: quest first_quest claimed", console);
        Stats stats = Synced(out units);
        Assert.Equal(ether + 50, stats.Ether);
        Assert.Empty(stats.MailBox.Entries);

        console = Play(1000, new[]
        {
            "wait 300", "tap? NotificationWindow/_dragPanel/Page/_closeButton", "wait 30", "tap? StoryWindow/Background Collider", "wait 30",
            "tap GoogleServicesMenu/_button", "tap GoogleServicesMenu/_questsButton", "wait 200", "tap? GoogleQuestRewardWindow/_acceptButton", "wait 100",
        }, ("GOOGLE_PLAY_COMPLETED_QUESTS", "first_quest"), ("GAME_PERSISTENT_DATA_PATH", Path.Combine(_folder, "another device")), ("GAME_TEMPORARY_CACHE_PATH", ""));
        Assert.DoesNotContain(console, line => line.StartsWith("Host: tap UIRoot/Windows/GoogleQuestRewardWindow") || line == "Google Play: quest first_quest claimed");
        Assert.Equal(ether + 50, Synced(out units).Ether);
    }
}
