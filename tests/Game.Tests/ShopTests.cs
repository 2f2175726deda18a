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
        // The web service fixes its armies' file in the cache folder of its first use: the engine's, not this test's (deleted at its end).
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(RemoteWebService).TypeHandle);
        Engine.PersistentDataPath = Path.Combine(_folder, "persistent");
        Engine.TemporaryCachePath = Path.Combine(_folder, "cache");
        Engine.ResourcesPath = Path.Combine(RepositoryRoot(), "data", "Resources");
        // A loaded asset is enabled once: the shipped storages another test replaced are let go, so that they load and enable again.
        Resources.UnloadUnusedAssets();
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

    /// <summary>The shop's goods loaded as the shop loads them, once billing has started as the sign-in starts it.</summary>
    GoodsBundle ShopGoods()
    {
        GameCore.androidBillingInited = false;
        GameCore.initBilling();
        RequestGoodsLogicTask goods = RequestGoodsLogicTask.getCachedRequestOrCreate();
        Run(() => goods.isRemoving);
        Assert.Equal(RequestGoodsLogicTask.State.Success, goods.state);
        return goods.goodsBundle;
    }

    /// <summary>
    /// A creature bought with gold from the shipped shop's first placeholder: the price is paid, the
    /// creature comes in a letter to the mailbox, and the goods unpack starts on it.
    /// </summary>
    [Fact]
    public void GoldPurchase_PaysAndMailsTheCreature()
    {
        SignIn(ShippedContent);
        GoodsBundle bundle = ShopGoods();
        UserData.Stats.IncrResource(UserResource.GOLD, 30 - UserData.Stats.Gold);
        GoodsPackage assassin = bundle.goodsList.Single(g => g.goodsId == 1);

        var purchase = new PurchaseLogicTask(null, assassin, assassin.quantity, 1);
        GameCore.Session.TaskManager.addTask(purchase);
        Run(() => purchase.state == PurchaseLogicBaseTask.State.Success);

        Assert.Equal(10, UserData.Stats.Gold);
        Assert.Equal(1, UserData.Stats.GetOrCreateStoreItemState(1).unitsSold);
        MailboxEntry letter = Assert.Single(UserData.Stats.MailBox.Entries);
        CreatureGoods creature = Assert.IsType<CreatureGoods>(Assert.Single(Spark.Deserialize<GoodsPackage>(letter.serializedData).content));
        Assert.Equal(2, creature.unitId);
        Assert.True(GameCore.Session.TaskManager.hasTaskOfType<GoodsUnpackTask>());
    }

    /// <summary>
    /// The shipped goods priced in gold that are not consumables (the shop's, the offers', the ether
    /// offer's among them) show their price with its number before the gold symbol, the price that
    /// ShopHelper writes for them.
    /// </summary>
    [Fact]
    public void GoldGoods_ShowTheirPriceWithItsNumber()
    {
        SignIn(ShippedContent);
        UILabelSymbolDrawer price = Keep(new GameObject("price")).AddComponent<UILabelSymbolDrawer>();

        foreach (GoodsPackage goods in ShopGoods().goodsList.Where(g => g.resourceType == UserResource.GOLD && !g.IsConsumables()))
        {
            ShopHelper.setPriceAndCurrency(goods, price);
            Assert.Equal(goods.cost + " [shop_currency_matter]", price.label.text);
        }
    }

    /// <summary>A real-money buy goes to the billing stand-in, which leaves it unpaid: the game tells the player why, and nothing is mailed.</summary>
    [Fact]
    public void MoneyPurchase_EndsUnpaid_WithTheStoresMessage()
    {
        SignIn(ShippedContent);
        GoodsPackage pack = ShopGoods().goodsList.Single(g => g.resourceType == UserResource.REAL_MONEY);

        var purchase = new PurchaseLogicTask(null, pack, pack.quantity, 3);
        GameCore.Session.TaskManager.addTask(purchase);
        Run(() => purchase.isRemoving);

        Assert.Equal(PurchaseLogicBaseTask.State.OSRequestFailure, purchase.state);
        Assert.Equal("Purchase of creature_pack is not paid", purchase.errorMessage);
        Assert.True(GameCore.Session.TaskManager.hasTaskOfType<InfoMessageTask>());
        Assert.Empty(UserData.Stats.MailBox.Entries);
    }

    /// <summary>
    /// An offer's cooldown counts the requests of its slot: shown, it skips as many requests as its
    /// cooldown, then shows again (here the shop's featured offer, which the shop window shows).
    /// </summary>
    [Fact]
    public void Offer_AfterShowing_SkipsAsManyRequestsAsItsCooldown()
    {
        SignIn(Content(@"{ ""Revision"": 1,
            ""goodsBundle"": { ""goodsList"": [ { ""goodsId"": 1, ""resourceType"": ""GOLD"", ""cost"": 10, ""creatureGoods"": [ { ""unitId"": 1, ""unitLvl"": 1 } ] } ] },
            ""offersBundle"": { ""offersList"": [ { ""id"": 1, ""slot"": ""Featuring_Offer"", ""minUnlockedId"": 1, ""maxUnlockedId"": 1, ""cooldown"": 2, ""goodsId"": 1, ""platforms"": 3 } ] } }"));
        ShopGoods();
        ImagesCache.Instance.StartCacheUpdate();
        UserData.Stats.MaxUnlockedMainMissionId = 1;
        UserData.Stats.lastMissionId = 1;

        var shown = new List<bool>();
        for (int i = 0; i < 4; i++)
        {
            var request = new OfferRequestFeaturedBannerLogicTask();
            GameCore.Session.TaskManager.addTask(request);
            Run(() => request.isRemoving);
            shown.Add(request.offerPackage != null);
        }

        Assert.Equal(new[] { true, false, false, true }, shown);
        Assert.Equal(2, OffersLogic.getOfferState(1).promptedCount);
    }

    /// <summary>
    /// Stats that hold no rate-us state: once a first rate-us request has fetched the server's conditions, the next
    /// takes them into a new state, and ends as they say (no mission checked yet: no window).
    /// </summary>
    [Fact]
    public void RateUs_WithNoStoredState_TakesTheFetchedConditions()
    {
        SignIn(ShippedContent);
        var first = new OfferRateUsRequestLogicTask();
        GameCore.Session.TaskManager.addTask(first);
        Run(() => first.isRemoving);
        UserData.Stats.RateUsState = null;

        var rateUs = new OfferRateUsRequestLogicTask();
        GameCore.Session.TaskManager.addTask(rateUs);
        Run(() => rateUs.isRemoving);

        Assert.Equal(OfferRateUsRequestLogicTask.State.invalid, rateUs.state);
        Assert.Equal(1, UserData.Stats.RateUsState.minMissionId);
        Assert.Equal(3, UserData.Stats.RateUsState.cooldownValue);
    }

    /// <summary>The Google Play user of the activity stand-in, with the quests given completed, signed in as the platform sign-in does it.</summary>
    Social.GooglePlaySocialPlugin GooglePlayUser(params string[] completedQuests)
    {
        string user = AndroidActivity.GooglePlayUserId;
        AndroidActivity.GooglePlayUserId = "google-play-tester";
        AndroidActivity.CompletedQuests.AddRange(completedQuests);
        _restore.Add(() =>
        {
            AndroidUtils.AndroidBridge.Instance().Call("signOut");
            AndroidActivity.GooglePlayUserId = user;
            AndroidActivity.CompletedQuests.RemoveAll(q => completedQuests.Contains(q));
        });
        var plugin = (Social.GooglePlaySocialPlugin)GameCore.Session.SocialManager.GetSocilaPluginByPrefix(SocialType.SOC_PREFIX_GOOGLE_PLAY);
        plugin.Auth();
        return plugin;
    }

    /// <summary>
    /// A Google Play quest the user has completed: opening the quests brings in the server's quest
    /// rewards, and the game queues the reward of that quest for the player to take.
    /// </summary>
    [Fact]
    public void CompletedGoogleQuest_QueuesItsReward()
    {
        SignIn(ShippedContent);
        ImagesCache.Instance.StartCacheUpdate();
        Social.GooglePlaySocialPlugin plugin = GooglePlayUser("first_quest");
        FieldInfo request = typeof(Social.GooglePlaySocialPlugin).GetField("_gqRewardsRequestTask", BindingFlags.NonPublic | BindingFlags.Instance);

        Social.GooglePlaySocialPlugin.ShowGooglePlayWindow(Social.GooglePlaySocialPlugin.GooglePlayWindow.QUESTS_WINDOW);
        Run(() => request.GetValue(plugin) != null);
        var rewards = (GoogleQuestsRewardsBundleRequestLogicTask)request.GetValue(plugin);
        Run(() => rewards.isRemoving);

        Assert.Equal("first_quest", rewards.completedQuest);
        Assert.True(GameCore.Session.TaskManager.hasTaskOfType<ShowGoogleQuestsRewardTask>());
        Assert.Equal(7, rewards.rewardBundle.QuestsRewards.Single(r => r.questId == "first_quest").goodsIdReward);
    }

    /// <summary>
    /// The third kind of creature the player gets (here unpacked from letters of the shop) unlocks
    /// the achievement for it on Google Play, where the player has signed in.
    /// </summary>
    [Fact]
    public void ThirdKindOfCreature_UnlocksItsAchievementOnGooglePlay()
    {
        SignIn(ShippedContent);
        AchievmentsManager.Instance.InitEvents();
        UnitCollectionObserver.Instance.InitEvents();
        GooglePlayUser();
        // What the social login leaves once the server has taken the account.
        GameCore.Session.SocialManager.SetNetworkStatus(SocialType.SOC_PREFIX_GOOGLE_PLAY, Social.NetworkStatus.OK);

        foreach (int unitId in new[] { 1, 2, 2, 3 })
            new CreatureGoods { unitId = unitId, unitLvl = 1 }.Unpack();
        Run(() => AndroidActivity.Current.UnlockedAchievements.Count > 0);

        Assert.Equal(new[] { "achievement_three_creatures" }, AndroidActivity.Current.UnlockedAchievements);
    }

    /// <summary>
    /// A package tile that is destroyed is let go: the session's events, which keep a shown tile's price
    /// current, hold it no more.
    /// </summary>
    [Fact]
    public void PackageTile_Destroyed_IsLetGo()
    {
        typeof(GameCore).GetField("_session", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new LogicSession(null));
        WeakReference tile = DestroyedTile();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();

        Assert.False(tile.IsAlive);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static WeakReference DestroyedTile()
    {
        ShopPackageItem tile = new GameObject("PackageItem_0").AddComponent<ShopPackageItem>();
        UnityEngine.Object.DestroyImmediate(tile.gameObject);
        Engine.Step();
        return new WeakReference(tile);
    }
}
