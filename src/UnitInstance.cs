/*
 * Models one unit, whether in the player's collection or created on its own, as a few stored
 * values (unit id, collection id, level, experience, variation, flags) plus stats, abilities and
 * effect values worked out on demand from the UnitData found by UnitId. Level and Experience pass
 * through Integrity encode and decode on every read and write. The ability lists are built lazily
 * by RecalculateUpgrades on the first read of PassiveAbilities or Abilities. SetLevel,
 * AddExperience and SetMetagameAbility clear the cache flag, so the next read rebuilds the lists.
 * Passive stat bonuses come only from max-chance, spawn-triggered abilities and are added on top
 * of the base stats for the level.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Veltelix.BattleLogic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;
using Veltelix.Common;
using System.Linq;
using JsonFx.Json;
using Veltelix.Battle;
using UnityEngine;

[BsonIgnoreExtraElements]
public class UnitInstance
{
    public const int MIN_LEVEL = 1;
    public const int MAX_LEVEL = int.MaxValue;

    /// <summary>
    /// Experience held within one level. Total experience is Level * 100 + Experience, and the
    /// static level/experience conversions divide or multiply by this value.
    /// </summary>
    public const int EXP_IN_A_LEVEL = 100;

    public const int MAX_POSSIBLE_EFFECT_VALUE = 2258;

    /// <summary>
    /// Holds the encoded form, never the plain number. Read and write it only through Level (and
    /// m_experience only through Experience).
    /// </summary>
    private int m_level;
    private int m_experience;

    private int m_unitId = -1;
    private int m_collectionId = -1;

    private List<PassiveAbility> m_passiveAbilities = new List<PassiveAbility>();
    private List<Ability> m_abilities = new List<Ability>();
    private PassiveAbility m_metagameAbility = null;

    private bool m_favourite = false;

    private UnitVariation m_variation = UnitVariation.Common;


    private bool m_ether = false;

    /// <summary>
    /// Lazy-build flag for m_passiveAbilities and m_abilities. Any change that affects abilities
    /// must reset it to false, or readers keep getting the old lists.
    /// </summary>
    private bool m_upgradesCalculated = false;

    private bool m_wasViewed = false;

    private int m_additionalCost = 0;

    private UnitProperty m_property;

    private const string BaseNameToken = "baseName";

    private const string TitleToken = "title";

    /// <summary>
    /// Sets the defaults through the properties so the fields hold encoded values rather than raw
    /// ints.
    /// </summary>
    public UnitInstance()
    {
        Level = 1;
        Experience = 0;
    }

    #region Serializable fields

    [Member(1)]
    public int UnitId
    {
        get { return m_unitId; }
        set { m_unitId = value; }
    }

    [Member(2)] 
    public int CollectionId
    {
        get { return m_collectionId; }
        set { m_collectionId = value; }
    }

    [Member(3)]
    public int Level
    {
        get { return Integrity.decode(m_level); }
        set { m_level = Integrity.encode(value); }
    }

    [Member(4)]
    public int Experience
    {
        get { return Integrity.decode(m_experience); }
        set { m_experience = Integrity.encode(value); }
    }

    [BsonIgnore]
    public float Experience01
    {
        get
        {
            // Fraction of the current level's experience, e.g. Experience 45 gives 0.45.
            return (float) (Experience) / EXP_IN_A_LEVEL;
        }
    }

    [BsonIgnore]
    public int ExperiencePerc
    {
        get { return (Experience * EXP_IN_A_LEVEL) / EXP_IN_A_LEVEL; }
    }

    [Member(6)]
    public bool WasViewed
    {
        get { return m_wasViewed; }
        set { m_wasViewed = value; }
    }

    [Member(7)]
    public PassiveAbility MetagameAbility
    {
        get { return m_metagameAbility; }
        private set { m_metagameAbility = value; }
    }

    [Member(8)]
    public UnitVariation Variation
    {
        get { return m_variation; }
        set { m_variation = value; }
    }

    [Member(9)]
    public int AdditionalCost
    {
        get { return m_additionalCost; }
        set { m_additionalCost = value; }
    }

    [Member(10)]
    public UnitProperty Property
    {
        get { return m_property; }
        set { m_property = value; }
    }

    [Member(12)]
    public bool IsEther
    {
        get { return m_ether; }
        set { m_ether = value; }
    }

    [BsonIgnore]
    public bool wasSold { get; set; }

    /// <summary>
    /// Copies the stored fields only. The ability lists are not copied: the clone starts with its
    /// cache flag false and rebuilds them on first read. A metagame ability is deep-cloned only
    /// when it is non-null and valid, so an invalid one is dropped. wasSold is not copied.
    /// </summary>
    public UnitInstance Clone()
    {
        UnitInstance newClone = new UnitInstance();

        // basic
        newClone.UnitId = UnitId;
        newClone.CollectionId = CollectionId;
        newClone.Level = Level;
        newClone.Experience = Experience;
        newClone.WasViewed = WasViewed;
        newClone.AdditionalCost = AdditionalCost;
        newClone.Property = Property;
        newClone.IsEther = IsEther;
        newClone.Variation = Variation;

        // complex
        if (HasMetagameAbility)
            newClone.m_metagameAbility = m_metagameAbility.Clone();
        return newClone;
    }

    #endregion Serializable fields

    #region Accessors

    [BsonIgnore]
    public int TotalExperience
    {
        // Experience counted from zero, e.g. level 3 with 40 experience gives 300 + 40 = 340.
        // AddExperience relies on this to work out the new level.
        get { return GetExpByLevel(Level) + Experience; }
    }

    [BsonIgnore]
    [JsonIgnore]
    public ReadOnlyCollection<PassiveAbility> PassiveAbilities
    {
        get
        {
            // First read after a reset rebuilds both lists from UnitData and the metagame ability.
            if (!m_upgradesCalculated)
            {
                RecalculateUpgrades();
                m_upgradesCalculated = true;
            }
            return m_passiveAbilities.AsReadOnly();
        }
    }

    [BsonIgnore]
    [JsonIgnore]
    public ReadOnlyCollection<Ability> Abilities
    {
        get
        {
            if (!m_upgradesCalculated)
            {
                RecalculateUpgrades();
                m_upgradesCalculated = true;
            }

            return m_abilities.AsReadOnly();
        }
    }

    [BsonIgnore] public int Attack
    {
        get { return GetUnitParam(UnitParam.Attack, Level); }
    }

    [BsonIgnore] public int Health
    {
        get { return GetUnitParam(UnitParam.MaxHealth, Level); }
    }

    [BsonIgnore]
    public int AttackWithPassiveBonus
    { get { return Attack + GetPassiveUnitParam(UnitParam.Attack); } }

    [BsonIgnore]
    public int HealthWithPassiveBonus
    { get { return Health + GetPassiveUnitParam(UnitParam.MaxHealth); } }

    [BsonIgnore] public int MinLevel { get { return UnitData.InitialLevel; } }

    /// <summary>
    /// For ether units the cap is their current level, so IsMaxLevel is always true for them,
    /// AddExperience does nothing and SetLevel rejects any higher level.
    /// </summary>
    [BsonIgnore] public int MaxLevel { get { return IsEther ? Level : UnitData.MaxLevel; } }

    [BsonIgnore]
    public int LegacyMaxLevel { get { return IsEther ? Level : UnitData.LegacyMaxLevel; } }

    [BsonIgnore]
    public float Effect { get { return GetEffectForLevel(Level); } }

    [BsonIgnore]
    public float MinEffect { get { return GetEffectForLevel(MinLevel); } }

    [BsonIgnore]
    public float MaxEffect { get { return GetEffectForLevel(MaxLevel); } }

    [BsonIgnore]
    public bool IsMaxLevel { get { return Level >= MaxLevel; } }

    [BsonIgnore]
    public bool HasPassiveAbility { get { return PassiveAbilities.Count > 0; } }

    [BsonIgnore]
    public bool HasMetagameAbility { get { return m_metagameAbility != null && m_metagameAbility.IsValid; } }

    [BsonIgnore]
    public UnitRarity Rarity { get { return UnitData.Rarity; } }

    [BsonIgnore]
    public UnitData UnitData
    {
        // Looks the data up on every access with no caching. When the id is unknown it logs an
        // error and returns null, and callers that dereference the result need the id to exist.
        get
        {
            UnitData unitData = null;

            if (!StorageBase<UnitData>.Instance.TryGet(UnitId, out unitData))
            {
                Debug.LogError("Unit with id " + UnitId + " not exist");
            }

            return unitData;
        }
    }
    #endregion

    private static readonly string CrtNameTmpl = "UnitLocale_FullName";

    private static readonly string CrtNoRaceNameTmpl = "UnitLocale_NoRace_FullName";

    private static readonly string CrtNameTier = "UnitLocale_Tier";

    /// <summary>
    /// Logs but does not stop on an unknown id. When data exists, the level is clamped into
    /// [InitialLevel, LegacyMaxLevel] of the data (not the ether-adjusted cap), e.g. level 0 with
    /// InitialLevel 1 becomes 1.
    /// </summary>
    public static UnitInstance Create(int collectionId, int unitId, int level, UnitVariation variation, UnitProperty property = UnitProperty.None, bool isEther = false)
    {
        if (UnitData.Exist(unitId) == false)
        {
            Debug.LogError("Unit with id " + unitId + " not exist");
        }

        var unit = new UnitInstance();
        unit.CollectionId = collectionId;
        unit.UnitId = unitId;
        unit.Level = level;
        unit.Variation = variation;
        unit.Property = property;
        unit.IsEther = isEther;
        if (unit.UnitData != null)
        {
            if (unit.Level < unit.UnitData.InitialLevel)
                unit.Level = unit.UnitData.InitialLevel;
            else
            if (unit.Level > unit.UnitData.LegacyMaxLevel)
                unit.Level = unit.UnitData.LegacyMaxLevel;
        }

        return unit;
    }

    /// <summary>
    /// Makes a unit with collection id -1 and no property. With clampLevel false the clamped level
    /// from Create is overwritten with the requested one, which may lie outside the data's range.
    /// </summary>
    public static UnitInstance CreateNotForCollection(int unitId, int level, UnitVariation variation, bool clampLevel = true, bool isEther = false)
    {
        UnitInstance unit = UnitInstance.Create(-1, unitId, level, variation, isEther: isEther);

        if (clampLevel == false)
            unit.Level = level;

        return unit;
    }

    #region Get Params
    /// <summary>
    /// Health and MaxHealth both give the max-health stat at the current level. Any other parameter
    /// logs an error and gives 0.
    /// </summary>
    public int GetUnitParam(UnitParam param)
    {
        switch (param)
        {
            case UnitParam.Attack:
                return Attack;
            case UnitParam.Health:
            case UnitParam.MaxHealth:
                return Health;
            default:
                Debug.LogError("Case for " + param + " not implemented");
                return 0;
        }
    }

    public int GetUnitParam(UnitParam param, int level)
    {
        return UnitData.GetUnitParam(param, level);
    }

    /// <summary>
    /// Sums a description value over all passives. The metagame ability is added only if it is not
    /// already in the list; RecalculateUpgrades normally adds it, so the check stops it being
    /// counted twice. Adding 0.5 before casting rounds half up for non-negative sums, e.g. 2.5
    /// gives 3.
    /// </summary>
    public int GetPassiveParam(UnitPassiveDescParam param)
    {
        float result = 0;
        foreach (PassiveAbility ability in PassiveAbilities)
        {
            result += ability.GetDescriptionParam(param);
        }

        if (HasMetagameAbility && !PassiveAbilities.Contains(m_metagameAbility))
            result += MetagameAbility.GetDescriptionParam(param);

        return (int)(result + 0.5f);
    }

    /// <summary>
    /// Counts an action only when its type matches. Self-side actions always count; enemy-side
    /// actions count only when they target All or AllCells. All other actions give 0.
    /// </summary>
    private float GetPassiveAbilityAction(PassiveAbility ability, AbilityAction action, ActionType actionType)
    {
        if (action.Type != actionType)
            return 0f;

        if (action.Side == ActionSide.Self)
            return AbilityExpression.GetResult(action.Expression, this, ability.Level, ability.ResultModifier);
        if (action.Side == ActionSide.Enemy)
            if (action.Target == ActionTarget.All || action.Target == ActionTarget.AllCells)
                return AbilityExpression.GetResult(action.Expression, this, ability.Level, ability.ResultModifier);
        return 0f;
    }

    private float GetPassiveUnitParam(PassiveAbility ability, UnitParam param)
    {
        float result = 0;
        if (ability == null)
            return 0f;

        // Only abilities at max chance that fire on Spawn add to stats. Others give 0 whatever
        // their actions are.
        if (!ability.IsMaxChance || ability.AbilityData.EventType != UnitEventType.Spawn)
            return 0f;

        // Only Attack and MaxHealth are handled here. UnitParam.Health, unlike in GetUnitParam,
        // falls to the error case.
        switch (param)
        {
            case UnitParam.Attack:
                foreach (var action in ability.AbilityData.Actions)
                    result += GetPassiveAbilityAction(ability, action, ActionType.AttackBonus);
                break;
            case UnitParam.MaxHealth:
                foreach (var action in ability.AbilityData.Actions)
                    result += GetPassiveAbilityAction(ability, action, ActionType.HealthBonus);
                break;
            default:
                Debug.LogError("Case for " + param + " not implemented");
                return 0f;
        }
        return result;
    }

    /// <summary>
    /// Per-ability bonuses are summed as double and rounded half up once at the end, so fractional
    /// bonuses from several abilities add up before rounding.
    /// </summary>
    public int GetPassiveUnitParam(UnitParam param)
    {
        double result = 0;
        foreach (PassiveAbility ability in PassiveAbilities)
        {
            result += GetPassiveUnitParam(ability, param);
        }

        return (int) (result + 0.5);
    }

    private int GetUnitParamCap(UnitParam param)
    {
        return UnitData.GetUnitParamCap(param);
    }

    #endregion

    public void AddCost(int additionalCost)
    {
        AdditionalCost += additionalCost;
    }

    /// <summary>
    /// The level is clamped into [MinLevel, LegacyMaxLevel] before it is multiplied by the rarity
    /// coefficient, e.g. coefficient 1.5 at level 4 gives 6.0.
    /// </summary>
    private float GetEffectForLevel(int level)
    {
        if (level > LegacyMaxLevel)
            level = LegacyMaxLevel;
        else if (level < MinLevel)
            level = MinLevel;

        return GameParamStorage.unitEffectParam.getEffectCoeff(UnitData.Rarity) * level;
    }
    /// <summary>
    /// Inverts GetEffectForLevel. Example with coefficient 2 and effect 7.2: truncation gives level
    /// 3 (effect 6), level 4 gives effect 8, and |7.2-8| = 0.8 &lt; 1.2, so the result is 4. The
    /// result is then clamped to [MinLevel, MaxLevel].
    /// </summary>
    public int GetNearestLevelForEffect(float effect)
    {
        int level = (int) (effect / GameParamStorage.unitEffectParam.getEffectCoeff(UnitData.Rarity));
        //closest level approximation
        if (Math.Abs(effect - GetEffectForLevel(level + 1)) < Math.Abs(effect - GetEffectForLevel(level)))
            level++;

        if (level < MinLevel)
            return MinLevel;
        if (level > MaxLevel)
            return MaxLevel;

        return level;
    }


    #region Misc

    public void MarkAsViewed()
    {
        WasViewed = true;
    }

    /// <summary>
    /// Clamps the stored level into the valid range. The upper bound uses the instance's
    /// LegacyMaxLevel, which for ether units equals Level, so only the lower clamp can change them.
    /// </summary>
    public void Validate()
    {
        if (UnitData != null)
        {
            if (Level < UnitData.InitialLevel) Level = UnitData.InitialLevel;
            if (Level > LegacyMaxLevel) Level = LegacyMaxLevel;
        }
    }

    /// <summary>
    /// Needs UnitData to resolve. An id of -1 becomes an invalid-ability placeholder so slot
    /// positions in Abilities match the data's list. A valid metagame ability is appended last to
    /// the passives.
    /// </summary>
    void RecalculateUpgrades()
    {
        if (m_passiveAbilities == null)
            m_passiveAbilities = new List<PassiveAbility>();
        else
            m_passiveAbilities.Clear();

        if (m_abilities == null)
            m_abilities = new List<Ability>();
        else
            m_abilities.Clear();

        foreach (int ability in UnitData.Abilities)
        {
            if (ability == -1)
                m_abilities.Add(Ability.GetInvalidAbility());
            else
                m_abilities.Add(new Ability(ability));
        }

        foreach (int ability in UnitData.PassiveAbilities)
        {
            m_passiveAbilities.Add(new PassiveAbility(ability));
        }

        if (HasMetagameAbility)
            m_passiveAbilities.Add(m_metagameAbility);
    }

    /// <summary>
    /// Clears the cache flag so the next read of PassiveAbilities includes or drops the new
    /// ability.
    /// </summary>
    public void SetMetagameAbility(PassiveAbility ability)
    {
        m_metagameAbility = ability;
        m_upgradesCalculated = false;
    }

    public bool IsInDeck { get { return UserData.UnitCollection.IsInDeck(CollectionId); } }

    /// <summary>
    /// Accepts levels from 1 to MaxLevel, discards current experience and invalidates the ability
    /// lists. Out-of-range values only log a warning and change nothing.
    /// </summary>
    public void SetLevel(int level)
    {
        if (level >= MIN_LEVEL && level <= MaxLevel)
        {
            Level = level;
            Experience = 0;
            m_upgradesCalculated = false;
        }
        else
        {
            Debug.LogWarning("Attempt to set level out of bounds");
        }
    }

    /// <summary>
    /// Example: level 3 with 40 experience plus 180 gives total 520, so level 5 with 20 left over.
    /// When the result passes MaxLevel the level is capped, and at MaxLevel experience is always
    /// set to 0, so leftover experience never builds up at the cap.
    /// </summary>
    public void AddExperience(int experience)
    {
        if (experience <= 0)
            return;

        if (IsMaxLevel)
            return;

        int resultExperience = TotalExperience + experience;
        int resultLevel = GetLevelByExp(resultExperience);

        if (resultLevel > MaxLevel)
        {
            Level = MaxLevel;
            Experience = EXP_IN_A_LEVEL;
        }
        else
        {
            Level = resultLevel;
            Experience = resultExperience - GetExpByLevel(resultLevel);
        }

        if (Level == MaxLevel)
            Experience = 0;

        m_upgradesCalculated = false;
    }

    public int SellingPrice
    {
        get
        {
            UnitSellingParam param = GameParamStorage.unitSellingParam;
            // The price comes from the level curve, rounded to an int, plus the cost added through
            // AddCost.
            int sellPrice = GameParamStorage.unitSellingParam.levelToPrice.evaluateAndRoundToInt(Level);
            sellPrice += AdditionalCost;

            return sellPrice;
        }
    }

    public static int GetLevelByExp(int exp)
    {
        // Integer division drops the remainder, e.g. 250 gives level 2. It is the inverse of
        // GetExpByLevel (2 gives 200).
        return exp / EXP_IN_A_LEVEL;
    }

    public static int GetExpByLevel(int level)
    {
        return level * EXP_IN_A_LEVEL;
    }

    /// <summary>
    /// Ether units get a localized ether prefix; other units pass an empty string into the
    /// full-name template with the colored base name.
    /// </summary>
    public string GetFullName ()
    {   
        string baseName = UnitData.GetColoredName();

        string etherToken = IsEther ? TextStorage.GetText("UnitLocale_Ether") : string.Empty;

        return TextStorage.ParseAndFormat(CrtNameTmpl, etherToken, baseName);
    }

    /// <summary>
    /// Zero gives an empty string. The sign picks the positive or negative template, the absolute
    /// value is shown, and the parameter label key is built from the enum member name.
    /// </summary>
    public static string GetFormattedParamDelta (UnitPassiveDescParam param, int delta)
    {
        if (delta == 0)
            return string.Empty;

        string tmpl;

        if (delta > 0)
            tmpl = "Location_Debriefing_bonus_pos";
        else
            tmpl = "Location_Debriefing_bonus_neg";

        string paramToken = string.Format("Location_Debriefing_bonus_{0}", param.ToString());

        string paramName = TextStorage.GetText(paramToken);

        return TextStorage.ParseAndFormat(tmpl, Mathf.Abs(delta), paramName);
    }

    /// <summary>
    /// Reports, for every description parameter, ui2 minus ui1 where it differs, one line each in
    /// enum order joined by newlines with no trailing newline. It gives an empty string when
    /// nothing differs.
    /// </summary>
    public static string GetPassiveBonusDiff (UnitInstance ui1, UnitInstance ui2)
    {
        List<string> deltaLines = new List<string>();

        foreach (UnitPassiveDescParam param in Enum.GetValues(typeof(UnitPassiveDescParam)))
        {
            int diff = ui2.GetPassiveParam(param) - ui1.GetPassiveParam(param);
            if (diff != 0)
                deltaLines.Add(GetFormattedParamDelta(param, diff));
        }

        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < deltaLines.Count; ++i)
        {
            if (i != 0)
                sb.AppendLine();

            sb.Append(deltaLines[i]);
        }

        return sb.ToString();
    }
    #endregion
}
