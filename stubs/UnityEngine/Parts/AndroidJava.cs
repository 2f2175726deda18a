// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
// On this machine there is no Java: AndroidJavaObject and AndroidJavaClass are plain stand-ins that keep the
// calls they are given and answer the default of the asked type.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A Java object of the device (there is none here): the calls made on it are kept, in order.</summary>
    public class AndroidJavaObject
    {
        readonly string m_className;
        readonly List<KeyValuePair<string, object[]>> m_calls = new List<KeyValuePair<string, object[]>>();

        public AndroidJavaObject(string className, params object[] args)
        {
            m_className = className;
            Keep("<init>", args);
        }

        void Keep(string method, object[] args)
        {
            m_calls.Add(new KeyValuePair<string, object[]>(method, args ?? new object[0]));
        }

        public void Call(string methodName, params object[] args)
        {
            Keep(methodName, args);
        }

        /// <summary>Keeps the call; no Java answers it, so the answer is the default of T.</summary>
        public T Call<T>(string methodName, params object[] args)
        {
            Keep(methodName, args);
            return default(T);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Keep(methodName, args);
        }

        /// <summary>Keeps the call; no Java answers it, so the answer is the default of T.</summary>
        public T CallStatic<T>(string methodName, params object[] args)
        {
            Keep(methodName, args);
            return default(T);
        }

        /// <summary>Keeps the read; no Java holds the field, so the answer is the default of T.</summary>
        public T GetStatic<T>(string fieldName)
        {
            Keep(fieldName, null);
            return default(T);
        }
    }

    /// <summary>A Java class of the device (there is none here), for its static members.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }
    }
}
