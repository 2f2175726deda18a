namespace WorldGridSharedTypes
{
	/// <summary>
	/// A zone that one more block would complete, with the size it will have then.
	/// </summary>
	public class ZoneInfoShort
	{
		public ZoneInfoShort(int zoneId, SharedTypes.TerrainType terrain, int size)
		{
			ZoneId = zoneId;
			Terrain = terrain;
			Size = size;
		}

		public int ZoneId { get; private set; }
		public SharedTypes.TerrainType Terrain { get; private set; }
		public int Size { get; private set; }
	}
}
