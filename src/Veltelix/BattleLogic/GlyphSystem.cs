/*
 * Drives glyph spawning and activation during a battle. The spawn queue comes from the caller or,
 * when that is null, from the generator. Update places each unspawned entry for the current round
 * and marks it spawned. ActivateGlyphs fires and removes the glyphs under a side's living units.
 * Rounds past MaxSpawnRound spawn nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Veltelix.BattleLogic
{
	public class GlyphSystem
	{
		public Action SpawQueueChangedEvent;

		private const int MaxSpawnRound = 5;

		private IBattlefield m_battlefield;
		private GlyphGenerator m_glyphGenerator;

		private ReadOnlyCollection<GlyphSpawnInfo> m_spawnQueue;

		public GlyphSystem(IBattlefield battlefield, GlyphGenerator glyphGenerator, ReadOnlyCollection<GlyphSpawnInfo> spawnQueue)
		{
			m_battlefield = battlefield;
			m_glyphGenerator = glyphGenerator;

			m_spawnQueue = spawnQueue == null ? glyphGenerator.CreateSpawnQueue().AsReadOnly() : spawnQueue;
		}

		public void Update(int roundNumber)
		{
			if (roundNumber > MaxSpawnRound)
				return;

			foreach (GlyphSpawnInfo info in m_spawnQueue)
			{
				if (info.RoundNumber == roundNumber && !info.Spawned)
				{
					// Entries with a fixed position use that exact cell; the others let the
					// generator choose and store the chosen position in the entry.
					if (info.Pos != null)
					{
						CreateGlyph(info.Side, info.Race, info.Pos.Value);
					}
					else
					{
						// Passing !Generated as ignoreSettings lets entries that CreateSpawnQueue
						// did not make be placed even when the generator's weights are zero.
						info.Pos = CreateGlyph(info.Side, info.Race, !info.Generated);
					}
					// The entry is marked spawned even if placement failed, so it is not tried
					// again.
					info.Spawned = true;
				}
			}

			if (SpawQueueChangedEvent != null)
				SpawQueueChangedEvent();
		}

		/// <summary>
		/// Вызывается до хода юнитов
		/// </summary>
		public void ActivateGlyphs(UnitSide side)
		{
			foreach (IUnit unit in m_battlefield.GetAliveUnits(side))
			{
				// Only ChargeGlyph is handled and any other glyph type throws. The glyph is
				// removed after firing whether or not Activate applied it.
				if (unit.Cell.HasGlyph)
				{
					Type glyphType = unit.Cell.Glyph.GetType();
					if (glyphType == typeof(ChargeGlyph))
					{
						unit.Cell.Glyph.Activate(unit);
					}
					else
					{
						throw new NotImplementedException(string.Format("Case for {0} not implemented", glyphType));
					}

					unit.Cell.RemoveGlyph();
				}
			}
		}

		private UnitPos CreateGlyph(UnitSide side, UnitRace race, bool ignoreGeneratorSettings)
		{
			ICell cell = null;
			if (m_glyphGenerator.TryGenerate(side, race, m_battlefield.GetAllCells(), out cell, ignoreGeneratorSettings))
				return cell.Position;

			// On failure Left is returned and stored in the entry's Pos, just like a real Left
			// placement.
			Debug.Log("Create glyph failed");
			return UnitPos.Left;
		}

		private void CreateGlyph(UnitSide side, UnitRace race, UnitPos position)
		{
			if (!m_glyphGenerator.TryGenerate(side, race, m_battlefield.GetCell(side, position)))
				Debug.Log("Create glyph failed");
		}
	}
}
