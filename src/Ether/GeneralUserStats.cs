namespace Ether
{
    /// <summary>
    /// Statistics of the player across the game.
    /// </summary>
    public static class GeneralUserStats
    {
        /// <summary>
        /// What a resource increase counts towards. No increase names one yet.
        /// </summary>
        public class Param
        {
        }
    }
}
