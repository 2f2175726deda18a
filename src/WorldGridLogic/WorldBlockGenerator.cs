using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SharedTypes;
using WorldGridSharedTypes;

namespace WorldGridLogic
{
	/// <summary>
	/// Makes the blocks the player is given. Each block is drawn for one free cell beside the
	/// island, so that it fits somewhere: the quarters that cell's neighbours ask for are kept,
	/// on a cell with a pattern hint the quarters the hint names too (a block there has to match
	/// it, as a joker does), the others get a terrain of the setting, and the block is turned at
	/// random. How much a cell that would complete zones and the terrains placed least so far
	/// are favoured, the block generation parameters (GameParamStorage.mgBlockGenParam) say.
	/// </summary>
	public class WorldBlockGenerator
	{
		public enum GenerationCause
		{
			NextBlock,
			Recycle,
		}

		private static readonly StringBuilder s_debugLog = new StringBuilder();

		/// <summary>
		/// What the generator did since the last one was made, a line per block.
		/// </summary>
		public static string DebugLog { get { return s_debugLog.ToString(); } }

		private readonly List<TerrainType> m_terrains;
		private readonly Dictionary<TerrainType, int> m_usedTerrains = new Dictionary<TerrainType, int>();
		private GridItemPos? m_lastTarget;

		public WorldBlockGenerator(HashSet<TerrainType> terrains)
		{
			m_terrains = terrains.ToList();
			foreach (TerrainType terrain in m_terrains)
			{
				m_usedTerrains[terrain] = 0;
			}
			s_debugLog.Length = 0;
		}

		/// <summary>
		/// A recycled block is drawn for another cell than the block it replaces, where there is
		/// another. With no cell that any block fits, the block is drawn at random.
		/// </summary>
		public IGridItem GenerateWorldBlock(
			Dictionary<GridItemPos, PosAround> positions,
			Dictionary<GridItemPos, List<ZoneInfoShort>> oneStepPos,
			GenerationCause cause,
			Func<int, int, WorldBlock> getBlockAt)
		{
			var candidates = new List<KeyValuePair<GridItemPos, WorldBlock>>();
			foreach (GridItemPos pos in positions.Keys)
			{
				WorldBlock wanted = getBlockAt(pos.X, pos.Y);
				if (wanted != null && wanted.Parts.All(p => p.ZoneId != WorldBlockPart.CONFLICT_ID) &&
					MetagameLocation.WorldGrid.PatternManager.FillInFromPattern(pos.X, pos.Y, wanted))
				{
					candidates.Add(new KeyValuePair<GridItemPos, WorldBlock>(pos, wanted));
				}
			}
			if (cause == GenerationCause.Recycle && m_lastTarget.HasValue && candidates.Count > 1)
			{
				candidates.RemoveAll(c => c.Key == m_lastTarget.Value);
			}

			WorldBlock block;
			if (candidates.Count == 0)
			{
				m_lastTarget = null;
				TryToCompleteBlock(new WorldBlock(TerrainType.NONE, TerrainType.NONE, TerrainType.NONE, TerrainType.NONE), out block);
			}
			else
			{
				var weighted = new List<KeyValuePair<GridItemPos, WorldBlock>>();
				foreach (var candidate in candidates)
				{
					weighted.Add(candidate);
					List<ZoneInfoShort> zones;
					if (oneStepPos != null && oneStepPos.TryGetValue(candidate.Key, out zones))
					{
						for (int i = 0; i < zones.Count * GameParamStorage.mgBlockGenParam.closingZoneWeight; i++)
						{
							weighted.Add(candidate);
						}
					}
				}
				var target = weighted[RandomStatic.Next(weighted.Count)];
				m_lastTarget = target.Key;
				if (!TryToCompleteBlock(target.Value, out block))
				{
					return null;
				}
			}

			var rotations = (BlockRotationType[])Enum.GetValues(typeof(BlockRotationType));
			block.Rotate(rotations[RandomStatic.Next(rotations.Length)]);

			s_debugLog.AppendFormat("{0}: for {1} [{2}, {3}, {4}, {5}]\n", cause,
				m_lastTarget.HasValue ? m_lastTarget.Value.ToString() : "no cell",
				block.p00.Terrain, block.p01.Terrain, block.p10.Terrain, block.p11.Terrain);
			return block;
		}

		public bool TryToCompleteBlock(WorldBlock block, out WorldBlock completed)
		{
			return TryToCompleteBlock(block, out completed, m_terrains);
		}

		/// <summary>
		/// Gives a new block with the block's terrains and one of the terrains given in each
		/// quarter that has none. Fails for a quarter no terrain may fill.
		/// </summary>
		public bool TryToCompleteBlock(WorldBlock block, out WorldBlock completed, List<TerrainType> terrains)
		{
			completed = null;
			if (block == null)
			{
				return false;
			}

			var result = new WorldBlock(block.p00.Terrain, block.p01.Terrain, block.p10.Terrain, block.p11.Terrain);
			foreach (var pair in block.Parts.Zip(result.Parts, (from, to) => new { from, to }))
			{
				if (pair.from.ZoneId == WorldBlockPart.CONFLICT_ID)
				{
					return false;
				}
				if (!pair.to.HasTerrain)
				{
					if (terrains == null || terrains.Count == 0)
					{
						return false;
					}
					pair.to.Terrain = DrawTerrain(terrains);
				}
			}
			completed = result;
			return true;
		}

		/// <summary>
		/// Counts the terrains of a block that was placed.
		/// </summary>
		public void AddBlockAsUsed(WorldBlock worldBlock)
		{
			foreach (WorldBlockPart part in worldBlock.Parts)
			{
				int count;
				m_usedTerrains.TryGetValue(part.Terrain, out count);
				m_usedTerrains[part.Terrain] = count + 1;
			}
		}

		/// <summary>
		/// Each terrain weighs one, plus the balance weight for each quarter it lags behind the
		/// most placed one.
		/// </summary>
		private TerrainType DrawTerrain(List<TerrainType> terrains)
		{
			int mostUsed = terrains.Max(t => UsedCount(t));
			var weighted = new List<TerrainType>();
			foreach (TerrainType terrain in terrains)
			{
				for (int i = 0; i <= (mostUsed - UsedCount(terrain)) * GameParamStorage.mgBlockGenParam.terrainBalanceWeight; i++)
				{
					weighted.Add(terrain);
				}
			}
			return weighted[RandomStatic.Next(weighted.Count)];
		}

		private int UsedCount(TerrainType terrain)
		{
			int count;
			return m_usedTerrains.TryGetValue(terrain, out count) ? count : 0;
		}
	}
}
