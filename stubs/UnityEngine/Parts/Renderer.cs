// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.

namespace UnityEngine
{
    /// <summary>
    /// What shows an object: its materials and switches. Nothing is drawn; materials are kept, and asking for
    /// .material gives this renderer its own copy first, as the engine does.
    /// </summary>
    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        bool[] m_ownsMaterial = new bool[0];

        public bool enabled { get; set; } = true;

        public bool castShadows { get; set; } = true;

        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set { SetSlot(0, value, false); }
        }

        /// <summary>This renderer's own first material (copied from the shared one on first use).</summary>
        public Material material
        {
            get { return m_materials.Length > 0 ? Own(0) : null; }
            set { SetSlot(0, value, true); }
        }

        /// <summary>This renderer's own materials (each copied from the shared one on first use).</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_materials.Length; i++)
                    Own(i);
                return (Material[])m_materials.Clone();
            }
            set
            {
                m_materials = value == null ? new Material[0] : (Material[])value.Clone();
                m_ownsMaterial = new bool[m_materials.Length];
                for (int i = 0; i < m_ownsMaterial.Length; i++)
                    m_ownsMaterial[i] = true;
            }
        }

        Material Own(int slot)
        {
            Material m = m_materials[slot];
            if (m != null && !m_ownsMaterial[slot])
            {
                Material copy = new Material(m);
                copy.name = m.name + " (Instance)";
                m_materials[slot] = copy;
                m_ownsMaterial[slot] = true;
            }
            return m_materials[slot];
        }

        void SetSlot(int slot, Material value, bool owned)
        {
            if (m_materials.Length <= slot)
            {
                System.Array.Resize(ref m_materials, slot + 1);
                System.Array.Resize(ref m_ownsMaterial, slot + 1);
            }
            m_materials[slot] = value;
            m_ownsMaterial[slot] = owned;
        }

        /// <summary>The mesh's bounds (in the object's space) the renderer shows, if any.</summary>
        internal virtual Bounds? LocalBounds()
        {
            return null;
        }

        /// <summary>The box around what is shown, in world space: the mesh's bounds carried by the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds? local = LocalBounds();
                if (!local.HasValue)
                    return new Bounds(transform.position, Vector3.zero);
                return Geometry.TransformBounds(transform, local.Value);
            }
        }
    }

    /// <summary>Shows the mesh of the object's MeshFilter.</summary>
    public class MeshRenderer : Renderer
    {
        internal override Bounds? LocalBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null || filter.sharedMesh == null)
                return null;
            return filter.sharedMesh.bounds;
        }
    }

    /// <summary>Shows a mesh bent by a skeleton of bones.</summary>
    public class SkinnedMeshRenderer : Renderer
    {
        Transform[] m_bones = new Transform[0];

        public Transform[] bones
        {
            get { return (Transform[])m_bones.Clone(); }
            set { m_bones = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        }

        public Mesh sharedMesh { get; set; }

        internal override Bounds? LocalBounds()
        {
            if (sharedMesh == null)
                return null;
            return sharedMesh.bounds;
        }
    }

    /// <summary>Shows a sprite.</summary>
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }
}
