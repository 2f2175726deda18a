using UnityEngine;

namespace SharedTypes
{
    /// <summary>
    /// Tells whether data marked for some platforms is meant for the one the game runs on.
    /// </summary>
    public static class PlatformChecker
    {
        /// <summary>
        /// Android is GOOGLE and iPhone is IOS; any other platform counts as OTHER, which needs
        /// both bits, so only data marked for every platform is shown there.
        /// </summary>
        public static SupportedPlatform currentPlatform
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.Android: return SupportedPlatform.GOOGLE;
                    case RuntimePlatform.IPhonePlayer: return SupportedPlatform.IOS;
                    default: return SupportedPlatform.OTHER;
                }
            }
        }

        public static bool isCurrentPlatformSupported(SupportedPlatform platforms)
        {
            SupportedPlatform current = currentPlatform;
            return (platforms & current) == current;
        }
    }
}
