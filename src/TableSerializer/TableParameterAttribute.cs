namespace TableSerializer
{
    using System;

    /// <summary>
    /// Maps a field or property to a table column: the column's name, its order within its group,
    /// the group of columns it belongs to and the options.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class TableParameterAttribute : Attribute
    {
        public TableParameterAttribute(string name, int order, int group = 0, Option options = Option.None)
        {
            Name = name;
            Order = order;
            Group = group;
            Options = options;
        }

        public string Name { get; private set; }

        public int Order { get; private set; }

        public int Group { get; private set; }

        public Option Options { get; private set; }
    }
}
