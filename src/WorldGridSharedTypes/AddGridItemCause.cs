namespace WorldGridSharedTypes
{
	/// <summary>
	/// Who put an item on the grid: the player, or the game itself (saved items, auto building,
	/// rewards).
	/// </summary>
	public enum AddGridItemCause
	{
		Player,
		Auto,
	}
}
