// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Object.Instantiate: copies an object with its children and components. A script's serialized fields
    /// (public or [SerializeField]) are copied, the engine's own parts copy all they hold, and references to
    /// objects inside the copied hierarchy are pointed at their copies.
    /// </summary>
    internal sealed class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal const int MaxDepth = 7;

        /// <summary>Each original engine object of the copy, and its copy.</summary>
        readonly Dictionary<object, object> m_map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            Cloner cloner = new Cloner();
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (go == null && comp != null)
                go = comp.gameObject;
            if (go != null)
            {
                List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
                GameObject copy = cloner.CopyObject(go, pairs);
                copy.name = go.name + "(Clone)";
                foreach (KeyValuePair<Component, Component> p in pairs)
                    cloner.CopyComponent(p.Key, p.Value);
                Place(go.transform, copy.transform, position, rotation);
                foreach (KeyValuePair<Component, Component> p in pairs)
                    if (!p.Value.m_destroyed)
                        Engine.OnComponentAdded(p.Value);
                return comp != null ? (Object)cloner.m_map[comp] : copy;
            }
            Object clone = cloner.CopyAsset(original);
            clone.name = original.name + "(Clone)";
            if (clone is ScriptableObject)
                ScriptableObject.Created((ScriptableObject)clone);
            return clone;
        }

        GameObject CopyObject(GameObject src, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject dst = new GameObject(src.name);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.hideFlags = src.hideFlags;
            dst.m_activeSelf = src.m_activeSelf;
            m_map[src] = dst;
            m_map[src.transform] = dst.transform;
            pairs.Add(new KeyValuePair<Component, Component>(src.transform, dst.transform));
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed)
                    continue;
                Component d = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.AttachComponent(d);
                m_map[c] = d;
                pairs.Add(new KeyValuePair<Component, Component>(c, d));
            }
            foreach (Transform child in src.transform.m_children)
            {
                if (child.gameObject.m_destroyed)
                    continue;
                GameObject childCopy = CopyObject(child.gameObject, pairs);
                childCopy.transform.m_parent = dst.transform;
                dst.transform.m_children.Add(childCopy.transform);
            }
            return dst;
        }

        /// <summary>The copy is a root object where the original is; or at the place and turn given.</summary>
        static void Place(Transform src, Transform dst, Vector3? position, Quaternion? rotation)
        {
            if (src.parent != null)
            {
                dst.localPosition = src.position;
                dst.localRotation = src.rotation;
                dst.localScale = src.lossyScale;
            }
            if (position.HasValue)
                dst.position = position.Value;
            if (rotation.HasValue)
                dst.rotation = rotation.Value;
        }

        void CopyComponent(Component src, Component dst)
        {
            Transform t = src as Transform;
            if (t != null)
            {
                Transform d = (Transform)dst;
                d.localPosition = t.localPosition;
                d.localRotation = t.localRotation;
                d.localScale = t.localScale;
                return;
            }
            Behaviour b = src as Behaviour;
            if (b != null)
                ((Behaviour)dst).m_enabled = b.m_enabled;
            dst.hideFlags = src.hideFlags;
            CopyFields(src, dst, src.GetType(), 0);
        }

        /// <summary>Copies the fields each class declares, up to the engine's base classes: all of the engine's parts, the serialized ones of scripts.</summary>
        void CopyFields(object src, object dst, Type type, int depth)
        {
            for (Type t = type; t != null && t != typeof(object) && !IsCoreType(t); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsLiteral)
                        continue;
                    if (engineType)
                        f.SetValue(dst, CopyHeld(f.GetValue(src)));
                    else if (IsSerialized(f))
                        f.SetValue(dst, CopySerialized(f.GetValue(src), depth));
                }
            }
        }

        internal static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(Transform);
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
                return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                return false;
            return IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            // Nested collections such as int[][] or a list of lists pass this check and are
            // copied, while Unity does not serialize them and leaves such fields out.
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(Object).Assembly && t.IsValueType)
                return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface
                && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericTypeDefinition && !typeof(IDictionary).IsAssignableFrom(t);
        }

        /// <summary>A script's serialized value: objects inside the copy are remapped, arrays, lists and serializable classes copied.</summary>
        object CopySerialized(object value, int depth)
        {
            // A null field stays null in this stub, whereas a copy made by Unity gets an empty
            // array or list, or a new default instance of a serializable class, in its place.
            if (value == null)
                return null;
            Object o = value as Object;
            if (!ReferenceEquals(o, null))
                return Remap(o);
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string)
                return value;
            if (depth >= MaxDepth)
                return null;
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopySerialized(array.GetValue(i), depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    list.Add(CopySerialized(item, depth + 1));
                return list;
            }
            if (type.Assembly == typeof(Object).Assembly && type.IsValueType)
                return value;
            // The copy takes the value's runtime class, so a subclass and its own fields survive,
            // whereas Unity serializes by the field's declared type and gives an instance of that
            // type.
            object made = New(type);
            CopyFields(value, made, type, depth + 1);
            return made;
        }

        /// <summary>
        /// A value an engine part holds: objects are remapped, arrays and lists copied, and the engine's own data
        /// (its classes that are not objects) copied once each, so that what refers back to the original refers
        /// to the copy. Values of other kinds are kept.
        /// </summary>
        object CopyHeld(object value)
        {
            if (value == null)
                return null;
            Object o = value as Object;
            if (!ReferenceEquals(o, null))
                return Remap(o);
            Type type = value.GetType();
            if (type.IsValueType || value is string || value is Delegate)
                return value;
            object done;
            if (m_map.TryGetValue(value, out done))
                return done;
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                m_map[value] = copy;
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(CopyHeld(copy.GetValue(i)), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                m_map[value] = list;
                foreach (object item in (IList)value)
                    list.Add(CopyHeld(item));
                return list;
            }
            if (type.Assembly != typeof(Object).Assembly)
                return value;
            object made = RuntimeHelpers.GetUninitializedObject(type);
            m_map[value] = made;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (!f.IsLiteral)
                        f.SetValue(made, CopyHeld(f.GetValue(value)));
            return made;
        }

        Object Remap(Object o)
        {
            object mapped;
            return m_map.TryGetValue(o, out mapped) ? (Object)mapped : o;
        }

        internal static object New(Type type)
        {
            if (type.IsValueType || type.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) == null)
                return RuntimeHelpers.GetUninitializedObject(type);
            return Activator.CreateInstance(type, true);
        }

        /// <summary>A copy of an object outside the scene: a ScriptableObject's serialized fields, all an engine asset (material, mesh, ...) holds.</summary>
        Object CopyAsset(Object original)
        {
            Type type = original.GetType();
            Object copy;
            if (type.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null)
                copy = (Object)Activator.CreateInstance(type, true);
            else
            {
                copy = (Object)RuntimeHelpers.GetUninitializedObject(type);
                copy.m_instanceId = Object.s_nextInstanceId++;
                Engine.Register(copy);
            }
            m_map[original] = copy;
            if (original is ScriptableObject)
                CopyFields(original, copy, type, 0);
            else
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(Fields))
                        if (!f.IsLiteral)
                            f.SetValue(copy, CopyHeld(f.GetValue(original)));
            return copy;
        }
    }
}
