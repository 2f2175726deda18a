using System;
using System.Collections.Generic;
using System.IO;
using SharedTypes;
using UnityEngine;
using Xunit;

/// <summary>
/// The start: the game run by its host from the kickstarter to the lobby, and the data sync rule it
/// rests on, against the server stand-in on a free port.
/// </summary>
public class StartTests : IDisposable
{
    GameServer.Server _server;
    readonly List<string> _calls = new List<string>();
    readonly string _folder = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>The server stand-in on a free port, with the game data and content shipped in data/ or none.</summary>
    void StartServer(bool shippedData)
    {
        string data = Path.Combine(HostRun.RepositoryRoot(), "data");
        _server = new GameServer.Server(new GameServer.Settings
        {
            Port = 0,
            StateFile = null,
            DataFolder = shippedData ? Path.Combine(data, "Resources") : "no-data",
            ContentFolder = shippedData ? Path.Combine(data, "Server") : "no-data",
        });
        _server.Log = s => { lock (_calls) _calls.Add(s); };
        _server.Start();
    }

    public void Dispose()
    {
        if (_server != null)
            _server.Stop();
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    /// <summary>
    /// The host, as the README starts it, brings a new player from the kickstarter through GameCore's
    /// start (registration, auth, the game data bundle, data sync) into the lobby, where the news page
    /// shows its image from the images cache.
    /// </summary>
    [Fact]
    public void TheHostBringsANewPlayerFromTheKickstarterToTheLobby()
    {
        StartServer(true);
        List<string> console = HostRun.Run(_server, _folder, 450);

        Assert.Contains("[LoadSceneTask] Scene lobby loaded", console);
        Assert.Contains(console, line => line.StartsWith("Loading texture "));
        Assert.DoesNotContain(console, line => line.StartsWith("GetImage failed") || line.StartsWith("Error: Coroutine couldn't be started"));
        Assert.Single(_server.State.Players);
        lock (_calls)
        {
            Assert.Contains("AuthService/Reg -> OK", _calls);
            Assert.Contains("AuthService/AuthChallangeResponse -> OK", _calls);
            Assert.Contains(_calls, c => c.StartsWith("cdn/data_bundles/"));
            Assert.Contains("DataSync/GetUserStats -> NoData", _calls);
            Assert.Contains("DataSync/CommitUnitCollection -> OK", _calls);
        }
        // The lobby gave the new player the data's starting creatures (GameParamStorage's _unitDeckParam), and
        // the collection went to the server.
        UnitCollection collection = Spark.Deserialize<UnitCollection>(_server.State.Players[0].Sync["UnitCollection"]);
        Assert.Equal(new[] { 1, 2, 3, 1, 2 }, collection.Units.ConvertAll(u => u.UnitId));
    }

    /// <summary>
    /// A returning player's start (the same folders again: auth only) starts billing, as a new player's does: the
    /// platform's sign-in result, which starts it, comes at every start of the app (the guest's is refused).
    /// </summary>
    [Fact]
    public void AReturningPlayersStartStartsBilling()
    {
        StartServer(true);
        HostRun.Run(_server, _folder, 450);
        List<string> console = HostRun.Run(_server, _folder, 150);

        Assert.Single(_server.State.Players);
        Assert.Contains("[IAP] BILLING SUPPORTED", console);
        Assert.DoesNotContain(console, line => line.StartsWith("Exception"));
    }

    /// <summary>
    /// At the start, before the game is initialised, a server copy of the stats that another device
    /// committed replaces the local one (here a new player's), rather than starting a resync.
    /// </summary>
    [Fact]
    public void DataSyncAtTheStartTakesTheCopyAnotherDeviceCommitted()
    {
        StartServer(false);
        WebClient client = new WebClient(_server);
        DataLoader.Run(false);
        ScriptableObject.CreateInstance<GameParamStorage>();
        ScriptableObject.CreateInstance<GameMissionStorage>();
        try
        {
            client.Register("Tester");

            UserStats played = new UserStats();
            played.PlayerName = "Played elsewhere";
            played.DeviceId = "another device";
            Assert.True(WebClient.Ask<bool>(done => DataSyncProxy.remoteInstance.CommitUserStats(Spark.Serialize(played), done)));

            DataSync.Enabled = true;
            DataSync.Base<UserStats>.RemoteGetData = DataSyncProxy.remoteInstance.GetUserStats;
            DataSync.Base<UserStats> stats = new DataSync.Base<UserStats>("start-tests-" + Guid.NewGuid().ToString("N") + ".bin");
            stats.Update();
            WebClient.WaitFor(() => !stats.IsLock);

            Assert.Equal(1, stats.WorkingCopy.Revision);
            Assert.Equal("Played elsewhere", stats.WorkingCopy.PlayerName);
            Assert.True(File.Exists(stats.FullDataPath));
            File.Delete(stats.FullDataPath);
        }
        finally
        {
            DataSync.Enabled = false;
            client.Dispose();
        }
    }
}
