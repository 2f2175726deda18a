/*
 * A grid cell or offset whose coordinates are set only by the constructor; adding a unit step
 * gives the neighbouring cell, and equality compares both coordinates.
 */
namespace WorldGridSharedTypes
{
	/// <summary>
	/// A cell of the world grid. X grows to the right and Y grows upwards, so Down is Y - 1.
	/// </summary>
	public struct GridItemPos
	{
		public static readonly GridItemPos Left = new GridItemPos(-1, 0);
		public static readonly GridItemPos Right = new GridItemPos(1, 0);
		public static readonly GridItemPos Up = new GridItemPos(0, 1);
		public static readonly GridItemPos Down = new GridItemPos(0, -1);

		public int X { get; private set; }
		public int Y { get; private set; }

		/// <summary>
		/// Chaining to this() zeroes the struct first, which lets the constructor assign the
		/// auto-properties.
		/// </summary>
		public GridItemPos(int x, int y) : this()
		{
			X = x;
			Y = y;
		}

		public static GridItemPos operator +(GridItemPos a, GridItemPos b)
		{
			return new GridItemPos(a.X + b.X, a.Y + b.Y);
		}

		public static bool operator ==(GridItemPos a, GridItemPos b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(GridItemPos a, GridItemPos b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is GridItemPos && this == (GridItemPos)obj;
		}

		public override int GetHashCode()
		{
			// Equal positions hash alike; (3, 5) gives 3 * 397 = 1191, then 1191 ^ 5 = 1186.
			return (X * 397) ^ Y;
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", X, Y);
		}
	}
}
