// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;

namespace UnityEngine
{
    /// <summary>A non-public field the engine serializes (Instantiate copies it).</summary>
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>A serialized field the editor's inspector doesn't show.</summary>
    public sealed class HideInInspector : Attribute
    {
    }

    /// <summary>Components that AddComponent adds first when the script is added to an object without them.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        public readonly Type m_Type1;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }
    }

    /// <summary>A script the editor runs outside play mode too.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    /// <summary>Where the editor's component menu lists the script.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public readonly string componentMenu;

        public AddComponentMenu(string menuName)
        {
            componentMenu = menuName;
        }
    }

    /// <summary>A method the editor's context menu of the script offers.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;

        public ContextMenu(string itemName)
        {
            menuItem = itemName;
        }
    }

    /// <summary>The base of the attributes that tell the editor's inspector how to show a serialized field.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public abstract class PropertyAttribute : Attribute
    {
    }
}
