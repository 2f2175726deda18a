/*
 * Grid item standing for a world block that is built on demand. Type is NORMAL for 1x1 and GENESIS
 * for any other size, so 2x1 gives GENESIS. Generate builds the block once from the zone, pattern
 * and block generator, then caches it.
 */
using WorldGridSharedTypes;

namespace WorldGridLogic
{
	public class JokerBlock : IGridItem
	{
		public GridItemType ItemType { get { return GridItemType.JOKER_BLOCK; } }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public bool IsGenerated { get { return (WorldBlock != null); } }
		public WorldBlock WorldBlock { get; private set; }
		public JokerType Type
		{
			get
			{
				if (Width == 1 && Height == 1)
				{
					return JokerType.NORMAL;
				}

				return JokerType.GENESIS;
			}
		}
		
		public JokerBlock(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public JokerBlock() : this(1, 1)
		{
		}
		
		public bool Generate(int x, int y)
		{
			// Once the block exists, later calls return true without rebuilding it.
			if (IsGenerated)
			{
				return true;
			}

			WorldBlock worldBlock = MetagameLocation.WorldGrid.ZoneManager.GetBlockAt(x, y);
			if (worldBlock == null)
			{
				return false;
			}

			if (!MetagameLocation.WorldGrid.PatternManager.FillInFromPattern(x, y, worldBlock))
			{
				return false;
			}

			// The completed block can replace worldBlock. Any failure leaves WorldBlock null, so a
			// later call retries.
			if (!MetagameLocation.WorldGrid.BlockGenerator.TryToCompleteBlock(worldBlock, out worldBlock))
			{
				return false;
			}

			WorldBlock = worldBlock;

			return true;
		}

		public bool Generate(GridItemPos pos)
		{
			return Generate(pos.X, pos.Y);
		}
	}
}
