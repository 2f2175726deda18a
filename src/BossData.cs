/*
 * Holds one boss encounter's configuration: wave armies and a boss army of units, gold and
 * passive-ability rewards, briefing, victory and defeat dialog data, icons and glyph settings.
 * Records are fetched by id from BossStorage. Localized text such as names, hints and dialog lines
 * is looked up in TextStorage.Bosses by the same id rather than stored on the record. A static map
 * from boss id to GameMission is rebuilt by UpdateMissions from GameMissionStorage and read
 * through EditorMission, so it stays empty until that method has run. Fields are kept by Unity
 * serialization, and those with ProtoMember tags also by protobuf-net.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Veltelix.BattleLogic;
using UnityEngine;
using ProtoBuf;
using Common.Logger;
using Veltelix.Common;
using Veltelix.Battle;

[System.Serializable]
[ProtoContract]
public class BossData : IStorageData
{
    public const int MIN_UNITS = 1;
    public const int MAX_UNITS = 3;

    [SerializeField]
    [ProtoMember(7)]
    private int m_unlockUnit = 0;

    [SerializeField]
    [ProtoMember(9)]
    private bool m_showBriefing = false;

    [SerializeField]
    [ProtoMember(13)]
    private bool m_bossDisabled = false;

    [SerializeField]
    [ProtoMember(14)]
    private bool m_passiveDisabled = false;

    [SerializeField]
    [ProtoMember(1)]
    private int m_id = -1;

    [SerializeField]
    [ProtoMember(3)]
    private string m_icon = string.Empty;

    [SerializeField]
    [ProtoMember(4)]
    private Army m_bossArmy = new Army();

    /// <summary>
    /// OverwriteList makes protobuf-net replace the list on deserialization instead of appending to
    /// the list created by the field initializer.
    /// </summary>
    [SerializeField]
    [ProtoMember(5, OverwriteList = true)]
    private List<Army> m_waveArmies = new List<Army>();

    [SerializeField]
    [ProtoMember(6)]
    private Reward m_reward = new Reward();

    /// <summary>
    /// This field has no ProtoMember tag, so it is stored only through Unity serialization; a
    /// record read by protobuf-net keeps the initializer value.
    /// </summary>
    [SerializeField]
    private bool m_showUnlockedMessage = true;

    [SerializeField]
    [ProtoMember(8)]
    private AbilityReward m_ability = new AbilityReward();

    [SerializeField]
    [ProtoMember(10)]
    private List<string> m_briefingIcons = new List<string>();

    [SerializeField]
    [ProtoMember(11)]
    private List<string> m_victoryIcons = new List<string>();

    [SerializeField]
    [ProtoMember(12)]
    private string m_introAnimationName = string.Empty;

    /// <summary>
    /// This list and the three dialog lists after it have no ProtoMember tag, so they are stored
    /// only through Unity serialization.
    /// </summary>
    [SerializeField]
    private List<DialogDataEntry> m_victoryDialogData = new List<DialogDataEntry>();

    [SerializeField]
    private List<DialogDataEntry> m_victoryAfterChestDialogData = new List<DialogDataEntry>();

    [SerializeField]
    private List<DialogDataEntry> m_defeatDialogData = new List<DialogDataEntry>();

    [SerializeField]
    private List<DialogDataEntry> m_briefingDialogData = new List<DialogDataEntry>();

    [SerializeField]
    [ProtoMember(17)]
    private GlyphGenerator m_glyphGenerator = new GlyphGenerator();

    [SerializeField]
    [ProtoMember(19)]
    private bool m_dialogBlackout = true;

    [SerializeField]
    [ProtoMember(20)]
    private string og_id = string.Empty;

    [SerializeField]
    [ProtoMember(21)]
    private string og_id_live = string.Empty;

    [SerializeField]
    [ProtoMember(22)]
    private bool m_shouldUnlockUnit = true;

    [SerializeField]
    [ProtoMember(23)]
    private bool m_showTapToContinueLabel = true;

    /// <summary>
    /// This map is shared by all instances and filled only by UpdateMissions.
    /// </summary>
    public static Dictionary<int, GameMission> BossIdToMission = new Dictionary<int, GameMission>();

    /// <summary>
    /// The nested Unit class also uses this logger when a unit id has no UnitData.
    /// </summary>
    private static readonly Logger _log = Logger.get(typeof (BossData));
    /// <summary>
    /// Armies clears and refills this buffer on every call instead of allocating a new list.
    /// </summary>
    private List<Army> localvar_Armies = new List<Army>();

    public static BossData Get(int id)
    {
        return BossStorage.Instance.Get(id);
    }

    public static bool Exist(int id)
    {
        return BossStorage.Instance.Contains(id);
    }

    /// <summary>
    /// Rebuilds the id-to-mission map from scratch, so a mission removed from GameMissionStorage
    /// also disappears from the map.
    /// </summary>
    public static void UpdateMissions(bool sortItems = false)
    {
        BossIdToMission.Clear();
        foreach (var mission in GameMissionStorage.Instance.Items)
        {
            var id = mission.bossId;
            // A mission whose bossId has no boss record is skipped silently.
            if (Exist(id))
            {
                // The first mission found for an id wins. For example, if missions A and B both
                // have bossId 5, the map holds 5 to A and an error is logged for B.
                if (BossIdToMission.ContainsKey(id))
                {
                    Debug.LogError("Boss with the id " + id + " is assigned multiple times");
                }
                else
                {
                    BossIdToMission.Add(id, mission);
                }
            }
        }
    }

    /// <summary>
    /// Returns null when no mission maps to this boss, including before UpdateMissions has run.
    /// </summary>
    public GameMission EditorMission
    {
        get
        {
            GameMission value = null;
            BossIdToMission.TryGetValue(Id, out value);
            return value;
        }
    }

    public string OGId { get { return og_id; } }
    public string OGIdLive { get { return og_id_live; } }

    public int Id { get { return m_id; } }
    public string IntroAnimationName { get { return m_introAnimationName; } }
    public bool BossDisabled { get { return m_bossDisabled; } }
    public bool PassiveDisabled { get { return m_passiveDisabled; } }
    
    /// <summary>
    /// Gets the hero name.
    /// </summary>
    public string Name
    {
        get
        {
            // The name is read from TextStorage.Bosses with this record's id, as are the other
            // localized text properties below.
            return TextStorage.Bosses[m_id].Name;
        }
    }

    /// <summary>
    /// Gets the popup hero name text.
    /// </summary>
    public string Popup
    {
        get
        {
            return TextStorage.Bosses[m_id].PopupMsg;
        }
    }

    /// <summary>
    /// Gets the hint.
    /// </summary>
    public string Hint
    {
        get
        {
            return TextStorage.Bosses[m_id].Hint;
        }
    }

    public bool ShowUnlockedMessage
    {
        get
        {
            return m_showUnlockedMessage;
        }
    }

    public bool ShouldUnlockUnit
    {
        get
        {
            return m_shouldUnlockUnit;
        }
    }

    public bool ShowTapToContinueLabel
    {
        get
        {
            return m_showTapToContinueLabel;
        }
    }

    public ReadOnlyCollection<DialogDataEntry> BriefingDialogData
    {
      get
      {
          // The read-only wrapper blocks changes by callers, but it still reflects the underlying
          // list.
          return m_briefingDialogData.AsReadOnly();
      }
    }

    public ReadOnlyCollection<string> BriefingNames
    {
        get { return TextStorage.Bosses[m_id].BriefingNames; }
    }

    public ReadOnlyCollection<string> BriefingStoryTexts
    {
        get { return TextStorage.Bosses[m_id].BriefingTexts; }
    }

    public ReadOnlyCollection<DialogDataEntry> VictoryDialogData
    {
        get
        {
            return m_victoryDialogData.AsReadOnly();
        }
    }

    public ReadOnlyCollection<string> VictoryNames
    {
        get { return TextStorage.Bosses[m_id].VictoryNames; }
    }

    public ReadOnlyCollection<string> VictoryStoryTexts
    {
        get { return TextStorage.Bosses[m_id].VictoryTexts; }
    }

    public ReadOnlyCollection<DialogDataEntry> VictoryAfterChestDialogData
    {
        get
        {
            return m_victoryAfterChestDialogData.AsReadOnly();
        }
    }

    public ReadOnlyCollection<string> VictoryAfterChestNames
    {
        get { return TextStorage.Bosses[m_id].VictoryAfterChestNames; }
    }

    public ReadOnlyCollection<string> VictoryAfterChestTexts
    {
        get { return TextStorage.Bosses[m_id].VictoryAfterChestTexts; }
    }

    public ReadOnlyCollection<DialogDataEntry> DefeatDialogData
    {
        get
        {
            return m_defeatDialogData.AsReadOnly();
        }
    }

    public ReadOnlyCollection<string> DefeatNames
    {
        get { return TextStorage.Bosses[m_id].DefeatNames; }
    }

    public ReadOnlyCollection<string> DefeatTexts
    {
        get { return TextStorage.Bosses[m_id].DefeatTexts; }
    }

    public Veltelix.BattleLogic.GlyphGenerator GlyphGenerator
    {
        get
        {
            return m_glyphGenerator;
        }
    }

    public bool DialogBlackout { get { return m_dialogBlackout; } }

    /// <summary>
    /// Gets the level of the boss unit, or 0 if the boss army has no boss unit.
    /// </summary>
    public int Level
    {
        get
        {
            // For example, with a boss unit at level 7 this returns 7; if no unit in the boss army
            // is flagged as boss, it returns 0.
            Unit unit = GetBossUnit();
            return unit != null ? unit.Level : 0;
        }
    }

    /// <summary>
    /// Gets the armies which get allocated at the start of each wave.
    /// </summary>
    public ReadOnlyCollection<Army> Armies
    {
        get 
        {
            // The wave armies come first, in order, and the boss army is always appended last. Two
            // wave armies therefore give three entries, with the boss army at index 2. The result
            // wraps the shared buffer, so an earlier result shows the contents of the latest call.
            this.localvar_Armies.Clear();
            this.localvar_Armies.AddRange(this.m_waveArmies);
            this.localvar_Armies.Add(this.m_bossArmy);
            return this.localvar_Armies.AsReadOnly();
        }
    }

    /// <summary>
    /// Gets whether the briefing is shown before the battle.
    /// </summary>
    public bool ShowBriefing { get { return m_showBriefing; } }

    /// <summary>
    /// Gets the unit which gets unlocked after the boss gets defeated.
    /// </summary>
    public int UnlockedUnit { get { return m_unlockUnit; } }

    /// <summary>
    /// Gets the passive ability rewarded by the boss.
    /// </summary>
    public PassiveAbility Ability { get { return new PassiveAbility(m_ability.Id, m_ability.Level); } }

    /// <summary>
    /// Gets the reward of the boss.
    /// </summary>
    /// <returns>The reward.</returns>
    /// <param name="mission">The associated mission.</param>
    public BattleReward GetReward(GameMission mission)
    {
        var reward = new BattleReward();
        // Only gold is taken from the stored reward.
        reward.AddGold(m_reward.Gold);
        
        // Each access to Ability builds a new PassiveAbility from the stored id and level; with
        // the defaults this is id -1 and level 0.
        reward.SetPassiveAbility(this.Ability);

        return reward;
    }

    /// <summary>
    /// Gets the boss unit, the one flagged as boss unit in the boss army.
    /// </summary>
    public Unit GetBossUnit()
    {
        // This returns null when no unit in the boss army carries the boss flag.
        return m_bossArmy.GetBossUnit();
    }

    /// <summary>
    /// One slot in an army. It holds a unit id, a level and a flag marking the army's boss; by
    /// default the id is -1 and the level is 1.
    /// </summary>
    [System.Serializable]
    [ProtoContract]
    public class Unit
    {
        [SerializeField, ProtoMember(1)]
        private int m_id = -1;

        [SerializeField, ProtoMember(2)]
        private int m_level = 1;

        [SerializeField, ProtoMember(3)]
        private bool m_isBossUnit = false;

        public int Id { get { return m_id; } }

        public int Level { get { return m_level; } }

        public bool IsBossUnit { get { return m_isBossUnit; } set { m_isBossUnit = value; } }

        public UnitRarity Rarity
        {
            get
            {
                // When the id has no UnitData, Rarity falls back to Common and Skin falls back to
                // Skin1. Each such access also logs an error through Data.
                var unit = this.Data;
                return unit == null ? UnitRarity.Common : unit.Rarity;
            }
        }

        public Veltelix.BattleLogic.UnitSkinType Skin
        {
            get
            {
                var unit = this.Data;
                return unit == null ? Veltelix.BattleLogic.UnitSkinType.Skin1 : unit.Skin;
            }
        }

        public UnitData Data
        {
            get
            {
                // The lookup runs on every access, and nothing is cached.
                var data = UnitData.Get(m_id);
                if (data == null)
                {
                    _log.Error("Unit with id " + m_id + " not exist");
                    return null;
                }
                return data;
            }
        }

        /// <summary>
        /// This copies all three fields into a new instance.
        /// </summary>
        public Unit Clone()
        {
            return new Unit()
            {
                m_id = this.m_id,
                m_level = this.m_level,
                m_isBossUnit = this.m_isBossUnit
            };
        }

        public static Unit Create(int id, int level)
        {
            // This returns null for an id with no UnitData, so callers must check the result.
            var data = UnitData.Get(id);
            if (data == null)
            {
                return null;
            }

            // The level is kept within the unit's own bounds. For example, with InitialLevel 1 and
            // LegacyMaxLevel 10, a requested level of 15 becomes 10 and a requested level of 0
            // becomes 1.
            level = Mathf.Clamp(level, data.InitialLevel, data.LegacyMaxLevel);
            // A created unit is never flagged as boss; the setter of IsBossUnit sets the flag.
            return new Unit()
            {
                m_id = id,
                m_level = level,
                m_isBossUnit = false
            };
        }
    }

    [System.Serializable]
    [ProtoContract]
    public class Army
    {
        /// <summary>
        /// A new army starts with three default units. When protobuf-net loads an army,
        /// OverwriteList replaces them with the stored list.
        /// </summary>
        [SerializeField, ProtoMember(1, OverwriteList = true)]
        private List<Unit> m_units = new List<Unit>(3)
        {
            new Unit(),
            new Unit(),
            new Unit()
        };

        [SerializeField, ProtoMember(2)]
        private string m_aiBehaviour = string.Empty;

        public ReadOnlyCollection<Unit> Units { get { return m_units.AsReadOnly(); } }

        public string AiBehaviour { get { return m_aiBehaviour; } }

        public Unit GetBossUnit()
        {
            // If several units are flagged, the first one in list order is returned; if none is
            // flagged, null is returned.
            return m_units.Find(i => i.IsBossUnit);
        }

        /// <summary>
        /// Deep copy: every unit is cloned and the AI behaviour is copied.
        /// </summary>
        public Army Clone()
        {
            var army = new Army();
            army.m_aiBehaviour = this.m_aiBehaviour;
            // A fresh list is built instead of keeping the three-unit default, so the clone has
            // exactly as many units as the source.
            army.m_units = new List<Unit>(this.m_units.Count);
            foreach (var unit in this.m_units)
            {
                army.m_units.Add(unit.Clone());
            }

            return army;
        }
    }

    /// <summary>
    /// Gold and experience amounts for a boss. The type is private, so it is reachable only inside
    /// BossData; experience defaults to 1000.
    /// </summary>
    [System.Serializable]
    [ProtoContract]
    private class Reward
    {
        [SerializeField, ProtoMember(1)]
        private int m_gold = 0;

        [SerializeField, ProtoMember(2)]
        private int m_experience = 1000;

        public int Gold { get { return m_gold; } }
        public int Experience { get { return m_experience; } }

        public Reward Clone()
        {
            return new Reward()
            {
                m_gold = this.m_gold,
                m_experience = this.m_experience
            };
        }
    }

    /// <summary>
    /// The id and level of the passive ability a boss grants, which defaults to id -1 and level 0.
    /// </summary>
    [System.Serializable]
    [ProtoContract]
    private class AbilityReward
    {
        [SerializeField, ProtoMember(1)]
        private int m_id = -1;

        [SerializeField, ProtoMember(2)]
        private int m_level = 0;

        public AbilityReward(int id, int level)
        {
            m_id = id;
            m_level = level;
        }

        /// <summary>
        /// This chains to the two-argument constructor with the same values as the field
        /// initializers, giving serializers a constructor with no arguments.
        /// </summary>
        public AbilityReward() : this(-1, 0) { }

        public int Id { get { return m_id; } }

        public int Level { get { return m_level; } }
    }
}
