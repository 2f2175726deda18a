/*
 * Packs unit conditions into bits so that one int can hold several of them at once.
 */
namespace Veltelix.BattleLogic
{
    using System;

    [Flags]
    public enum UnitCondition
    {
        /// <summary>
        /// Bits 0 to 2 and bit 5 have no member. Might is bit 3 (8) and Shock is bit 14 (16384).
        /// </summary>
        None            = 0,
        // Buff
        Might           = 1 << 3,
        Weakness        = 1 << 4,
        Regeneration    = 1 << 6,
        // Debuff
        Poison          = 1 << 7,

        Shield          = 1 << 8,
        Curse           = 1 << 9,
        Provocation     = 1 << 10,
        Stun            = 1 << 11,
        Reflection      = 1 << 12,

        Ignite          = 1 << 13,
        Shock           = 1 << 14,
    }
}
