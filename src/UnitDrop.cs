/*
 * Decides which units and how much ether a mission's zones drop. getUnitDropForMission gathers
 * unit ids for the global, local, rare and promo pools from the mission, its reference mission,
 * its episode and the player's unlocked units. init turns those ids into Pool objects and builds
 * one weighted pool randomizer per terrain of the mission's setting in the static _terrainToRand
 * map. getUnitForZoneSize then draws a pool from that map and picks a unit and level from the zone
 * size, so init must run for the current mission first or the draw logs an error and yields no
 * unit. getEtherForZoneSize computes the ether reward, and onUnitDropped adds a dropped unit to
 * the collection.
 */
using System.Collections.Generic;
using System;
using SharedTypes;
using System.Linq;

public static class UnitDrop
{
    private static readonly int ZONE_MIN_SIZE = 4;
    private static readonly int TIER_LEVEL_STEP = 10;

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UnitDrop));

    /// <summary>
    /// Shared by all callers and rebuilt by each init call; it holds only terrains of the last
    /// mission setting passed to init.
    /// </summary>
    private static Dictionary<TerrainType, WeightedRandomizer<Pool>> _terrainToRand = new Dictionary<TerrainType, WeightedRandomizer<Pool>>();

    /// <summary>
    /// Returns true for every unit and terrain, so each existing global unit joins every terrain's
    /// global pool.
    /// </summary>
    private static bool _shouldIncludeIntoPool(UnitData unitData, TerrainType terrain)
    {
        return true;
    }

    /// <summary>
    /// gets the unit drop for main/repeated/elite mission
    /// </summary>
    /// <param name="mission">the mission which we want to know unit drop pools for</param>
    /// <param name="unlockedUnits">list of unlocked units</param>
    /// <param name="globalPool">the units of the global pool</param>
    /// <param name="localPool">the unit unlocked by the mission's boss</param>
    /// <param name="rarePool">mission-related rare units</param>
    /// <param name="promoPool">the mission promo unit</param>
    public static void getUnitDropForMission(
        GameMission mission,
        List<UserStats.UnitUnlocked> unlockedUnits,
        ref List<int> globalPool,
        ref List<int> localPool,
        ref List<int> rarePool,
        ref List<int> promoPool)
    {
        // When set, the reference mission supplies the episode, the fallback global override, the
        // rare base pool and an earlier rare-pool step, and the boss unit is no longer put in the
        // local pool.
        GameMission ownerMission = mission.unitDropReferenceMission;

        // The sets drop duplicate ids coming from several sources; the output lists are built from
        // them at the end.
        HashSet<int> globalId = new HashSet<int>();
        HashSet<int> localId = new HashSet<int>();
        HashSet<int> rareId = new HashSet<int>();
        HashSet<int> promoId = new HashSet<int>();

        // Copied so the param-defined units added below never change the caller's list.
        var tmpUnlockedUnits = new List<UserStats.UnitUnlocked>(unlockedUnits);
        //adding units from params
        for (int episodeIndex = 0; episodeIndex < GameParamStorage.unitDropParam.unlockedUnits.Count; episodeIndex++)
        {
            foreach (UnitDropOption option in GameParamStorage.unitDropParam.unlockedUnits[episodeIndex].enabledUnits)
            {
                //if such unit isn't unlocked
                var item = option;
                if
                (
                    tmpUnlockedUnits.Find
                    (
                        u => (u.UnitId == item.unitId)
                    ) == null
                )
                {
                    tmpUnlockedUnits.Add(new UserStats.UnitUnlocked(item.unitId, episodeIndex));
                }
            }
        }

        int globalPoolTail = GameParamStorage.unitDropParam.globalPoolEpisodeTail;

        BossData boss = BossData.Get(mission.bossId);

        // Stays -1 when the boss is missing or its unlocked unit has no UnitData.
        int bossUnlockedUnitId = -1;
        if (boss == null)
        {
            _log.Error("Couldn't get boss data {0}", mission.bossId);
        }
        else if (UnitData.Exist(boss.UnlockedUnit))
        {
            bossUnlockedUnitId = boss.UnlockedUnit;
        }

        foreach (UnitDropOption option in mission.globalUnitsOverridePool.enabledUnits)
        {
            globalId.Add(option.unitId);
        }

        // The reference mission's override applies only when the mission itself lists none.
        if (globalId.Count == 0 && ownerMission != null)
        {
            foreach (UnitDropOption option in ownerMission.globalUnitsOverridePool.enabledUnits)
            {
                globalId.Add(option.unitId);
            }
        }

        //single global unit or bosslike unit from boss defeat rewards
        if (globalId.Count == 0)
        {
            int episodeIndex = (ownerMission == null) ? mission.episodeIndex : ownerMission.episodeIndex;

            int currentEpisodeIndex = episodeIndex;

            // currentEpisodeIndex becomes the player's furthest main-mission episode, capped at
            // the mission's episode; any exception from the lookup is swallowed and leaves it at
            // episodeIndex.
            try
            {
                currentEpisodeIndex = GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId).episodeIndex;

                if (currentEpisodeIndex > episodeIndex) currentEpisodeIndex = episodeIndex;
            }
            catch { }

            // Example: episodeIndex 5, player's episode 8 capped to 5, and globalPoolTail 2 mean
            // units from episodes 3 to 5 join the global pool while 2 and 6 are skipped; with no
            // reference mission, the boss unit goes local instead.
            foreach (var u in tmpUnlockedUnits)
            {
                if (ownerMission == null && bossUnlockedUnitId == u.UnitId)
                {
                    localId.Add(u.UnitId);
                }
                else if (u.EpisodeIndex < currentEpisodeIndex - globalPoolTail)
                {
                    continue;
                }
                else if (u.EpisodeIndex > episodeIndex)
                {
                    continue;
                }
                else
                {
                    globalId.Add(u.UnitId);
                }
            }
        }

        //bosslike unit
        if (ownerMission == null)
        {
            foreach (var u in tmpUnlockedUnits)
            {
                if (bossUnlockedUnitId == u.UnitId)
                {
                    localId.Add(u.UnitId);
                    break;
                }
            }
        }

        // The base rare pool comes from the reference mission's episode when there is one,
        // otherwise from the mission's own episode.
        if (ownerMission != null)
        {
            foreach (UnitDropOption option in ownerMission.episode.rareUnitsPool.enabledUnits)
            {
                rareId.Add(option.unitId);
            }
        }
        else
        {
            foreach (UnitDropOption option in mission.episode.rareUnitsPool.enabledUnits)
            {
                rareId.Add(option.unitId);
            }
        }

        // Add merges a mission's rare units into the set, and Override replaces the set unless the
        // override list is empty. The lambda assigns the captured rareId, so the replacement is
        // what rarePool receives below.
        Action<GameMission> processMission = (GameMission m) =>
        {
            switch (m.rarePoolDefType)
            {
                case GameMission.RarePoolDefType.Add:
                    foreach (UnitDropOption option in m.rareUnitsPool.enabledUnits)
                    {
                        rareId.Add(option.unitId);
                    }

                    break;
                case GameMission.RarePoolDefType.Override:
                    HashSet<int> tmp = new HashSet<int>();
                    foreach (UnitDropOption option in m.rareUnitsPool.enabledUnits)
                    {
                        tmp.Add(option.unitId);
                    }
                    // We don't want to override by nothing
                    if (tmp.Count > 0)
                    {
                        rareId = tmp;
                    }

                    break;
                default:
                    break;
            }
        };

        // The reference mission is applied first and the mission last, so the mission's own
        // Override discards anything the reference mission added.
        if (ownerMission != null)
        {
            processMission(ownerMission);
        }

        processMission(mission);


        // Promo units are gathered only when the mission has a nonzero promo chance and a promo
        // list.
        if (mission.promoPoolChance != 0 && mission.promoPoolList != null)
        {
            foreach (var p in mission.promoPoolList.Units)
            {
                promoId.Add(p.UnitId);
            }
        }

        // All four ref parameters are replaced by new lists; their incoming contents are never
        // read.
        globalPool = new List<int>(globalId);
        localPool = new List<int>(localId);
        rarePool = new List<int>(rareId);
        promoPool = new List<int>(promoId);
    }

    /// <summary>
    ///  gets the unit for zone-size (zone mult and such) -> due to level
    /// </summary>
    /// <param name="unitAndLevel">the dropped unit and its level, null if nothing dropped</param>
    /// <param name="poolType">the pool the unit was taken from</param>
    /// <param name="ignoredPools">pools which should not be used</param>
    public static void getUnitForZoneSize
    (
        GameMission mission,
        TerrainType terrain,
        int zoneSize,
        out UnitAndLevel unitAndLevel,
        out Pool.PoolType poolType,
        params Pool.PoolType[] ignoredPools
    )
    {
        int minZoneSize = GameParamStorage.unitDropParam.zoneMinSize;
        int maxZoneSize = GameParamStorage.unitDropParam.zoneMaxSize;

        // Every early return leaves no unit and Global as the pool type; zones below zoneMinSize
        // drop nothing.
        unitAndLevel = null;
        poolType = Pool.PoolType.Global;

        if (zoneSize < minZoneSize) return;

        WeightedRandomizer<Pool> rand;
        if (!_terrainToRand.TryGetValue(terrain, out rand))
        {
            _log.Error("Couldn't get a pool randomizer for the terrain {0}", terrain);
            return;
        }

        if (rand.Count == 0)
        {
            _log.Error("Pool randomizer has no elements");
            return;
        }

        Pool currentPool = null;
        // A pool is forced only when its flag is set, its type is not ignored and the randomizer
        // holds such a pool. The promo flag is not checked at all when alwaysRareDrop is set and
        // Rare is not ignored.
        if (UserData.alwaysRareDrop && Array.IndexOf(ignoredPools, Pool.PoolType.Rare) < 0)
        {
            foreach (var pair in rand.Data)
            {
                var pool = pair.Key as Pool;
                if (pool.type == Pool.PoolType.Rare)
                {
                    currentPool = pool;
                    break;
                }
            }
        }
        else if (UserData.alwaysPromoDrop && Array.IndexOf(ignoredPools, Pool.PoolType.Promo) < 0)
        {
            foreach(var pair in rand.Data)
            {
                var pool = pair.Key as Pool;
                if (pool.type == Pool.PoolType.Promo)
                {
                    currentPool = pool;
                    break;
                }
            }
        }

        // did not manage to guarantee rare or promo
        if(currentPool == null)
        {
            currentPool = rand.Next();
        }
        

        // we have to obtain a pool not in the ignoredPools list
        // if we got rare pool, and not ignoring it, we want only it
        int threshold = 30;
        bool shouldIncludePool = Array.IndexOf(ignoredPools, currentPool.type) < 0 || 
            (UserData.alwaysRareDrop && currentPool.type == Pool.PoolType.Rare);

        while(threshold-- > 0 && !shouldIncludePool)
        {
            currentPool = rand.Next();
            shouldIncludePool = Array.IndexOf(ignoredPools, currentPool.type) < 0;
        }


        poolType = currentPool.type;
        //Get the unit drop level
        int missionMinLevel = mission.unitMinLevel;
        int missionMaxLevel = mission.unitMaxLevel;
        int level;

        // Level scales with zone size between the mission's bounds and is truncated toward zero.
        // Example: bounds 10 and 20 with a coefficient of 0.55 give 10 + (int)5.5 = 15.
        if (poolType != Pool.PoolType.Promo)
        {
            level = missionMinLevel + (int)(GameParamStorage.unitDropParam.zoneSizeToLevelCoeff.evaluate(zoneSize) * (missionMaxLevel - missionMinLevel));
        }
        else
        {
            // Promo drops take the larger of the zone-based level and the player's highest
            // creature level plus etherCreatureRefFactor, taken from the reference mission or,
            // when there is none, from the mission itself. Example: zone level 15, highest level
            // 18 and factor 2 give 20.
            int maxDropLevint = missionMinLevel + (int)(GameParamStorage.unitDropParam.zoneSizeToLevelCoeff.evaluate(zoneSize) * (missionMaxLevel - missionMinLevel));
            if(mission.unitDropReferenceMission != null)
            {
                if (UserData.UnitCollection.MaxCreatureLevel + mission.unitDropReferenceMission.etherCreatureRefFactor > maxDropLevint)
                    level = UserData.UnitCollection.MaxCreatureLevel + mission.unitDropReferenceMission.etherCreatureRefFactor;
                else
                    level = maxDropLevint;
            }
            else
            {
                if (UserData.UnitCollection.MaxCreatureLevel + mission.etherCreatureRefFactor > maxDropLevint)
                    level = UserData.UnitCollection.MaxCreatureLevel + mission.etherCreatureRefFactor;
                else
                    level = maxDropLevint;
            }

        }

        //Filtering units
        //1) we first search units which are initial level - min <= level <= initial level + max 
        var units = new List<UnitData>();
        //2)but if there's no such unit - add an unit which has delta (from level to min/max)
        var uMin = new List<UnitData>();
        // Holds the smallest distance seen so far from the level to any unit's InitialLevel or
        // MaxLevel; uMin holds every unit tied at it.
        int delta = Int32.MaxValue;

        var rareDropType = DropRarity.Any;

        // Only a Global pool holding a legendary unit rolls globalPoolLegendaryDropChance: success
        // restricts the draw to legendary units, and failure excludes them.
        if
        (
            currentPool.type == Pool.PoolType.Global && 
            currentPool.Any(u => u.Rarity == Veltelix.Battle.UnitRarity.Legendary)
        )
        {
            if (Common.MathMisc.checkChance(GameParamStorage.unitDropParam.globalPoolLegendaryDropChance))
            {
                rareDropType = DropRarity.Legendary;
            }
            else
            {
                rareDropType = DropRarity.ExceptLegendary;
            }
        }

        foreach (var u in currentPool)
        {

            switch (rareDropType)
            {
                case DropRarity.Legendary:
                    if (u.Rarity != Veltelix.Battle.UnitRarity.Legendary) continue;
                    break;
                case DropRarity.ExceptLegendary:
                    if (u.Rarity == Veltelix.Battle.UnitRarity.Legendary) continue;
                    break;
                default:
                    break;
            }

            // Example with level 15: a unit spanning 1 to 10 is out of range with delta 5, and one
            // spanning 18 to 30 has delta 3, so only the second stays in uMin.
            int initLevel = u.InitialLevel;
            int maxLevel = u.MaxLevel;
            //check that level in interval
            if (initLevel <= level && maxLevel >= level)
            {
                units.Add(u);
            }

            //find deltas
            int currDelta = Math.Abs(initLevel - level);
            currDelta = Math.Min(currDelta, Math.Abs(maxLevel - level));
            //adding only the closest pool
            if (currDelta < delta)
            {
                uMin.Clear();
                uMin.Add(u);
                delta = currDelta;
            }
            else if (currDelta == delta)
            {
                uMin.Add(u);
            }
        }

        //Randomize unit choice - we have: 1)interval andf random 2)min
        if (units.Count > 0)
        {
            // Range with int arguments excludes the upper bound, so every in-range unit is equally
            // likely.
            var unit = units[UnityEngine.Random.Range(0, units.Count)];
            _log.Debug
            (
                "ZoneSize: {0}, Pool: {1}, UnitId: {2}, Level: {3}",
                zoneSize,
                rand.GetName(currentPool),
                unit.Id, 
                level
            );
            unitAndLevel = new UnitAndLevel(unit.Id, level);
        }
        //the intervals don't contain this level - we'll have to adjust it to the unit: we choose units with the least diff
        else
        {
            _log.Error
            (
                "Level value is not in the union of all the [ minLevel., maxLevel. ] intervals, zoneSize={0}, level={1}", 
                zoneSize, 
                level
            );

            // The level is clamped into the chosen closest unit's range, so 15 becomes 18 in the
            // example above. uMin is empty only when no unit passed the rarity filter, as with a
            // global pool of only legendary units whose legendary roll failed.
            if (uMin.Count != 0)
            {
                var unit = uMin[UnityEngine.Random.Range(0, uMin.Count)];
                level = UnityEngine.Mathf.Clamp(level, unit.InitialLevel, unit.MaxLevel);
                _log.Debug
                (
                    "ZoneSize: {0}, Pool: {1}, UnitId: {2}, Level: {3}",
                    zoneSize,
                    rand.GetName(currentPool),
                    unit.Id,
                    level
                );

                unitAndLevel = new UnitAndLevel(unit.Id, level);
            }
            else
            {
                _log.Error("No possible units to drop");
            }
        }
    }

    /// <summary>
    ///  Calculate, how much ether we must give the player depending on the new zone's mult
    /// </summary>

    public static int getEtherForZoneSize(GameMission mission, TerrainType terrain, int zoneSize)
    {
        // Bot runs get a fixed 5 ether and skip the formula.
        if (Testing.BotControl.BotEnabled)
        {
            return 5;
        }

        // Multiplies the global ether coefficient, the mission's zone reward and the zone-size
        // curve, then truncates toward zero.
        int etherAmount = (int)(GameCoefficients.Instance.EtherDropZone * mission.zoneEtherReward * GameParamStorage.unitDropParam.zoneSizeToEtherCoeff.evaluate(zoneSize));
        return etherAmount;
    }


    /// <summary>
    /// The creature is dropped - it is added to the player's collection
    /// </summary>
    /// <param name="unitId">dropped unit's unique id</param>
    /// <param name="level"> dropped unit's level </param>
    /// <param name="showMessage">should we show item-received message?</param>
    public static UnitInstance onUnitDropped(int unitId, int level, bool showMessage, bool overCapacity = false, bool isEther = false)
    {
        // Returns whatever UnitCollection.Add returns, including null, with overCapacity and
        // isEther passed through.
        var unit = UserData.UnitCollection.Add(unitId, level, overCapacity, isEther);

        if (unit == null) return null;

        return unit;

    }

    /// <summary>
    /// Adds with showMessage true and with overCapacity and isEther false.
    /// </summary>
    public static UnitInstance addUnit(int unitId, int level)
    {
        return onUnitDropped(unitId, level, true);
    }

    /// <summary>
    /// Must run before getUnitForZoneSize for the mission; ids without UnitData are skipped in
    /// every pool.
    /// </summary>
    public static void init(GameMission gameMission, List<int> globalPoolId, List<int> localPoolId, List<int> rarePoolId, List<int> promoPoolId)
    {
        SettingType setting = gameMission.setting;

        Pool localPool = new Pool(Pool.PoolType.Local);
        foreach (int unitId in localPoolId)
        {
            if (!UnitData.Exist(unitId))
            {
                continue;
            }

            localPool.Add(UnitData.Get(unitId));
        }

        Pool rarePool = new Pool(Pool.PoolType.Rare);
        foreach (int unitId in rarePoolId)
        {
            if (!UnitData.Exist(unitId))
            {
                continue;
            }

            rarePool.Add(UnitData.Get(unitId));
        }

        Pool promoPool = new Pool(Pool.PoolType.Promo);
        foreach (int unitId in promoPoolId)
        {
            if (!UnitData.Exist(unitId))
            {
                continue;
            }

            promoPool.Add(UnitData.Get(unitId));
        }

        // Cleared so terrains of an earlier mission cannot be drawn from; Dictionary.Add below
        // throws if getTerrains yields the same terrain twice.
        _terrainToRand.Clear();

        foreach (var terrain in Ether.LevelGenerator.getTerrains(setting))
        {
            WeightedRandomizer<Pool> rand = new WeightedRandomizer<Pool>();
            // Chances are percentages. Defaults come from unitDropParam, then the reference
            // mission's overrides apply, then the mission's own overrides, which win; for rare, a
            // mission flag beats its episode flag.
            float localPoolChance = GameParamStorage.unitDropParam.localPoolChance;

            float rarePoolChance = GameParamStorage.unitDropParam.rarePoolChance;
            
            float promoPoolChance = 0;

            if (gameMission.unitDropReferenceMission != null)
            {
                GameMission ownerMission = gameMission.unitDropReferenceMission;
                if (ownerMission.overrideRarePoolChance)
                {
                    rarePoolChance = ownerMission.rarePoolChance;
                }
                else if (ownerMission.episode.overrideRarePoolChance)
                {
                    rarePoolChance = ownerMission.episode.rarePoolChance;
                }

                if (ownerMission.overrideLocalPoolChance)
                {
                    localPoolChance = ownerMission.localPoolChance;
                }

                promoPoolChance = ownerMission.promoPoolChance;
            }

            if (gameMission.overrideRarePoolChance)
            {
                rarePoolChance = gameMission.rarePoolChance;
            }
            else if (gameMission.episode.overrideRarePoolChance)
            {
                rarePoolChance = gameMission.episode.rarePoolChance;
            }
            
            if (gameMission.overrideLocalPoolChance)
            {
                localPoolChance = gameMission.localPoolChance;
            }

            // The mission's promo chance always replaces the one taken from the reference mission.
            promoPoolChance = gameMission.promoPoolChance;

            // Rare is scaled by the global coefficient and clamped so local, rare and promo fit in
            // 100. Example: local 20, promo 10 and rare 50 scaled by 1.5 to 75 is clamped to 70,
            // leaving global 0.
            rarePoolChance *= GameCoefficients.Instance.UnitRareDropProbability;
            rarePoolChance = UnityEngine.Mathf.Clamp(rarePoolChance, 0, 100f - localPoolChance - promoPoolChance);

            float globalPoolChance = 100f - localPoolChance - rarePoolChance - promoPoolChance;

            // A pool with no units is not registered and its share moves to global, so the
            // registered weights still sum to 100 whenever the global pool is registered.
            if (localPool.Count > 0)
            {
                rand.Set(localPool, localPoolChance, Pool.PoolType.Local.ToString());
            }
            else
            {
                globalPoolChance += localPoolChance;
                localPoolChance = 0;
            }

            if (rarePool.Count > 0)
            {
                rand.Set(rarePool, rarePoolChance, Pool.PoolType.Rare.ToString());
            }
            else
            {
                globalPoolChance += rarePoolChance;
                rarePoolChance = 0;
            }

            if (promoPool.Count > 0)
            {
                rand.Set(promoPool, promoPoolChance, Pool.PoolType.Promo.ToString());
            }
            else
            {
                globalPoolChance += promoPoolChance;
                promoPoolChance = 0;
            }

            //units, included into globalPool list may differ with terrain.
            Pool globalPool = new Pool(Pool.PoolType.Global);
            foreach (int unitId in globalPoolId)
            {
                if (!UnitData.Exist(unitId))
                {
                    continue;
                }

                UnitData unitData = UnitData.Get(unitId);
                if (!_shouldIncludeIntoPool(unitData, terrain))
                {
                    continue;
                }

                globalPool.Add(unitData);
            }

            if (globalPool.Count > 0)
            {
                rand.Set(globalPool, globalPoolChance, Pool.PoolType.Global.ToString());
            }

            _terrainToRand.Add(terrain, rand);
        }

    }

    /// <summary>
    /// A list of unit data tagged with a pool type; the private parameterless constructor means
    /// every pool is created with an explicit type.
    /// </summary>
    public class Pool : List<UnitData>
    {
        public enum PoolType
        {
            Local,
            Rare,
            Global,
            Promo,
            Rare_Predefined,
            EtherWind
        }

        public PoolType type;

        private Pool() { }

        public Pool(PoolType type)
        {
            this.type = type;
        }
    }

    /// <summary>
    /// Rarity filter for one draw: Any keeps every unit, Legendary keeps only legendary ones, and
    /// ExceptLegendary drops them.
    /// </summary>
    enum DropRarity
    {
        Any,
        Legendary,
        ExceptLegendary
    }
}
