namespace WorldGridSharedTypes
{
	/// <summary>
	/// A zone that one more block would complete, with the size it will have then.
	/// </summary>
	public class ZoneInfoShort
	{
		public ZoneInfoShort(SharedTypes.TerrainType terrain, int size)
		{
			Terrain = terrain;
			Size = size;
		}

		public SharedTypes.TerrainType Terrain { get; private set; }
		public int Size { get; private set; }
	}
}
