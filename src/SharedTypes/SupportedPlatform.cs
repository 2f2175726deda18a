/*
 * Flags supported platforms. OTHER is 3, which sets both the IOS and GOOGLE bits, so a test for
 * either of them also matches OTHER.
 */
namespace SharedTypes
{
    using System;

    [Flags]
    public enum SupportedPlatform
    {
        IOS = 1,
        GOOGLE = 2,
        OTHER = 3
    }
}
