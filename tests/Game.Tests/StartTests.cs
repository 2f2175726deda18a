using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using SharedTypes;
using UnityEngine;
using Xunit;

/// <summary>
/// The start's calls to the server, through the client's own proxies and web service, against the
/// server stand-in on a free port: registration, auth, data sync.
/// </summary>
public class StartTests : IDisposable
{
    readonly GameServer.Server _server;
    readonly GameObject _web;
    readonly NetConfig _config;

    public StartTests()
    {
        _server = new GameServer.Server(new GameServer.Settings { Port = 0, StateFile = null, DataFolder = "no-data" });
        _server.Log = s => { };
        _server.Start();

        // What GameCore.Start makes before its first call: the session, the server address setting
        // (the local net config asset) and the web service.
        typeof(GameCore).GetField("_session", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Logic.LogicSession(null));
        typeof(GameCore).GetField("_configLoaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        // A config takes the place of one made before it only when it is named localNetConfig as it
        // wakes; this one is named after, so the one an earlier test made is let go first.
        typeof(NetConfig).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        NetConfig config = _config = ScriptableObject.CreateInstance<NetConfig>();
        config.name = "localNetConfig";
        typeof(NetConfig).GetField("m_work", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(config, new NetConfig.ServerConfig(_server.Address, new List<string>(), false));
        Engine.AddResource("config/localNetConfig", config);
        _web = new GameObject("web");
        _web.AddComponent<RemoteWebService>();
    }

    public void Dispose()
    {
        UnityEngine.Object.DestroyImmediate(_web);
        // The server address setting is let go, so that the next reader loads the config afresh.
        UnityEngine.Object.DestroyImmediate(_config);
        typeof(NetConfig).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        typeof(NetConfig).GetField("s_loaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        _server.Stop();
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

    /// <summary>Registers a guest and logs in as AuthManager does: the challenge answered with the account key.</summary>
    SessionData RegisterAndLogIn(out PlayerKey key)
    {
        PlayerKey registered = null;
        SharedConsts.ServerResponseCodes? status = null;
        AuthServiceProxy.remoteInstance.Reg("guest", "", "Tester", "", false, (k, s) => { registered = k; status = s; });
        WaitFor(() => status != null);
        Assert.Equal(SharedConsts.ServerResponseCodes.OK, status);
        key = registered;

        AuthResponse auth = null;
        status = null;
        AuthServiceProxy.remoteInstance.AuthRequest(registered.clientId, (a, s) => { auth = a; status = s; });
        WaitFor(() => status != null);
        Assert.Equal(SharedConsts.ServerResponseCodes.OK, status);

        Integrity.LocalHash.Key = registered.key;
        SessionData session = null;
        status = null;
        AuthServiceProxy.remoteInstance.AuthChallangeResponse(registered.clientId, Integrity.LocalHash.calculateHash(auth.Challange), (d, s) => { session = d; status = s; });
        WaitFor(() => status != null);
        Assert.Equal(SharedConsts.ServerResponseCodes.OK, status);
        return session;
    }

    [Fact]
    public void RegistrationAndAuthOpenASession()
    {
        PlayerKey key;
        SessionData session = RegisterAndLogIn(out key);

        Assert.False(string.IsNullOrEmpty(session.IdString));
        Assert.NotEmpty(session.Key);
    }

    [Fact]
    public void AChallengeAnsweredWithAnotherKeyIsRefused()
    {
        PlayerKey key;
        RegisterAndLogIn(out key);

        AuthResponse auth = null;
        SharedConsts.ServerResponseCodes? status = null;
        AuthServiceProxy.remoteInstance.AuthRequest(key.clientId, (a, s) => { auth = a; status = s; });
        WaitFor(() => status != null);
        Integrity.LocalHash.Key = new byte[] { 1, 2, 3 };
        status = null;
        AuthServiceProxy.remoteInstance.AuthChallangeResponse(key.clientId, Integrity.LocalHash.calculateHash(auth.Challange), (d, s) => status = s);
        WaitFor(() => status != null);

        Assert.Equal(SharedConsts.ServerResponseCodes.WrongChallangeResponse, status);
    }

    /// <summary>
    /// Data sync in a session: the server keeps what the client committed under the next revision,
    /// refuses a commit made on a revision it no longer has, and gives back what it kept.
    /// </summary>
    [Fact]
    public void DataSyncKeepsWhatTheClientCommitted()
    {
        PlayerKey key;
        SessionData session = RegisterAndLogIn(out key);
        GameCore.Session.AuthManager.UserAuthData = new UserAuthData { client_id = key.clientId, key = key.key };
        GameCore.Session.sessionData = session;
        Integrity.SessionHash.Key = session.Key;

        DataLoader.Run(false);
        ScriptableObject.CreateInstance<GameParamStorage>();
        ScriptableObject.CreateInstance<GameMissionStorage>();
        UserStats stats = new UserStats();
        stats.PlayerName = "Tester";
        byte[] data = Spark.Serialize(stats);
        List<bool> commits = new List<bool>();
        DataSyncProxy.remoteInstance.CommitUserStats(data, (ok, s) => commits.Add(ok && s == SharedConsts.ServerResponseCodes.OK));
        WaitFor(() => commits.Count == 1);
        DataSyncProxy.remoteInstance.CommitUserStats(data, (ok, s) => commits.Add(ok && s == SharedConsts.ServerResponseCodes.OK));
        WaitFor(() => commits.Count == 2);

        byte[] kept = null;
        DataSyncProxy.remoteInstance.GetUserStats((bytes, s) => kept = bytes ?? new byte[0]);
        WaitFor(() => kept != null);

        Assert.Equal(new[] { true, false }, commits);
        UserStats back = Spark.Deserialize<UserStats>(kept);
        Assert.Equal(1, back.Revision);
        Assert.Equal("Tester", back.PlayerName);
    }
}
