using SharedTypes;
using WorldGridSharedTypes;

namespace WorldGridLogic
{
	/// <summary>
	/// A hint laid on a free cell by a pattern quest: the terrain each quarter of the block placed
	/// there should have, PATTERN_ANY where any terrain will do. It yields its cell to the world
	/// block or encounter placed on it.
	/// </summary>
	public class PatternBlock : IGridItem
	{
		public PatternBlock(int patternId, TerrainType p00, TerrainType p01, TerrainType p10, TerrainType p11)
		{
			PatternId = patternId;
			this.p00 = new WorldBlockPart(p00);
			this.p01 = new WorldBlockPart(p01);
			this.p10 = new WorldBlockPart(p10);
			this.p11 = new WorldBlockPart(p11);
		}

		public GridItemType ItemType { get { return GridItemType.PATTERN_BLOCK; } }
		public int Width { get { return 1; } }
		public int Height { get { return 1; } }

		public int PatternId { get; private set; }

		public WorldBlockPart p00 { get; private set; }
		public WorldBlockPart p01 { get; private set; }
		public WorldBlockPart p10 { get; private set; }
		public WorldBlockPart p11 { get; private set; }

		public bool IsFull { get { return p00.HasTerrain && p01.HasTerrain && p10.HasTerrain && p11.HasTerrain; } }
	}
}
