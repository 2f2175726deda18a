/*
 * Flags zone position kinds and is internal by default. Open | Closed gives 3, which has no name.
 */
namespace WorldGridLogic
{
    using System;

    [Flags]
    enum ZonePosType
    {
        None = 0,
        Open = 1,
        Closed = 2,
    }
}
