// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of everything the engine owns: a name, an id, and "null" once destroyed.</summary>
    public class Object
    {
        internal static int s_nextInstanceId = 1;

        internal int m_instanceId;
        internal bool m_destroyed;
        string m_name;

        public Object()
        {
            m_instanceId = s_nextInstanceId++;
            Engine.Register(this);
        }

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return m_instanceId;
        }

        public override int GetHashCode()
        {
            return m_instanceId;
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return this == (Object)other;
        }

        public override string ToString()
        {
            return (name ?? "") + " (" + GetType().FullName + ")";
        }

        static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.m_destroyed;
        }

        /// <summary>A destroyed object equals null.</summary>
        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x), yAlive = IsAlive(y);
            if (!xAlive && !yAlive)
                return true;
            if (!xAlive || !yAlive)
                return false;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        // --- copies -------------------------------------------------------------------------

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, position, rotation);
        }

        // --- destruction --------------------------------------------------------------------

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        /// <summary>Destroys the object at the end of the frame in which t seconds of game time have passed.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj))
                return;
            Engine.ScheduleDestroy(obj, t);
        }

        /// <summary>The old name of Destroy.</summary>
        public static void DestroyObject(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsAlive(obj))
                return;
            Engine.DestroyNow(obj);
        }

        /// <summary>Called by the engine when the object is destroyed; kinds that own more undo it here.</summary>
        internal virtual void MarkDestroyed()
        {
            m_destroyed = true;
        }

        /// <summary>
        /// Keeps the object, with all under it, when Application.LoadLevel loads another scene, while it is a root object:
        /// a load destroys each root object not kept with everything under it, as the engine does, so an object kept
        /// under another goes with that one (keeping it doesn't keep the object it hangs under).
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
                go = ((Component)target).gameObject;
            if (go != null)
                go.m_dontDestroyOnLoad = true;
        }

        // --- lookup -------------------------------------------------------------------------

        /// <summary>The first live object of the type on an active object of the scene (or a ScriptableObject of the type).</summary>
        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Engine.SceneObjects(type, false))
                return o;
            return null;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return new List<Object>(Engine.SceneObjects(type, false)).ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in Engine.SceneObjects(typeof(T), false))
                found.Add((T)o);
            return found.ToArray();
        }
    }
}
