namespace WorldGridMono
{
	/// <summary>
	/// What a part object of a block shows: the zone of its quarters, whether that zone is
	/// complete, and whether it takes the zone's shared material.
	/// </summary>
	public class BlockPartModelInfo
	{
		public BlockPartModelInfo(int zoneId, bool isActive)
		{
			ZoneId = zoneId;
			IsActive = isActive;
			UpdateMaterial = true;
		}

		public int ZoneId { get; private set; }
		public bool IsActive { get; private set; }
		public bool UpdateMaterial { get; set; }
	}
}
