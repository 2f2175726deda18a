namespace WorldGridSharedTypes
{
	/// <summary>
	/// Pieces of the outline drawn around the island. The glow pieces that fill a free cell lie
	/// between LH and ZLTRB: LH lights a cell that touches the island on one side, ZLTRB one that
	/// touches it on more sides. The order is compared, so new glow pieces go between those two.
	/// </summary>
	public enum OutlineBlockType
	{
		NONE,

		LH,
		ZLTRB,

		LINE,
		LINE_BIND_L,
		LINE_BIND_R,
		CORNER_IN,
		CORNER_OUT,
		NONE_LIGHT,
		NONE_DARK,
		NONE_LIGHT_CORNER,
		NONE_DARK_CORNER,
		NONE_FAR,
		BLOCKED_POS,

		BG_FAR1,
		BG_FAR1_CORNER,
		BG_FAR2,
		BG_FAR2_CORNER,
		BG_FAR3,
		BG_FAR3_CORNER,
		BG_FAR4,
		BG_FAR4_CORNER,
		BG_FAR5,
		BG_FAR5_CORNER,
		BG_FAR6,
		BG_FAR6_CORNER,
	}
}
