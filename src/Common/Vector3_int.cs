/*
 * Integer 3D vector with the same arithmetic and equality rules as Vector2_int, plus a z axis. Its
 * components are auto-properties with private setters, so they can only be changed by building a
 * new vector. It has no ToString override, so printing it shows the type name rather than the
 * coordinates.
 */
using System;
using UnityEngine;
using Common;

namespace Common
{
// целые координаты нужны, например, для карты - там перемещения на 0.0000001 это баг
public struct Vector3_int
{
    public Vector3_int(int x) : this(x, 0, 0) { }
    public Vector3_int(int x, int y) : this(x, y, 0) { }
    /// <summary>
    /// Chaining to this() zeroes the struct first, which the compiler requires before the
    /// auto-property setters below may run.
    /// </summary>
    public Vector3_int(int x, int y, int z) : this()
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }


    public static readonly Vector3_int zero    = new Vector3_int(0, 0, 0);
    public static readonly Vector3_int up      = new Vector3_int(0, 1, 0);
    public static readonly Vector3_int right   = new Vector3_int(1, 0, 0);
    public static readonly Vector3_int forward = new Vector3_int(0, 0, 1);

    public int x { get; private set; }
    public int y { get; private set; }
    public int z { get; private set; }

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
        // (1, 2, 2) gives 9 and a magnitude of 3, computed in int before widening to float.
        get { return (x * x) + (y * y) + (z * z); }
    }

    #endregion

    #region object overrides

    public override int GetHashCode()
    {
        // z is left out, so vectors that differ only in z share a hash while Equals still tells
        // them apart.
        return x ^ y;
    }

    public override bool Equals(object obj)
    {
        if (!(obj is Vector3_int)) return false;

        return Equals((Vector3_int)obj);
    }

    public bool Equals(Vector3_int other)
    {
        return x == other.x && y == other.y && z == other.z;
    }

    #endregion

    #region operators

    public static Vector3_int operator -(Vector3_int v1)
    {
        return new Vector3_int(-v1.x, -v1.y, -v1.z);
    }

    public static Vector3_int operator +(Vector3_int v1, Vector3_int v2)
    {
        return new Vector3_int(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z);
    }

    public static Vector3_int operator -(Vector3_int v1, Vector3_int v2)
    {
        return v1 + (-v2);
    }

    public static Vector3_int operator *(Vector3_int v, float scalar)
    {
        // Each product is truncated toward zero, so (1, 2, 3) * 1.5f gives (1, 3, 4).
        return new Vector3_int((int)(scalar * v.x), (int)(scalar * v.y), (int)(scalar * v.z));
    }

    public static Vector3_int operator *(float scalar, Vector3_int v)
    {
        return v * scalar;
    }

    public static Vector3_int operator /(Vector3_int v, float scalar)
    {
        return v * (1 / scalar);
    }

    public static bool operator ==(Vector3_int lhs, Vector3_int rhs)
    {
        return lhs.Equals(rhs);
    }

    public static bool operator !=(Vector3_int lhs, Vector3_int rhs)
    {
        return !lhs.Equals(rhs);
    }

    #endregion
}

}
