// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Finds a script's message methods by name (private ones too) and calls them.</summary>
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

        /// <summary>Every method of that name, the most derived class first.</summary>
        static MethodInfo[] Methods(Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!s_cache.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo[]>();
                s_cache[type] = byName;
            }
            MethodInfo[] found;
            if (!byName.TryGetValue(name, out found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t.Assembly != typeof(Messages).Assembly; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(Flags))
                        if (m.Name == name && !m.IsGenericMethodDefinition && !m.IsAbstract)
                            list.Add(m);
                found = list.ToArray();
                byName[name] = found;
            }
            return found;
        }

        /// <summary>The method to call with the given value: one taking that value, else one taking nothing.</summary>
        internal static MethodInfo FindMethod(Type type, string name, object value)
        {
            MethodInfo none = null, one = null;
            foreach (MethodInfo m in Methods(type, name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0 && none == null)
                    none = m;
                else if (ps.Length == 1 && one == null && Fits(ps[0].ParameterType, value))
                    one = m;
            }
            if (value != null)
                return one ?? none;
            return none ?? one;
        }

        static bool Fits(Type parameterType, object value)
        {
            if (value == null)
                return true;
            return parameterType.IsInstanceOfType(value);
        }

        /// <summary>Calls a message taking nothing, if the script has it; a message that returns IEnumerator runs as a coroutine.</summary>
        internal static void CallOn(Object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, null);
            if (m != null && m.GetParameters().Length == 0)
                Invoke(target, m, null);
        }

        internal static void Call(MonoBehaviour target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, null);
            if (m != null && m.GetParameters().Length == 0)
                Invoke(target, m, null);
        }

        /// <summary>Calls a message with one argument (or none, if the script's method takes none).</summary>
        internal static void Call(MonoBehaviour target, string name, object value)
        {
            MethodInfo m = FindMethod(target.GetType(), name, value);
            if (m != null)
                Invoke(target, m, value);
        }

        /// <summary>Sends a message to every script of an active object; true if one had the method.</summary>
        internal static bool Send(GameObject go, string name, object value)
        {
            if (!go.activeInHierarchy)
                return false;
            bool received = false;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed)
                    continue;
                MethodInfo m = FindMethod(mb.GetType(), name, value);
                if (m == null)
                    continue;
                received = true;
                Invoke(mb, m, value);
            }
            return received;
        }

        static void Invoke(Object target, MethodInfo m, object value)
        {
            object[] args = null;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 1)
            {
                Type pt = ps[0].ParameterType;
                args = new object[] { value == null && pt.IsValueType ? Activator.CreateInstance(pt) : value };
            }
            object result;
            try
            {
                result = m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return;
            }
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour mb = target as MonoBehaviour;
            if (routine != null && mb != null && !mb.m_destroyed)
                mb.StartCoroutine(routine);
        }
    }
}
