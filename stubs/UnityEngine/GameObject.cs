// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An object of the scene: a name, tag, layer, active state, and its components (the first is its Transform).</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_dontDestroyOnLoad;
        /// <summary>An asset outside the scene (Engine.MakePrefab): it and the objects under it are not active in the scene.</summary>
        internal bool m_prefab;
        string m_tag = "Untagged";
        readonly Transform m_transform;

        /// <summary>The clip and time the object was last posed at by SampleAnimation.</summary>
        internal AnimationClip m_sampledClip;
        internal float m_sampledTime;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            AttachComponent(m_transform);
            Engine.AddGameObject(this);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag
        {
            get { return m_tag; }
            set { m_tag = value ?? "Untagged"; }
        }

        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.gameObject.m_activeSelf || t.gameObject.m_prefab)
                        return false;
                return true;
            }
        }

        /// <summary>The old form of activeInHierarchy / SetActive.</summary>
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
                return;
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            Engine.OnHierarchyActiveChanged(m_transform, wasActive);
        }

        /// <summary>Sets the active state of this object and of every object under it.</summary>
        public void SetActiveRecursively(bool state)
        {
            foreach (Transform t in m_transform.SelfAndDescendants())
            {
                if (t.gameObject.m_activeSelf == state)
                    continue;
                bool wasActive = t.gameObject.activeInHierarchy;
                t.gameObject.m_activeSelf = state;
                Engine.OnHierarchyActiveChanged(t, wasActive);
            }
        }

        // --- components ---------------------------------------------------------------------

        internal void AttachComponent(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
        }

        /// <summary>Adds a component (first those its [RequireComponent] names, if missing); a script gets Awake and OnEnable if the object is active.</summary>
        public Component AddComponent(Type componentType)
        {
            if (m_destroyed || componentType == null)
                return null;
            if (typeof(Transform).IsAssignableFrom(componentType))
                return m_transform;
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type required in new Type[] { r.m_Type0, r.m_Type1 })
                    if (required != null && !required.IsAbstract && GetComponent(required) == null)
                        AddComponent(required);
            Component c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T GetComponent<T>()
        {
            object c = GetComponent(typeof(T));
            return c == null ? default(T) : (T)c;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in m_components)
                if (!c.m_destroyed && c is T)
                    found.Add((T)(object)c);
            return found.ToArray();
        }

        /// <summary>The first component of the type on this object or an active one under it.</summary>
        public T GetComponentInChildren<T>()
        {
            foreach (Transform t in m_transform.SelfAndDescendants())
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                object c = t.gameObject.GetComponent(typeof(T));
                if (c != null)
                    return (T)c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        /// <summary>Every component of the type on this object and those under it (the inactive ones too if asked).</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            foreach (Transform t in m_transform.SelfAndDescendants())
                if (includeInactive || t.gameObject.activeInHierarchy)
                    found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        // --- the engine's parts of the object -------------------------------------------------

        public Animation animation
        {
            get { return GetComponent<Animation>(); }
        }

        public Camera camera
        {
            get { return GetComponent<Camera>(); }
        }

        public Collider collider
        {
            get { return GetComponent<Collider>(); }
        }

        public ParticleSystem particleSystem
        {
            get { return GetComponent<ParticleSystem>(); }
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        /// <summary>Poses the object as the clip has it at the time; the stand-in keeps the clip and time as the pose.</summary>
        public void SampleAnimation(AnimationClip animation, float time)
        {
            m_sampledClip = animation;
            m_sampledTime = time;
        }

        /// <summary>An object with a mesh, a renderer and a collider of the shape. The game makes cubes only.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            Mesh mesh = new Mesh();
            mesh.name = type.ToString();
            mesh.vertices = new Vector3[]
            {
                new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, -0.5f), new Vector3(-0.5f, 0.5f, -0.5f),
                new Vector3(-0.5f, -0.5f, 0.5f), new Vector3(0.5f, -0.5f, 0.5f), new Vector3(0.5f, 0.5f, 0.5f), new Vector3(-0.5f, 0.5f, 0.5f)
            };
            mesh.triangles = new int[]
            {
                0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4,
                3, 6, 2, 3, 7, 6, 0, 4, 7, 0, 7, 3, 1, 2, 6, 1, 6, 5
            };
            mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }

        // --- messages and lookup --------------------------------------------------------------

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        /// <summary>
        /// Calls the named method (taking the value, or nothing) on every script of the object, if it is active; with
        /// RequireReceiver, an error is logged when none has it.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Messages.Send(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
        }

        /// <summary>Finds an active object by name, or by a path of names ("a/b/c"; "/a/b" starts at a root object).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            bool rooted = name[0] == '/';
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            foreach (GameObject go in Engine.GameObjects())
            {
                if (go.name != first || !go.activeInHierarchy)
                    continue;
                if (rooted && go.transform.parent != null)
                    continue;
                if (rest == null)
                    return go;
                Transform found = go.transform.FindPath(rest);
                if (found != null && found.gameObject.activeInHierarchy)
                    return found.gameObject;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in Engine.GameObjects())
                if (go.m_tag == tag && go.activeInHierarchy)
                    return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in Engine.GameObjects())
                if (go.m_tag == tag && go.activeInHierarchy)
                    found.Add(go);
            return found.ToArray();
        }

        internal override void MarkDestroyed()
        {
            base.MarkDestroyed();
            foreach (Component c in m_components)
                c.m_destroyed = true;
        }
    }
}
