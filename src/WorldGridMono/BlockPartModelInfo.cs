namespace WorldGridMono
{
	/// <summary>
	/// What a part object of a block shows: its model, the zone of its quarters, whether that
	/// zone is complete, and whether it takes the zone's shared material.
	/// </summary>
	public class BlockPartModelInfo
	{
		public BlockPartModelInfo(BlockPartModelType modelType, WorldGridSharedTypes.BlockRotationType rotation, int zoneId, bool isActive)
		{
			ModelType = modelType;
			Rotation = rotation;
			ZoneId = zoneId;
			IsActive = isActive;
			UpdateMaterial = true;
		}

		public BlockPartModelType ModelType { get; private set; }
		public WorldGridSharedTypes.BlockRotationType Rotation { get; private set; }
		public int ZoneId { get; private set; }
		public bool IsActive { get; private set; }
		public bool UpdateMaterial { get; set; }
	}
}
