/*
 * Holds a player's owned unit instances, a deck of collection ids and derived values (capacity,
 * best-three effect, highest creature level), and stores them under BSON element names and Member
 * indices. Persisted properties are filled first. The first access through a lazy property or
 * method then runs Init, which drops invalid units, builds the id-to-unit dictionary, clears deck
 * slots that point at no unit and recomputes the derived values. Add, Remove, Sell and the level
 * and ability changes keep the list and dictionary in step, refill deck slots and dispatch events
 * on the session's global event system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using UnityEngine;

using MongoDB.Bson.Serialization.Attributes;
using Veltelix.BattleLogic;
using Veltelix.Battle;
using Ether.Events;
using SharedTypes;
using static Spark;

[BsonIgnoreExtraElements]
public class UnitCollection : IVersioned, IDataSyncData
{
    /// <summary>
    /// Marks an empty deck slot and is returned by lookups that find nothing; Add relies on
    /// GetNewId's failure value -1 being equal to it.
    /// </summary>
    public const int INVALID_ID = -1;
    public const int DECK_SIZE = 3;

    /// <summary>
    /// Only the starting value of m_capacity; RecalculateCapacity replaces it.
    /// </summary>
    public const int MAX_SIZE = 256;

    /// <summary>
    /// Bounds for random collection ids; GetNewId treats both ends as inclusive, so every id is a
    /// seven-digit number.
    /// </summary>
    protected const int MIN_ID = 1000000;
    protected const int MAX_ID = 9999999;

    [BsonIgnore]
    public const string DEVICE_ID = "dev_id";
    [BsonIgnore]
    public const string REVISION = "Revision";
    [BsonIgnore]
    public const string DECK = "Deck";
    [BsonIgnore]
    public const string UNITS = "Units";
    [BsonIgnore]
    public const string TS = "ts";
    [BsonIgnore]
    public const string MAX_EFFECT = "max_effect";
    [BsonIgnore]
    public const string MAX_CREATURE_LEVEL = "max_creature_level";

    /// <summary>
    /// Runtime-only values exposed through [BsonIgnore] properties and never persisted.
    /// </summary>
    private int m_heroId;
    private string m_playerName;
    private string m_avatarUrl;
    private DateTime m_streamTS;

    private int m_revision;
    /// <summary>
    /// Every slot starts empty.
    /// </summary>
    private int[] m_deck = new int[DECK_SIZE] { INVALID_ID, INVALID_ID, INVALID_ID };
    private List<UnitInstance> m_units = new List<UnitInstance>();
    private long m_ts;
    private int m_maxEffect;
    private int m_maxCreatureLevel;

    /// <summary>
    /// Not persisted; stays MAX_SIZE until RecalculateCapacity runs.
    /// </summary>
    private int m_capacity = MAX_SIZE;
    /// <summary>
    /// Maps CollectionId to the same UnitInstance objects held in m_units; Init builds it and
    /// Add/Remove keep it matching the list.
    /// </summary>
    private Dictionary<int, UnitInstance> m_unitsById = new Dictionary<int, UnitInstance>();

    /// <summary>
    /// Set once by Init; Reset leaves it unchanged, so Init does not run again afterwards.
    /// </summary>
    private bool m_isInit = false;

    public UnitCollection()
    {
    }
    [BsonIgnore]
    public int HeroId { get { return m_heroId; } set { m_heroId = value; } }
    [BsonIgnore]
    public string PlayerName { get { return m_playerName; } set { m_playerName = value; } }
    [BsonIgnore]
    public string AvatarUrl { get { return m_avatarUrl; } set { m_avatarUrl = value; } }
    [BsonIgnore]
    public DateTime StreamTS { get { return m_streamTS; } set { m_streamTS = value; } }
    [BsonElement(DEVICE_ID)]
    [Member(0)]
    public string DeviceId { get; set; }
    [BsonElement(REVISION)]
    [Member(1)]
    public int Revision { get { return m_revision; } set { m_revision = value; } }
    [BsonElement(DECK)]
    [Member(2)]
    public int[] Deck { get { return m_deck; } set { m_deck = value; } }
    [BsonElement(UNITS)]
    [Member(3)]
    public List<UnitInstance> Units { get { return m_units; } set { m_units = value; } }
    [BsonElement(TS)]
    [Member(4)]
    public long Ts { get { return m_ts; } set { m_ts = value; } }
    [BsonElement(MAX_EFFECT)]
    [Member(5)]
    public int MaxEffect { get { return m_maxEffect; } set { m_maxEffect = value; } }
    [BsonElement(MAX_CREATURE_LEVEL)]
    [Member(6)]
    public int MaxCreatureLevel { get { return m_maxCreatureLevel; } set { m_maxCreatureLevel = value; } }

    /// <summary>
    /// Goes through UnitsInternal, so the first read triggers Init and counts only units that
    /// passed validation.
    /// </summary>
    [BsonIgnore]
    public int Count { get { return UnitsInternal.Count; } }
    [BsonIgnore]
    public int Capacity { get { Init(); return m_capacity; } }
    /// <summary>
    /// Add refuses new units once this is true unless its overCapacity flag is set.
    /// </summary>
    [BsonIgnore]
    public bool IsFull { get { return (Count >= Capacity); } }

    /// <summary>
    /// Internal members run Init before handing out the data, so methods that use them see a
    /// validated list, dictionary and deck; the setters do not run Init.
    /// </summary>
    [BsonIgnore]
    protected List<UnitInstance> UnitsInternal { get { Init(); return Units; } set { Units = value; } }
    [BsonIgnore]
    protected int[] DeckInternal { get { Init(); return Deck; } set { Deck = value; } }
    [BsonIgnore]
    protected Dictionary<int, UnitInstance> UnitsById { get { Init(); return m_unitsById; } set { m_unitsById = value; } }

    /// <summary>
    /// A read-only view over the live list: it reflects later changes and is in stored order, not
    /// sorted.
    /// </summary>
    public ReadOnlyCollection<UnitInstance> UnitsCollection
    {
        get
        {
            Init();
            return Units.AsReadOnly();
        }
    }

    /// <summary>
    /// Capacity grows linearly with level and is capped. Example: initial 20, deltaOnLevelUp 5, max
    /// 50: level 3 gives 20 + 5 * 2 = 30; level 8 gives 55, floored to the cap of 50.
    /// </summary>
    public void RecalculateCapacity(int level)
    {
        Init();
        var capParam = GameParamStorage.unitCapParam;
        var summ = capParam.initial + capParam.deltaOnLevelUp * (level - 1);
        m_capacity = Mathf.FloorToInt(Mathf.Min((float)summ, capParam.max));
    }

    /// <summary>
    /// Keeps the larger of the stored value and the effect of the best three units, so it never
    /// decreases; selling strong units leaves it as is, and only Reset sets it back to 0.
    /// </summary>
    public void RecalculateMaxEffect()
    {
        m_maxEffect = Math.Max(m_maxEffect, GetDeckMaxEffect());
    }

    /// <summary>
    /// Raises the stored level to the highest level among non-ether units; like MaxEffect it only
    /// grows.
    /// </summary>
    private void RecalculateMaxCreatureLevel()
    {
        foreach (UnitInstance unit in UnitsInternal)
        {
            if (unit.Level > m_maxCreatureLevel && !unit.IsEther)
            {
                m_maxCreatureLevel = unit.Level;
            }
        }
    }

    /// <summary>
    /// Replaces deck, list and dictionary with empty ones and zeroes MaxEffect; capacity, revision
    /// and MaxCreatureLevel keep their values.
    /// </summary>
    public void Reset()
    {
        m_deck = new int[DECK_SIZE] { INVALID_ID, INVALID_ID, INVALID_ID };
        m_units = new List<UnitInstance>();
        m_unitsById = new Dictionary<int, UnitInstance>();
        m_maxEffect = 0;
    }

    private void Init()
    {
        if (m_isInit)
            return;

        Debug.Log("Load unit collection: " + Units.Count);

        // Units
        for (int i = 0; i < Units.Count; ++i)
        {
            // Units with an INVALID_ID or unknown template id are dropped; i-- makes the loop
            // recheck the element that shifted into slot i.
            if (Units[i].UnitId == INVALID_ID || !UnitData.Exist(Units[i].UnitId))
            {
                Debug.LogError("Invalid unit in the collection, unitId=" + Units[i].UnitId);
                Units.RemoveAt(i--);
                continue;
            }

            Units[i].Validate();
            // Uses the indexer, so a repeated CollectionId replaces the earlier dictionary entry
            // while both units stay in the list.
            m_unitsById[Units[i].CollectionId] = Units[i];
        }

        // Deck
        for (int i = 0; i < Deck.Length; ++i)
        {
            // A slot whose id is not among the validated units becomes empty.
            Deck[i] = !m_unitsById.ContainsKey(Deck[i]) ? INVALID_ID : Deck[i];
        }

        // Must be set before the recalculations below: they reach UnitsInternal, which calls Init,
        // and would otherwise recurse without end.
        m_isInit = true;

        // В начале игры статы ещё не заинитились - ресайз будет вызван позднее
        if (UserData.Stats != null)
        {
            // With level 1 the capacity becomes capParam.initial, limited by capParam.max.
            RecalculateCapacity(1);
        }

        RecalculateMaxEffect();
        RecalculateMaxCreatureLevel();
    }

    /// <summary>
    /// One entry per deck slot, in slot order; an empty slot or an unknown id yields null, so the
    /// result can contain nulls.
    /// </summary>
    public List<UnitInstance> GetDeck()
    {
        List<UnitInstance> result = new List<UnitInstance>();
        for (int i = 0; i < DeckInternal.Length; ++i)
        {
            result.Add(GetUnit(DeckInternal[i]));
        }

        return result;
    }

    public string GetMainUnitIcon()
    {
        // Выберем основного юнита - Lord
        var deck = GetDeck();
        UnitInstance mainUnit = null;
        // Prefers slot 1, then 0, then 2. Example: deck [A, empty, C] gives A's icon; an all-empty
        // deck gives an empty string.
        if (deck.Count > 1)
            mainUnit = deck[1];
        if (mainUnit == null && deck.Count > 0)
            mainUnit = deck[0];
        if (mainUnit == null && deck.Count > 2)
            mainUnit = deck[2];

        return (mainUnit != null) ? mainUnit.UnitData.Icon : string.Empty;
    }

    public List<UnitInstance> GetDeckWithMaxEffect()
    {
        // Best three units by Effect from the whole collection, whether or not they are in the
        // deck; fewer if the collection holds fewer. Ties keep list order.
        return UnitsInternal.OrderByDescending(i => i.Effect).Take(DECK_SIZE).ToList();
    }

    private UnitInstance GetUnit(int collectionId)
    {
        return UnitsById.ContainsKey(collectionId) ? UnitsById[collectionId] : null;
    }

    private int GetNewId()
    {
        // Up to 31 random draws (attemptsLeft 30 down to 0); returns -1 if every draw hits an
        // existing id. Random.Range's int maximum is exclusive, hence MAX_ID + 1.
        for (int attemptsLeft = 30; attemptsLeft >= 0; --attemptsLeft)
        {
            var id = UnityEngine.Random.Range(MIN_ID, MAX_ID + 1);
            if (!UnitsById.ContainsKey(id))
                return id;
        }

        return -1;
    }

    public int GetDeckEffect()
    {
        return RatingProcessor.calcEffect(GetDeck());
    }

    public int GetDeckMaxEffect()
    {
        return RatingProcessor.calcEffect(GetDeckWithMaxEffect());
    }

    public int GetDeckEffectForInvasion()
    {
        int def = GetDeckEffect();
        int attack = GetDeckMaxEffect();

        // Picks the best-three effect only when it beats the current deck by more than the ratio.
        // Example: def 100, attack 130, k 0.2: 1.3 - 1 = 0.3 > 0.2, so 130. With def 0 the float
        // division gives Infinity (attack above 0, returns attack) or NaN (attack 0, comparison
        // false, returns 0).
        if (((float)attack / def) - 1 > GameParamStorage.btlCaptureParam.armyStrengthKValue)
        {
            return attack;
        }

        return def;
    }


    public void AddToDeck(int collectionId, int slotIndex)
    {
        if (GetUnit(collectionId) == null)
        {
            Debug.LogError("AddToDeck failed. Unit with collectionId " + collectionId + " not exist");
            return;
        }

        // A unit already in another slot is swapped instead of copied, so it never sits in two
        // slots. Example: deck [A, B, C], AddToDeck(A, 2) gives [C, B, A]. slotIndex is not
        // range-checked.
        var fromDeckIndex = GetInDeckIndex(collectionId);
        if (fromDeckIndex != INVALID_ID)
        {
            SwapInDeck(slotIndex, fromDeckIndex);
            return;
        }

        DeckInternal[slotIndex] = collectionId;
    }

    public void RemoveFromDeck(int slotIndex)
    {
        // The slot stays empty until the next Add or Remove, whose DoAutoDeckbuilding refills it.
        DeckInternal[slotIndex] = INVALID_ID;
    }

    public void SwapInDeck(int slotIndex1, int slotIndex2)
    {
        int a = DeckInternal[slotIndex1];
        DeckInternal[slotIndex1] = DeckInternal[slotIndex2];
        DeckInternal[slotIndex2] = a;
    }

    public bool IsInDeck(int collectionId)
    {
        return GetInDeckIndex(collectionId) != INVALID_ID;
    }

    /// <summary>
    /// Returns the first matching slot; passing INVALID_ID therefore returns the first empty slot.
    /// </summary>
    public int GetInDeckIndex(int collectionId)
    {
        for (int i = 0; i < DeckInternal.Length; ++i)
        {
            if (DeckInternal[i] == collectionId)
                return i;
        }

        return INVALID_ID;
    }
    
    public bool IsDeckSlotEquals(int slotIndex, int collectionId)
    {
        if (slotIndex < 0 || slotIndex >= DeckInternal.Length)
        {
            return false;
        }

        return DeckInternal[slotIndex] == collectionId;
    }

    public int GetNextUnitCollectionId(int collectionId)
    {
        // Moves through the sorted order (rarity, then total experience) and wraps from last to
        // first; an unknown id gives INVALID_ID. The sorted list is rebuilt on every call.
        ReadOnlyCollection<UnitInstance> units = GetAllUnits(true);
        for (int i = 0; i < units.Count; ++i)
        {
            if (units[i].CollectionId == collectionId)
            {
                return i >= units.Count - 1 ? units[0].CollectionId : units[i + 1].CollectionId;
            }
        }
        return INVALID_ID;
    }

    public int GetPreviousUnitCollectionId(int collectionId)
    {
        ReadOnlyCollection<UnitInstance> units = GetAllUnits(true);
        for (int i = 0; i < units.Count; ++i)
        {
            if (units[i].CollectionId == collectionId)
            {
                // Same walk backwards, wrapping from first to last.
                return i <= 0 ? units[units.Count-1].CollectionId : units[i - 1].CollectionId;
            }
        }
        return INVALID_ID;
    }

    // Если какой-то юнит был в деке, а потом его продали
    private void DoAutoDeckbuilding()
    {
        ReadOnlyCollection<UnitInstance> allUnits = GetAllUnits(true);
        // Refills each slot whose id is not in the collection with the first unit, in sorted
        // order, not yet in any slot; IsInDeck sees slots filled earlier in this loop, so no unit
        // is placed twice. With exactly one unit, slot 0 is skipped and keeps its value, so the
        // lone unit goes to slot 1. Slots get -1 when no spare unit exists.
        for (int i = (allUnits.Count == 1) ? 1 : 0; i < DeckInternal.Length; ++i)
        {
            // Все еще в коллекции - всё ок
            if (UnitsById.ContainsKey(DeckInternal[i]))
                continue;

            // Ищем первого попавшегося юнита, которого нет в деке
            var newUnit = allUnits.FirstOrDefault(x => !IsInDeck(x.CollectionId));
            DeckInternal[i] = (newUnit == null) ? -1 : newUnit.CollectionId;
        }

        // Dispatched on every call, whether or not a slot changed.
        GameCore.Session.globalEventSystem.dispatch(new ArmyUpdatedEventData());
    }

    public void AddExperience(int collectionId, int exp)
    {
        UnitInstance unit = GetUnit(collectionId);
        if (unit == null)
        {
            Debug.LogError("Unit with collectionId " + collectionId + " not exist");
            return;
        }

        unit.AddExperience(exp);

        // Max effect and max creature level are recomputed after every unit change so they can
        // only rise.
        RecalculateMaxEffect();
        RecalculateMaxCreatureLevel();
    }

    public void SetLevel(int collectionId, int level)
    {
        UnitInstance unit = GetUnit(collectionId);
        if (unit == null)
        {
            Debug.LogError("Unit with collectionId " + collectionId + " not exist");
            return;
        }

        unit.SetLevel(level);

        RecalculateMaxEffect();
        RecalculateMaxCreatureLevel();
    }

    public UnitInstance SetMetagameAbility(int collectionId, PassiveAbility passiveAbility, int additionalCost)
    {
        UnitInstance unit = GetUnit(collectionId);
        if (unit == null)
        {
            Debug.LogError("Unit with collectionId " + collectionId + " not exist");
            return null;
        }

        // The unit gets a clone of the ability, not the caller's object; the returned value is the
        // stored unit itself.
        unit.SetMetagameAbility(passiveAbility.Clone());
        unit.AddCost(additionalCost);

        RecalculateMaxEffect();
        RecalculateMaxCreatureLevel();

        return unit;
    }

    public bool IsCollectionIdValid(int id)
    {
        return UnitsById.ContainsKey(id);
    }

    public UnitInstance GetUnitCopy(int id)
    {
        var result = GetUnit(id);

        if(result == null)
        {
            Debug.LogError("Get UnitInstance copy failed. Unit with collectionId " + id + " does not exist");
            return null;
        }

        // Returns the result of Clone, not the stored instance.
        return result.Clone();
    }

    public bool IsViewed(int id)
    {
        var result = GetUnit(id);

        if (result == null)
        {
            Debug.LogError("Get UnitInstance copy failed. Unit with collectionId " + id + " does not exist");
            // An unknown id logs an error and counts as not viewed.
            return false;
        }

        return result.WasViewed;
    }

    public ReadOnlyCollection<UnitInstance> GetAllUnits(bool sorted)
    {
        // Unsorted returns a live view; sorted returns a snapshot that later changes do not
        // affect.
        if (!sorted)
            return UnitsInternal.AsReadOnly();

        // Отсортируем юнитов: сначала - по редкости, потом - по весу/exp
        return UnitsInternal
            .OrderByDescending(unit => unit.UnitData.Rarity)
            .ThenByDescending(unit => unit.TotalExperience)
            .ToList().AsReadOnly();
    }

    public List<int> GetAllCollectionIds()
    {
        var result = new List<int>();
        foreach (UnitInstance instance in UnitsInternal)
        {
            result.Add(instance.CollectionId);
        }
        return result;
    }

    public UnitInstance Add(int unitId, int level, bool overCapacity = false, bool isEther = false)
    {
        // Steps run in order: template check, capacity check, new id, level clamp, insert into
        // list and dictionary, deck refill, event, recalculation. Any failed check returns null
        // and changes nothing.
        if (!UnitData.Exist(unitId))
        {
            Debug.LogError("UnitData with id " + unitId + " does not exist");
            return null;
        }

        if (IsFull && !overCapacity)
        {
            Debug.Log("Unit collection is full at " + Count + " units");
            return null;
        }

        var newId = GetNewId();
        if (newId == INVALID_ID)
        {
            Debug.Log("Add unit failed");
            return null;
        }

        // Only the upper bound is clamped: a level above the template's MaxLevel becomes MaxLevel;
        // lower values pass through.
        level = Math.Min(level, UnitData.Get(unitId).MaxLevel);

        var unit = UnitInstance.Create(newId, unitId, level, UnitVariation.Common, UnitProperty.None, isEther);
        UnitsInternal.Add(unit);
        UnitsById.Add(unit.CollectionId, unit);

        DoAutoDeckbuilding();

        // Listeners receive a clone, so changes they make do not reach the stored unit.
        GameCore.Session.globalEventSystem.dispatch(new UnitObtainedEventData { unitInstance = unit.Clone() }, true);

        RecalculateMaxEffect();
        RecalculateMaxCreatureLevel();
        
        return unit; 
    }
   
    public void Remove(int collectionId)
    {
        // Unknown ids are ignored; no event is dispatched here, Sell sends UnitSoldEventData
        // itself.
        if (!UnitsById.ContainsKey(collectionId))
        {
            return;
        }

        var unit = UnitsById[collectionId];
        UnitsInternal.Remove(unit);
        UnitsById.Remove(collectionId);

        DoAutoDeckbuilding();
    }
    
    public void SellWithoutCollection(UnitInstance ui)
    {
        // Credits the price and flags the instance without looking it up or removing it, so it
        // also works for units outside this collection.
        UserData.Stats.IncrResource(GameParamStorage.unitSellingParam.currency, ui.SellingPrice);
        ui.wasSold = true;
    }

    public bool Sell(int collectionId)
    {
        UnitInstance unit = GetUnit(collectionId);
        if (unit == null)
        {
            Debug.LogError("Unit with collection id " + collectionId + " does not exist");
            return false;
        }

        if (!CanSell())
        {
            Debug.LogError("Can't sell anymore units");
            return false;
        }

        // The price is credited before removal, while the unit's SellingPrice is still read from
        // the stored instance.
        UserData.Stats.IncrResource(GameParamStorage.unitSellingParam.currency, unit.SellingPrice);
        Remove(collectionId);

        GameCore.Session.globalEventSystem.dispatch(new UnitSoldEventData(collectionId));

        return true;
    }

    public void MarkAsViewed(int collectionId)
    {
        UnitInstance unit = GetUnit(collectionId);
        if (unit == null)
        {
            Debug.LogError("Can't get unit data, id=" + collectionId);
            return;
        }

        unit.MarkAsViewed();
    }

    public bool CanSell()
    {
        // Selling needs more units than the minimum deck size. Example: minimum 3 allows selling
        // at 4 units, down to 3.
        var minSize = GameParamStorage.unitDeckParam.deckMinSize;
        return (Count > minSize);
    }

    public bool CanFeed(int unitCount)
    {
        // Example: 5 units, minimum 3: feeding 2 is allowed, feeding 3 is not.
        var minSize = GameParamStorage.unitDeckParam.deckMinSize;
        return (Count - unitCount >= minSize);
    }

    public void AddInitialUnits()
    {
        foreach (var unitAndLevel in GameParamStorage.unitDeckParam.initialUnits)
        {
            if (!unitAndLevel.enabled)
                continue;

            // Add's result is used without a null check, so each enabled entry needs a known unit
            // id and free capacity.
            var ui = Add(unitAndLevel.unitId, unitAndLevel.level);
            // Все стартовые юниты считаются просмотренными
            ui.MarkAsViewed();
            UserData.Stats.OnUnitDiscover(unitAndLevel.unitId);
        }

        RecalculateMaxEffect();
        RecalculateMaxCreatureLevel();
    }
}
