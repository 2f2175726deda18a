// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.

namespace UnityEngine
{
    /// <summary>Geometry shared by the engine's parts (cameras, renderers, colliders).</summary>
    internal static class Geometry
    {
        /// <summary>The world-space box that holds a local box carried by a transform (its eight corners).</summary>
        internal static Bounds TransformBounds(Transform t, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            Bounds world = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                world.Encapsulate(t.TransformPoint(corner));
            }
            return world;
        }

        internal static Vector4 Multiply(Matrix4x4 m, Vector4 v)
        {
            return new Vector4(
                m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
                m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
                m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
                m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
        }

        /// <summary>The inverse of a 4x4 matrix (Gauss-Jordan with partial pivoting); a singular one gives the zero matrix.</summary>
        internal static Matrix4x4 Inverse(Matrix4x4 m)
        {
            double[,] a = new double[4, 8];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                    a[r, c] = m[r, c];
                a[r, 4 + r] = 1.0;
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                    if (System.Math.Abs(a[r, col]) > System.Math.Abs(a[pivot, col]))
                        pivot = r;
                if (System.Math.Abs(a[pivot, col]) < 1e-12)
                    return new Matrix4x4();
                if (pivot != col)
                    for (int c = 0; c < 8; c++)
                    {
                        double tmp = a[col, c];
                        a[col, c] = a[pivot, c];
                        a[pivot, c] = tmp;
                    }
                double div = a[col, col];
                for (int c = 0; c < 8; c++)
                    a[col, c] /= div;
                for (int r = 0; r < 4; r++)
                {
                    if (r == col || a[r, col] == 0.0)
                        continue;
                    double f = a[r, col];
                    for (int c = 0; c < 8; c++)
                        a[r, c] -= f * a[col, c];
                }
            }
            Matrix4x4 inv = new Matrix4x4();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    inv[r, c] = (float)a[r, 4 + c];
            return inv;
        }
    }
}
