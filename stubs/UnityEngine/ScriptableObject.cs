// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;

namespace UnityEngine
{
    /// <summary>A data object that lives outside the scene; it gets Awake and OnEnable when made.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T o = (T)Activator.CreateInstance(typeof(T), true);
            Created(o);
            return o;
        }

        internal static void Created(ScriptableObject o)
        {
            Messages.CallOn(o, "Awake");
            Messages.CallOn(o, "OnEnable");
        }
    }
}
