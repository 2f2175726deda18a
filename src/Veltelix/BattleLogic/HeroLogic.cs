/*
 * Holds one side's hero: up to three units in fixed slots, a mana pool and, once a battle starts,
 * the battlefield and an AI built for it. OnBattleStart places each unit on the field at the
 * position that matches its slot. After that, lookups go by each unit's cell position, and swaps
 * and abilities act through the stored battlefield. MakeNew builds an unplaced copy for a fresh
 * battle.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Veltelix.BattleLogic
{
	[DebuggerDisplay("{Name,nq}")]
	public class HeroLogic
		: IHero
	{
		public const int MaxUnits = 3;

		private string m_name = String.Empty;
		private UnitSide m_side;
		private int m_mana;
		/// <summary>
		/// The slot index is also the starting UnitPos given in OnBattleStart. Empty slots stay
		/// null.
		/// </summary>
		private readonly UnitLogic[] m_units = new UnitLogic[MaxUnits];
	
		private HeroAi m_ai;
		private BattlefieldLogic m_battlefield;

		/// <summary>
		/// Buffers reused by AllUnits and AliveUnits. Each getter call clears and refills its
		/// buffer, so a collection returned earlier changes on the next call.
		/// </summary>
		private readonly List<UnitLogic> localVar_allUnits = new List<UnitLogic>(MaxUnits);
		private readonly List<UnitLogic> localVar_aliveUnits = new List<UnitLogic>(MaxUnits);

		public HeroLogic(string name, UnitSide side, params UnitLogic[] units)
			: this(name, side, 0, units)
		{
		}

		public HeroLogic(string name, UnitSide side, int mana, UnitLogic[] units)
		{
			m_name = name;
			m_side = side;
			m_mana = mana;

			// Copies at most MaxUnits entries and keeps each index as the slot. Extra entries are
			// ignored and null entries leave their slot empty. Each kept unit takes this hero's
			// side.
			for (var i = 0; i < MaxUnits; i++)
			{
				if (i >= units.Length) break;
				if (units[i] == null) continue;
				m_units[i] = units[i];
				m_units[i].SetSide(Side);
			}
		}

		public String Name
		{
			get { return m_name; }
		}

		public UnitSide Side
		{
			get { return m_side; }
		}

		public int Mana
		{
			get { return m_mana; }
			set { m_mana = value; }
		}
	
		public HeroAi Ai
		{
			get { return m_ai; }
		}

		public ReadOnlyCollection<UnitLogic> AllUnits
		{
			get
			{
				localVar_allUnits.Clear();

				foreach (var u in m_units)
				{
					if (u != null)
						localVar_allUnits.Add(u);
				}

				return localVar_allUnits.AsReadOnly();
			}
		}

		public ReadOnlyCollection<UnitLogic> AliveUnits
		{
			get
			{
				localVar_aliveUnits.Clear();

				foreach (var u in m_units)
				{
					if (u != null && !u.IsDead)
						localVar_aliveUnits.Add(u);
				}

				return localVar_aliveUnits.AsReadOnly();
			}
		}

		public bool HasAliveUnits
		{
			get
			{
				foreach (var u in m_units)
				{
					if (u != null && !u.IsDead)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// False only when a present unit has no UnitData. Empty slots never make the hero invalid.
		/// </summary>
		public bool IsValid
		{
			get
			{
				foreach (var u in m_units)
				{
					if(u != null && u.UnitData == null)
						return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Matches by the unit's current cell position, not by slot index. Units with no cell, as
		/// before OnBattleStart, are never found, and a miss returns null.
		/// </summary>
		public UnitLogic GetUnit(UnitPos unitPos)
		{
			foreach (var u in m_units)
			{
				if (u == null || u.Cell == null) continue;
			    if (u.Cell.Position == unitPos) return u;
			}
			return null;
		}

		public void OnBattleStart(BattlefieldLogic battlefield)
		{
			// Starts at -1 so the first increment maps slot 0 to position 0. Empty slots are
			// counted too, which keeps slot and position aligned.
			int position = -1;
			foreach (var unit in m_units)
			{
				position++;
				if (unit == null) continue;
				// A unit that already has a cell counts as placed. Units in earlier slots have
				// already been added when this throws.
				if (unit.Cell != null)
					throw new ArgumentException("Unit cell not null");

				battlefield.AddUnit(unit, (UnitPos) position);
			}

			// Set only after placement. UseSwap and both ability methods read this field, so they
			// need OnBattleStart first, and OnBattleEnd clears it.
			m_battlefield = battlefield;
			m_ai = new HeroAi(this, battlefield);
		}

		public void OnBattleEnd()
		{
			m_battlefield = null;
		}

		public bool UseSwap(UnitPos currentPosition, UnitPos newPosition, Action<IUnit> onSuccess, Action<IUnit> onFail)
		{
			var unit = GetUnit(currentPosition);
			if (unit == null || unit.IsDead)
			{
				onFail(unit);
				throw new ArgumentException();
			}

			m_battlefield.ChangeUnitPosition(unit, newPosition);

			onSuccess(unit);
			return true;
		}

		public bool UseAutoAbility(UnitPos unitPos, Action<AbilityResult> onSuccess, Action<IUnit> onFail)
		{
			var unit = GetUnit(unitPos);
			if (unit.IsDead)
			{
				onFail(unit);
				throw new ArgumentException();
			}
			
			// Targets are used in order: entry 0 for the main effect, then one more per additional
			// action. With two additional actions, targets[0], [1] and [2] are read.
			var targets = AbilityTargets.Get(
												unit, 
												unit.AutoAbility.AbilityData,
												m_battlefield.GetAllCells(), 
												null);

			int i = 0;
			var effect = AbilityEffect.Evaluate(unit, 
												targets[i++],
												AbilityType.Auto,
												unit.AutoAbility.Level,
												unit.AutoAbility.ResultModifier);

			var result = BattleCalculator.ApplyAbilityEffect(effect);

			// The loop stops if the caster dies part way through. Only the main effect's result
			// reaches onSuccess.
			foreach (var add in unit.AutoAbility.AbilityData.AdditionalActions)
			{
				if (unit.IsDead) break;

				effect = AbilityEffect.Evaluate(unit,
										targets[i++],
										AbilityType.Auto,
										unit.AutoAbility.Level,
										unit.AutoAbility.ResultModifier);

				BattleCalculator.ApplyAbilityEffect(effect);
			}

			onSuccess(result);
			return true;
		}

		public bool UseSpecialAbility(UnitPos unitPos, Action<AbilityResult> onSuccess, Action<IUnit> onFail)
		{
			var unit = GetUnit(unitPos);
			if (unit.IsDead)
			{
				onFail(unit);
				throw new ArgumentException();
			}

			// Same targeting and consumption order as UseAutoAbility, using the special ability's
			// data, level and modifier.
			var targets = AbilityTargets.Get(
												unit,
												unit.SpecialAbility.AbilityData,
												m_battlefield.GetAllCells(),
												null);

			int i = 0;
			var effect = AbilityEffect.Evaluate(unit,
												targets[i++],
												AbilityType.Special,
												unit.SpecialAbility.Level,
												unit.SpecialAbility.ResultModifier);

			var result = BattleCalculator.ApplyAbilityEffect(effect);

			foreach (var add in unit.SpecialAbility.AbilityData.AdditionalActions)
			{
				if (unit.IsDead) break;

				effect = AbilityEffect.Evaluate(unit,
										targets[i++],
										AbilityType.Special,
										unit.SpecialAbility.Level,
										unit.SpecialAbility.ResultModifier);

				BattleCalculator.ApplyAbilityEffect(effect);
			}

			onSuccess(result);
			return true;
		}

		public bool ApplyReflectedEffects()
		{
			return false;
		}

		public void OnAutoAbilityUsed(AbilityResult abilityResult)
		{
		}

		public void OnSpecialAbilityUsed(AbilityResult abiltiyResult)
		{
		}

		public HeroLogic MakeNew(bool saveUnitsHealth = false)
		{
			// The copy gets freshly made units in the same slots and zero mana. It has no
			// battlefield or AI until its own OnBattleStart.
			var units = new UnitLogic[MaxUnits];
			for (int i = 0; i < MaxUnits; i++)
			{
				if (m_units[i] != null)
					units[i] = m_units[i].MakeNew(saveUnitsHealth);
			}

			return new HeroLogic(m_name, m_side, 0, units);
		}
	}
}
