using System.Collections.Generic;

using SharedTypes;
using WorldGridSharedTypes;

namespace WorldGridLogic
{
	/// <summary>
	/// A group of incomplete zones of one terrain that auto building may grow together: the free
	/// cells around them, their quarters on the fine grid, and their size in blocks.
	/// </summary>
	public class WorldAutoCompleteItem
	{
		public HashSet<GridItemPos> openPos;
		public HashSet<GridItemPos> atomPos;
		public TerrainType terrain;
		public int size;
	}
}
