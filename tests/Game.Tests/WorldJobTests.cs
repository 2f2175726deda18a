using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>A mission's world and its battles played from the start, in a run of the host on the server stand-in.</summary>
public class WorldJobTests : IDisposable
{
    readonly string _folder = Path.Combine(Path.GetTempPath(), "world-job-tests-" + Guid.NewGuid().ToString("N"));
    GameServer.Server _server = HostRun.Server();

    public void Dispose()
    {
        _server.Stop();
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    /// <summary>A copy of the shipped resources in the test's folder, with one text of one serialized asset replaced.</summary>
    string CopyOfTheData(string asset, string text, string replacement)
    {
        return HostRun.CopyOfTheShipped("Resources", _folder, Path.Combine("Serialized", asset), text, replacement);
    }

    /// <summary>The test's server started again on the data folder, which it hands out as the game data bundle; the folder.</summary>
    string OnTheServer(string data)
    {
        _server.Stop();
        _server = HostRun.Server(null, null, data);
        return data;
    }

    /// <summary>
    /// A copy of the data whose starting creatures are of level 10, which win the fights drawn at random against level 1;
    /// the test's server now hands it out as the game data bundle, from which the game takes them.
    /// </summary>
    string StrongStartingCreatures()
    {
        return OnTheServer(CopyOfTheData("GameParamStorage.asset", "\"_level\": 1 }", "\"_level\": 10 }"));
    }

    /// <summary>
    /// A group-B player's taps from the start to the boss's battle: the news, the story, mission 1 on the map and its
    /// start, two offered blocks placed where they fit, the next recycled, the joker placed, auto-build, and the boss
    /// window's battle button; the app goes to the background after each step, which commits the stats.
    /// </summary>
    static readonly string[] s_toTheBoss =
    {
        "tap NotificationWindow/_dragPanel/Page/_closeButton", "tap StoryWindow/Background Collider",
        "tap Nodes/missionMapNormalNodePrefab(Clone)", "tap StoryWindow/Background Collider", "wait 20",
        "tap StoryWindow/Background Collider", "tap MissionBriefingWindow/_startButton", "wait 300",
        Cell, "wait 60", "pause", "resume", Cell, "wait 60", "pause", "resume",
        "tap MetagamePanel/recycleParent/hud_block(Clone)/recycleButton", "wait 60", "pause", "resume",
        "tap MetagamePanel/_jokerSwitch", "wait 30", Cell, "wait 60", "pause", "resume",
        "tap MetagamePanel/_autoBattleButton", "tap BossWindow/m_battleButton",
    };

    /// <summary>
    /// From the boss window's battle to the lobby: the boss fought with the first creature's ability, turn after turn,
    /// to a win, the debriefings, and the won orb put into the first creature of the table.
    /// </summary>
    static readonly string[] s_winTheBossAndTakeTheOrb =
    {
        "wait 300", "tap BattleBriefing/_battleButton",
        "tap AbilityPanel/_slots0 until BattleDebriefingWindowVictory/oneButtonPanel/okButton",
        "tap BattleDebriefingWindowVictory/oneButtonPanel/okButton", "tap LocationSuccessDebriefingWindow/_okButton",
        // The orb window's buttons take clicks once its show has played (mgAbilityWindowShowButtonsDelay).
        "tap PassiveAbilityChangeWindow/_applyButton until _grid/_slotPrefab(Clone)", "tap _grid/_slotPrefab(Clone)", "wait 30",
        "tap PassiveAbilityChangeWindow/_applyButton", "wait 150",
    };

    const string Cell = "tap WorldGrid AvailablePositions/*BlockAvailablePos";

    /// <summary>
    /// A throwaway first player's short run, then the group-B player's (the next to register) with the taps to the
    /// boss's battle and those after it, on the given resources (null: the shipped); its console, with the server's
    /// lines kept in the list.
    /// </summary>
    List<string> PlayToTheBoss(List<string> server, int frames, string resources, params string[] after)
    {
        _server.Log = line => { lock (server) server.Add(line); };
        string input = Path.Combine(_folder, "input.txt");
        Directory.CreateDirectory(_folder);
        File.WriteAllLines(input, s_toTheBoss.Concat(after));
        List<string> console = null;
        // The blocks offered after the mission's first are drawn at random, and in about one run in six auto-build
        // leaves the island open (no boss): two more new players play it again.
        for (int run = 0; run < 3 && (console == null || console.Contains("Host: never shown: BossWindow/m_battleButton")); run++)
        {
            lock (server)
                server.Clear();
            HostRun.Run(_server, Path.Combine(_folder, "first" + run), 150);
            console = HostRun.Run(_server, Path.Combine(_folder, "second" + run), frames, input,
                resources == null ? new (string, string)[0] : new[] { ("GAME_RESOURCES_PATH", resources) });
        }
        return console;
    }

    /// <summary>
    /// A group-B player (the second to register) taps mission 1 on the map and starts it, places two offered
    /// blocks on cells where they fit (a gold each), recycles the next (a gold), turns the joker on and places it,
    /// and taps auto-build, which completes both quests (their gold, and the mission's quest ether once the
    /// quest-completed text has credited it); the completed world collapses and leads to its boss, whose window's
    /// battle button is tapped. The app goes to the background after each step, which commits the stats. The boss
    /// is fought to its end (the battle's result is drawn at random): the debriefing's button leads to the mission's
    /// end, a win to the location's debriefing, a defeat back to the mission map.
    /// </summary>
    [Fact]
    public void AGroupBPlayerBuildsTheWorldToItsBoss()
    {
        List<string> server = new List<string>();
        List<string> console = PlayToTheBoss(server, 5000, null, "wait 150", "tap BattleBriefing/_battleButton",
            "tap AbilityPanel/_slots0 until oneButtonPanel/okButton", "wait 30", "tap oneButtonPanel/okButton", "wait 450",
            "tap? LocationSuccessDebriefingWindow/_okButton", "wait 30");

        Assert.Contains("[ABTestGroup]B", console);
        Assert.Equal(3, console.Count(line => line.StartsWith("Host: tap WorldGrid Island/WorldGrid AvailablePositions/(")));
        Assert.Contains("Host: tap UIRoot/Windows/BossWindow/m_battleButton", console);
        Assert.DoesNotContain(console, line => line.StartsWith("Exception") || line.StartsWith("Host: never shown"));
        List<string> stats;
        lock (server)
            stats = server.Where(line => line.StartsWith("DataSync/CommitUserStats -> OK (")).Distinct().ToList();
        // The second player's commits: the mission's starting gold, a block, a block, the recycle; the joker is free.
        int start = stats.LastIndexOf("DataSync/CommitUserStats -> OK (gold 20, ether 100)");
        Assert.Equal(new[] { "gold 19, ether 100", "gold 18, ether 100", "gold 17, ether 100" },
            stats.Skip(start + 1).Take(3).Select(line => line.Substring(line.IndexOf('(') + 1).TrimEnd(')')));
        // The quests' ether (10), with a closed zone's where the same commit holds it.
        Assert.Contains(stats, line => int.Parse(line.Split(' ').Last().TrimEnd(')')) >= 110);
        Assert.Contains("Start boss battle: 1", console);
        string debriefing = console.Single(line => line.EndsWith("/oneButtonPanel/okButton"));
        List<string> after = console.Skip(console.IndexOf(debriefing)).ToList();
        if (debriefing == "Host: tap UIRoot/Windows/BattleDebriefingWindowVictory/oneButtonPanel/okButton")
            Assert.Contains("Host: tap UIRoot/Windows/LocationSuccessDebriefingWindow/_okButton", after);
        else
            Assert.Contains("Host: loading scene lobby", after);
    }

    /// <summary>
    /// The group-B player of the test above builds mission 1's world to its boss and beats it (the first creature's
    /// ability, turn after turn); past the boss debriefing and the location's, the won orb (the episode's forest
    /// ability) goes to the creature table, and the first creature's card takes it, and the completed mission leads
    /// back to the lobby. In the same run the player starts mission 2 from the map, whose world takes its first block
    /// where it fits (a gold of the mission's starting 20), auto-builds it to its boss, wins the fight and takes its
    /// orb back to the lobby, with no exception (mission 1's world, moved into the boss intro's space with its camera,
    /// was kept across the scene loads, and its camera was the main camera of mission 2's world: taps reached no cell,
    /// and its spring had no centre). Creatures of level 10, in a copy of the data, win the fights drawn at random.
    /// </summary>
    [Fact]
    public void AGroupBPlayerPutsMissionOnesOrbIntoACreatureAndWinsMissionTwoInTheSameRun()
    {
        List<string> server = new List<string>();
        List<string> console = PlayToTheBoss(server, 7000, StrongStartingCreatures(), s_winTheBossAndTakeTheOrb.Concat(new[]
        {
            "wait 150", "tap Nodes/missionMapFinalNodePrefab(Clone)", "tap MissionBriefingWindow/_startButton", "wait 400",
            Cell, "wait 60", "pause", "resume", "tap MetagamePanel/_autoBattleButton", "tap BossWindow/m_battleButton",
        }).Concat(s_winTheBossAndTakeTheOrb).ToArray());

        Assert.DoesNotContain(console, line => line.Contains("Exception") || line.StartsWith("Host: never shown"));
        Assert.Contains("Host: loading scene lobby", console.SkipWhile(line => !line.Contains("PassiveAbilityChangeWindow/_applyButton")));
        Assert.Contains("Start boss battle: 2", console);
        Assert.Equal(2, console.Count(line => line == "Host: tap UIRoot/Windows/LocationSuccessDebriefingWindow/_okButton"));
        Assert.Contains("Host: loading scene lobby", console.SkipWhile(line => line != "Start boss battle: 2"));
        UnitCollection collection = Spark.Deserialize<UnitCollection>(_server.State.Players.Last().Sync["UnitCollection"]);
        Assert.Contains(collection.Units, unit => unit.MetagameAbility != null && unit.MetagameAbility.Id == 1);
        // Mission 2's commits: its starting gold, then its first block's.
        List<string> mission2;
        lock (server)
            mission2 = server.Skip(server.FindLastIndex(line => line.EndsWith("/evt MissionStarted")))
                .Where(line => line.StartsWith("DataSync/CommitUserStats -> OK (gold ")).Select(line => line.Split(' ')[4]).Distinct().Take(2).ToList();
        Assert.Equal(new[] { "20,", "19," }, mission2);
    }

    /// <summary>
    /// The group-B player of the test above beats the boss and closes the location's debriefing; the app closes while
    /// the won orb's window is open. The next start resumes the world's end from the saved mission data (the boss
    /// defeated, the orb not used): the location's debriefing again and, once it and the start's news are closed, the
    /// orb, which the first creature's card takes; the completed mission leads back to the lobby.
    /// </summary>
    [Fact]
    public void AGroupBPlayerWhoseAppClosedAtTheOrbPutsItIntoACreatureOnTheNextStart()
    {
        List<string> server = new List<string>();
        string resources = StrongStartingCreatures();
        // The boss's taps to the location debriefing's button; the orb's after it.
        const int toTheOrb = 5;
        List<string> first = PlayToTheBoss(server, 3600, resources, s_winTheBossAndTakeTheOrb.Take(toTheOrb).Append("wait 30").ToArray());
        string input = Path.Combine(_folder, "resumed.txt");
        File.WriteAllLines(input, new[] { "tap LocationSuccessDebriefingWindow/_okButton", "tap NotificationWindow/_dragPanel/Page/_closeButton" }
            .Concat(s_winTheBossAndTakeTheOrb.Skip(toTheOrb)));
        List<string> second = HostRun.Run(_server, Directory.GetDirectories(_folder, "second*").Max(), 900, input, ("GAME_RESOURCES_PATH", resources));

        Assert.Contains("[OpenGraph]set ability Forest Might", first);
        Assert.DoesNotContain(first.Concat(second), line => line.Contains("Exception") || line.StartsWith("Host: never shown"));
        Assert.Contains("Host: loading scene lobby", second.SkipWhile(line => !line.EndsWith("_grid/_slotPrefab(Clone)")));
        UnitCollection collection = Spark.Deserialize<UnitCollection>(_server.State.Players.Last().Sync["UnitCollection"]);
        Assert.Single(collection.Units, unit => unit.MetagameAbility != null && unit.MetagameAbility.Id == 1);
    }

    /// <summary>
    /// The group-B player of the tests above beats mission 1's boss and, past the debriefings, sells the won orb from
    /// the first creature's preview: the sale adds the mission's price for an orb (10) to the ether the server keeps
    /// (no mission had a price, so a sale left the ether as it was).
    /// </summary>
    [Fact]
    public void AGroupBPlayerSellsMissionOnesOrbForItsPriceInEther()
    {
        List<string> server = new List<string>();
        List<string> console = PlayToTheBoss(server, 3600, StrongStartingCreatures(),
            s_winTheBossAndTakeTheOrb.Take(8).Concat(new[] { "tap PassiveAbilityChangeWindow/_sellButton", "wait 150" }).ToArray());

        Assert.DoesNotContain(console, line => line.Contains("Exception") || line.StartsWith("Host: never shown"));
        Func<string, bool> commit = line => line.StartsWith("DataSync/CommitUserStats -> OK (");
        Func<string, int> ether = line => int.Parse(line.Split(' ').Last().TrimEnd(')'));
        lock (server)
        {
            int sale = server.FindIndex(line => line.EndsWith("/evt PassiveAbilityDisassembled"));
            Assert.True(sale > 0);
            Assert.Equal(ether(server.Take(sale).Last(commit)) + 10, ether(server.Last(commit)));
        }
    }

    /// <summary>
    /// A new player takes mission 1's battle from the world and wins it by tapping the first creature's ability
    /// (the fight is drawn at random): the victory's gold, and its button leads to the streak's next battle; a
    /// second win holds the chest's two keys, so its button opens the chest, whose reward box is tapped (its
    /// gold); the chest found window's fight button enters the next battle. The player's starting creatures are of
    /// level 10 in a copy of the data that the host takes, so that the fights drawn at random against creatures of
    /// level 1 end in wins.
    /// </summary>
    [Fact]
    public void APlayerWinsTwiceOpensTheStreaksChestAndEntersTheNextBattle()
    {
        string input = Path.Combine(_folder, "streak.txt");
        Directory.CreateDirectory(_folder);
        const string win = "tap AbilityPanel/_slots0 until BattleDebriefingWindowVictory/oneButtonPanel/okButton";
        File.WriteAllLines(input, new[]
        {
            "tap NotificationWindow/_dragPanel/Page/_closeButton", "tap StoryWindow/Background Collider",
            "tap Nodes/missionMapNormalNodePrefab(Clone)", "tap StoryWindow/Background Collider", "wait 20",
            "tap StoryWindow/Background Collider", "tap MissionBriefingWindow/_startButton", "wait 300",
            "tap MetagameBottomPanel/_battleButton", "wait 450", "tap BattleBriefing/_battleButton", win,
            "tap BattleDebriefingWindowVictory/oneButtonPanel/okButton", "wait 150", "tap BattleBriefing/_battleButton", win,
            "tap BattleDebriefingWindowVictory/oneButtonPanel/okButton", "tap boxes(Clone)/box0/mesh",
            "tap ChestFoundWindow/_fightButton", "wait 150", "tap BattleBriefing/_battleButton", "wait 10",
        });
        List<string> server = new List<string>();
        string data = StrongStartingCreatures();
        _server.Log = line => { lock (server) server.Add(line); };
        List<string> console = HostRun.Run(_server, _folder, 4500, input, ("GAME_RESOURCES_PATH", data));

        // Two wins before the chest (the next battle, left to itself, ends as it may).
        int chest = console.IndexOf("Host: tap UIRoot/Windows/ChestFoundWindow/_fightButton");
        Assert.Equal(2, console.Take(chest).Count(line => line == "PvP battle finished, victory: True"));
        Assert.Equal(3, console.Count(line => line == "Host: tap UIRoot/Windows/BattleBriefing/_battleButton"));
        Assert.DoesNotContain(console, line => line.Contains("Exception") || line.StartsWith("Host: never shown"));
        // The gold committed: the start's, after each win and after the chest's box, each more than the last.
        List<int> gold;
        lock (server)
            gold = server.Where(line => line.StartsWith("DataSync/CommitUserStats -> OK (gold "))
                .Select(line => int.Parse(line.Split(' ')[4].TrimEnd(','))).Distinct().ToList();
        Assert.Equal(20, gold[0]);
        Assert.True(gold.Count >= 4 && gold.Zip(gold.Skip(1), (a, b) => a < b).All(up => up), string.Join(", ", gold));
    }

    /// <summary>
    /// A new player takes mission 1's battle from the world; in the briefing's deck building the unit table's first
    /// card (a creature of the collection out of the deck) takes the centre's place. The player starts the fight and
    /// quits it from the corner menu: a defeat, a life lost; the streak's debriefing leads back to the world, whose
    /// battle button enters the next battle.
    /// </summary>
    [Fact]
    public void APlayerPutsACreatureIntoTheDeckLosesAFightAndEntersTheNextFromTheWorld()
    {
        string input = Path.Combine(_folder, "battle.txt");
        Directory.CreateDirectory(_folder);
        File.WriteAllLines(input, new[]
        {
            "tap NotificationWindow/_dragPanel/Page/_closeButton", "tap StoryWindow/Background Collider",
            "tap Nodes/missionMapNormalNodePrefab(Clone)", "tap StoryWindow/Background Collider", "wait 20",
            "tap StoryWindow/Background Collider", "tap MissionBriefingWindow/_startButton", "wait 300",
            "tap MetagameBottomPanel/_battleButton", "wait 450", "tap BattleBriefing/_deckBuildingButton", "wait 30", "tap _grid/_slotPrefab(Clone)", "wait 60",
            "tap BattleBriefing/_battleButton", "wait 120", "tap CornerMenuWindow/_openButton", "tap CornerMenuWindow/_quitBattleButton",
            "tap BattleDebriefingWindowDefeat/oneButtonPanel/okButton", "wait 300", "tap MetagameBottomPanel/_battleButton", "wait 150",
            "tap BattleBriefing/_battleButton", "wait 10",
        });
        // The deck as each commit of the collection leaves it on the server.
        var decks = new List<int[]>();
        _server.Log = line =>
        {
            if (line.StartsWith("DataSync/CommitUnitCollection"))
                decks.Add(Spark.Deserialize<UnitCollection>(_server.State.Players[0].Sync["UnitCollection"]).Deck);
        };
        List<string> console = HostRun.Run(_server, _folder, 1800, input);

        Assert.Contains("PvP battle finished, victory: False", console);
        Assert.Equal(2, console.Count(line => line == "Host: tap UIRoot/Windows/BattleBriefing/_battleButton"));
        Assert.DoesNotContain(console, line => line.Contains("Exception") || line.StartsWith("Host: never shown") || line.StartsWith("Warning: EndBattle failed"));
        var player = _server.State.Players[0];
        // A creature out of the starting deck took the centre's place.
        int[] first = decks[0], last = decks[decks.Count - 1];
        Assert.Equal(new[] { first[0], first[2] }, new[] { last[0], last[2] });
        Assert.DoesNotContain(last[1], first);
        // The stats read the shipped missions as they load: the assets another test replaced are let go first.
        string resources = UnityEngine.Engine.ResourcesPath;
        UnityEngine.Engine.ResourcesPath = Path.Combine(HostRun.RepositoryRoot(), "data", "Resources");
        try
        {
            UnityEngine.Resources.UnloadUnusedAssets();
            DataLoader.Run(true);
            Assert.Equal(4, Spark.Deserialize<UserStats>(player.Sync["UserStats"]).Lives);
        }
        finally
        {
            UnityEngine.Engine.ResourcesPath = resources;
        }
    }

    /// <summary>
    /// A new player short of ether for a fusion (10 at the start, in a copy of the data that the server and the host
    /// take) opens the fusion in mission 1's world, picks a base and a feeder and applies: the content's ether offer
    /// opens, its buy button pays 10 of the mission's 20 gold, and its letter's 50 ether are unpacked.
    /// </summary>
    [Fact]
    public void APlayerShortOfEtherForAFusionIsOfferedEtherAndBuysIt()
    {
        string data = OnTheServer(CopyOfTheData("GameParamStorage.asset", "\"_strEther\": 100,", "\"_strEther\": 10,"));
        string input = Path.Combine(_folder, "fusion.txt");
        File.WriteAllLines(input, new[]
        {
            "tap NotificationWindow/_dragPanel/Page/_closeButton", "tap StoryWindow/Background Collider",
            "tap Nodes/missionMapNormalNodePrefab(Clone)", "tap MissionBriefingWindow/_startButton", "wait 150",
            "tap StoryWindow/Background Collider", "tap MetagameBottomPanel/_fusionButton", "tap _grid/_slotPrefab(Clone)", "wait 30",
            "tap _grid/_slotPrefab(Clone)", "tap FusionRoundBottomPanel/m_applyButton", "wait 30", "tap FusionRoundBottomPanel/m_applyButton",
            "tap ShopOfferWindow/_buyButton", "tap GoodsUnpackWindow/m_slots0/m_meshRenderer", "wait 150",
        });
        var stats = new List<string>();
        _server.Log = line => { if (line.StartsWith("DataSync/CommitUserStats")) lock (stats) stats.Add(line.Substring(line.IndexOf('(') + 1).TrimEnd(')')); };
        List<string> console = HostRun.Run(_server, _folder, 1800, input, ("GAME_RESOURCES_PATH", data));

        Assert.DoesNotContain(console, line => line.StartsWith("Exception") || line.StartsWith("Host: never shown"));
        // The mission's start, then the offer's price and ether (the letter may be unpacked before the buy's commit).
        lock (stats)
        {
            Assert.Contains("gold 20, ether 10", stats);
            Assert.Equal("gold 10, ether 60", stats.Last());
        }
    }

    /// <summary>
    /// A new player places mission 1's first offered block, all forest, where it closes the forest zone, whose block
    /// gets the dungeon (the draw between the mission's treasure house and dungeon left to the dungeon, in a copy of
    /// the data that the server and the host take). The player closes the quest window, taps the dungeon, fights it
    /// to its end and collects the chest's box: the dungeon's 10 gold is committed, and the world is back. A lost
    /// fight (the generated enemy is drawn at random) is played again by another new player.
    /// </summary>
    [Fact]
    public void APlayerFightsTheDungeonOfAClosedZoneAndGetsItsGold()
    {
        string shipped = Path.Combine(HostRun.RepositoryRoot(), "data");
        string data = CopyOfTheData("GameMissionStorage.asset", "{ \"_buildingId\": 1, \"_rewardId\": 10 }, ", "");
        string input = Path.Combine(_folder, "dungeon.txt");
        File.WriteAllLines(input, new[]
        {
            "tap NotificationWindow/_dragPanel/Page/_closeButton", "tap StoryWindow/Background Collider",
            "tap Nodes/missionMapNormalNodePrefab(Clone)", "tap StoryWindow/Background Collider", "wait 20",
            "tap StoryWindow/Background Collider", "tap MissionBriefingWindow/_startButton", "wait 300",
            "tap WorldGrid AvailablePositions/*BlockAvailablePosOneStep", "tap QuestProgressWindow/_okButton",
            "tap WorldGrid Buildings/*Building_2", "wait 300", "tap BattleBriefing/_battleButton",
            "tap AbilityPanel/_slots0 until oneButtonPanel/okButton", "tap BattleDebriefingWindowVictory/oneButtonPanel/okButton",
            "wait 100", "tap box0/mesh", "tap _questGoalWidgets0",
        });
        var server = new GameServer.Server(new GameServer.Settings { Port = 0, DataFolder = data, ContentFolder = Path.Combine(shipped, "Server") });
        var stats = new List<string>();
        server.Log = line => { if (line.StartsWith("DataSync/CommitUserStats")) lock (stats) stats.Add(line.Substring(line.IndexOf('(') + 1).TrimEnd(')')); };
        server.Start();
        List<string> console = null;
        try
        {
            for (int player = 0; player < 4 && (console == null || console.Contains("Host: never shown: BattleDebriefingWindowVictory/oneButtonPanel/okButton")); player++)
            {
                lock (stats)
                    stats.Clear();
                console = HostRun.Run(server, Path.Combine(_folder, "player" + player), 3000, input, ("GAME_RESOURCES_PATH", data));
            }
        }
        finally
        {
            server.Stop();
        }

        Assert.Contains("Host: tap WorldGrid Buildings/(  -1,    1)\t Building_2", console);
        Assert.Contains(console, line => line.StartsWith("Host: tap UIRoot/Windows/MetagamePanel/") && line.EndsWith("/_questGoalWidgets0"));
        Assert.DoesNotContain(console, line => line.StartsWith("Exception") || line.StartsWith("Host: never shown"));
        // The start's 20 gold, a block (-1) and the first quest's gold; then the dungeon's reward.
        lock (stats)
            Assert.Equal(new[] { "gold 24, ether 100", "gold 34, ether 100" }, stats.Distinct().SkipWhile(s => s != "gold 24, ether 100"));
    }

    /// <summary>
    /// A player who started mission 1 in a first run comes back to its world: the arena opens with the first tap of its
    /// button, and the arena's global leaderboard, opened, asks for its one page and once for the next, past the end.
    /// </summary>
    [Fact]
    public void AReturningPlayerOpensTheArenaInMission1sWorldAndItsLeaderboardStopsAtItsEnd()
    {
        var server = new List<string>();
        _server.Log = line => { lock (server) server.Add(line); };
        string input = Path.Combine(_folder, "input.txt");
        Directory.CreateDirectory(_folder);
        File.WriteAllLines(input, s_toTheBoss.Take(8));
        HostRun.Run(_server, _folder, 900, input);
        File.WriteAllLines(input, new[] { "tap MetagameBottomPanel/_buildingButton", "tap PvPArenaWindow/_globalLeaderboardButton", "wait 60" });
        List<string> console = HostRun.Run(_server, _folder, 900, input);

        Assert.Contains("Host: tap UIRoot/Windows/PvPArenaWindow/_globalLeaderboardButton", console);
        Assert.DoesNotContain(console, line => line.StartsWith("Exception") || line.StartsWith("Host: never shown"));
        lock (server)
            Assert.Equal(new[] { "LeaderboardsService/GetGlobalRecords -> OK", "LeaderboardsService/GetGlobalRecords -> NoData" },
                server.Where(line => line.StartsWith("LeaderboardsService/GetGlobalRecords")));
    }

    /// <summary>
    /// Two new players on fresh folders that name no cache folder: each run keeps its cache under its own persistent
    /// folder, so the second player's game reads none of the first's and asks this server for mission 1's armies: the
    /// portal that its blocks open draws its army from them, the first player's deck, the one other player's.
    /// </summary>
    [Fact]
    public void ANewPlayersPortal_HoldsAnotherPlayersDeckFromThisServer()
    {
        string input = Path.Combine(_folder, "input.txt");
        Directory.CreateDirectory(_folder);
        File.WriteAllLines(input, s_toTheBoss.Take(8).Concat(new[] { "wait 450", Cell, "wait 60", Cell, "wait 60", Cell, "wait 60" }));
        List<string> console = null;
        foreach (string player in new[] { "first", "second" })
        {
            console = HostRun.Run(_server, Path.Combine(_folder, player), 1500, input, ("GAME_TEMPORARY_CACHE_PATH", ""));
            Assert.True(File.Exists(Path.Combine(_folder, player, "persistent", "cache", "streamdata.bin")));
        }

        Assert.DoesNotContain(console, line => line.StartsWith("Exception") || line.StartsWith("Host: never shown"));
        Assert.Contains("Recieve aPvpArmy: Count = 1", console);
    }
}
