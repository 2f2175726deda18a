// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Place, turn and size of an object, local to its parent; world values are computed through the parents.</summary>
    public class Transform : Component, IEnumerable
    {
        Vector3 m_localPosition = new Vector3(0f, 0f, 0f);
        Quaternion m_localRotation = new Quaternion(0f, 0f, 0f, 1f);
        Vector3 m_localScale = new Vector3(1f, 1f, 1f);
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        internal Transform()
        {
        }

        // --- local ----------------------------------------------------------------------------

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_localRotation.eulerAngles; }
            set { m_localRotation = Quaternion.Euler(value); }
        }

        // --- world ----------------------------------------------------------------------------

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            // This multiplies the local scales down the parent chain part by part and ignores
            // rotations. Unity derives lossyScale from the full world matrix, so the two differ
            // when a rotated parent has non-uniform scale.
            get { return m_parent == null ? m_localScale : Mul(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 forward
        {
            get { return rotation * new Vector3(0f, 0f, 1f); }
        }

        public Vector3 right
        {
            get { return rotation * new Vector3(1f, 0f, 0f); }
        }

        public Vector3 up
        {
            get { return rotation * new Vector3(0f, 1f, 0f); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }

        // --- conversions ------------------------------------------------------------------------

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_localPosition + m_localRotation * Mul(m_localScale, position);
            return m_parent == null ? p : m_parent.TransformPoint(p);
        }

        public Vector3 TransformPoint(float x, float y, float z)
        {
            return TransformPoint(new Vector3(x, y, z));
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_parent == null ? position : m_parent.InverseTransformPoint(position);
            return Div(Inverse(m_localRotation) * (p - m_localPosition), m_localScale);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 TransformDirection(float x, float y, float z)
        {
            return TransformDirection(new Vector3(x, y, z));
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Inverse(rotation) * direction;
        }

        // --- moves ----------------------------------------------------------------------------

        public void Translate(Vector3 translation)
        {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position = position + (relativeTo == Space.World ? translation : TransformDirection(translation));
        }

        public void Translate(float x, float y, float z)
        {
            Translate(new Vector3(x, y, z), Space.Self);
        }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position = position + (relativeTo == null ? translation : relativeTo.TransformDirection(translation));
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            m_localRotation = m_localRotation * Quaternion.Euler(new Vector3(xAngle, yAngle, zAngle));
        }

        public void Rotate(Vector3 axis, float angle)
        {
            Rotate(axis, angle, Space.Self);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = AngleAxis(angle, axis);
            if (relativeTo == Space.Self)
                m_localRotation = m_localRotation * q;
            else
                rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir.x == 0f && dir.y == 0f && dir.z == 0f)
                return;
            rotation = Quaternion.LookRotation(dir, new Vector3(0f, 1f, 0f));
        }

        // --- hierarchy ------------------------------------------------------------------------

        public Transform parent
        {
            get { return m_parent; }
            // Unity's SetParent is public and has an overload that can drop the world pose. In
            // this stub SetParent is private, so this setter is the only way in, and it always
            // keeps the world position, rotation and scale.
            set { SetParent(value); }
        }

        /// <summary>Moves the object under another parent (or to the root), keeping its place, turn and size in the world.</summary>
        void SetParent(Transform parent)
        {
            if (ReferenceEquals(parent, m_parent))
                return;
            if (IsUnder(parent, this))
            {
                Debug.LogError("Can't make " + name + " a child of its own child " + parent.name, this);
                return;
            }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            if (m_parent != null)
                m_parent.m_children.Remove(this);
            m_parent = parent;
            if (parent != null)
                parent.m_children.Add(this);
            position = worldPos;
            rotation = worldRot;
            m_localScale = parent == null ? worldScale : Div(worldScale, parent.lossyScale);
            Engine.OnHierarchyActiveChanged(this, wasActive);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null)
                    t = t.m_parent;
                return t;
            }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws the List's ArgumentOutOfRangeException here; Unity
            // throws a UnityException for a child index out of bounds.
            return m_children[index];
        }

        /// <summary>Finds a child by name, or by a path of names ("a/b/c"), for GameObject.Find.</summary>
        internal Transform FindPath(string name)
        {
            if (name == null)
                return null;
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                if (part.Length == 0)
                    continue;
                Transform next = null;
                foreach (Transform child in t.m_children)
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                if (next == null)
                    return null;
                t = next;
            }
            return t;
        }

        static bool IsUnder(Transform t, Transform ancestor)
        {
            for (; t != null; t = t.m_parent)
                if (ReferenceEquals(t, ancestor))
                    return true;
            return false;
        }

        public void DetachChildren()
        {
            foreach (Transform child in m_children.ToArray())
                child.SetParent(null);
        }

        public IEnumerator GetEnumerator()
        {
            // The children are copied to an array first, so reparenting them during a foreach does
            // not change the loop here. Unity's enumerator reads childCount and GetChild live, so
            // the same loop can skip children there.
            return m_children.ToArray().GetEnumerator();
        }

        /// <summary>This transform, then every one under it, depth first.</summary>
        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in m_children.ToArray())
                foreach (Transform t in child.SelfAndDescendants())
                    yield return t;
        }

        // --- math helpers ---------------------------------------------------------------------

        static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n == 0f)
                return q;
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float len = Mathf.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            if (len == 0f)
                return new Quaternion(0f, 0f, 0f, 1f);
            float half = angle * Mathf.Deg2Rad * 0.5f;
            float s = Mathf.Sin(half) / len;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, Mathf.Cos(half));
        }

        static Vector3 Mul(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        static Vector3 Div(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }
    }
}
