namespace WorldGridLogic
{
	/// <summary>
	/// Where a block joins the queue of blocks to place.
	/// </summary>
	public enum QueueAddType
	{
		FIRST,
		// Right after the active item, which stays active.
		NEXT,
		LAST,
	}
}
