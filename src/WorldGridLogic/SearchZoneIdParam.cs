namespace WorldGridLogic
{
	/// <summary>
	/// Which zones GridZoneManager.GetZoneIds looks for; its match value is the smallest zone
	/// size, in blocks, to take.
	/// </summary>
	public enum SearchZoneIdParam
	{
		ZONE_INCOMPLETE,
		ZONE_COMPLETE,
	}
}
