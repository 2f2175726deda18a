/*
 * Decides where glyphs appear and which race they get. The three serialized counts weight the race
 * choice, the crit chance is the percent chance of preferring a cell that holds a qualifying unit,
 * and m_custom makes CreateSpawnQueue clone the predefined queue instead of generating one. The
 * scanning TryGenerate overloads collect a side's glyph-free cells into two reused lists, pick
 * one, and place a glyph built by GetRandomGlyph. One static Random is shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ProtoBuf;
using UnityEngine;

namespace Veltelix.BattleLogic
{
	[ProtoContract]
	[Serializable]
	public class GlyphGenerator
	{
		/// <summary>
		/// The seed is the millisecond part of the current time, a value from 0 to 999.
		/// </summary>
		private static readonly System.Random s_random = new System.Random(DateTime.Now.Millisecond);

		[SerializeField]
		[ProtoMember(1)]
		private int m_chaotCount = 1;

		[SerializeField]
		[ProtoMember(2)]
		private int m_kinetCount = 1;

		[SerializeField]
		[ProtoMember(3)]
		private int m_vitalCount = 1;

		/// <summary>
		/// Compared with a roll of 1..100: 0 never prefers a cell with a unit, and 100 always does
		/// when such a unit exists.
		/// </summary>
		[SerializeField]
		[ProtoMember(4)]
		private int m_critChance;

		[SerializeField]
		[ProtoMember(5)]
		private List<GlyphSpawnInfo> m_predefinedQueue = new List<GlyphSpawnInfo>();

		[SerializeField]
		[ProtoMember(6)]
		private bool m_custom;

		/// <summary>
		/// Scratch lists cleared at the start of each scanning TryGenerate call and reused across
		/// calls.
		/// </summary>
		private List<ICell> m_cellsWithoutGlyph = new List<ICell>();  // Ячейки без глифов
		private List<IUnit> m_unitsWithoutGlyph = new List<IUnit>();  // Юниты без глифов

		/// <summary>
		/// Общее кол-во глифов (только в первой комплектации)
		/// </summary>
		private int TotalCount
		{
			get
			{
				return m_chaotCount + m_kinetCount + m_vitalCount;
			}
		}

		public int ChaotChance
		{
			get
			{
				// Share of the total weight as a truncated percent: counts 1, 1, 1 give 33 each,
				// so the three chances can sum to less than 100. The zero check also keeps an
				// all-zero setup from dividing by zero.
				if (m_chaotCount == 0)
					return 0;

				return (int)((float)m_chaotCount / TotalCount * 100);
			}
		}

		public int KinetChance
		{
			get
			{
				if (m_kinetCount == 0)
					return 0;

				return (int)((float)m_kinetCount / TotalCount * 100);
			}
		}

		public int VitalChance
		{
			get
			{
				if (m_vitalCount == 0)
					return 0;

				return (int)((float)m_vitalCount / TotalCount * 100);
			}
		}

		/// <returns>
		/// False, если не создалось никаких глифов.
		/// </returns>
		public bool TryGenerate(UnitSide side, ReadOnlyCollection<ICell> allCells, out ICell cellWithGlyph)
		{
			// Chooses both the cell and the race. Returns false when all weights are zero or the
			// side has no glyph-free cell; otherwise it places a glyph and reports its cell.
			cellWithGlyph = null;
			if (TotalCount <= 0)
				return false;

			m_cellsWithoutGlyph.Clear();
			m_unitsWithoutGlyph.Clear();
			// With m_critChance 30, rolls 1..30 (30% of cases) favour a cell that holds a
			// qualifying unit.
			bool createInCellWithUnit = m_critChance >= s_random.Next(1, 101);

			// Создание этих список
			foreach (ICell cell in allCells)
			{
				if (cell.Side != side)
					continue;
				if (cell.HasGlyph)
					continue;

				// Every glyph-free cell on the side is a candidate, occupied or not; only occupied
				// cells can also add a unit to the unit list.
				m_cellsWithoutGlyph.Add(cell);

				if (cell.IsEmpty)
					continue;

				// A unit qualifies when its race has a nonzero weight; the first test checks for a
				// race value of zero together with m_chaotCount.
				if ((m_chaotCount != 0 && (int)cell.Unit.UnitData.Race == 0) ||
						(m_kinetCount != 0 && cell.Unit.UnitData.Race == UnitRace.Kinet) ||
						(m_vitalCount != 0 && cell.Unit.UnitData.Race == UnitRace.Vital))
				{
					m_unitsWithoutGlyph.Add(cell.Unit);
				}
			}

			if (m_cellsWithoutGlyph.Count == 0)
				return false;

			ICell cell2 = null;
			{
				bool unitsWithoutGlyph_Exists = false;
				if (createInCellWithUnit)
				{
					unitsWithoutGlyph_Exists = m_unitsWithoutGlyph.Count != 0;
					// If the crit roll succeeds but no unit qualifies, this falls back to any
					// glyph-free cell.
					int index = !unitsWithoutGlyph_Exists ? s_random.Next(0, m_cellsWithoutGlyph.Count) : s_random.Next(0, m_unitsWithoutGlyph.Count);
					cell2 = unitsWithoutGlyph_Exists ? m_unitsWithoutGlyph[index].Cell : m_cellsWithoutGlyph[index];
				}
				else
				{
					int index = s_random.Next(0, m_cellsWithoutGlyph.Count);
					cell2 = m_cellsWithoutGlyph[index];
				}

				UnitRace race;
				// A glyph placed under a qualifying unit takes that unit's race; otherwise the
				// race is drawn by weight.
				if (createInCellWithUnit && unitsWithoutGlyph_Exists)
				{
					race = cell2.Unit.UnitData.Race;
				}
				else
				{
					// The roll 1..TotalCount falls into cumulative ranges: counts 2, 1, 3 give
					// Chaot for 1-2, Kinet for 3 and Vital for 4-6.
					int roll = s_random.Next(1, TotalCount + 1);
					if (roll <= m_chaotCount)
						race = UnitRace.Chaot;
					else if (roll <= m_chaotCount + m_kinetCount)
						race = UnitRace.Kinet;
					else if (roll <= m_chaotCount + m_kinetCount + m_vitalCount)
						race = UnitRace.Vital;
					else
						throw new ArgumentException();
				}

				GlyphBase glyph = GetRandomGlyph(race);
				cell2.SetGlyph(glyph);
				cellWithGlyph = cell2;
				return true;
			}
		}

		/// <returns>
		/// False, если не создалось никаких глифов.
		/// </returns>
		public bool TryGenerate(UnitSide side, UnitRace race, ReadOnlyCollection<ICell> allCells, out ICell cellWithGlyph, bool ignoreSettings = false)
		{
			// Same scan as the overload above, but the caller fixes the race. Only units of that
			// race qualify; unless ignoreSettings is set, the race must also have a nonzero
			// weight, and all-zero weights return false.
			cellWithGlyph = null;
			if (!ignoreSettings && TotalCount <= 0)
				return false;

			ICell cell = null;

			m_cellsWithoutGlyph.Clear();
			m_unitsWithoutGlyph.Clear();
			bool createInCellWithUnit = m_critChance >= s_random.Next(1, 101);

			foreach (ICell c in allCells)
			{
				if (c.Side != side)
					continue;
				if (c.HasGlyph)
					continue;

				m_cellsWithoutGlyph.Add(c);

				if (c.IsEmpty)
					continue;

				if (ignoreSettings)
				{
					if (race == c.Unit.UnitData.Race)
						m_unitsWithoutGlyph.Add(c.Unit);
				}
				else if ((m_chaotCount != 0 && (int)c.Unit.UnitData.Race == 0) ||
					  (m_kinetCount != 0 && c.Unit.UnitData.Race == UnitRace.Kinet) ||
					  (m_vitalCount != 0 && c.Unit.UnitData.Race == UnitRace.Vital))
				{
					if (race == c.Unit.UnitData.Race)
						m_unitsWithoutGlyph.Add(c.Unit);
				}
			}

			if (m_cellsWithoutGlyph.Count == 0)
				return false;

			{
				// The glyph always gets the requested race, which any qualifying unit shares
				// anyway, so the chosen unit's race is not read here.
				if (createInCellWithUnit)
				{
					bool unitsWithoutGlyph_Exists = m_unitsWithoutGlyph.Count != 0;
					int index = !unitsWithoutGlyph_Exists ? s_random.Next(0, m_cellsWithoutGlyph.Count) : s_random.Next(0, m_unitsWithoutGlyph.Count);
					cell = unitsWithoutGlyph_Exists ? m_unitsWithoutGlyph[index].Cell : m_cellsWithoutGlyph[index];
				}
				else
				{
					int index = s_random.Next(0, m_cellsWithoutGlyph.Count);
					cell = m_cellsWithoutGlyph[index];
				}

				GlyphBase glyph = GetRandomGlyph(race);
				cell.SetGlyph(glyph);
				cellWithGlyph = cell;
				return true;
			}
		}

		public UnitRace GetRandomRace()
		{
			// Uses the same weighted roll as TryGenerate. With all counts zero, Next(1, 1) returns
			// 1, no range matches, and NoRace comes back; CreateSpawnQueue skips such rounds.
			UnitRace unitRace = UnitRace.NoRace;
			int roll = s_random.Next(1, TotalCount + 1);

			if (roll <= m_chaotCount)
				unitRace = UnitRace.Chaot;
			else if (roll <= m_chaotCount + m_kinetCount)
				unitRace = UnitRace.Kinet;
			else if (roll <= m_chaotCount + m_kinetCount + m_vitalCount)
				unitRace = UnitRace.Vital;
			else
				unitRace = UnitRace.NoRace;
			return unitRace;
		}

		/// <returns>
		/// False, если не создалось глифов, потому что ячейка = null или уже существует в ней глиф.
		/// </returns>
		public bool TryGenerate(UnitSide side, UnitRace race, ICell position)
		{
			if (position == null || position.HasGlyph)
				return false;

			GlyphBase glyph = GetRandomGlyph(race);
			position.SetGlyph(glyph);

			return true;
		}

		public List<GlyphSpawnInfo> CreateSpawnQueue()
		{
			List<GlyphSpawnInfo> queue = new List<GlyphSpawnInfo>();

			// In custom mode each predefined entry is cloned before its random race and position
			// are resolved, so the serialized template keeps its random flags. The result is then
			// sorted by round.
			if (m_custom)
			{
				for (int i = 0; i < m_predefinedQueue.Count; i++)
				{
					var glyph = m_predefinedQueue[i].Clone();
					glyph.DefineRandoms();
					queue.Add(glyph);
				}

				queue.Sort((x, y) => { return x.RoundNumber.CompareTo(y.RoundNumber); });

				return queue;
			}

			// Generated mode walks rounds 1..5 and draws one race per round, which both sides'
			// glyphs in that round share.
			int aggressorGlyphCount = 0;
			int deffenderGlyphCount = 0;

			for (int roundNumber = 1; roundNumber <= 5; roundNumber++)
			{
				UnitRace race = GetRandomRace();

				if (race == UnitRace.NoRace)
					continue;

				// With three glyphs per side, each side gets a coin flip each round. A glyph is
				// forced on round 2 if the side has none, on round 4 if it has fewer than two, and
				// on round 5 if it has fewer than three. So each side ends with exactly three
				// whenever every round draws a race.
				if (BattleSettings.Glyph.GlyphsCount == 3)
				{
					// Первый раунд
					if (roundNumber == 1 && !BattleSettings.Glyph.CanSpawnInFirstRound)
						continue;

					// Агрессор
					if (aggressorGlyphCount < BattleSettings.Glyph.GlyphsCount)
					{
						if (s_random.Next(0, 2) == 0 || (roundNumber == 2 && aggressorGlyphCount == 0) || (roundNumber == 4 && aggressorGlyphCount < 2) || (roundNumber == 5 && aggressorGlyphCount < 3))
						{
							queue.Add(new GlyphSpawnInfo(race, UnitSide.Agressor, null, roundNumber, true));
							aggressorGlyphCount += 1;

							// Защитник в тот же раунд.
							if (BattleSettings.Glyph.SpawnTogether && deffenderGlyphCount < BattleSettings.Glyph.GlyphsCount)
							{
								queue.Add(new GlyphSpawnInfo(race, UnitSide.Defender, null, roundNumber, true));
								deffenderGlyphCount += 1;
							}
						}
					}

					// Защитник
					if (!BattleSettings.Glyph.SpawnTogether && deffenderGlyphCount < BattleSettings.Glyph.GlyphsCount)
					{
						if (s_random.Next(0, 2) == 0 || (roundNumber == 2 && deffenderGlyphCount == 0) || (roundNumber == 4 && deffenderGlyphCount < 2) || (roundNumber == 5 && deffenderGlyphCount < 3))
						{
							queue.Add(new GlyphSpawnInfo(race, UnitSide.Defender, null, roundNumber, true));
							deffenderGlyphCount += 1;
						}
					}
				}
				else
				{
					// Otherwise rounds 1 and 4 are coin flips capped at running totals of 1 and 2.
					// Rounds 2 and 5 top each side up to 1 and 2. So each side ends with two
					// glyphs whenever every round draws a race.
					if (roundNumber == 1 || roundNumber == 4)
					{
						int maxGlyphCount = roundNumber == 1 ? 1 : 2;

						// Первый раунд
						if (roundNumber == 1 && !BattleSettings.Glyph.CanSpawnInFirstRound)
							continue;

						// Агрессор
						if (s_random.Next(0, 2) == 0)
						{
							if (aggressorGlyphCount != maxGlyphCount)
							{
								queue.Add(new GlyphSpawnInfo(race, UnitSide.Agressor, null, roundNumber, true));
								aggressorGlyphCount += 1;
							}

							// Защитник в тот же раунд.
							if (BattleSettings.Glyph.SpawnTogether && deffenderGlyphCount != maxGlyphCount)
							{
								queue.Add(new GlyphSpawnInfo(race, UnitSide.Defender, null, roundNumber, true));
								deffenderGlyphCount += 1;
							}
						}

						// Защитник
						if (!BattleSettings.Glyph.SpawnTogether && s_random.Next(0, 2) == 0 && deffenderGlyphCount != maxGlyphCount)
						{
							queue.Add(new GlyphSpawnInfo(race, UnitSide.Defender, null, roundNumber, true));
							deffenderGlyphCount += 1;
						}
					}

					// На 2 и 5 раунды по одному глифу
					if (roundNumber == 2 || roundNumber == 5)
					{
						int maxGlyphCount = roundNumber == 2 ? 1 : 2;

						// Aggressor
						if (aggressorGlyphCount != maxGlyphCount)
						{
							queue.Add(new GlyphSpawnInfo(race, UnitSide.Agressor, null, roundNumber, true));
							aggressorGlyphCount += 1;
						}

						// Deffender
						if (deffenderGlyphCount != maxGlyphCount)
						{
							queue.Add(new GlyphSpawnInfo(race, UnitSide.Defender, null, roundNumber, true));
							deffenderGlyphCount += 1;
						}
					}
				}
			}

			return queue;
		}

		/// <summary>
		/// Every placement creates a ChargeGlyph of the requested race, which is the glyph type
		/// GlyphSystem.ActivateGlyphs handles.
		/// </summary>
		private GlyphBase GetRandomGlyph(UnitRace race)
		{
			return new ChargeGlyph(race);
		}
	}
}
