using SharedTypes;

namespace WorldGridLogic
{
	/// <summary>
	/// One quarter of a block: its terrain, the zone it belongs to and whether that zone is
	/// complete (IsActive). A quarter of a cell with no block holds the terrain its placed
	/// neighbours ask for, with ZoneId INVALID_ID, or CONFLICT_ID when two neighbours ask for
	/// different terrains, so that no block can go there.
	/// </summary>
	public class WorldBlockPart
	{
		public const int INVALID_ID = -1;
		public const int CONFLICT_ID = -100;

		public WorldBlockPart(TerrainType terrain)
		{
			Terrain = terrain;
			ZoneId = INVALID_ID;
		}

		public TerrainType Terrain { get; set; }
		public int ZoneId { get; set; }
		public bool IsActive { get; set; }

		public bool HasTerrain { get { return Terrain != TerrainType.NONE; } }

		public WorldBlockPart Clone()
		{
			return new WorldBlockPart(Terrain) { ZoneId = ZoneId, IsActive = IsActive };
		}
	}
}
