using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Logic;
using SharedTypes;
using UnityEngine;
using Xunit;

/// <summary>
/// The shop, its offers and the server content they rest on, for a new player signed in to the
/// server stand-in in this process as GameCore's start leaves one: the game data of data/Resources,
/// the session, the stats and collection of data sync, and the content shipped in data/Server (or
/// the test's own). Frames are stepped as the host steps them.
/// </summary>
public class ShopTests : IDisposable
{
    readonly string _folder = Path.Combine(Path.GetTempPath(), "shop-tests-" + Guid.NewGuid().ToString("N"));
    readonly string _persistent = Engine.PersistentDataPath;
    readonly string _cache = Engine.TemporaryCachePath;
    readonly string _resources = Engine.ResourcesPath;
    readonly List<UnityEngine.Object> _objects = new List<UnityEngine.Object>();
    readonly List<Action> _restore = new List<Action>();
    GameServer.Server _server;
    NetConfig _config;

    static string RepositoryRoot()
    {
        string folder = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "Game.sln")))
            folder = Path.GetDirectoryName(folder);
        return folder;
    }

    static readonly string ShippedContent = Path.Combine(RepositoryRoot(), "data", "Server");

    /// <summary>
    /// The server stand-in with the given content, and a new guest signed in to it: registration,
    /// auth and the session as AuthManager makes them, the auth answer applied as LogicSession does.
    /// The shared requests and caches of an earlier test are let go first.
    /// </summary>
    void SignIn(string contentFolder)
    {
        foreach (Type t in new[] { typeof(RequestRemoteDataTask), typeof(RequestGoodsLogicTask), typeof(RequestStoreLayoutLogicTask),
                     typeof(RequestOfferBundleLogicTask), typeof(ServerTimeRequestTask) })
            t.GetField("s_requestTask", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(RemoteDataCache).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(ImagesCache).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        _server = new GameServer.Server(new GameServer.Settings { Port = 0, StateFile = null, DataFolder = "no-data", ContentFolder = contentFolder });
        _server.Log = s => { };
        _server.Start();
        Engine.PersistentDataPath = Path.Combine(_folder, "persistent");
        Engine.TemporaryCachePath = Path.Combine(_folder, "cache");
        Engine.ResourcesPath = Path.Combine(RepositoryRoot(), "data", "Resources");
        DataLoader.Run(true);

        typeof(GameCore).GetField("_session", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new LogicSession(null));
        typeof(GameCore).GetField("_configLoaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        FieldInfo instance = typeof(NetConfig).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic);
        instance.SetValue(null, null);
        _config = ScriptableObject.CreateInstance<NetConfig>();
        _config.name = "localNetConfig";
        typeof(NetConfig).GetField("m_work", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(_config, new NetConfig.ServerConfig(_server.Address, new List<string>(), false));
        Engine.AddResource("config/localNetConfig", _config);
        GameObject game = Keep(new GameObject("game"));
        game.AddComponent<RemoteWebService>();
        game.AddComponent<DataSync>();
        game.AddComponent<GoogleIABEventListener>();

        PlayerKey key = null;
        AuthServiceProxy.remoteInstance.Reg("guest", "", "Tester", "", false, (k, s) => key = k);
        Run(() => key != null);
        AuthResponse auth = null;
        AuthServiceProxy.remoteInstance.AuthRequest(key.clientId, (a, s) => auth = a);
        Run(() => auth != null);
        Integrity.LocalHash.Key = key.key;
        SessionData session = null;
        AuthServiceProxy.remoteInstance.AuthChallangeResponse(key.clientId, Integrity.LocalHash.calculateHash(auth.Challange), (d, s) => session = d);
        Run(() => session != null);
        GameCore.Session.ApplyConfig(auth);
        GameCore.Session.AuthManager.UserAuthData = new UserAuthData { client_id = key.clientId, key = key.key };
        Integrity.SessionHash.Key = session.Key;
        GameCore.Session.sessionData = session;
        UserData.InitTimers();
        DataSync.Init();
    }

    public void Dispose()
    {
        foreach (Action restore in _restore)
            restore();
        DataSync.Enabled = false;
        if (GameCore.Session != null)
            GameCore.Session.sessionData = null;
        if (ImagesCache.Instance != null)
            _objects.Add(ImagesCache.Instance.gameObject);
        foreach (UnityEngine.Object o in _objects)
            UnityEngine.Object.DestroyImmediate(o);
        if (_config != null)
        {
            UnityEngine.Object.DestroyImmediate(_config);
            typeof(NetConfig).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(NetConfig).GetField("s_loaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        }
        if (_server != null)
            _server.Stop();
        Engine.PersistentDataPath = _persistent;
        Engine.TemporaryCachePath = _cache;
        Engine.ResourcesPath = _resources;
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    T Keep<T>(T o) where T : UnityEngine.Object
    {
        _objects.Add(o);
        return o;
    }

    /// <summary>Steps frames, each with the session's logic as GameCore runs it, until done.</summary>
    static void Run(Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(15), "not done in time");
            Engine.Step();
            GameCore.Session.proceedLogic(Time.deltaTime, Time.time);
            System.Threading.Thread.Sleep(5);
        }
    }

    /// <summary>Content of the test's own: the remote data given, as the server reads it from its folder.</summary>
    string Content(string remoteData)
    {
        string folder = Path.Combine(_folder, "content");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "RemoteDataService.GetRemoteData.json"), remoteData);
        return folder;
    }

    /// <summary>
    /// The images cache brings in the shipped images bundle (a plain image, and a packed one that
    /// LZMAHelper unpacks to an ETC texture) from the server's /cdn/images; the loaders of its
    /// images hear true and get textures, an id it doesn't hold is refused.
    /// </summary>
    [Fact]
    public void ImagesCache_BringsInThePlainAndThePackedImagesOfTheBundle()
    {
        SignIn(ShippedContent);
        ImagesCache.Instance.StartCacheUpdate();
        bool? loaded = null, unknown = null;
        ImagesCache.Instance.LoadImagesToCache(new List<string> { "offer", "event" }, ok => loaded = ok);
        ImagesCache.Instance.LoadImageToCache("no_such_image", ok => unknown = ok);
        Run(() => loaded != null && unknown != null);

        Assert.True(loaded);
        Assert.False(unknown);
        // The packed image is the 32-pixel ETC picture of its PVR file, the plain one a 1-pixel PNG.
        Assert.Equal(32, ImagesCache.Instance.GetImage("event").width);
        Assert.Equal(1, ImagesCache.Instance.GetImage("offer").width);
    }

    /// <summary>With no images bundle from the server, a loader hears at once: true for no ids, false for one.</summary>
    [Fact]
    public void ImagesCache_WithNoBundle_AnswersLoadersAtOnce()
    {
        SignIn(Content("{ \"Revision\": 1 }"));
        ImagesCache.Instance.StartCacheUpdate();
        bool? none = null, one = null;
        ImagesCache.Instance.LoadImagesToCache(new List<string>(), ok => none = ok);
        ImagesCache.Instance.LoadImageToCache("offer", ok => one = ok);
        Run(() => none != null && one != null);

        Assert.True(none);
        Assert.False(one);
    }
}
