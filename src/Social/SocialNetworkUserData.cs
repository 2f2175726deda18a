/*
 * Holds a player's profile fields as filled in by the social plugins and generates random display
 * names; SocialDataCache holds the process-wide avatar textures used by SocialNetworkApi.
 */
using System;
using System.Collections.Generic;

using SharedTypes;

namespace Social
{
	public class SocialNetworkUserData
    {
        public string sn_uid;
        public string name;
        public string photo;
        public string gender;
        public string locale;	// like "en_US"
		
		private static readonly List<string> partOne = new List<string>
       {
           "Mighty", "Elder", "Master", "Ether", "Deadly", "White", "Black", "Golden", "Silver", "Dark", "Fast"
       };

       private static readonly List<string> partTwo = new List<string>
       {
           "King", "God", "Lord", "Knight", "Chief", "Ether", "Thief", "Eye", "Fang", "Tooth", "Griffin", "Fighter",
           "Watcher", "Sinner", "Saint", "Venom", "Shadow"
       };

       /// <summary>
       /// Joins a word from partOne, a word from partTwo and RandomStatic.Next(99) + 1, with
       /// spaces, e.g. "Golden Fang 42".
       /// </summary>
       public static string GenerateName()
       {
           return partOne[RandomStatic.Next(partOne.Count)] + " " + partTwo[RandomStatic.Next(partTwo.Count)] + " " + (RandomStatic.Next(99) + 1);
       }
	}

	internal static class SocialDataCache
    {
        /// <summary>
        /// Keyed by avatar URL; SocialNetworkApi reads and writes it.
        /// </summary>
        public static Dictionary <string, UnityEngine.Texture2D> _avatarsCached = new Dictionary<string,UnityEngine.Texture2D>();
    }
}
