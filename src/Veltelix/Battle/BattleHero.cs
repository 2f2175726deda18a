/*
 * Holds one side of a battle: a named hero with up to three units at fixed positions, plus its
 * mana, damage multipliers and AI. Static factories build heroes from the player's deck, generated
 * armies, boss data or army descriptions, calling AddUnit per slot, which stamps the hero's
 * multipliers onto each unit. OnBattleStart must run before the IHero calls, because it stores the
 * ArenaMain they forward to and sets up the AI behaviour. Unit start positions are kept in a list
 * parallel to the units, so positions changed during battle can be restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedTypes;
using UnityEngine;
using Veltelix.BattleLogic;


namespace Veltelix.Battle
{
    public class BattleHero : IHero
    {
        private UnitSide m_side;
        private ArenaMain m_arenaMain;
        private HeroAi m_ai;

        /// <summary>
        /// Stays -1 unless set by Clone, the boss factory or the army description factory.
        /// </summary>
        private int m_id = -1;
        private string m_name = String.Empty;
        private string m_avatar = String.Empty;
        private int m_mana = BattleSettings.Mana.MinValue;
        private List<Unit> m_units = new List<Unit>(3);
        /// <summary>
        /// Index-aligned with m_units: entry i is the start slot of m_units[i]. AddUnit and
        /// RemoveUnit change both lists together to keep that alignment, and ResetUnitsPositions
        /// relies on it.
        /// </summary>
        private List<UnitPos> m_unitsStartPos = new List<UnitPos>(3);

        private DamageMultipliers m_damageMultipliers = DamageMultipliers.Default;

        private string m_aiBehaviour = String.Empty;

        private string m_fbid = string.Empty;

        #region Public Methods

        public BattleHero(string name, UnitSide side, string fbid, DamageMultipliers damageMultipliers)
        {
            m_name = name;
            m_side = side;
            // Clamps 0 into the configured mana range, so the hero starts at 0 unless the minimum
            // is above it.
            m_mana = Mathf.Clamp(0, BattleSettings.Mana.MinValue, BattleSettings.Mana.MaxValue);
            m_fbid = fbid;
            // A null argument keeps the Default multipliers from the field initializer.
            if (damageMultipliers != null)
            {
                m_damageMultipliers = damageMultipliers;
            }
            
        }
        public string Name
        {
            get
            {
                // A null name is reported as an empty string.
                if (!String.IsNullOrEmpty(this.m_name))
                {
                    return this.m_name;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public UnitSide Side
        {
            get
            {
                return m_side;
            }
        }

        public string Avatar
        {
            get
            {
                return this.m_avatar;
            }
        }

        public string UnitAvatar
        {
            get
            {
                // Falls back from Center to Left to Right and returns an empty string when all
                // three slots are empty.
                Unit unit = GetUnit(UnitPos.Center);
                if (unit == null)
                {
                    unit = GetUnit(UnitPos.Left);
                }

                if (unit == null)
                {
                    unit = GetUnit(UnitPos.Right);
                }

                return unit == null ? string.Empty : unit.UnitData.Icon;
            }
        }

        public int Id
        {
            get
            {
                return this.m_id;
            }
        }

        public string FBId
        {
            get
            {
                return m_fbid;
            }
        }

        public HeroAi Ai
        {
            get
            {
                return m_ai;
            }
        }

        public int Mana
        {
            get
            {
                return m_mana;
            }

            set
            {
                // Every assignment is clamped. If the range were 0 to 10, setting 14 would store
                // 10 and setting -3 would store 0.
                m_mana = Mathf.Clamp(value, BattleSettings.Mana.MinValue, BattleSettings.Mana.MaxValue);
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<Unit> Units
        {
            get
            {
                return this.m_units.AsReadOnly();
            }
        }

        public DamageMultipliers DamageMultipliers
        {
            get
            {
                return m_damageMultipliers;
            }
        }

        public BattleHero Clone()
        {
            // The multipliers are cloned so the copy can change them without touching this hero.
            // Units are re-added from their instances, so each gets a new Unit at its current
            // position.
            BattleHero hero = new BattleHero(m_name, m_side, m_fbid, m_damageMultipliers.Clone());
            hero.m_id = this.m_id;
            hero.m_aiBehaviour = this.m_aiBehaviour;
            hero.m_avatar = this.m_avatar;
            foreach (Unit unit in m_units)
            {
                hero.AddUnit(unit.UnitInstance, unit.Position);
            }

            // AddUnit above recorded current positions as start positions; this replaces them with
            // a copy of this hero's own start positions.
            hero.m_unitsStartPos = new List<UnitPos>(m_unitsStartPos);

            return hero;
        }

        public bool AddUnit(UnitInstance unitInstance, UnitPos position)
        {
            // A slot holds one unit only; adding at an occupied position fails with a warning.
            int sameUnitCount = m_units.Where(x => x.Position == position).Count();

            if (sameUnitCount != 0)
            {
                Debug.LogWarning("AddUnit failed. Reason: " + position + " position not empty");
                return false;
            }

            // Instances with no matching UnitData are rejected, so no Unit is built without data.
            if (unitInstance.UnitData == null)
            {
                Debug.LogWarning("AddUnit failed. Unit with id = " + unitInstance.UnitId + " not exist");
                return false;
            }

            Unit unit = new Unit(unitInstance, m_side, position);
            unit.SetDamageMultipliers(m_damageMultipliers);

            m_units.Add(unit);
            m_unitsStartPos.Add(position);

            return true;
        }

        public bool RemoveUnit(UnitPos position)
        {
            int count = m_units.Count;
            // Removes every unit at the position from both parallel lists; i-- re-checks the index
            // that the next element shifted into. Returns true if anything was removed.
            for (int i = 0; i < m_units.Count; i++)
            {
                if (m_units[i].Position == position)
                {
                    m_units.RemoveAt(i);
                    m_unitsStartPos.RemoveAt(i);
                    i--;
                }
            }

            return count != m_units.Count;
        }

        /// <summary>
        /// The new Unit replaces the old one in the same slot and gets this hero's multipliers, as
        /// in AddUnit. The start position stays as it was. When the position is empty, the method
        /// falls back to AddUnit.
        /// </summary>
        public bool ReplaceUnit(UnitInstance unitInstance, UnitPos position)
        {
            for (int i = 0; i < m_units.Count; i++)
            {
                if (m_units[i].Position == position)
                {
                    m_units[i] = new Unit(unitInstance, m_side, position);
                    m_units[i].SetDamageMultipliers(m_damageMultipliers);
                    return true;
                }
            }

            return AddUnit(unitInstance, position);
        }

        /// <summary>
        /// Takes the units' current positions as start positions, so a later ResetUnitsPositions
        /// returns units to where they are now.
        /// </summary>
        public void ResetStartPositions()
        {
            for (int i = 0; i < m_units.Count; i++)
            {
                m_unitsStartPos[i] = m_units[i].Position;
            }
        }

        /// <summary>
        /// Returns null when the slot is empty.
        /// </summary>
        public Unit GetUnit(UnitPos position)
        {
            return this.Units.FirstOrDefault(u => u.Position == position);
        }

        public bool HasUnitAt(UnitPos position)
        {
            foreach (var unit in m_units)
            {
                if (unit.Position == position)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves each unit back to its recorded start position, using the index alignment with
        /// m_unitsStartPos.
        /// </summary>
        public void ResetUnitsPositions()
        {
            for (int i = 0; i < m_units.Count; i++)
            {
                m_units[i].SetPosition(m_unitsStartPos[i]);
            }
        }

        public void OnBattleStart(ArenaMain arenaMain, IBattlefield battlefield)
        {
            m_arenaMain = arenaMain;
            m_ai = new HeroAi(this, battlefield);

            // A named behaviour comes from boss army data. When no name was set or the lookup
            // returns null, the default behaviour is used.
            if (m_aiBehaviour != String.Empty)
            {
                m_ai.Behaviour = AiBehaviourManager.GetBehaviour(m_aiBehaviour);
            }

            if (m_ai.Behaviour == null)
            {
                m_ai.Behaviour = AiBehaviourManager.GetDefaultBehaviour();
            }

            if (m_ai.Behaviour != null)
            {
                m_ai.Behaviour.gameObject.SetActive(true);
                // Stopping before starting restarts the state machine instead of relying on
                // whatever state it was in.
                m_ai.Behaviour.Fsm.Stop();
                m_ai.Behaviour.Fsm.Start();
            }
        }

        public int Effect
        {
            get {
                // Rating of the current units, computed from their instances; null entries are
                // skipped.
                List<UnitInstance> units = new List<UnitInstance>();
                foreach (Unit unit in Units)
                {
                    if (unit != null)
                        units.Add(unit.UnitInstance);
                }
                return SharedTypes.RatingProcessor.calcEffect(units);
            }
        }

        #endregion

        #region Static Util

        public static DamageMultipliers GetPlayerDamageMultipliers()
        {
            if (UserData.CurrentMissionData == null)
                return DamageMultipliers.Default;
            return GetPlayerDamageMultipliers(UserData.CurrentMissionData.BuffBuildings.ToArray());
        }

        public static DamageMultipliers GetPlayerDamageMultipliers(params WorldGridLogic.BuffBuilding[] buildings)
        {
            // Without synced data or a current mission, no bonuses apply.
            if (!DataSync.IsInit || UserData.CurrentMissionData == null)
                return DamageMultipliers.Default;
            // Slots are Chaot, Kinet and Vital in that order. Each building adds the shared
            // BuildingDamageBonus to its race's slot, so two Chaot buildings and one Vital with a
            // bonus of 5 give (10, 0, 5). Other races and null entries add nothing.
            int[] multipliers = new[] { 0, 0, 0 };
            foreach (WorldGridLogic.BuffBuilding b in buildings)
            {
                if (b == null)
                {
                    continue;
                }

                switch(b.buffRace)
                {
                    case UnitRace.Chaot:
                        multipliers[0] += GameParamStorage.mgCommonParam.BuildingDamageBonus;
                        break;
                    case UnitRace.Kinet:
                        multipliers[1] += GameParamStorage.mgCommonParam.BuildingDamageBonus;
                        break;
                    case UnitRace.Vital:
                        multipliers[2] += GameParamStorage.mgCommonParam.BuildingDamageBonus;
                        break;
                }
            }

            return new DamageMultipliers(multipliers[0], multipliers[1], multipliers[2]);
        }

        public static BattleHero GetPlayer()
        {
            BattleHero hero = new BattleHero(UserData.Stats.PlayerName, UnitSide.Agressor, String.Empty, GetPlayerDamageMultipliers());

            hero.m_avatar = UserData.Stats.Avatar;


            // Expects the deck list to have at least three entries, one per slot, with null for an
            // empty slot.
            List<UnitInstance> deckUnits = UserData.UnitCollection.GetDeck();

            for (int i = 0; i < 3; i++)
            {               
                // An empty deck slot is filled with the highest-level unit not yet in the deck; on
                // equal levels the first one found stays. The deck is reloaded after AddToDeck so
                // deckUnits reflects the change. If no spare unit exists, the slot stays empty.
                if (deckUnits[i] == null)
                {
                    UnitInstance unitNew = null;

                    foreach (UnitInstance un in UserData.UnitCollection.UnitsCollection)
                    {
                        if (un == null || un.IsInDeck)
                        {
                            continue;
                        }

                        if (unitNew == null)
                        {
                            unitNew = un;
                        }
                        else if (unitNew.Level < un.Level)
                        {
                            unitNew = un;
                        }
                    }

                    if (unitNew == null)
                    {
                        continue;
                    }

                    Debug.LogError("ADD UNIT TO DECK " + i);

                    UserData.UnitCollection.AddToDeck(unitNew.CollectionId, i);
                    deckUnits = UserData.UnitCollection.GetDeck();
                }

                // Units without data are left out of the hero.
                if (deckUnits[i].UnitData == null)
                {
                    continue;
                }

                // The deck slot index doubles as the UnitPos value.
                hero.AddUnit(deckUnits[i], (UnitPos)i);
            }

            return hero;
        }

        public static BattleHero Generate(UnitSide heroSide)
        {
            return BattleHeroGenerator.Instance.Generate(heroSide);
        }

        public static BattleHero Create(string name, List<UnitInstance> army, UnitSide side)
        {
            BattleHero hero = new BattleHero(name, side, string.Empty, null);

            for (int i = 0; i < army.Count; i++)
            {
                // Each instance is cloned, so the hero shares no instances with the list passed
                // in; the list index becomes the position.
                UnitInstance unitInstance = army[i].Clone();                
                hero.AddUnit(unitInstance, (UnitPos)i);
            }

            return hero;
        }

        public static List<BattleHero> Create(BossData boss, UnitSide side)
        {
            List<BattleHero> list = new List<BattleHero>();

            BossData.Unit bossUnit = boss.GetBossUnit();
            // All heroes from this boss share the boss unit's icon as avatar, or an empty string
            // when there is no boss unit.
            string icon = bossUnit == null ? string.Empty : boss.GetBossUnit().Data.Icon;

            // Builds one hero per army, each with the boss's name and id and that army's AI
            // behaviour name.
            foreach (BossData.Army a in boss.Armies)
            {
                BattleHero hero = new BattleHero(boss.Name, side, string.Empty, null);
                hero.m_id = boss.Id;

                hero.m_aiBehaviour = a.AiBehaviour;

                BossData.Unit fuckingBDSM = a.GetBossUnit();
                bool hasBossUnit = fuckingBDSM != null;

                hero.m_avatar = icon;

                for (int i = 0; i < 3; i++)
                {
                    BossData.Unit unit = a.Units[i];
                    // Id -1 marks an empty slot.
                    if (unit.Id == -1)
                    {
                        continue;
                    }
                    UnitVariation variation = UnitVariation.Common;
                    // In an army with a boss unit, units become Boss or Minion variants; otherwise
                    // they are Common.
                    if (hasBossUnit)
                    {
                        variation = unit.IsBossUnit ? UnitVariation.Boss : UnitVariation.Minion;
                    }
                    UnitInstance unitInstance = UnitInstance.CreateNotForCollection(unit.Id, unit.Level, variation);
                    hero.AddUnit(unitInstance, (UnitPos)i);
                }

                list.Add(hero);
            }

            return list;
        }

        public static BattleHero CreateFromArmyDescription_old(ArmyDescription army, UnitSide side)
        {
            BattleHero hero = new BattleHero(army.armyName, side, army.fbid, null);

            hero.m_id = (int)army.armyId;
            hero.m_avatar = army.armyIcon;

            for (int i = 0; i < 3; i++)
            {
                // A deck shorter than three, or one with null entries, leaves those slots empty.
                if (i >= army.deck.Count)
                {
                    continue;
                }

                if (army.deck[i] == null)
                {
                    continue;
                }

                hero.AddUnit(army.deck[i], (UnitPos)i);
            }

            return hero;
        }

        public static BattleHero CreateDraft(UnitSide side, int effect)
        {
            String forced_name = Veltelix.Common.TextStorage.GetText(side == UnitSide.Agressor ? "battle_briefing_draft_player" : "battle_briefing_draft_enemy");
            return Create(forced_name, ArmyGenerator.defaultGenerator.getArmyInstByEffect(effect), side);
        }

        public static BattleHero CreateBossAggressor(GameMission mission)
        {
            int effect = mission.bossReferenceEffect;
            string name = Veltelix.Common.TextStorage.GetText("battle_briefing_boss_agressor");

            // Event missions build the army generator from their unit drop reference mission;
            // other missions use themselves.
            GameMission gameSetMission = mission.episode.type == GameEpisode.Type.Event ? mission.unitDropReferenceMission : mission;
            List<UnitInstance> army = ArmyGenerator.createGeneratorForMission(gameSetMission).getArmyInstByEffect(effect);
            PassiveAbilityGenerator gen = mission.actualPassiveAbilityGenerator;
            SettingType setting = mission.setting;
            // Each generated unit gets a metagame ability from the mission's passive ability
            // generator for the mission's setting.
            foreach (UnitInstance u in army)
            {
                u.SetMetagameAbility(gen.Generate(setting));
            }

            return Create(name, army, UnitSide.Agressor);
        }

        public static BattleHero CreateInvalid()
        {
            // A defender hero with no units.
            BattleHero hero = new BattleHero("Matchmaking...", UnitSide.Defender, string.Empty, null);

            return hero;
        }

        #endregion

        #region IHero implementation

        public bool UseAutoAbility(UnitPos casterPos, Action<AbilityResult> onSuccess, Action<IUnit> onFail)
        {
            // These IHero calls need OnBattleStart to have set m_arenaMain. They always return
            // true, and success or failure comes through the callbacks passed to ArenaMain.
            // Passing false selects the auto ability and true the special one.
            Unit caster = GetUnit(casterPos);
            m_arenaMain.UseAbility(caster, false, onSuccess, onFail);
            return true;
        }

        public bool UseSpecialAbility(UnitPos casterPos, Action<AbilityResult> onSuccess, Action<IUnit> onFail)
        {
            Unit caster = GetUnit(casterPos);
            m_arenaMain.UseAbility(caster, true, onSuccess, onFail);
            return true;
        }

        public bool UseSwap(UnitPos currentUnitPos, UnitPos newUnitPos, Action<IUnit> onSuccess, Action<IUnit> onFail)
        {
            // Hands the unit at currentUnitPos to ArenaMain to move it to newUnitPos.
            Unit caster = GetUnit(currentUnitPos);
            m_arenaMain.ChangeUnitPosition(caster, newUnitPos, onSuccess, onFail);
            return true;
        }

        public bool ApplyReflectedEffects()
        {
            return m_arenaMain.ApplyReflectedEffects(this.Side);
        }

        public void OnAutoAbilityUsed(AbilityResult abilityResult)
        {
        }

        public void OnSpecialAbilityUsed(AbilityResult abiltiyResult)
        {
        }

        #endregion
    }
}
