using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Ether.Events;
using SharedTypes;
using Veltelix.BattleLogic;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the creature collection's jobs rest on, with the shipped game data and a new player's starting
/// creatures: the experience and price of a fusion, and what a sold creature pays.
/// </summary>
public class CollectionTests : IDisposable
{
    readonly string _folder = Path.Combine(Path.GetTempPath(), "collection-tests-" + Guid.NewGuid().ToString("N"));
    readonly string _persistent = Engine.PersistentDataPath;
    readonly string _resources = Engine.ResourcesPath;
    readonly GameObject _sync;

    /// <summary>
    /// A new player, offline, with a new collection and stats and the game data shipped in data/Resources (a copy,
    /// as the engine keeps an asset it loaded from a file, and tests after this one load their own).
    /// </summary>
    public CollectionTests()
    {
        typeof(GameCore).GetField("_session", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Logic.LogicSession(null));
        string serialized = Path.Combine(_folder, "Resources", "Serialized");
        Directory.CreateDirectory(serialized);
        foreach (string file in Directory.GetFiles(Path.Combine(HostRun.RepositoryRoot(), "data", "Resources", "Serialized")))
            File.Copy(file, Path.Combine(serialized, Path.GetFileName(file)));
        Engine.ResourcesPath = Path.Combine(_folder, "Resources");
        DataLoader.Run(true);
        Engine.PersistentDataPath = _folder;
        _sync = new GameObject("data sync");
        _sync.AddComponent<DataSync>();
        DataSync.Init();
        UserData.UnitCollection.AddInitialUnits();
    }

    public void Dispose()
    {
        DataSync.Enabled = false;
        UnityEngine.Object.DestroyImmediate(_sync);
        Engine.PersistentDataPath = _persistent;
        Engine.ResourcesPath = _resources;
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    static UnitInstance Unit(int unitId, int level)
    {
        return UnitInstance.CreateNotForCollection(unitId, level, UnitVariation.Common);
    }

    /// <summary>
    /// A donor's experience comes from the level difference, times the bonus for the same creature or race;
    /// the fusion costs the price of the level the base reaches, and a donor a level below gives less. Of the
    /// five starting creatures two may be fed before the collection reaches the deck's minimum.
    /// </summary>
    [Fact]
    public void AFusionsExperienceAndPriceFollowTheTables()
    {
        UnitInstance bear = Unit(1, 1);
        UnitProcessor.EnhanceResult result = UnitProcessor.GetEnhanceOutput(bear, new List<UnitInstance> { Unit(1, 1), Unit(2, 1) });

        Assert.Equal(150, result.units[0].exp);
        Assert.Equal(100, result.units[1].exp);
        Assert.Equal(250, result.exp);
        // Level 1 and 250 experience reach level 3 (at 50%): the price table at 3.
        Assert.Equal(30, result.price);
        Assert.Equal(92, UnitProcessor.GetEnhanceOutput(Unit(2, 2), new List<UnitInstance> { Unit(3, 1) }).exp);
        Assert.True(UserData.UnitCollection.CanFeed(2));
        Assert.False(UserData.UnitCollection.CanFeed(3));
    }

    /// <summary>
    /// A creature's copy, as a battle's army and a fusion's preview take it, keeps its variation.
    /// </summary>
    [Fact]
    public void ACreaturesCopyKeepsItsVariation()
    {
        UnitInstance boss = UnitInstance.CreateNotForCollection(1, 1, UnitVariation.Boss);

        Assert.Equal(UnitVariation.Boss, boss.Clone().Variation);
    }

    /// <summary>
    /// A sold creature pays the selling table's price for its level in gold, leaves the collection (and the
    /// deck, which takes the next creature) and is announced; once the collection is down to the deck's
    /// minimum, nothing more is sold.
    /// </summary>
    [Fact]
    public void SellingPaysTheLevelsPriceAndStopsAtTheDecksMinimum()
    {
        List<int> sold = new List<int>();
        GameCore.Session.globalEventSystem.addListener<UnitSoldEventData>(e => sold.Add(e.collectionId));
        UnitInstance first = UserData.UnitCollection.UnitsCollection[0];
        UserData.UnitCollection.AddExperience(first.CollectionId, 100);

        Assert.True(UserData.UnitCollection.Sell(first.CollectionId));
        GameCore.Session.globalEventSystem.update();

        Assert.Equal(10, UserData.Stats.Gold);
        Assert.Null(UserData.UnitCollection.GetUnitCopy(first.CollectionId));
        Assert.Equal(new[] { first.CollectionId }, sold);
        Assert.DoesNotContain(null, UserData.UnitCollection.GetDeck());
        Assert.True(UserData.UnitCollection.Sell(UserData.UnitCollection.UnitsCollection[0].CollectionId));
        Assert.False(UserData.UnitCollection.Sell(UserData.UnitCollection.UnitsCollection[0].CollectionId));
        Assert.Equal(15, UserData.Stats.Gold);
        Assert.Equal(3, UserData.UnitCollection.Count);
    }

    /// <summary>
    /// An excellent fusion of five levels, three of them from the fusion and two from the bonus: of the five, the first
    /// two are skipped and the last three played out, and the glow comes on at the first that the bonus paid for.
    /// </summary>
    [Fact]
    public void AnExcellentFusionsResultGlowsAtTheFirstLevelTheBonusPaidFor()
    {
        HostRun.GameConstPrefabs();
        var root = new GameObject("ui root");
        EoUIRoot.uiRoot = root.AddComponent<UIRoot>();
        var go = new GameObject("FusionEnhanceResultWindow");
        go.SetActive(false);
        go.transform.parent = root.transform;
        var window = go.AddComponent<FusionEnhanceResultWindow>();
        window.animationType = UIWindow.AnimationType.None;
        window.createBackgroundCollider = false;
        var glow = new GameObject("glow");
        glow.AddComponent<BoxCollider>();
        foreach (FieldInfo field in typeof(FusionEnhanceResultWindow).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            if (field.GetCustomAttribute<SerializeField>() != null && field.FieldType != typeof(UITweener.Method))
            {
                var part = new GameObject(field.Name);
                part.transform.parent = go.transform;
                field.SetValue(window, field.FieldType == typeof(GameObject) ? part : part.AddComponent(field.FieldType));
            }
        typeof(FusionEnhanceResultWindow).GetField("_excellentEffectPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(window, glow);
        go.SetActive(true);
        // As the fusion's HUD gives it: the experience gained, the bonus's 200 among the 500.
        var excellent = new FusionResult { UnitBefore = Unit(1, 1), UnitAfter = Unit(1, 6), LevelDelta = 500, ExcellentExp = 200 };

        window.show(excellent);
        var effect = (GameObject)typeof(FusionEnhanceResultWindow).GetField("_excellentEffect", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
        bool glowed = false;
        for (int i = 0; i < 1200 && !glowed; i++)
        {
            Engine.Step(0.05f);
            glowed = effect.GetComponent<BoxCollider>().enabled;
        }

        Assert.True(glowed);
        EoUIRoot._activeWindows.Clear();
        UnityEngine.Object.DestroyImmediate(root);
        UnityEngine.Object.DestroyImmediate(glow);
    }
}
