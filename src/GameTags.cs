/*
 * Lets fields and properties be tagged with one or more enum values through GameTagAttribute and
 * then looked up by tag through reflection. The attribute stores its tags as plain ints, GameTags
 * caches per type the instance members that carry it, and the two Get methods read those members'
 * current values from an object and compare them with the requested tag. A collection member is
 * treated as a list of tagged elements, while any other member counts as one tagged value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public class GameTagAttribute : Attribute
{
    /// <summary>
    /// Holds the tags in declaration order, with the first constructor argument at index 0; the
    /// enum type that produced them is not kept.
    /// </summary>
    private int[] m_tags;

    /// <summary>
    /// Converters handed to SetupTags so one generic routine can store either enum as an int.
    /// </summary>
    private static readonly Func<Tag_UIForm, int> uiFormToInt = tag => (int)tag;
    private static readonly Func<Tag_UIWidget, int> uiWidgetToInt = tag => (int)tag;

    public GameTagAttribute(Tag_UIForm tag, params Tag_UIForm[] tags)
    {
        SetupTags(tag, uiFormToInt, tags);
    }

    public GameTagAttribute(Tag_UIWidget tag, params Tag_UIWidget[] tags)
    {
        SetupTags(tag, uiWidgetToInt, tags);
    }

    /// <summary>
    /// tags is null only when a caller passes null explicitly; an empty params list takes the first
    /// branch and still stores one tag. For (A, B, C) the array becomes [A, B, C] as ints.
    /// </summary>
    private void SetupTags<T>(T tag, Func<T, int> toInt, params T[] tags)
    {
        if (tags != null)
        {
            m_tags = new int[1 + tags.Length];
            m_tags[0] = toInt(tag);
            for (int i = 0; i < tags.Length; ++i)
                m_tags[i + 1] = toInt(tags[i]);
        }
        else
        {
            m_tags = new int[] { toInt(tag) };
        }
    }

    public int Count { get { return m_tags.Length; } }

    /// <summary>
    /// Unboxes the stored int as T, which succeeds only when T is int or an enum whose underlying
    /// type is int; any other T throws InvalidCastException.
    /// </summary>
    public T Get<T>() { return (T)(object)m_tags[0]; }

    /// <summary>
    /// Throws IndexOutOfRangeException when index is not below Count.
    /// </summary>
    public T Get<T>(int index) { return (T)(object)m_tags[index]; }
}

public static class GameTags
{
    /// <summary>
    /// Cache keyed by runtime type, so each type is scanned once and later calls reuse its array.
    /// </summary>
    static Dictionary<Type, MemberInfo[]> s_membersByType = new Dictionary<Type, MemberInfo[]>();

    /// <summary>
    /// Collects instance fields and properties, public or not, that carry GameTagAttribute
    /// directly; an empty array is cached for types with none so they are not scanned again.
    /// </summary>
    static MemberInfo[] GetFieldsAndProperties(Type type)
    {
        var members = (MemberInfo[])null;

        if (!s_membersByType.TryGetValue(type, out members))
        {
            var list = new List<MemberInfo>(10);

            var bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

            foreach (var member in type.GetMembers(bindingFlags))
            {
                if (member.MemberType != MemberTypes.Field && member.MemberType != MemberTypes.Property)
                    continue;

                if (0 < member.GetCustomAttributes(typeof(GameTagAttribute), inherit: false).Length)
                {
                    list.Add(member);
                }
            }

            members = list.ToArray();
            s_membersByType[type] = members;
        }

        return members;
    }

    /// <summary>
    /// Returns the first tagged value or collection element whose tag equals theTag, in member
    /// order and then attribute order, converted with as, so a match of the wrong type returns null
    /// instead of searching further. Tags are compared as numbers, so a member tagged with a
    /// Tag_UIWidget value also matches a Tag_UIForm query with the same underlying value.
    /// </summary>
    public static TField Get<TTag, TField>(object obj, TTag theTag)
        where TTag : struct, IComparable, IFormattable, IConvertible
        where TField : class
    {
        if (obj == null)
            return default(TField);

        var members = GetFieldsAndProperties(obj.GetType());

        foreach (var member in members)
        {
            var attributes = member.GetCustomAttributes(typeof(GameTagAttribute), inherit: false);
            foreach (GameTagAttribute attribute in attributes)
            {
                // The value is read inside the attribute loop, so a property getter runs once per
                // attribute on the member.
                var memberValue = (member.MemberType == MemberTypes.Field) ? ((FieldInfo)member).GetValue(obj) : ((PropertyInfo)member).GetValue(obj, null);

                // A collection member is matched element by element: element i gets tag i, and
                // elements beyond the tag count are ignored. A string is not a collection, so it is
                // matched as a single value.
                if (memberValue is System.Collections.ICollection)
                {
                    var index = 0;
                    foreach (var val in memberValue as System.Collections.IEnumerable)
                    {
                        if (index >= attribute.Count)
                            break;

                        var tag = attribute.Get<TTag>(index);
                        if (theTag.CompareTo(tag) == 0)
                            return val as TField;
                        ++index;
                    }
                }
                else
                {
                    var tag = attribute.Get<TTag>();
                    if (theTag.CompareTo(tag) == 0)
                        return memberValue as TField;
                }
            }
        }
        return default(TField);
    }

    /// <summary>
    /// Collects every tag that passes tagFilter, or every tag when the filter is null, into a new
    /// dictionary; a tag met twice keeps the value seen last, and a value of the wrong type is
    /// stored as null rather than skipped.
    /// </summary>
    public static Dictionary<TTag, TField> Get<TTag, TField>(object obj, Func<TTag, bool> tagFilter)
        where TTag : struct, IComparable, IFormattable, IConvertible
        where TField : class 
    {
        var theDict = new Dictionary<TTag, TField>();
        if (obj == null)
            return theDict;

        var members = GetFieldsAndProperties(obj.GetType());

        foreach (var member in members)
        {
            var attributes = member.GetCustomAttributes(typeof(GameTagAttribute), inherit: false);
            foreach (GameTagAttribute attribute in attributes)
            {
                var memberValue = (member.MemberType == MemberTypes.Field) ? ((FieldInfo)member).GetValue(obj) : ((PropertyInfo)member).GetValue(obj, null);

                if (memberValue is System.Collections.ICollection)
                {
                    var index = 0;
                    foreach (var val in memberValue as System.Collections.IEnumerable)
                    {
                        if (index >= attribute.Count)
                            break;

                        var tag = attribute.Get<TTag>(index);
                        if (tagFilter == null || tagFilter(tag))
                            theDict[tag] = val as TField;
                        ++index;
                    }
                }
                else
                {
                    var tag = attribute.Get<TTag>();
                    if (tagFilter == null || tagFilter(tag))
                        theDict[tag] = memberValue as TField;
                }
            }
        }

        return theDict;
    }
}
