using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using SharedTypes;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's web client in the test process, pointed at a server stand-in: what GameCore.Start
/// makes before its first call (the session, the server address setting, the web service), and a
/// player signed in as AuthManager signs one in.
/// </summary>
sealed class WebClient : IDisposable
{
    readonly GameObject _web;
    readonly NetConfig _config;
    readonly FieldInfo _instance = typeof(NetConfig).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic);

    public WebClient(GameServer.Server server)
    {
        typeof(GameCore).GetField("_session", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Logic.LogicSession(null));
        typeof(GameCore).GetField("_configLoaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        // A config takes the place of one made before it only when it is named localNetConfig as it
        // wakes; this one is named after, so the one an earlier test made is let go first.
        _instance.SetValue(null, null);
        _config = ScriptableObject.CreateInstance<NetConfig>();
        _config.name = "localNetConfig";
        typeof(NetConfig).GetField("m_work", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(_config, new NetConfig.ServerConfig(server.Address, new List<string>(), false));
        Engine.AddResource("config/localNetConfig", _config);
        _web = new GameObject("web");
        _web.AddComponent<RemoteWebService>();
    }

    /// <summary>Steps frames until the answer is there.</summary>
    public static void WaitFor(Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "no answer from the server");
            Engine.Step();
            System.Threading.Thread.Sleep(5);
        }
    }

    /// <summary>A proxy's call, and the answer it gets.</summary>
    public static T Ask<T>(Action<Action<T, SharedConsts.ServerResponseCodes>> call)
    {
        bool answered = false;
        T answer = default(T);
        call((value, status) => { answer = value; answered = true; });
        WaitFor(() => answered);
        return answer;
    }

    /// <summary>A new guest, registered and signed in: the challenge answered with the account key.</summary>
    public PlayerKey Register(string name)
    {
        PlayerKey key = Ask<PlayerKey>(done => AuthServiceProxy.remoteInstance.Reg("guest", "", name, "", false, done));
        SignIn(key);
        return key;
    }

    public void SignIn(PlayerKey key)
    {
        AuthResponse auth = Ask<AuthResponse>(done => AuthServiceProxy.remoteInstance.AuthRequest(key.clientId, done));
        Integrity.LocalHash.Key = key.key;
        SessionData session = Ask<SessionData>(done => AuthServiceProxy.remoteInstance.AuthChallangeResponse(key.clientId, Integrity.LocalHash.calculateHash(auth.Challange), done));
        GameCore.Session.AuthManager.UserAuthData = new UserAuthData { client_id = key.clientId, key = key.key };
        GameCore.Session.sessionData = session;
        Integrity.SessionHash.Key = session.Key;
    }

    public void Dispose()
    {
        UnityEngine.Object.DestroyImmediate(_web);
        // The server address setting is let go, so that the next reader loads the config afresh.
        UnityEngine.Object.DestroyImmediate(_config);
        _instance.SetValue(null, null);
        typeof(NetConfig).GetField("s_loaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
    }
}

/// <summary>The host, as the README starts it, in a process of its own.</summary>
static class HostRun
{
    /// <summary>A started server stand-in on the shipped data and content (or the data and content folders named), on a free port, keeping no state file; with the events file if named.</summary>
    public static GameServer.Server Server(string eventsFile = null, string contentFolder = null, string dataFolder = null)
    {
        string data = Path.Combine(RepositoryRoot(), "data");
        var settings = new GameServer.Settings { Port = 0, DataFolder = dataFolder ?? Path.Combine(data, "Resources"), ContentFolder = contentFolder ?? Path.Combine(data, "Server"), EventsFile = eventsFile };
        GameServer.Server server = new GameServer.Server(settings);
        server.Log = s => { };
        server.Start();
        return server;
    }

    /// <summary>A copy of the shipped data folder (data/name) in the folder, with one text of one of its files replaced; the copy's path.</summary>
    public static string CopyOfTheShipped(string name, string folder, string file, string text, string replacement)
    {
        string shipped = Path.Combine(RepositoryRoot(), "data", name), data = Path.Combine(folder, name);
        foreach (string each in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(data, Path.GetRelativePath(shipped, each));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(each, copy);
        }
        string path = Path.Combine(data, file), before = File.ReadAllText(path);
        File.WriteAllText(path, before.Replace(text, replacement));
        Xunit.Assert.NotEqual(before, File.ReadAllText(path));
        return data;
    }

    /// <summary>
    /// GameConst's constants and sounds, as the host builds them at its start: GameConst loads them once in a
    /// process, and fails for good in a process where they were missing.
    /// </summary>
    public static void GameConstPrefabs()
    {
        foreach (string builder in new[] { "MetagameConstants", "MetagameSounds" })
            typeof(Program).GetMethod(builder, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
    }

    public static string RepositoryRoot()
    {
        string folder = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "Game.sln")))
            folder = Path.GetDirectoryName(folder);
        return folder;
    }

    /// <summary>
    /// Runs the host on the server's port with the player's folders under the folder, to its frame limit, with the
    /// user's input file and other settings (variable, value) if given; its console.
    /// </summary>
    public static List<string> Run(GameServer.Server server, string folder, int frames, string input = null, params (string, string)[] settings)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = RepositoryRoot(),
        };
        start.Environment["GAME_SERVER_PORT"] = server.Port.ToString();
        start.Environment["GAME_FRAME_LIMIT"] = frames.ToString();
        start.Environment["GAME_PERSISTENT_DATA_PATH"] = Path.Combine(folder, "persistent");
        start.Environment["GAME_TEMPORARY_CACHE_PATH"] = Path.Combine(folder, "cache");
        start.Environment["GOOGLE_PLAY_DATA_PATH"] = Path.Combine(folder, "googleplay");
        if (input != null)
            start.Environment["GAME_INPUT"] = input;
        foreach ((string variable, string value) in settings)
            start.Environment[variable] = value;
        List<string> console = new List<string>();
        using (Process host = Process.Start(start))
        {
            host.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (console) console.Add(e.Data); };
            host.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (console) console.Add(e.Data); };
            host.BeginOutputReadLine();
            host.BeginErrorReadLine();
            // The host keeps the engine's pace (30 frames a second); a loaded machine is given twice that time.
            Assert.True(host.WaitForExit(Math.Max(120000, frames * 66)), "the host didn't stop at its frame limit");
            host.WaitForExit();
        }
        return console;
    }
}
