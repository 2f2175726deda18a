// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;

namespace UnityEngine
{
    /// <summary>A part of a GameObject; its lookups go to its object.</summary>
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject == null ? null : m_gameObject.transform; }
        }

        /// <summary>The name of its object.</summary>
        public override string name
        {
            get { return m_gameObject == null ? base.name : m_gameObject.name; }
            set
            {
                if (m_gameObject == null)
                    base.name = value;
                else
                    m_gameObject.name = value;
            }
        }

        /// <summary>The old form of its object's activeInHierarchy.</summary>
        public bool active
        {
            get { return m_gameObject.active; }
        }

        public bool CompareTag(string tag)
        {
            // A tag that is not defined just compares unequal in this stub, whereas Unity reports
            // that the tag is not defined.
            return m_gameObject.tag == tag;
        }

        public Component GetComponent(Type type)
        {
            return m_gameObject.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return m_gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        /// <summary>Sends the message to its object (see GameObject.SendMessage).</summary>
        public void SendMessage(string methodName)
        {
            m_gameObject.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            m_gameObject.SendMessage(methodName, value);
        }

        // --- the engine's parts of its object ---------------------------------------------------

        public Animation animation
        {
            get { return m_gameObject.GetComponent<Animation>(); }
        }

        public AudioSource audio
        {
            get { return m_gameObject.GetComponent<AudioSource>(); }
        }

        public Camera camera
        {
            get { return m_gameObject.GetComponent<Camera>(); }
        }

        public Collider collider
        {
            get { return m_gameObject.GetComponent<Collider>(); }
        }

        public ParticleSystem particleSystem
        {
            get { return m_gameObject.GetComponent<ParticleSystem>(); }
        }

        public Renderer renderer
        {
            get { return m_gameObject.GetComponent<Renderer>(); }
        }
    }
}
