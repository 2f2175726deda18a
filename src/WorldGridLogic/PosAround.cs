using System;

namespace WorldGridLogic
{
	/// <summary>
	/// Which of the eight cells around a free cell hold world blocks.
	/// </summary>
	[Flags]
	public enum PosAround
	{
		NONE = 0,
		LEFT = 1,
		RIGHT = 2,
		UP = 4,
		DOWN = 8,
		LEFT_UP = 16,
		RIGHT_UP = 32,
		LEFT_DOWN = 64,
		RIGHT_DOWN = 128,

		SIDES = LEFT | RIGHT | UP | DOWN,
	}
}
