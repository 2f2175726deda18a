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
        string m_tag = "Untagged";
        Transform m_transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_transform = new Transform();
            AttachComponent(m_transform);
            Engine.AddGameObject(this);
            foreach (Type t in components)
                AddComponent(t);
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
                for (Transform t = m_transform; t != null; t = t.parent)
                    if (!t.gameObject.m_activeSelf)
                        return false;
                return true;
            }
        }

        /// <summary>The old form of activeSelf/SetActive.</summary>
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public bool isStatic { get; set; }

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

        public bool CompareTag(string tag)
        {
            return m_tag == tag;
        }

        // --- components ---------------------------------------------------------------------

        internal void AttachComponent(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
        }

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

        /// <summary>The old form that names the component's class.</summary>
        public Component AddComponent(string className)
        {
            return AddComponent(Engine.FindType(className));
        }

        public Component GetComponent(Type type)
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

        public Component GetComponent(string type)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && c.GetType().Name == type)
                    return c;
            return null;
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> found = new List<Component>();
            CollectComponents(type, found);
            return found.ToArray();
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in m_components)
                if (!c.m_destroyed && c is T)
                    found.Add((T)(object)c);
            return found.ToArray();
        }

        internal void CollectComponents(Type type, List<Component> into)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c))
                    into.Add(c);
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (Transform t in m_transform.SelfAndDescendants())
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                    continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null)
                    return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            object c = GetComponentInChildren(typeof(T));
            return c == null ? default(T) : (T)c;
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            object c = GetComponentInChildren(typeof(T), includeInactive);
            return c == null ? default(T) : (T)c;
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null)
                    return c;
            }
            return null;
        }

        public T GetComponentInParent<T>()
        {
            object c = GetComponentInParent(typeof(T));
            return c == null ? default(T) : (T)c;
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return GetComponentsInChildren(type, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            foreach (Transform t in m_transform.SelfAndDescendants())
                if (includeInactive || t.gameObject.activeInHierarchy)
                    t.gameObject.CollectComponents(type, found);
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            foreach (Component c in GetComponentsInChildren(typeof(T), includeInactive))
                found.Add((T)(object)c);
            return found.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            result.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInParent(Type type)
        {
            return GetComponentsInParent(type, false);
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            for (Transform t = m_transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    t.gameObject.CollectComponents(type, found);
            return found.ToArray();
        }

        public T[] GetComponentsInParent<T>()
        {
            return GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            foreach (Component c in GetComponentsInParent(typeof(T), includeInactive))
                found.Add((T)(object)c);
            return found.ToArray();
        }

        // --- messages -----------------------------------------------------------------------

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

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Messages.Send(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
        }

        public void SendMessageUpwards(string methodName)
        {
            SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessageUpwards(string methodName, object value)
        {
            SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options)
        {
            SendMessageUpwards(methodName, null, options);
        }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            for (Transform t = m_transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy)
                    received |= Messages.Send(t.gameObject, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (Transform t in m_transform.SelfAndDescendants())
                if (t.gameObject.activeInHierarchy)
                    received |= Messages.Send(t.gameObject, methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!", this);
        }

        // --- lookup -------------------------------------------------------------------------

        /// <summary>Finds an active object by name, or by a path of names ("a/b/c", "/root/child").</summary>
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
                Transform found = go.transform.Find(rest);
                if (found != null && found.gameObject.activeInHierarchy)
                    return found.gameObject;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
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

        internal override void DestroyObject()
        {
            base.DestroyObject();
            foreach (Component c in m_components)
                c.m_destroyed = true;
        }
    }
}
