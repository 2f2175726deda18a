namespace WorldGridMono
{
	/// <summary>
	/// Shapes of the ground under the quarters of a block that stay after the world collapses:
	/// X1 one quarter, X2 two quarters on one side, SHORTS two on a diagonal, QUAD3 three, QUAD
	/// all four. X3 is the three-quarter shape of the older ground sets.
	/// </summary>
	public enum GroundPartModelType
	{
		X1,
		X2,
		SHORTS,
		X3,
		QUAD3,
		QUAD,
	}
}
