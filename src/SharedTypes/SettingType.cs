/*
 * Numbers three setting types and builds a matching bit mask with one bit per type.
 */
namespace SharedTypes
{
    using System;

    public enum SettingType
    {
        VITAL = 0,
        KINET = 1,
        CHAOT = 2,
        MAX_VAL = 3
    };

    [Flags]
    public enum SettingTypeMask
    {
        /// <summary>
        /// Each mask bit is 1 shifted left by the type number: VITAL is 1, KINET 2 and CHAOT 4.
        /// MAX_VAL (3) gets no bit.
        /// </summary>
        VITAL = (1 << (int)SettingType.VITAL),
        KINET = (1 << (int)SettingType.KINET),
        CHAOT = (1 << (int)SettingType.CHAOT),
    };
}
