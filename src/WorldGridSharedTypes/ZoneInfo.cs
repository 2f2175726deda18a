namespace WorldGridSharedTypes
{
	/// <summary>
	/// What the grid tells about one zone: its terrain, its size in blocks, how many free cells
	/// still border it and whether it is complete.
	/// </summary>
	public class ZoneInfo
	{
		public ZoneInfo(int zoneId, SharedTypes.TerrainType terrain, int size, int openPositions, bool isCompleted)
		{
			ZoneId = zoneId;
			Terrain = terrain;
			Size = size;
			OpenPositions = openPositions;
			IsCompleted = isCompleted;
		}

		public int ZoneId { get; private set; }
		public SharedTypes.TerrainType Terrain { get; private set; }
		public int Size { get; private set; }
		public int OpenPositions { get; private set; }
		public bool IsCompleted { get; private set; }
	}
}
