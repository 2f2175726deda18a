namespace WorldGridSharedTypes
{
	/// <summary>
	/// NORMAL is a one-cell joker; GENESIS is any larger one.
	/// </summary>
	public enum JokerType
	{
		NORMAL,
		GENESIS,
	}
}
