using SharedTypes;
using WorldGridSharedTypes;

namespace WorldGridLogic
{
	/// <summary>
	/// A block of the island: four quarters, p00 top left, p01 top right, p10 bottom left and p11
	/// bottom right. On the fine grid of quarters, block (X, Y) holds p00 at (2X, 2Y), p01 at
	/// (2X + 1, 2Y), p10 at (2X, 2Y - 1) and p11 at (2X + 1, 2Y - 1).
	/// </summary>
	public class WorldBlock : IGridItem
	{
		public WorldBlock(TerrainType p00, TerrainType p01, TerrainType p10, TerrainType p11)
		{
			this.p00 = new WorldBlockPart(p00);
			this.p01 = new WorldBlockPart(p01);
			this.p10 = new WorldBlockPart(p10);
			this.p11 = new WorldBlockPart(p11);
			createInactive = true;
		}

		public GridItemType ItemType { get { return GridItemType.WORLD_BLOCK; } }
		public int Width { get { return 1; } }
		public int Height { get { return 1; } }

		public WorldBlockPart p00 { get; private set; }
		public WorldBlockPart p01 { get; private set; }
		public WorldBlockPart p10 { get; private set; }
		public WorldBlockPart p11 { get; private set; }

		/// <summary>
		/// Whether the objects of the quarters that are not active are built. A block of a
		/// collapsed world has lost those quarters, so it is built without them.
		/// </summary>
		public bool createInactive;

		public bool IsFull { get { return p00.HasTerrain && p01.HasTerrain && p10.HasTerrain && p11.HasTerrain; } }

		/// <summary>
		/// All four quarters belong to complete zones.
		/// </summary>
		public bool IsActive { get { return p00.IsActive && p01.IsActive && p10.IsActive && p11.IsActive; } }

		/// <summary>
		/// At least one quarter belongs to a complete zone, which ties the block to the finished
		/// part of the island.
		/// </summary>
		public bool IsAttached { get { return p00.IsActive || p01.IsActive || p10.IsActive || p11.IsActive; } }

		public WorldBlockPart[] Parts { get { return new[] { p00, p01, p10, p11 }; } }

		/// <summary>
		/// Turns the block clockwise: one quarter turn moves p00 to p01, p01 to p11, p11 to p10 and
		/// p10 to p00.
		/// </summary>
		public void Rotate(BlockRotationType rotation)
		{
			int turns = (int)rotation / 90;
			for (int i = 0; i < turns; i++)
			{
				WorldBlockPart topLeft = p00;
				p00 = p10;
				p10 = p11;
				p11 = p01;
				p01 = topLeft;
			}
		}

		public WorldBlock Clone()
		{
			var block = new WorldBlock(TerrainType.NONE, TerrainType.NONE, TerrainType.NONE, TerrainType.NONE);
			block.p00 = p00.Clone();
			block.p01 = p01.Clone();
			block.p10 = p10.Clone();
			block.p11 = p11.Clone();
			block.createInactive = createInactive;
			return block;
		}
	}
}
