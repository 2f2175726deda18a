using System.Collections.Generic;

using SharedTypes;
using WorldGridSharedTypes;

namespace WorldGridLogic
{
	/// <summary>
	/// The pattern hints laid on the grid, by cell. A hint stays known after a block has taken
	/// its cell, so the block can still be checked against it.
	/// </summary>
	public class GridPatternManager
	{
		private readonly HashSet<TerrainType> m_terrains;
		private readonly Dictionary<GridItemPos, PatternBlock> m_patterns = new Dictionary<GridItemPos, PatternBlock>();

		public GridPatternManager(HashSet<TerrainType> terrains)
		{
			m_terrains = terrains;
		}

		/// <summary>
		/// A hint that names a terrain of another setting is kept out.
		/// </summary>
		public void Add(int x, int y, PatternBlock patternBlock)
		{
			if (patternBlock == null)
			{
				return;
			}
			foreach (WorldBlockPart part in Parts(patternBlock))
			{
				if (part.Terrain != TerrainType.PATTERN_ANY && !m_terrains.Contains(part.Terrain))
				{
					UnityEngine.Debug.LogWarning(string.Format("Pattern block at ({0}, {1}) names terrain {2} of another setting", x, y, part.Terrain));
					return;
				}
			}
			m_patterns[new GridItemPos(x, y)] = patternBlock;
		}

		/// <summary>
		/// True when the block fits the hint at the cell: each quarter has the terrain the hint
		/// names, or the hint takes any terrain there. A cell with no hint fits every block.
		/// </summary>
		public bool CheckAgainstPattern(int x, int y, WorldBlock block)
		{
			PatternBlock pattern;
			if (!m_patterns.TryGetValue(new GridItemPos(x, y), out pattern))
			{
				return true;
			}
			WorldBlockPart[] hint = Parts(pattern);
			WorldBlockPart[] parts = block.Parts;
			for (int i = 0; i < hint.Length; i++)
			{
				if (hint[i].Terrain != TerrainType.PATTERN_ANY && hint[i].Terrain != parts[i].Terrain)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Gives each quarter of the block that has no terrain yet the terrain the hint at the
		/// cell names. False when a quarter that has a terrain already differs from the hint.
		/// </summary>
		public bool FillInFromPattern(int x, int y, WorldBlock block)
		{
			PatternBlock pattern;
			if (!m_patterns.TryGetValue(new GridItemPos(x, y), out pattern))
			{
				return true;
			}
			WorldBlockPart[] hint = Parts(pattern);
			WorldBlockPart[] parts = block.Parts;
			for (int i = 0; i < hint.Length; i++)
			{
				if (hint[i].Terrain == TerrainType.PATTERN_ANY)
				{
					continue;
				}
				if (!parts[i].HasTerrain)
				{
					parts[i].Terrain = hint[i].Terrain;
				}
				else if (parts[i].Terrain != hint[i].Terrain)
				{
					return false;
				}
			}
			return true;
		}

		private static WorldBlockPart[] Parts(PatternBlock pattern)
		{
			return new[] { pattern.p00, pattern.p01, pattern.p10, pattern.p11 };
		}
	}
}
