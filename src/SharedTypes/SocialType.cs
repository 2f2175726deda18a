/*
 * Names the social login prefixes and checks which of them are accepted, then maps each to its
 * localized display name.
 */
using Veltelix.Common;


namespace SharedTypes
{
	public sealed class SocialType
	{
		public const string SOC_PREFIX_FACEBOOK = "fb";
		public const string SOC_PREFIX_GAMECENTER = "gc";
		public const string SOC_PREFIX_GOOGLE_PLAY = "gpgs";
        public const string SOC_PREFIX_GUEST = "guest";
        public const string SOC_PREFIX_INGAME = "ingame";

		/// <summary>
		/// Only the gc, fb and gpgs prefixes pass; guest, ingame and any other string return false.
		/// </summary>
		public static bool IsValidPrefix(string prefix)
		{
			switch(prefix)
			{
			case SOC_PREFIX_GAMECENTER:
			case SOC_PREFIX_FACEBOOK:
			case SOC_PREFIX_GOOGLE_PLAY:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Always returns the gpgs prefix, whatever the platform.
		/// </summary>
		public static string SOC_PREFIX_CUR_GAME_PLATFORM
		{
			get
			{
				return SOC_PREFIX_GOOGLE_PLAY;
			}
		}

		/// <summary>
		/// Unknown prefixes, including guest and ingame, fall through and get an empty string.
		/// </summary>
		public static string GetLocalizedName(string prefix)
		{
			switch (prefix)
			{
				case SOC_PREFIX_GAMECENTER:
					return TextStorage.GetText("Login_GameCenter");

				case SOC_PREFIX_FACEBOOK:
					return TextStorage.GetText("Login_Facebook");

				case SOC_PREFIX_GOOGLE_PLAY:
					return TextStorage.GetText("Login_GooglePlay");

			}

			return string.Empty;
		}
	}
}
