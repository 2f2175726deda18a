// Stand-in for the state-machine plug-in's action attributes (HutongGames.PlayMaker.ActionCategory,
// Tooltip, RequiredField): they describe an action for the machine's editor and keep their text.
using System;

namespace HutongGames.PlayMaker
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(string category)
        {
            Category = category;
        }

        public string Category { get; private set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    /// <summary>Marks an action field that must be set.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RequiredFieldAttribute : Attribute
    {
    }
}
