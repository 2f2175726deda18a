namespace WorldGridSharedTypes
{
	/// <summary>
	/// Turns of a block, clockwise seen from above. Each value is its angle in degrees, so it can
	/// be cast to float for a rotation about the up axis.
	/// </summary>
	public enum BlockRotationType
	{
		NONE = 0,
		DEGREES_90 = 90,
		DEGREES_180 = 180,
		DEGREES_270 = 270,
	}
}
