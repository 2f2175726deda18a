/*
 * Defines the battle setups that AutoBattleManager can run and turns each setup's saved settings
 * into hero pairs. AutoBattleModes is a ScriptableObject singleton holding one mode object per
 * ModeType. Its InitBattles picks a mode, and that mode clears the manager's list and adds battles
 * through AddBattle. Every mode derives from AutoBattleMode<T>, which keeps serialized presets and
 * exposes the chosen one or a default. Armies are three-slot UnitLogic arrays, and a null slot is
 * empty.
 */
using System.Collections.Generic;
using Veltelix.BattleLogic;
using UnityEngine;

namespace Veltelix.AutoBattle
{
    /// <summary>
    /// GetMode maps each value to a mode object; PairVsPair also makes the manager write the extra
    /// frag report.
    /// </summary>
    public enum ModeType
    {
        PairVsPair,
        SelectedVsSelected,
        All1vs1,
    }

    /// <summary>
    /// Pits every unit type in the unit storage against every unit type, itself included, one unit
    /// per side.
    /// </summary>
    [System.Serializable]
    public class All1vs1 : AutoBattleMode<All1vs1.Settings>, IAutoBattleMode
    {
        [System.Serializable]
        public class Settings : IAutoBattleModeSetting
        {
            [SerializeField]
            string m_name = string.Empty;

            [SerializeField]
            int m_unitLevel = 1;

            /// <summary>
            /// Unit ids skipped both as agressor and as defender.
            /// </summary>
            [SerializeField]
            List<int> m_ignoreList = new List<int>();

            public string Name
            {
                get { return m_name; }
                set { m_name = value; }
            }

            public int UnitLevel 
            { 
                get { return m_unitLevel; }
            }

            public bool IsIgnored(int id)
            {
                return m_ignoreList.Contains(id);
            }

            /// <summary>
            /// The ignore list is copied into a new list, so editing the copy leaves this preset
            /// unchanged.
            /// </summary>
            public object GetCopy()
            {
                var settings = new Settings();
                settings.m_name = m_name;
                settings.m_unitLevel = m_unitLevel;
                settings.m_ignoreList = new List<int>(m_ignoreList);

                return settings;
            }
        }

        /// <summary>
        /// N non-ignored units give N times N battles; e.g. 10 units with 2 ignored give 64. Each
        /// unit sits alone in the middle slot at the preset's level.
        /// </summary>
        public override void InitBattles(AutoBattleManager autoBattleManager)
        {
            autoBattleManager.ClearBattles();

            for (int agressorIndex = 0; agressorIndex < StorageBase<UnitData>.Instance.Items.Count; agressorIndex++)
            {
                int agressorUnitId = StorageBase<UnitData>.Instance.Items[agressorIndex].Id;

                if (Selected.IsIgnored(agressorUnitId))
                {
                    continue;
                }

                var agressorArmy = new UnitLogic[] { 
                    null, 
                    new UnitLogic(agressorUnitId, Selected.UnitLevel, UnitVariation.Common),
                    null,
                };

                // Built once per agressor unit. Each battle gets MakeNew of it, so no two battles
                // share one agressor object, while the defender hero is rebuilt for every pair.
                var agressorHero = new HeroLogic(string.Empty, UnitSide.Agressor, agressorArmy);

                for (int defenderIndex = 0; defenderIndex < StorageBase<UnitData>.Instance.Items.Count; defenderIndex++)
                {
                    int defenderUnitId = StorageBase<UnitData>.Instance.Items[defenderIndex].Id;

                    if (Selected.IsIgnored(defenderUnitId))
                    {
                        continue;
                    }

                    var defenderArmy = new UnitLogic[] { 
                        null, 
                        new UnitLogic(defenderUnitId, Selected.UnitLevel, UnitVariation.Common),
                        null,
                    };

                    var defenderHero = new HeroLogic(string.Empty, UnitSide.Defender, defenderArmy);

                    autoBattleManager.AddBattle(agressorHero.MakeNew(), defenderHero);
                }
            }
        }
    }

    /// <summary>
    /// Stores the presets and the index of the chosen one, where -1 means none is chosen.
    /// </summary>
    public abstract class AutoBattleMode<T> : IAutoBattleMode where T : class, IAutoBattleModeSetting, new()
    {
        [SerializeField]
        List<T> m_items = new List<T>();

        [SerializeField]
        int m_selected = -1;

        T m_default = new T();

        public T Selected
        {
            get
            {
                // -1 falls back to a default-constructed T that is never serialized. Any other
                // index reads m_items directly and must be in range.
                return m_selected != -1 ? m_items[m_selected] : m_default;
            }
        }

        public abstract void InitBattles(AutoBattleManager autoBattleManager);
    }

    [System.Serializable]
    public class AutoBattleModes : ScriptableObject
    {
        public static readonly string[] Names = new string[] { "Selected Vs Selected", "Pair Vs Pair", "All 1x1" };

        static AutoBattleModes m_instance = null;
        static bool m_instanceNotNull = false;

        /// <summary>
        /// If no asset has registered yet, runs DataLoader.Run and then returns m_instance, which
        /// stays null unless that run enabled an AutoBattleModes asset.
        /// </summary>
        public static AutoBattleModes Instance
        {
            get
            {
                if (!m_instanceNotNull)
                {
                    DataLoader.Run();
                }


                return m_instance;
            }
        }

        [HideInInspector]
        [SerializeField]
        SelectedVsSelected m_selectedVsSelected = new SelectedVsSelected();

        [HideInInspector]
        [SerializeField]
        PairVsPair m_pairVsPair = new PairVsPair();

        [SerializeField]
        [HideInInspector]
        All1vs1 m_all1vs1 = new All1vs1();

        /// <summary>
        /// Each enabled asset registers itself; a second one replaces the first after a warning.
        /// </summary>
        void OnEnable()
        {
            if (m_instance != null)
            {
                Debug.LogWarning("Storage with AutoBattleModes already exist. Replace value.");
            }

            m_instance = this;
            m_instanceNotNull = true;
        }

        /// <summary>
        /// Turns on BattleViewContainer.Mock while the selected mode builds heroes and units, and
        /// turns it off once the mode returns.
        /// </summary>
        public void InitBattles(ModeType modeType, AutoBattleManager autoBattleManager)
        {
            Veltelix.BattleLogic.BattleViewContainer.Mock = true;

            IAutoBattleMode mode = GetMode(modeType);

            if (mode == null)
            {
                return;
            }

            mode.InitBattles(autoBattleManager);

            Veltelix.BattleLogic.BattleViewContainer.Mock = false;
        }

        public void EditorOnGui(ModeType modeType)
        {
        }

        /// <summary>
        /// An unhandled value logs an error and yields null, which InitBattles treats as nothing to
        /// build.
        /// </summary>
        IAutoBattleMode GetMode(ModeType modeType)
        {
            switch (modeType)
            {
                case ModeType.PairVsPair:
                    return m_pairVsPair;

                case ModeType.SelectedVsSelected:
                    return m_selectedVsSelected;

                case ModeType.All1vs1:
                    return m_all1vs1;

                default:
                    Debug.LogError(string.Format("Case for {0} not implemented", modeType));
                    return null;
            }
        }
    }

    /// <summary>
    /// Plays every ordered pair from group 2 against a randomly drawn pair from group 1;
    /// IsGroup1Agressor decides which group attacks.
    /// </summary>
    [System.Serializable]
    public class PairVsPair : AutoBattleMode<PairVsPair.Settings>, IAutoBattleMode
    {
        [System.Serializable]
        public class Settings : IAutoBattleModeSetting
        {
            /// <summary>
            /// Largest group the pair builders accept; above it they return null.
            /// </summary>
            const int MaxUnitsInGroup1 = 100;
            const int MaxUnitsInGroup2 = 100;

            [SerializeField]
            string m_name = string.Empty;

            [SerializeField]
            bool m_isGroup1Agressor = true;

            [SerializeField]
            List<int> m_group1 = new List<int>();

            [SerializeField]
            int m_group1Level = 1;

            [SerializeField]
            List<int> m_group2 = new List<int>();

            [SerializeField]
            int m_group2Level = 1;

            public string Name
            {
                get { return m_name; }
                set { m_name = value; }
            }

            public bool IsGroup1Agressor
            {
                get { return m_isGroup1Agressor; }
            }

            /// <summary>
            /// A group counts as valid only with at least two ids.
            /// </summary>
            public bool IsGroup1Valid
            {
                get { return m_group1.Count >= 2; }
            }

            public bool IsGroup2Valid
            {
                get { return m_group2.Count >= 2; }
            }

            /// <summary>
            /// The two indices are drawn independently, so both slots may hold the same unit, and
            /// the third slot stays empty. Returns null for an empty group or one over the limit.
            /// </summary>
            public UnitLogic[] GetRandomPairFromGroup1()
            {
                if (m_group1.Count == 0 || m_group1.Count > MaxUnitsInGroup1)
                {
                    return null;
                }

                int unit1Index = Random.Range(0, m_group1.Count);
                int unit2Index = Random.Range(0, m_group1.Count);

                var army = new UnitLogic[] { 
                    new UnitLogic(m_group1[unit1Index], m_group1Level, UnitVariation.Common), 
                    new UnitLogic(m_group1[unit2Index], m_group1Level, UnitVariation.Common), 
                    null,
                };
                return army;
            }

            /// <summary>
            /// Builds every ordered pair, including a unit paired with itself, so n ids give n
            /// times n armies. For example, ids A, B and C give 9 armies, with [A, B] and [B, A]
            /// both present.
            /// </summary>
            public List<UnitLogic[]> GetAllPairsFromGroup2()
            {
                if (m_group2.Count == 0 || m_group2.Count > MaxUnitsInGroup2)
                {
                    return null;
                }

                var combinations = new List<UnitLogic[]>(m_group2.Count * m_group2.Count);

                for (int unit1Index = 0; unit1Index < m_group2.Count; unit1Index++)
                {
                    for (int unit2Index = 0; unit2Index < m_group2.Count; unit2Index++)
                    {
                        var army = new UnitLogic[] { 
                            new UnitLogic(m_group2[unit1Index], m_group2Level, UnitVariation.Common), 
                            new UnitLogic(m_group2[unit2Index], m_group2Level, UnitVariation.Common), 
                            null,
                        };
                        combinations.Add(army);
                    }
                }

                return combinations;
            }

            /// <summary>
            /// Both lists are copied, so editing the copy leaves this preset unchanged.
            /// </summary>
            public object GetCopy()
            {
                var settings = new Settings();
                settings.m_name = m_name;
                settings.m_isGroup1Agressor = m_isGroup1Agressor;
                settings.m_group1Level = m_group1Level;
                settings.m_group1 = new List<int>(m_group1);
                settings.m_group2Level = m_group2Level;
                settings.m_group2 = new List<int>(m_group2);

                return settings;
            }
        }

        /// <summary>
        /// Clears the list first and adds nothing if either group is invalid. Each group 2 pair
        /// gets its own random group 1 pair, so the opponent varies between battles and between
        /// runs.
        /// </summary>
        public override void InitBattles(AutoBattleManager autoBattleManager)
        {
            autoBattleManager.ClearBattles();

            if (!Selected.IsGroup1Valid)
            {
                Debug.LogError("PairVsPair: Group 1 not valid");
                return;
            }

            if(!Selected.IsGroup2Valid)
            {
                Debug.LogError("PairVsPair: Group 2 not valid");
                return;
            }

            foreach (var unit2Combination in Selected.GetAllPairsFromGroup2())
            {
                var pairsFromGroup2 = unit2Combination;

                var agressorArmy = !Selected.IsGroup1Agressor ? pairsFromGroup2 : Selected.GetRandomPairFromGroup1();
                var defenderArmy = !Selected.IsGroup1Agressor ? Selected.GetRandomPairFromGroup1() : pairsFromGroup2;

                var agressorHero = new HeroLogic(string.Empty, UnitSide.Agressor, agressorArmy);
                var defenderHero = new HeroLogic(string.Empty, UnitSide.Defender, defenderArmy);

                autoBattleManager.AddBattle(agressorHero, defenderHero);
            }
        }
    }

    /// <summary>
    /// Builds a single battle between two hand-picked armies; the manager's repeat count plays it
    /// several times.
    /// </summary>
    [System.Serializable]
    public class SelectedVsSelected : AutoBattleMode<SelectedVsSelected.Settings>, IAutoBattleMode
    {
        [System.Serializable]
        public class Settings : IAutoBattleModeSetting
        {
            [SerializeField]
            string m_name = string.Empty;

            [SerializeField]
            bool m_isArmy1Agressor = true;

            /// <summary>
            /// Unit ids by slot, where -1 marks an empty slot.
            /// </summary>
            [SerializeField]
            int[] m_army1 = new int[] { -1, -1, -1 };

            [SerializeField]
            int m_army1Level = 1;

            [SerializeField]
            int[] m_army2 = new int[] { -1, -1, -1 };

            [SerializeField]
            int m_army2Level = 1;

            public string Name
            {
                get { return m_name; }
                set { m_name = value; }
            }

            public bool IsArmy1Agressor
            {
                get { return m_isArmy1Agressor; }
            }

            /// <summary>
            /// True once any slot holds an id other than -1, even if that id is not a known unit.
            /// </summary>
            public bool IsArmy1Valid
            {
                get { return System.Array.Exists(m_army1, id => id != -1); }
            }

            public bool IsArmy2Valid
            {
                get { return System.Array.Exists(m_army2, id => id != -1); }
            }

            /// <summary>
            /// IsArmy1Agressor picks which army and level fill the agressor side; GetDefenderUnits
            /// takes the other pair.
            /// </summary>
            public UnitLogic[] GetAgressorUnits()
            {
                int[] unitIds = !m_isArmy1Agressor ? m_army2 : m_army1;
                int unitsLevel = !m_isArmy1Agressor ? m_army2Level : m_army1Level;

                return GetUnits(unitIds, unitsLevel);
            }

            public UnitLogic[] GetDefenderUnits()
            {
                int[] unitIds = !m_isArmy1Agressor ? m_army1 : m_army2;
                int unitsLevel = !m_isArmy1Agressor ? m_army1Level : m_army2Level;

                return GetUnits(unitIds, unitsLevel);
            }

            /// <summary>
            /// Each unit stays in its id's slot. An id failing UnitData.Exist, or a unit whose
            /// UnitData is null, leaves that slot null. E.g. ids [-1, 4, -1] with unit 4 known give
            /// [null, unit 4, null].
            /// </summary>
            UnitLogic[] GetUnits(int[] unitIds, int unitsLevel)
            {
                var units = new UnitLogic[3];

                for (int i = 0; i < unitIds.Length; i++)
                {
                    if (!UnitData.Exist(unitIds[i]))
                    {
                        continue;
                    }

                    var unit = new UnitLogic(unitIds[i], unitsLevel, UnitVariation.Common);
                    if (unit.UnitData != null)
                    {
                        units[i] = unit;
                    }
                }

                return units;
            }

            /// <summary>
            /// Both arrays are copied element by element, so the copy shares no array with this
            /// preset.
            /// </summary>
            public object GetCopy()
            {
                var settings = new Settings();
                settings.m_name = m_name;
                settings.m_isArmy1Agressor = m_isArmy1Agressor;
                settings.m_army1Level = m_army1Level;
                settings.m_army2Level = m_army2Level;

                settings.m_army1 = new int[m_army1.Length];

                for (int i = 0; i < m_army1.Length; i++)
                {
                    settings.m_army1[i] = m_army1[i];
                }

                settings.m_army2 = new int[m_army2.Length];

                for (int i = 0; i < m_army2.Length; i++)
                {
                    settings.m_army2[i] = m_army2[i];
                }

                return settings;
            }
        }

        /// <summary>
        /// Clears the list, then adds nothing if either army has no id set.
        /// </summary>
        public override void InitBattles(AutoBattleManager autoBattleManager)
        {
            autoBattleManager.ClearBattles();

            if (!Selected.IsArmy1Valid)
            {
                Debug.LogError("SelectedVsSelected: Army 1 not valid");
                return;
            }

            if (!Selected.IsArmy2Valid)
            {
                Debug.LogError("SelectedVsSelected: Army 2 not valid");
                return;
            }

            var agressorHero = new HeroLogic(string.Empty, UnitSide.Agressor, Selected.GetAgressorUnits());
            var defenderHero = new HeroLogic(string.Empty, UnitSide.Defender, Selected.GetDefenderUnits());
            autoBattleManager.AddBattle(agressorHero, defenderHero);
        }
    }
}
