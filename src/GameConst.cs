/*
 * Loads two configuration prefabs, from the static constructor or a later Init call, and turns
 * their fields into static lookup tables for arena names, metagame prefabs and sounds, which the
 * public getters then read. GetPrefab finds each configuration object in the open scene or else
 * loads it from Resources. Each Load method builds a fresh dictionary, so calling Init again
 * replaces those tables rather than adding to them. GetAnyPrefab picks one prefab per request by
 * weighted random choice, and GetArena resolves a named arena or, for RANDOM, a random one of
 * three. Missing entries are logged and answered with null or an empty string.
 */
using System;
using System.Collections.Generic;
using Audio;
using UnityEngine;

public static class GameConst
{
    public const string MESH_EFFECTS_PATH = "effects_library/mesh_effects/meta/";
    public const string AMBIENT_EFFECTS_PATH = "effects_library/ambient/";

    public const int BATTLE_WON_GOLD_AMOUNT = 100;
    public const int BATTLE_LOST_GOLD_AMOUNT = 25;


    public static float GainGoldMultiplier = 1;

    private class ObjectWithSpawnChance
    {
        public ObjectWithSpawnChance(string prefabName, int spawnChance)
        {
            PrefabName = prefabName;
            SpawnChance = spawnChance;
        }

        public string PrefabName { get; private set; }
        public int SpawnChance { get; private set; }
    }

    /// <summary>
    /// Filled by LoadArenaNames with the four named arenas, blank names included; GetArena and,
    /// through it, GetArenaList read it.
    /// </summary>
    private static Dictionary<ArenaName, string> arenaNames;
    private static Dictionary<SharedTypes.TerrainType, GameObject> zoneCompleteEffects;
    /// <summary>
    /// One list per MGObject value except UNKNOWN, each holding the weighted candidates that
    /// GetAnyPrefab rolls over.
    /// </summary>
    private static Dictionary<MGObject, List<MetagameObject>> metagameObjects;
    /// <summary>
    /// Keyed first by building prefab name, then by effect type; GetBuildingEffect reads both
    /// levels.
    /// </summary>
    private static Dictionary<string, Dictionary<BuildingEffectType, GameObject>> buildingEffects;
    /// <summary>
    /// Holds only sounds whose reference on MetagameSounds was set, because LoadSounds skips null
    /// references.
    /// </summary>
    private static Dictionary<MgSound, SoundReference> sounds;
    private static Dictionary<MgSound, List<SoundReference>> music;

    /// <summary>
    /// Runs before the first access to any static member, so the tables exist before any getter
    /// reads them; an exception thrown by Init here surfaces as a TypeInitializationException on
    /// that first access.
    /// </summary>
    static GameConst()
    {
        Init();
    }

    /// <summary>
    /// MetagameConstants is loaded first because the arena names and metagame objects come from it,
    /// then MetagameSounds feeds the sound table.
    /// </summary>
    public static void Init()
    {
        MetagameConstants gameConstPrefab = GetPrefab<MetagameConstants>("prefabs/metagame/MetagameConstants");

        LoadArenaNames(gameConstPrefab);
        LoadMetagameObjects(gameConstPrefab);
        LoadBuildingEffects(gameConstPrefab);
        MetagameSounds sounds = GetPrefab<MetagameSounds>("prefabs/metagame/MetagameSounds");
        LoadSounds(sounds);

    }

    /// <summary>
    /// Returns one prefab for the object type by a weighted random pick over its candidates,
    /// logging an error and returning null for UNKNOWN, a type with no table entry, or an empty
    /// list. Every call rolls again, so repeated calls for the same type can return different
    /// prefabs.
    /// </summary>
    public static GameObject GetAnyPrefab(MGObject name)
    {
        if (name == MGObject.UNKNOWN)
        {
            Debug.LogError("Invalid name");
            return null;
        }

        // LoadMetagameObjects adds an entry for every MGObject value except UNKNOWN, so this
        // branch is reached only for a value it did not add.
        if (!metagameObjects.ContainsKey(name))
        {
            Debug.LogError(string.Format("Const {0} not found", name));
            return null;
        }

        List<MetagameObject> objects = metagameObjects[name];
        // Only FUSION_PEDESTAL receives candidates in LoadMetagameObjects, so every other type
        // ends here, as does FUSION_PEDESTAL when the pedestals list is empty.
        if (objects.Count == 0)
        {
            Debug.LogError(string.Format("Prefab for {0} is missing - None(Game Object)", name));
            return null;
        }

        // The roll starts at 1 and the sum of all chances becomes the upper bound. The smallest
        // chance is tracked for the check below. For chances 10, 30 and 60 the bounds are 1 and 100.
        int minSpawnChance = objects[0].spawnChance;
        int maxSpawnChance = 0;

        foreach (MetagameObject meta in objects)
        {
            maxSpawnChance += meta.spawnChance;
            if (minSpawnChance > meta.spawnChance)
            {
                minSpawnChance = meta.spawnChance;
            }
        }

        // Reached only when the sum falls below the smallest chance, which needs negative chances:
        // with -5 and -5 the smallest is -5 and the sum -10, so the first candidate is returned
        // without a roll.
        if (minSpawnChance > maxSpawnChance)
        {
            Debug.LogWarning("Unexpected code path");
            return objects[0].prefab;
        }

        // The integer overload of Range excludes its maximum, so adding 1 makes the sum itself a
        // possible roll. With the example the roll lies in 1..100.
        int random = UnityEngine.Random.Range(1, maxSpawnChance + 1);
        int currentSpawnCount = 0;

        // Walks the running total and returns the first entry whose total reaches the roll. With
        // cumulative totals 10, 40 and 100, a roll of 1..10 gives the first entry, 11..40 the second
        // and 41..100 the third.
        for (int i = 0; i < objects.Count; ++i)
        {
            currentSpawnCount += objects[i].spawnChance;

            if (currentSpawnCount >= random)
            {
                return objects[i].prefab;
            }
        }

        // Reached when no running total reaches the roll, for example when every chance is 0: the
        // sum is 0, the roll is 1, and a total of 0 never reaches it, so the first candidate is
        // returned.
        Debug.LogWarning("Unexpected code path");
        return objects[0].prefab;
    }

    /// <summary>
    /// Named arenas map straight to the loaded names; RANDOM picks uniformly among the non-empty
    /// names from GetArenaList, and any other value logs a warning and returns an empty string.
    /// </summary>
    public static string GetArena(ArenaName name)
    {
        switch (name)
        {
            case ArenaName.VITAL:
            case ArenaName.CHAOT:
            case ArenaName.KINET:
            case ArenaName.SYNTHET:
                return arenaNames[name];

            // GetArenaList calls GetArena only with named values, so this case does not recurse
            // further. SYNTHET is not among the candidates, so RANDOM never returns it.
            case ArenaName.RANDOM:
                List<string> container = GetArenaList();
                // All three names can be blank when the constants prefab left them empty, since
                // LoadArenaNames only logs that case.
                if (container.Count == 0)
                {
                    return string.Empty;
                }

                // The integer overload of Range excludes its maximum, so the index stays within
                // 0..Count-1; with two names it is 0 or 1.
                int randomArena = UnityEngine.Random.Range(0, container.Count);
                return container[randomArena];

            default:
                Debug.LogWarning(string.Format("Case for {0} not implemented", name));
                return string.Empty;
        }
    }

    /// <summary>
    /// Builds a new list on each call and drops blank names so RANDOM never picks an empty string;
    /// with VITAL blank and the other two set, the list holds two names.
    /// </summary>
    public static List<string> GetArenaList()
    {
        List<string> arenas = new List<string>()
        {
            GetArena(ArenaName.VITAL),
            GetArena(ArenaName.CHAOT),
            GetArena(ArenaName.KINET)
        };

        arenas.RemoveAll(item => string.IsNullOrEmpty(item));
        return arenas;
    }

    /// <summary>
    /// Looks up by building prefab name, then by effect type, returning null with the same warning
    /// when either level is missing, so the message does not tell which level failed.
    /// </summary>
    public static GameObject GetBuildingEffect(string buildingPrefabName, BuildingEffectType effectType)
    {
        if (!buildingEffects.ContainsKey(buildingPrefabName))
        {
            Debug.LogWarning(string.Format("Get effect for building [{0}] failed", buildingPrefabName));
            return null;
        }

        Dictionary<BuildingEffectType, GameObject> effects = buildingEffects[buildingPrefabName];
        if (!effects.ContainsKey(effectType))
        {
            Debug.LogWarning(string.Format("Get effect for building [{0}] failed", buildingPrefabName));
            return null;
        }

        return effects[effectType];
    }

    /// <summary>
    /// Returns null for any MgSound that was not registered, which includes every one whose field
    /// on MetagameSounds was null at load time.
    /// </summary>
    public static Sound GetSound(MgSound name)
    {
        // Stored values are never null because LoadSounds skips null references, so the check
        // below only catches the missing-key case.
        SoundReference reference = !sounds.ContainsKey(name) ? null : sounds[name];
        if (reference == null)
        {
            return null;
        }

        return reference.GetSound();
    }

    /// <summary>
    /// Prefers an object already in the open scene at the given path and deactivates it; otherwise
    /// it loads the prefab asset from a Resources folder under the same path. The object is kept
    /// across scene loads and the requested component is read from it.
    /// </summary>
    private static T GetPrefab<T>(string dataPath) where T : UnityEngine.MonoBehaviour
    {
        GameObject gameObject = null;
        // GameObject.Find returns only active objects, so a scene object deactivated by an earlier
        // call is not found again and a later Init reads the Resources copy instead.
        gameObject = GameObject.Find(dataPath);

        if (gameObject == null)
        {
            // Resources.Load returns the prefab asset itself, not a scene instance; its components
            // are read without instantiating it.
            gameObject = (GameObject)Resources.Load(dataPath);
        }
        else
        {
            gameObject.SetActive(false);
        }

        DebugUtils.Info.LogTaskMemoryUsage("Loaded " + dataPath);

        UnityEngine.Object.DontDestroyOnLoad(gameObject);
        if (gameObject == null)
        {
            Debug.LogError(string.Format("Failed to load resource: {0}.prefab", dataPath));
            // Debug.Break pauses the editor but does not return from this method, so execution
            // continues with the next step.
            Debug.Break();
        }

        T gameConstPrefab = gameObject.GetComponent<T>();
        if (gameConstPrefab == null)
        {
            Debug.LogError("Failed to get component");
            Debug.Break();
        }

        return gameConstPrefab;
    }

    /// <summary>
    /// Builds a new table with all four named arenas, keeping blank names, and only logs an error
    /// for each blank one so loading carries on.
    /// </summary>
    private static void LoadArenaNames(MetagameConstants gameConstants)
    {
        arenaNames = new Dictionary<ArenaName, string>();
        arenaNames.Add(ArenaName.VITAL, gameConstants.arenaVital);
        arenaNames.Add(ArenaName.CHAOT, gameConstants.arenaChaot);
        arenaNames.Add(ArenaName.KINET, gameConstants.arenaKinet);
        arenaNames.Add(ArenaName.SYNTHET, gameConstants.arenaSynthet);

        foreach (KeyValuePair<ArenaName, string> kvPair in arenaNames)
        {
            if (string.IsNullOrEmpty(kvPair.Value))
            {
                Debug.LogError(string.Format("Name for {0} arena is missing", kvPair.Key));
            }
        }
    }

    private static void LoadBuildingEffects(MetagameConstants gameConstants)
    {
        buildingEffects = new Dictionary<string, Dictionary<BuildingEffectType, GameObject>>();

        Action<List<BuildingObject>> addFunction = (List<BuildingObject> objects) =>
        {
            foreach (BuildingObject item in objects)
            {
                if (!buildingEffects.ContainsKey(item.prefab.name))
                {
                    buildingEffects.Add(item.prefab.name, new Dictionary<BuildingEffectType, GameObject>());
                }

                Dictionary<BuildingEffectType, GameObject> effects = buildingEffects[item.prefab.name];

                if (item.effect != null)
                {
                    effects[BuildingEffectType.PERMANENT] = item.effect;
                }

                if (item.appearanceEffect != null)
                {
                    effects[BuildingEffectType.APPEARANCE] = item.appearanceEffect;
                }
            }
        };
    }

    /// <summary>
    /// Pre-fills an empty list for every MGObject except UNKNOWN so the add step below and the
    /// lookups in GetAnyPrefab never miss a key; only FUSION_PEDESTAL then receives candidates,
    /// taken from the pedestals list.
    /// </summary>
    private static void LoadMetagameObjects(MetagameConstants gameConstants)
    {
        metagameObjects = new Dictionary<MGObject, List<MetagameObject>>();

        foreach (MGObject type in System.Enum.GetValues(typeof(MGObject)))
        {
            if (type == MGObject.UNKNOWN)
            {
                continue;
            }

            metagameObjects.Add(type, new List<MetagameObject>());
        }

        Action<MGObject, List<MetagameObject>> addFunction = (MGObject type, List<MetagameObject> objects) =>
        {
            foreach (MetagameObject item in objects)
            {
                // Entries are appended in source order, which is the order the weighted roll in
                // GetAnyPrefab walks when it accumulates chances.
                metagameObjects[type].Add(item);
            }
        };

        addFunction(MGObject.FUSION_PEDESTAL, gameConstants.pedestals);
    }

    /// <summary>
    /// Registers each sound reference from MetagameSounds under its MgSound key. Dictionary.Add
    /// throws on a duplicate key, so each MgSound may appear only once in the calls below.
    /// </summary>
    private static void LoadSounds(MetagameSounds gameSounds)
    {
        sounds = new Dictionary<MgSound, SoundReference>();

        Action<MgSound, SoundReference> addFunction = (MgSound type, SoundReference sound) =>
        {
            if (sound != null)
            {
                sounds.Add(type, sound);
            }
        };


        // The order of these calls does not affect lookups; each call adds at most one entry.
        addFunction(MgSound.PHANTOM_PLACE, gameSounds.phantomPlace);
        addFunction(MgSound.BLOCK_PLACE, gameSounds.blockPlace);
        addFunction(MgSound.BLOCK_RECYCLE, gameSounds.blockRecycle);

        addFunction(MgSound.BUTTON_DEFAULT, gameSounds.buttonDefault);
        addFunction(MgSound.BUTTON_QUEST, gameSounds.buttonQuest);
        addFunction(MgSound.BUTTON_SPECIAL_ABILITY, gameSounds.buttonSpecialAbility);
        addFunction(MgSound.BUTTON_SPECIAL_ABILITY_RELEASE, gameSounds.buttonSpecialAbilityRelease);
        addFunction(MgSound.BUTTON_SPECIAL_ABILITY_LOCKED, gameSounds.buttonSpecialAbilityLocked);
        addFunction(MgSound.BUTTON_BUY, gameSounds.buttonBuy);
        addFunction(MgSound.BUTTON_SHOP_CATEGORY, gameSounds.buttonShopCategory);
        addFunction(MgSound.BUTTON_FRIEND_CATEGORY, gameSounds.buttonFriendCategory);
        addFunction(MgSound.BUTTON_PRESS, gameSounds.buttonPress);
        addFunction(MgSound.BUTTON_RELEASE, gameSounds.buttonRelease);

        addFunction(MgSound.UNIT_BUBBLE_CLICK, gameSounds.unitBubbleClick);

        addFunction(MgSound.COMMON_CRYSTAL_SPAWN, gameSounds.commonCrystalSpawn);
        addFunction(MgSound.COMMON_CRYSTAL_CLICK, gameSounds.commonCrystalClick);

        addFunction(MgSound.RARE_CRYSTAL_SPAWN, gameSounds.rareCrystalSpawn);
        addFunction(MgSound.RARE_CRYSTAL_CLICK, gameSounds.rareCrystalClick);

        addFunction(MgSound.PROMO_CRYSTAL_SPAWN, gameSounds.promoCrystalSpawn);
        addFunction(MgSound.PROMO_CRYSTAL_CLICK, gameSounds.promoCrystalClick);

        addFunction(MgSound.RAIN_AMBIENT, gameSounds.rainAmbient);

        addFunction(MgSound.LOCATION_COMPLETE, gameSounds.locationComplete);
        addFunction(MgSound.FIGHT_FOR_MATTER, gameSounds.fightForMatter);
        addFunction(MgSound.BATTLE_VICTORY, gameSounds.battleVictory);
        addFunction(MgSound.BATTLE_DEFEAT, gameSounds.battleDefeat);
        addFunction(MgSound.BATTLE_FIGHT, gameSounds.battleFight);
        addFunction(MgSound.BATTLE_BOSS, gameSounds.battleBoss);
        addFunction(MgSound.BATTLE_ROUND, gameSounds.battleRound);
        addFunction(MgSound.BATTLE_SWAP_ARROW, gameSounds.battleSwapArrow);
        addFunction(MgSound.BATTLE_SWAP_EFFECT, gameSounds.battleSwapEffect);
        addFunction(MgSound.BATTLE_SWAP_MESSAGE, gameSounds.battleSwapMessage);
        addFunction(MgSound.BATTLE_ABILITY_MESSAGE, gameSounds.battleAbilityMessage);
        addFunction(MgSound.BATTLE_ETHERLORD_ABILITY, gameSounds.battleEtherlordAbility);

        // MANA_FILL is fed from the arenaManaFill field. Several keys below also differ from their
        // field names, such as LOCATION_DEBRIEFING_* from missionDebriefing*, PASSIVE_SKILL_NEW
        // from passiveSkillWindowShow and FUSION_ON_CELL_CLICK from fusionAddCreature.
        addFunction(MgSound.MANA_FILL, gameSounds.arenaManaFill);

        addFunction(MgSound.UNIT_WINDOW_SHOW, gameSounds.unitWindowShow);
        addFunction(MgSound.UNIT_WINDOW_HIDE, gameSounds.unitWindowHide);
        addFunction(MgSound.UNIT_WINDOW_SHARE, gameSounds.unitWindowShare);
        addFunction(MgSound.UNIT_WINDOW_SLIDE, gameSounds.unitWindowSlide);

        addFunction(MgSound.EVENT_WINDOW_SHOW, gameSounds.eventWindowShow);
        addFunction(MgSound.EVENT_WINDOW_HIDE, gameSounds.eventWindowHide);
        addFunction(MgSound.EVENT_WINDOW_SLIDE, gameSounds.eventWindowSlide);

        addFunction(MgSound.DAILY_REWARD_WINDOW_SHOW, gameSounds.dailyRewardWindowShow);
        addFunction(MgSound.DAILY_REWARD_WINDOW_HIDE, gameSounds.dailyRewardWindowHide);

        addFunction(MgSound.MISSION_MAP_SLIDE, gameSounds.missionMapSlide);
        addFunction(MgSound.MISSION_MAP_NODE_CLICK, gameSounds.missionMapNodeClick);

        addFunction(MgSound.BOOSTER_SHOW, gameSounds.boosterShow);
        addFunction(MgSound.BOOSTER_SLIDE, gameSounds.boosterSlide);
        addFunction(MgSound.BOOSTER_OPEN, gameSounds.boosterOpen);

        addFunction(MgSound.BATTLE_BRIEFING_SHOW, gameSounds.battleBriefingShow);
        addFunction(MgSound.BATTLE_BRIEFING_START_BAT, gameSounds.battleBriefingBattleStart);
        addFunction(MgSound.BATTLE_BRIEFING_EHAND, gameSounds.battleBriefingEtherlordsHand);
        addFunction(MgSound.BATTLE_BRIEFING_DECKBD, gameSounds.battleBriefingDeckbuilding);
        addFunction(MgSound.BATTLE_BRIEFING_RETREAT, gameSounds.battleBriefingRetreat);
        addFunction(MgSound.BATTLE_BRIEFING_REPICK, gameSounds.battleBriefingRepick);
        addFunction(MgSound.BATTLE_BRIEFING_DECKBD_CLOSE, gameSounds.battleBriefingDeckbuildingClose);
        addFunction(MgSound.BATTLE_BRIEFING_DECKBD_CLICK, gameSounds.battleBriefingDeckbuildingClick);
        addFunction(MgSound.BATTLE_BRIEFING_UNIT_HIGHLIGHT, gameSounds.battleBriefingUnitHighlight);

        addFunction(MgSound.WINDOW_SHOW_DEFAULT, gameSounds.windowShowDefault);
        addFunction(MgSound.WINDOW_HIDE_DEFAULT, gameSounds.windowHideDefault);

        addFunction(MgSound.DIALOG_WINDOW_SHOW, gameSounds.dialogWindowShow);
        addFunction(MgSound.DIALOG_WINDOW_HIDE, gameSounds.dialogWindowHide);

        addFunction(MgSound.PASSIVE_ABILITY_WINDOW_SHOW, gameSounds.passiveAbilityWindowShow);
        addFunction(MgSound.PASSIVE_ABILITY_WINDOW_HIDE, gameSounds.passiveAbilityWindowHide);

        addFunction(MgSound.MISSION_BRIEFING_SHOW, gameSounds.missionBriefingShow);
        addFunction(MgSound.MISSION_BRIEFING_HIDE, gameSounds.missionBriefingHide);
        addFunction(MgSound.MISSION_BRIEFING_GLOW, gameSounds.missionBriefingGlow);

        addFunction(MgSound.LOCATION_DEBRIEFING_FAILED_SHOW, gameSounds.missionDebriefingFailureShow);
        addFunction(MgSound.LOCATION_DEBRIEFING_SUCCESS_SHOW, gameSounds.missionDebriefingSuccessShow);

        addFunction(MgSound.PASSIVE_SKILL_NEW, gameSounds.passiveSkillWindowShow);
        addFunction(MgSound.PASSIVE_SKILL_APPLY, gameSounds.passiveSkillApply);

        addFunction(MgSound.QUEST_WINDOW_SHOW, gameSounds.questWindowShow);
        addFunction(MgSound.QUEST_WINDOW_HIDE, gameSounds.questWindowHide);

        addFunction(MgSound.SHOP_PURCHASE, gameSounds.shopWindowPurchase);
        addFunction(MgSound.SHOP_PURCHASE_FREE, gameSounds.shopFreePurchase);
        addFunction(MgSound.SHOP_SHOW, gameSounds.shopWindowShow);
        addFunction(MgSound.SHOP_HIDE, gameSounds.shopWindowHide);
        addFunction(MgSound.SHOP_ITEM_INFO_SHOW, gameSounds.shopItemInfoWindowShow);
        addFunction(MgSound.SHOP_ITEM_INFO_HIDE, gameSounds.shopItemInfoWindowHide);

        addFunction(MgSound.FRIENDS_WINDOW_SHOW, gameSounds.friendsWindowShow);
        addFunction(MgSound.FRIENDS_WINDOW_HIDE, gameSounds.friendsWindowHide);

        addFunction(MgSound.ETHER_OFFER_WINDOW_SHOW, gameSounds.etherOfferWindowShow);
        addFunction(MgSound.ETHER_OFFER_WINDOW_HIDE, gameSounds.etherOfferWindowHide);

        addFunction(MgSound.FUSION_BASE_SELECT, gameSounds.fusionBaseSelect);
        addFunction(MgSound.FUSION_BASE_DESELECT, gameSounds.fusionBaseDeselect);
        addFunction(MgSound.FUSION_FEEDER_SELECT, gameSounds.fusionFeederSelect);
        addFunction(MgSound.FUSION_FEEDER_DESELECT, gameSounds.fusionFeederDeselect);
        addFunction(MgSound.FUSION_EFFECT, gameSounds.fusionEffect);
        addFunction(MgSound.FUSION_EFFECT_EXCELLENT, gameSounds.fusionEffectExcellent);
        addFunction(MgSound.FUSION_AMBIENT, gameSounds.fusionAmbient);
        addFunction(MgSound.FUSION_ADD_EXP, gameSounds.fusionAddExp);
        addFunction(MgSound.FUSION_BACK, gameSounds.fusionBackButton);
        addFunction(MgSound.FUSION_SHOP, gameSounds.fusionShopButton);
        addFunction(MgSound.FUSION_APPLY, gameSounds.fusionApplyButton);
        addFunction(MgSound.FUSION_LEVEL_UP, gameSounds.fusionLevelUp);
        addFunction(MgSound.FUSION_ON_CELL_CLICK, gameSounds.fusionAddCreature);
        addFunction(MgSound.FUSION_EXCELLENT_GLOW, gameSounds.fusionExcellentGlow);
        addFunction(MgSound.FUSION_EXCELLENT_GLOW_IDLE, gameSounds.fusionExcellentGlowIdle);
        addFunction(MgSound.FUSION_EXP_BONUS_ON_SELECT, gameSounds.fusionExpBonusOnSelect);
        addFunction(MgSound.FUSION_ON_SHOW_DECK, gameSounds.fusionOnShowDeck);

        addFunction(MgSound.COLLECT_REWARD_GOLD, gameSounds.collectRewardGold);
        addFunction(MgSound.COLLECT_REWARD_ETHER, gameSounds.collectRewardEther);
        addFunction(MgSound.COLLECT_REWARD_HONOR, gameSounds.collectRewardHonor);
        addFunction(MgSound.COLLECT_REWARD_HEARTS, gameSounds.collectRewardHearts);
        addFunction(MgSound.COLLECT_REWARD_CRYSTALS, gameSounds.collectRewardCrystals);
        addFunction(MgSound.COLLECT_REWARD_ETHERWIND, gameSounds.collectRewardEtherWind);
        addFunction(MgSound.COLLECT_REWARD_CREATURE, gameSounds.collectRewardCreature);
        addFunction(MgSound.COLLECT_REWARD_JOKER, gameSounds.collectRewardJoker);

        addFunction(MgSound.AGRESSOR_PORTAL_SPAWN, gameSounds.agressorPortalSpawn);
        addFunction(MgSound.AGRESSOR_PORTAL_IDLE, gameSounds.agressorPortalIdle);
        addFunction(MgSound.DEFENDER_PORTAL_SPAWN, gameSounds.defenderPortalSpawn);
        addFunction(MgSound.DEFENDER_PORTAL_IDLE, gameSounds.defenderPortalIdle);

        addFunction(MgSound.AUTOBUILDING_BLOCK, gameSounds.autoBuildingBlock);
        addFunction(MgSound.AUTOBUILDING_COLLAPSE, gameSounds.autoBuildingCollapse);

        addFunction(MgSound.FACEBOOK_REWARD_WINDOW_SHOW, gameSounds.facebookRewardWindowShow);
        addFunction(MgSound.FACEBOOK_REWARD_WINDOW_HIDE, gameSounds.facebookRewardWindowHide);

        addFunction(MgSound.CHAT_MESSAGE_SEND, gameSounds.chatMessageSend);
        addFunction(MgSound.CHAT_MESSAGE_RECEIVE, gameSounds.chatMessageReceive);

        addFunction(MgSound.BUILDING_ACTIVATE, gameSounds.buildingActivate);
        addFunction(MgSound.BUILDING_DISABLE, gameSounds.buildingDisable);
    }
}
