using System;
using System.IO;
using System.Linq;
using Xunit;
using static Spark;

/// <summary>
/// The events the server pushes to a player, taken by the game run in its host: its poll of the
/// stored events, the stored event tasks and the handlers UserData.Init registers.
/// </summary>
public class ServerEventsTests : IDisposable
{
    readonly string _folder = Path.Combine(Path.GetTempPath(), "server-events-tests-" + Guid.NewGuid().ToString("N"));

    // UserStats' gold, as it is synced.
    class Gold
    {
        [Member(4)] public int Value { get; set; }
    }

    public void Dispose()
    {
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    /// <summary>
    /// The gold and the creature the events file lists for the first player are the player's once:
    /// after the first run, and still once after the game restarts.
    /// </summary>
    [Fact]
    public void AnAdminEventListedForThePlayerIsAppliedOnceAlsoAfterARestart()
    {
        Directory.CreateDirectory(_folder);
        string events = Path.Combine(_folder, "events.json");
        File.WriteAllText(events, "[ { \"id\": \"gold\", \"players\": [ 1 ], \"msgType\": \"RESOURCE_CHANGE\", \"message\": { \"Resource\": \"GOLD\", \"Change\": 1234 } },"
            + " { \"id\": \"creature\", \"players\": [ 1 ], \"msgType\": \"ADMIN_CREATURE_GIFT\", \"message\": { \"creature\": { \"unitId\": 2, \"unitLvl\": 7 } } } ]");
        string data = Path.Combine(HostRun.RepositoryRoot(), "data");
        GameServer.Server server = new GameServer.Server(new GameServer.Settings
        {
            Port = 0,
            StateFile = null,
            DataFolder = Path.Combine(data, "Resources"),
            ContentFolder = Path.Combine(data, "Server"),
            EventsFile = events,
        });
        server.Log = s => { };
        server.Start();
        try
        {
            int[] gold = new int[2];
            for (int run = 0; run < 2; run++)
            {
                HostRun.Run(server, _folder, 600);
                GameServer.Player player = Assert.Single(server.State.Players);
                gold[run] = Spark.Deserialize<Gold>(player.Sync["UserStats"]).Value;
                UnitCollection units = Spark.Deserialize<UnitCollection>(player.Sync["UnitCollection"]);
                Assert.Single(units.Units, u => u.UnitId == 2 && u.Level == 7);
            }
            Assert.True(gold[0] >= 1234);
            Assert.Equal(gold[0], gold[1]);
        }
        finally
        {
            server.Stop();
        }
    }
}
