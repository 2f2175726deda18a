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
        public static bool isCurrentPlatformSupported(SupportedPlatform platforms)
        {
            SupportedPlatform current;
            switch (Application.platform)
            {
                case RuntimePlatform.Android: current = SupportedPlatform.GOOGLE; break;
                case RuntimePlatform.IPhonePlayer: current = SupportedPlatform.IOS; break;
                default: current = SupportedPlatform.OTHER; break;
            }
            return (platforms & current) == current;
        }
    }
}
