/*
 * Turns each UnitRace into one bit: Chaot is 1, Kinet 2 and Vital 4. NoRace has no flag.
 */
namespace Veltelix.BattleLogic
{
    using System;

    [Flags]
    public enum RaceFlag
    {
        Chaot  = 1 << (int)UnitRace.Chaot,
        Kinet  = 1 << (int)UnitRace.Kinet,
        Vital  = 1 << (int)UnitRace.Vital
    }
}
