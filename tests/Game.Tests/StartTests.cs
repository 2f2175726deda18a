using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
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
        string data = Path.Combine(RepositoryRoot(), "data");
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

    static string RepositoryRoot()
    {
        string folder = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "Game.sln")))
            folder = Path.GetDirectoryName(folder);
        return folder;
    }

    /// <summary>
    /// The host, as the README starts it, brings a new player from the kickstarter through GameCore's
    /// start (registration, auth, the game data bundle, data sync) into the lobby.
    /// </summary>
    [Fact]
    public void TheHostBringsANewPlayerFromTheKickstarterToTheLobby()
    {
        StartServer(true);
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = RepositoryRoot(),
        };
        start.Environment["GAME_SERVER_PORT"] = _server.Port.ToString();
        start.Environment["GAME_FRAME_LIMIT"] = "450";
        start.Environment["GAME_PERSISTENT_DATA_PATH"] = Path.Combine(_folder, "persistent");
        start.Environment["GAME_TEMPORARY_CACHE_PATH"] = Path.Combine(_folder, "cache");
        List<string> console = new List<string>();
        using (Process host = Process.Start(start))
        {
            host.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (console) console.Add(e.Data); };
            host.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (console) console.Add(e.Data); };
            host.BeginOutputReadLine();
            host.BeginErrorReadLine();
            Assert.True(host.WaitForExit(120000), "the host didn't stop at its frame limit");
            host.WaitForExit();
        }

        Assert.Contains("[LoadSceneTask] Scene lobby loaded", console);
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

    /// <summary>Steps frames until the answer is there.</summary>
    static void WaitFor(Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "no answer from the server");
            Engine.Step();
            System.Threading.Thread.Sleep(5);
        }
    }

    /// <summary>
    /// At the start, before the game is initialised, a server copy of the stats that another device
    /// committed replaces the local one (here a new player's), rather than starting a resync.
    /// </summary>
    [Fact]
    public void DataSyncAtTheStartTakesTheCopyAnotherDeviceCommitted()
    {
        StartServer(false);
        // What GameCore.Start makes before its first call: the session, the server address setting
        // (the local net config asset) and the web service.
        typeof(GameCore).GetField("_session", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Logic.LogicSession(null));
        typeof(GameCore).GetField("_configLoaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        // A config takes the place of one made before it only when it is named localNetConfig as it
        // wakes; this one is named after, so the one an earlier test made is let go first.
        FieldInfo instance = typeof(NetConfig).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic);
        instance.SetValue(null, null);
        NetConfig config = ScriptableObject.CreateInstance<NetConfig>();
        config.name = "localNetConfig";
        typeof(NetConfig).GetField("m_work", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(config, new NetConfig.ServerConfig(_server.Address, new List<string>(), false));
        Engine.AddResource("config/localNetConfig", config);
        GameObject web = new GameObject("web");
        web.AddComponent<RemoteWebService>();
        DataLoader.Run(false);
        ScriptableObject.CreateInstance<GameParamStorage>();
        ScriptableObject.CreateInstance<GameMissionStorage>();
        try
        {
            // Registration and auth, as AuthManager does them: the challenge answered with the account key.
            PlayerKey key = null;
            AuthServiceProxy.remoteInstance.Reg("guest", "", "Tester", "", false, (k, s) => key = k);
            WaitFor(() => key != null);
            AuthResponse auth = null;
            AuthServiceProxy.remoteInstance.AuthRequest(key.clientId, (a, s) => auth = a);
            WaitFor(() => auth != null);
            Integrity.LocalHash.Key = key.key;
            SessionData session = null;
            AuthServiceProxy.remoteInstance.AuthChallangeResponse(key.clientId, Integrity.LocalHash.calculateHash(auth.Challange), (d, s) => session = d);
            WaitFor(() => session != null);
            GameCore.Session.AuthManager.UserAuthData = new UserAuthData { client_id = key.clientId, key = key.key };
            GameCore.Session.sessionData = session;
            Integrity.SessionHash.Key = session.Key;

            UserStats played = new UserStats();
            played.PlayerName = "Played elsewhere";
            played.DeviceId = "another device";
            bool? taken = null;
            DataSyncProxy.remoteInstance.CommitUserStats(Spark.Serialize(played), (ok, s) => taken = ok && s == SharedConsts.ServerResponseCodes.OK);
            WaitFor(() => taken != null);
            Assert.True(taken);

            DataSync.Enabled = true;
            DataSync.Base<UserStats>.RemoteGetData = DataSyncProxy.remoteInstance.GetUserStats;
            DataSync.Base<UserStats> stats = new DataSync.Base<UserStats>("start-tests-" + Guid.NewGuid().ToString("N") + ".bin");
            stats.Update();
            WaitFor(() => !stats.IsLock);

            Assert.Equal(1, stats.WorkingCopy.Revision);
            Assert.Equal("Played elsewhere", stats.WorkingCopy.PlayerName);
            Assert.True(File.Exists(stats.FullDataPath));
            File.Delete(stats.FullDataPath);
        }
        finally
        {
            DataSync.Enabled = false;
            UnityEngine.Object.DestroyImmediate(web);
            // The server address setting is let go, so that the next reader loads the config afresh.
            UnityEngine.Object.DestroyImmediate(config);
            instance.SetValue(null, null);
            typeof(NetConfig).GetField("s_loaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        }
    }
}
