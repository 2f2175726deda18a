/*
 * Flags table serializer options: None is 0 and OnlyImport is bit 1.
 */
namespace TableSerializer
{
    using System;

    [Flags]
    public enum Option
    {
        None = 0,
        OnlyImport = 1
    }
}
