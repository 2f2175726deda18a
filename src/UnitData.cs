/*
 * Holds one unit's fixed definition, filled by Unity serialization or protobuf-net and looked up
 * by id in the shared StorageBase<UnitData> store. Most getters return stored fields unchanged. A
 * few derive values: name and description come from TextStorage by Id, and attack or health at a
 * given level grows linearly from the base value by a global percentage step. Nested types carry
 * upgrade descriptors and string tags. A static check reads the user's completed missions to
 * report whether additional units are unlocked.
 */
using UnityEngine;
using Veltelix.Battle;
using Veltelix.BattleLogic;
using ProtoBuf;
using System;
using System.Collections.Generic;
using Social;
using System.Collections.ObjectModel;
using Veltelix.Common;

/// <summary>
/// Each field carries both SerializeField and ProtoMember, so either serializer can fill the same
/// definition; the ProtoMember numbers identify fields in stored data and must stay stable.
/// </summary>
[Serializable]
[ProtoContract]
public class UnitData : IStorageData
{
    /// <summary>
    /// Size of the active ability list: index 0 is read by AutoAbility and index 1 by
    /// SpecialAbility.
    /// </summary>
    public const int MAX_ABILITIES = 2;

    [SerializeField]
    [ProtoMember(1)]
    private int m_id = -1;

    public int Id
    {
        get { return m_id; }
    }

    [SerializeField]
    [ProtoMember(2)]
    private string m_prefab = string.Empty;
    public string Prefab
    {
        get { return m_prefab; }
    }

    [SerializeField]
    [ProtoMember(3)]
    private string m_iconActive = string.Empty;
    public string Icon
    {
        get { return m_iconActive; }
    }

    [SerializeField]
    [ProtoMember(4)]
    private int m_attack = 1;
    public int BaseAttack
    {
        get { return m_attack; }
    }

    [SerializeField]
    [ProtoMember(6)]
    private int m_health = 1;
    public int BaseHealth
    {
        get { return m_health; }
    }

    [SerializeField]
    [ProtoMember(16)]
    private UnitRace m_race;
    public Veltelix.BattleLogic.UnitRace Race
    {
        get { return m_race; }
    }

    [SerializeField]
    [ProtoMember(17)]
    private UnitClass m_class;
    public Veltelix.Battle.UnitClass Class
    {
        get { return m_class; }
    }

    [SerializeField]
    [ProtoMember(18)]
    private UnitRarity m_rarity;
    public Veltelix.Battle.UnitRarity Rarity
    {
        get { return m_rarity; }
    }

    [SerializeField]
    [ProtoMember(19)]
    private UnitDevStatus m_devStatus = UnitDevStatus.Temporary;
    public Veltelix.Battle.UnitDevStatus DevStatus
    {
        get { return m_devStatus; }
    }

    [SerializeField]
    [ProtoMember(21)]
    private UnitElement m_element;
    public Veltelix.BattleLogic.UnitElement Element
    {
        get { return m_element; }
    }

    [SerializeField]
    [ProtoMember(22)]
    private UnitType m_type;

    public Veltelix.BattleLogic.UnitType Type
    {
        get { return m_type; }
    }

    [SerializeField]
    [ProtoMember(20, OverwriteList=true)]
    private List<int> m_abilities = new List<int>(MAX_ABILITIES) { -1, -1 };
    public  ReadOnlyCollection<int> Abilities
    {
        // AsReadOnly wraps the live list, so callers see later changes but cannot add or remove
        // items.
        get { return m_abilities.AsReadOnly(); }
    }

    [SerializeField]
    [ProtoMember(26, OverwriteList = true)]
    private List<int> m_passiveAbilities = new List<int>();
    public ReadOnlyCollection<int> PassiveAbilities
    {
        get { return m_passiveAbilities.AsReadOnly(); }
    }

    [SerializeField]
    [ProtoMember(23)]
    private int m_initialLevel = 1;
    public int InitialLevel
    {
        // Stored values below 1, such as 0 when the field was never set, read as level 1.
        get { return Math.Max(m_initialLevel, 1); }
    }

    [SerializeField]
    [ProtoMember(27)]
    private int m_maxLevel = 100;
    public int MaxLevel
    {
        get { return m_maxLevel; }
    }

    [SerializeField]
    [ProtoMember(32)]
    private int m_legacyMaxLevel;
    public int LegacyMaxLevel
    {
        // Never below MaxLevel: with m_legacyMaxLevel 0 and MaxLevel 100 this returns 100, and
        // with 120 it returns 120. GetUnitParam clamps levels to this value.
        get { return m_legacyMaxLevel < MaxLevel ? MaxLevel : m_legacyMaxLevel; }
    }

    [SerializeField]
    [ProtoMember(24)]
    private int m_upgradeNumber;
    public int UpgradeNumber
    {
        get { return m_upgradeNumber; }
    }

    [SerializeField]
    [ProtoMember(25)]
    private UnitTags m_tags = new UnitTags();
    public UnitTags Tags
    {
        get { return m_tags; }
    }

    [SerializeField]
    [ProtoMember(28)]
    private string og_id = string.Empty;
    public string OGId
    {
        get
        {
            // Picks og_id_live, declared further down, when FBOpenGraph.LiveApp is set; otherwise
            // og_id.
            if (FBOpenGraph.LiveApp) return og_id_live;
            else return og_id;
        }
    }

    [SerializeField]
    [ProtoMember(29)]
    private UnitSkinType m_skin;
    public Veltelix.BattleLogic.UnitSkinType Skin
    {
        get { return m_skin; }
        // Skin is the only property with a setter, so it is the one value callers can change after
        // load.
        set { m_skin = value; }
    }

    [SerializeField]
    [ProtoMember(30)]
    private bool m_canUseInMatchmaking;
    public bool CanUseInMatchmaking
    {
        get { return m_canUseInMatchmaking; }
    }

    [SerializeField]
    [ProtoMember(31)]
    private string og_id_live = string.Empty;

    [SerializeField]
    [ProtoMember(33)]
    private int m_elementalDamageBonus;
    public float ElementalDamageBonus
    {
        // Stored as a whole percentage: 25 becomes 0.25.
        get { return m_elementalDamageBonus / 100f; }
    }

    public static UnitData Get(int id)
    {
        // Reads the shared StorageBase<UnitData> instance; Exist asks the same store whether the
        // id is present.
        return StorageBase<UnitData>.Instance.Get(id);
    }

    public static bool Exist(int id)
    {
        return StorageBase<UnitData>.Instance.Contains(id);
    }

    public string Name
    {
        get
        {
            // Text is keyed by this unit's Id in TextStorage.Units, not stored in the definition
            // itself.
            return TextStorage.Units[Id].Name;
        }
    }

    public string Desc
    {
        get
        {
            return TextStorage.Units[Id].Desc;
        }
    }

    public int AutoAbility
    {
        get { return m_abilities[0]; }
    }

    public int SpecialAbility
    {
        get { return m_abilities[1]; }
    }

    public int GetUnitBaseParam(UnitParam param)
    {
        switch (param)
        {
        case UnitParam.Attack:
            return BaseAttack;
        case UnitParam.MaxHealth:
            return BaseHealth;
        default:
            // Any other parameter logs an error and yields 0, which also makes GetUnitParamStep 0,
            // so GetUnitParam returns 0 for it.
            Debug.LogError("Case for " + param + " not implemented");
            return 0;
        }
    }

    public int GetUnitParam(UnitParam param, int level)
    {
        // Level is clamped to 1..LegacyMaxLevel and made zero-based, so level 1 gives the base
        // value. Example: base 100 with upgradeStep 5 gives a step of 5.0; level 10 becomes 9 and
        // returns (int)(100 + 45 + 0.5) = 145. Adding 0.5 before truncating rounds non-negative
        // results to the nearest integer.
        if (level < 1)        level = 1;
        if (level > LegacyMaxLevel) level = LegacyMaxLevel;
        level--;
        int baseParam = GetUnitBaseParam(param);
        return (int)(baseParam + GetUnitParamStep(param) * level + 0.5f);
    }

    private float GetUnitParamStepCoeff()
    {
        // upgradeStep is one global percentage used for every unit; 5 means each level adds 5% of
        // the base value.
        return GameParamStorage.unitUpgradeParam.upgradeStep / 100f;
    }

    public float GetUnitParamStep(UnitParam param)
    {
        return GetUnitParamStepCoeff() * GetUnitBaseParam(param);
    }

    public int GetUnitParamCap(UnitParam param)
    {
        // Value at MaxLevel; since LegacyMaxLevel is never below MaxLevel, the clamp in
        // GetUnitParam leaves it unchanged.
        return GetUnitParam(param, MaxLevel);
    }

    [ProtoContract]
    [Serializable]
    public class UnitUpgrade
    {
        [SerializeField]
        [ProtoMember(2)]
        private int m_id = -1;
        public int AbilityId
        {
            get { return m_id; }
        }

        [SerializeField]
        [ProtoMember(1)]
        private UpgradeType m_type;

        public UpgradeType Type
        {
            get { return m_type; }
        }

        // upgrade types
        // Used in unit upgrade
        public enum UpgradeType
        {
            None,
            PassiveAbility,
            ActiveAbility
        }
    }
    
    [ProtoContract]
    [Serializable]
    public class UnitTags
    {
        [SerializeField]
        [ProtoMember(1)]
        private List<string> m_tags = new List<string>();
        public ReadOnlyCollection<string> GetTags()
        {
            return m_tags.AsReadOnly();
        }
    }

    public static bool AreAdditionalUnitsUnlocked()
    {
        // True once the user's completed missions include the mission id configured for additional
        // content.
        var additional_content_mission_id = GameParamStorage.additionalContentParam.loadContentAfterMissionId;
        return UserData.Stats.CompletedMissions.Contains(additional_content_mission_id);
    }
}
