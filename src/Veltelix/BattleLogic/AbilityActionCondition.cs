/*
 * Decides whether an ability action may apply by testing a list of conditions against a caster, a
 * target cell and all board cells. Each condition has two levels: m_type1 chooses whose state is
 * examined (nobody, the caster, the target, or any ally or enemy cell), and m_type2 chooses the
 * test run on a unit or an empty cell, with m_parameters[0] as the compared race, condition, type
 * or percentage. The list combines its conditions with logical AND.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using ProtoBuf;
namespace Veltelix.BattleLogic
{

	[Serializable]
	[ProtoContract]
	public class AbilityActionConditionList
	{
		[ProtoMember(1)]
		[SerializeField]
		private List<AbilityActionCondition> m_conditions = new List<AbilityActionCondition>();

		#region Public methods

		public AbilityActionConditionList Clone	()
		{
			var result = new AbilityActionConditionList();

			for (int i = 0; i < m_conditions.Count; ++i)
				result.m_conditions.Add(m_conditions[i].Clone());

			return result;
		}

		/// <summary>
		/// All conditions must pass; an empty list returns true, and evaluation stops at the first
		/// failure.
		/// </summary>
		public bool IsTrue(IUnit caster, ICell target, IEnumerable<ICell> allCells)
		{
			for (int i = 0; i < m_conditions.Count; ++i)
			{
				if (!m_conditions[i].IsTrue(caster, target, allCells))
					return false;
			}

			return true;
		}
		#endregion
	}

	[Serializable]
	[ProtoContract]
	public class AbilityActionCondition
	{
		[SerializeField]
		[ProtoMember(1)]
		private ActionConditionType1 m_type1;

		[ProtoMember(2)]
		[SerializeField]
		private ActionConditionType2 m_type2;

		[ProtoMember(3)]
		[SerializeField]
		private int[] m_parameters;

		#region Public methods

		public AbilityActionCondition Clone()
		{
			var result = new AbilityActionCondition();

			result.m_type1 = m_type1;
			result.m_type2 = m_type2;

			if (m_parameters != null)
			{
				result.m_parameters = new int[m_parameters.Length];
				for (int i = 0; i < m_parameters.Length; ++i)
					result.m_parameters[i] = m_parameters[i];
			}

			return result;
		}

		public bool IsTrue(IUnit caster, ICell target, IEnumerable<ICell> allCells)
		{
			switch (m_type1)
			{
			case ActionConditionType1.Always:
				return true;

				case ActionConditionType1.IfCaster:
				return IsTrue(caster);
				case ActionConditionType1.IfTarget:
				// An occupied target is tested through its unit, an empty one through the
				// cell-only tests.
				return (!target.IsEmpty) ? IsTrue(target.Unit) : IsTrue(target);

				// True as soon as one cell on the caster's side passes, empty cells via the cell
				// tests and occupied ones via their unit; no matching cell gives false.
				case ActionConditionType1.IfAlly:
				foreach(var cell in allCells)
				{
					if (cell.Side != caster.Side)
						continue;

					if (cell.IsEmpty)
					{
						if (IsTrue(cell))
							return true;
					}
					else
					{
						if (IsTrue(cell.Unit))
							return true;
					}
				}
				return false;

				// Same scan as IfAlly but over cells whose side differs from the caster's.
				case ActionConditionType1.IfEnemy:
				foreach (var cell in allCells)
				{
					if (cell.Side == caster.Side)
						continue;

					if (cell.IsEmpty)
					{
						if (IsTrue(cell))
							return true;
					}
					else
					{
						if (IsTrue(cell.Unit))
							return true;
					}
				}
				return false;
			}

			Debug.LogError(string.Format("Case for {0} not implemented", m_type1));
			return false;
		}

		/// <summary>
		/// Accepts only empty cells and throws otherwise; only the two glyph tests apply, and any
		/// other m_type2 returns false without logging.
		/// </summary>
		bool IsTrue(ICell cell)
		{
			if (!cell.IsEmpty)
				throw new ArgumentException();

			switch (m_type2)
			{
			case ActionConditionType2.OnGlyph:
				// OnGlyph requires a glyph whose race number equals the parameter; HasOnGlyph is
				// its exact negation, true with no glyph or a different race.
				return cell.HasGlyph && ((int)cell.Glyph.Race == m_parameters[0]);

				case ActionConditionType2.HasOnGlyph:
				return !cell.HasGlyph || ((int)cell.Glyph.Race != m_parameters[0]);
			}

			 return false;
		}

		bool IsTrue(IUnit unit)
		{
			// A dead unit fails every test, including the negated ones such as HasNotCharge.
			if (unit.IsDead)
				return false;

			switch (m_type2)
			{
				case ActionConditionType2.HasCharge:
				return unit.Charge != UnitChargeState.NotAvailable;

				case ActionConditionType2.HasNotCharge:
				return unit.Charge == UnitChargeState.NotAvailable;

				case ActionConditionType2.OnGlyph:
				return unit.Cell.HasGlyph && ((int)unit.Cell.Glyph.Race == m_parameters[0]);

				case ActionConditionType2.HasOnGlyph:
				return !unit.Cell.HasGlyph || ((int)unit.Cell.Glyph.Race != m_parameters[0]);

				case ActionConditionType2.RaceIs:
				return (int)unit.UnitData.Race == m_parameters[0];

				case ActionConditionType2.RaceIsNot:
				return (int)unit.UnitData.Race != m_parameters[0];
			}

			// Reached only when the first switch had no matching case; a type missing from both
			// logs an error and yields false.
			switch (m_type2)
			{
				case ActionConditionType2.HasMaxHealth:
				return unit.Health == unit.MaxHealth;

				case ActionConditionType2.HealthGreater:
				// Health is turned into a truncated whole percent, e.g. Health 45 of MaxHealth 60
				// gives 75, so HealthGreater with 75 is false because the comparison is strict.
				return ((int)((unit.Health / (float)unit.MaxHealth) * 100)) > m_parameters[0];

				case ActionConditionType2.HealthLess:
				return ((int)((unit.Health / (float)unit.MaxHealth) * 100)) < m_parameters[0];

				case ActionConditionType2.HasCondition:
				return unit.HasCondition((UnitCondition)m_parameters[0]);

				case ActionConditionType2.HasNotCondition:
				return !unit.HasCondition((UnitCondition)m_parameters[0]);

				case ActionConditionType2.TypeIs:
				return (int)unit.UnitData.Type == m_parameters[0];

				case ActionConditionType2.TypeIsNot:
				return (int)unit.UnitData.Type != m_parameters[0];
			}

			Debug.LogError(string.Format("Case for {0} not implemented", m_type2));
			return false;
		}
	}
	#endregion
}
