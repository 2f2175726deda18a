/*
 * Immutable integer grid coordinate with value equality and an ordering by X first, then Y.
 */
using System;
using System.Collections.Generic;


public struct Point : IComparer<Point>, IComparable<Point>
{
    public Point(int x, int y)
        : this()
    {
        X = x;
        Y = y;
    }

    public int X
    {
        get;
        private set;
    }

    public int Y
    {
        get;
        private set;
    }

    public override int GetHashCode()
    {
        // XOR of the coordinates: (3, 5) hashes to 6, and equal points always share a hash.
        return X ^ Y;
    }

    public override bool Equals(object obj)
    {
        return (obj is Point && Equals((Point)obj));
    }

    public bool Equals(Point other)
    {
        return X == other.X && Y == other.Y;
    }

    public override string ToString()
    {
        return string.Format("({0}, {1})", X, Y);
    }

    public static bool operator==(Point lhs, Point rhs)
    {
        return lhs.Equals(rhs);
    }

    public static bool operator!=(Point lhs, Point rhs)
    {
        return !lhs.Equals(rhs);
    }

    /// <summary>
    /// Orders by X, then by Y when X ties: (1, 9) sorts before (2, 0), and (2, 0) sorts before (2,
    /// 3).
    /// </summary>
    public int Compare(Point lhs, Point rhs)
    {
        if (lhs.X == rhs.X && lhs.Y == rhs.Y)
        {
            return 0;
        }
        if (lhs.X > rhs.X)
        {
            return 1;
        }
        if (lhs.X >= rhs.X && lhs.Y > rhs.Y)
        {
            return 1;
        }
        if (lhs.X < rhs.X)
        {
            return -1;
        }
        if (lhs.X <= rhs.X && lhs.Y < rhs.Y)
        {
            return -1;
        }

        throw new ArgumentException(string.Format("lhs: ({0}, {1}), rhs: ({2}, {3})", lhs.X, lhs.Y, rhs.X, rhs.Y));
    }

    public int CompareTo(Point other)
    {
        return Compare(this, other);
    }
}
