namespace WorldGridLogic
{
	/// <summary>
	/// Where a block joins the queue of blocks to place.
	/// </summary>
	public enum QueueAddType
	{
		FIRST,
		LAST,
	}
}
