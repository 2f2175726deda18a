// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Immediate drawing. Nothing is drawn: each draw is kept (mesh, place, the material whose pass was set, the
    /// GL matrix in force) in the list of this frame's draws.
    /// </summary>
    public static class Graphics
    {
        internal struct Draw
        {
            public Mesh mesh;
            public Vector3 position;
            public Quaternion rotation;
            public Material material;
            public Matrix4x4 matrix;
        }

        internal static Material s_activeMaterial;
        internal static readonly List<Draw> s_draws = new List<Draw>();

        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation)
        {
            s_draws.Add(new Draw { mesh = mesh, position = position, rotation = rotation, material = s_activeMaterial, matrix = GL.s_matrix });
        }
    }

    /// <summary>The editor's outlines of scripts' data. Nothing is drawn: each wire cube is kept, with the colour in force, in the list of this frame's gizmos.</summary>
    public static class Gizmos
    {
        internal struct WireCube
        {
            public Vector3 center;
            public Vector3 size;
            public Color color;
        }

        internal static readonly List<WireCube> s_wireCubes = new List<WireCube>();

        public static Color color { get; set; } = Color.white;

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
            s_wireCubes.Add(new WireCube { center = center, size = size, color = color });
        }
    }

    /// <summary>The low-level drawing state: a matrix and a stack to save it on.</summary>
    public static class GL
    {
        static readonly Stack<Matrix4x4> s_stack = new Stack<Matrix4x4>();
        internal static Matrix4x4 s_matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);

        public static void PushMatrix()
        {
            s_stack.Push(s_matrix);
        }

        public static void PopMatrix()
        {
            if (s_stack.Count > 0)
                s_matrix = s_stack.Pop();
        }

        /// <summary>Maps pixel coordinates (left..right, bottom..top) to the screen's -1..1 square.</summary>
        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = 2f / (right - left);
            m.m03 = -(right + left) / (right - left);
            m.m11 = 2f / (top - bottom);
            m.m13 = -(top + bottom) / (top - bottom);
            m.m22 = -1f;
            m.m33 = 1f;
            s_matrix = m;
        }
    }
}
