/*
 * A mutable integer 2D vector with per-component value equality and arithmetic shaped like
 * Vector2's. Scaling by a float multiplies each component and lets the int cast truncate toward
 * zero, so (3, 5) * 0.5f gives (1, 2) and (-3, 0) * 0.5f gives (-1, 0).
 */
using System;
using UnityEngine;
using Common;

namespace Common
{
public struct Vector2_int
{
    public int x;
    public int y;

    /// <summary>
    /// The single-argument form sets y to 0.
    /// </summary>
    public Vector2_int(int x) : this(x, 0) { }
    public Vector2_int(int x, int y)
    {
        this.x = x;
        this.y = y;
    }


    public static readonly Vector2_int zero  = new Vector2_int(0, 0);
    public static readonly Vector2_int up    = new Vector2_int(0, 1);
    public static readonly Vector2_int right = new Vector2_int(1, 0);

    #region internal methods

    //
    // Properties
    //
    public float magnitude
    {
        get { return Mathf.Sqrt(sqrMagnitude); }
    }

    public float sqrMagnitude
    {
        // The squares and their sum are computed in int and then widened to float; (3, 4) gives 25
        // and a magnitude of 5.
        get { return (x * x) + (y * y); }
    }

    #endregion

    #region object overrides

    public override int GetHashCode()
    {
        // Equal vectors always get the same hash; swapped pairs such as (1, 2) and (2, 1) also
        // share one, 3.
        return x ^ y;
    }

    public override bool Equals(object obj)
    {
        if (!(obj is Vector2_int)) return false;

        return Equals((Vector2_int)obj);
    }

    public bool Equals(Vector2_int other)
    {
        return x == other.x && y == other.y;
    }

    public override string ToString()
    {
        return String.Format("({0}, {1})", x, y);
    }

    #endregion

    #region operators

    public static Vector2_int operator -(Vector2_int v1)
    {
        return new Vector2_int(-v1.x, -v1.y);
    }

    public static Vector2_int operator +(Vector2_int v1, Vector2_int v2)
    {
        return new Vector2_int(v1.x + v2.x, v1.y + v2.y);
    }

    public static Vector2_int operator -(Vector2_int v1, Vector2_int v2)
    {
        return v1 + (-v2);
    }

    public static Vector2_int operator *(Vector2_int v, float scalar)
    {
        return new Vector2_int((int)(scalar * v.x), (int)(scalar * v.y));
    }

    public static Vector2_int operator *(float scalar, Vector2_int v)
    {
        return v * scalar;
    }

    public static Vector2_int operator /(Vector2_int v, float scalar)
    {
        // Division multiplies by the reciprocal and then truncates in the same way, so (7, 3) / 2
        // gives (3, 1).
        return v * (1 / scalar);
    }

    public static bool operator ==(Vector2_int lhs, Vector2_int rhs)
    {
        // Equality is exact per component and goes through the typed Equals, so no boxing happens.
        return lhs.Equals(rhs);
    }

    public static bool operator !=(Vector2_int lhs, Vector2_int rhs)
    {
        return !lhs.Equals(rhs);
    }

    #endregion
}

}
