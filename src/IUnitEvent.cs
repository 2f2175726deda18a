/*
 * Read-only unit event made of a UnitEventType plus one integer parameter.
 */
using System;
using Veltelix.Battle;

public interface IUnitEvent
{
    UnitEventType Type { get; }

    int Param { get; }
}
