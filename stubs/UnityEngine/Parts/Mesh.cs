// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Geometry: vertices with their normals, uvs and colors, and triangles in one or more sub-meshes. It is kept as
    /// given; bounds and normals are computed from it.
    /// </summary>
    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        Vector3[] m_normals = new Vector3[0];
        Vector2[] m_uv = new Vector2[0];
        Vector2[] m_uv1 = new Vector2[0];
        Vector2[] m_uv2 = new Vector2[0];
        Color[] m_colors = new Color[0];
        List<int[]> m_subMeshes = new List<int[]> { new int[0] };
        Bounds m_bounds;

        public Mesh()
        {
            name = "";
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set { m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public int vertexCount
        {
            get { return m_vertices.Length; }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_normals.Clone(); }
            set { m_normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_uv.Clone(); }
            set { m_uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public Vector2[] uv1
        {
            get { return (Vector2[])m_uv1.Clone(); }
            set { m_uv1 = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])m_uv2.Clone(); }
            set { m_uv2 = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public Color[] colors
        {
            get { return (Color[])m_colors.Clone(); }
            set { m_colors = value == null ? new Color[0] : (Color[])value.Clone(); }
        }

        /// <summary>The same vertex colors as colors, in bytes.</summary>
        public Color32[] colors32
        {
            get
            {
                Color32[] c = new Color32[m_colors.Length];
                for (int i = 0; i < c.Length; i++)
                    c[i] = m_colors[i];
                return c;
            }
            set
            {
                Color[] c = new Color[value == null ? 0 : value.Length];
                for (int i = 0; i < c.Length; i++)
                    c[i] = value[i];
                m_colors = c;
            }
        }

        /// <summary>The triangles of every sub-mesh together; setting them makes one sub-mesh.</summary>
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] s in m_subMeshes)
                    all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                m_subMeshes = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() };
            }
        }

        public int subMeshCount
        {
            get { return m_subMeshes.Count; }
            set
            {
                while (m_subMeshes.Count > value && m_subMeshes.Count > 1)
                    m_subMeshes.RemoveAt(m_subMeshes.Count - 1);
                while (m_subMeshes.Count < value)
                    m_subMeshes.Add(new int[0]);
            }
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= m_subMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            m_subMeshes[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
        }

        /// <summary>The box around the vertices, in the mesh's own space.</summary>
        internal Bounds bounds
        {
            get { return m_bounds; }
        }

        public void Clear()
        {
            m_vertices = new Vector3[0];
            m_normals = new Vector3[0];
            m_uv = new Vector2[0];
            m_uv1 = new Vector2[0];
            m_uv2 = new Vector2[0];
            m_colors = new Color[0];
            m_subMeshes = new List<int[]> { new int[0] };
            m_bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                m_bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices)
                b.Encapsulate(v);
            m_bounds = b;
        }

        /// <summary>Each vertex's normal: the sum of the normals of the triangles around it, weighed by their area.</summary>
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[m_vertices.Length];
            foreach (int[] tris in m_subMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    if (a >= sums.Length || b >= sums.Length || c >= sums.Length)
                        continue;
                    Vector3 n = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                    sums[a] = sums[a] + n;
                    sums[b] = sums[b] + n;
                    sums[c] = sums[c] + n;
                }
            }
            for (int i = 0; i < sums.Length; i++)
                sums[i] = sums[i].normalized;
            m_normals = sums;
        }
    }

    /// <summary>Holds the mesh a MeshRenderer shows.</summary>
    public sealed class MeshFilter : Component
    {
        Mesh m_sharedMesh;
        bool m_ownsMesh;

        /// <summary>The mesh shared with other objects (an asset's).</summary>
        public Mesh sharedMesh
        {
            get { return m_sharedMesh; }
            set { m_sharedMesh = value; m_ownsMesh = false; }
        }

        /// <summary>This object's own mesh: on first use a copy of the shared one (or a new empty one) is made, as the engine does, so changes stay here.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_sharedMesh == null)
                {
                    m_sharedMesh = new Mesh();
                    m_ownsMesh = true;
                }
                else if (!m_ownsMesh)
                {
                    Mesh copy = Object.Instantiate(m_sharedMesh);
                    copy.name = m_sharedMesh.name + " Instance";
                    m_sharedMesh = copy;
                    m_ownsMesh = true;
                }
                return m_sharedMesh;
            }
            set { m_sharedMesh = value; m_ownsMesh = true; }
        }
    }
}
