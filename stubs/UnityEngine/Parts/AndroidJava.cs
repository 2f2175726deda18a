// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
// On this machine there is no Java: AndroidJavaObject and AndroidJavaClass are plain stand-ins that keep the
// calls they are given and answer the default of the asked type; the game's activity
// (UnityPlayer.currentActivity) is the stand-in in AndroidActivity.cs, which answers what it holds.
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

        /// <summary>What a call on this object answers; no Java answers here, so null (the default of the asked type).</summary>
        internal virtual object Answer(string method, object[] args)
        {
            return null;
        }

        public void Call(string methodName, params object[] args)
        {
            Keep(methodName, args);
            Answer(methodName, args ?? new object[0]);
        }

        /// <summary>Keeps the call; its answer, else the default of T.</summary>
        public T Call<T>(string methodName, params object[] args)
        {
            Keep(methodName, args);
            object answer = Answer(methodName, args ?? new object[0]);
            return answer is T ? (T)answer : default(T);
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

        /// <summary>Keeps the read; the player's current activity is the game's activity, no Java holds other fields, so the answer is the default of T.</summary>
        public T GetStatic<T>(string fieldName)
        {
            Keep(fieldName, null);
            object value = m_className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" ? AndroidActivity.Current : null;
            return value is T ? (T)value : default(T);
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
