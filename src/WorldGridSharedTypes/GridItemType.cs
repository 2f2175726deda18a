namespace WorldGridSharedTypes
{
	/// <summary>
	/// The kinds of grid items, in the order the grid builds their objects.
	/// </summary>
	public enum GridItemType
	{
		WORLD_BLOCK,
		PATTERN_BLOCK,
		JOKER_BLOCK,
		ENCOUNTER,
		BUILDING,
	}
}
