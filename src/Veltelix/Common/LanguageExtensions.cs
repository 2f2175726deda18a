/*
 * Lets a Language value report its short key, such as "en" for English.
 */
using JetBrains.Annotations;


namespace Veltelix.Common
{
	public static class LanguageExtensions
	{
		[NotNull]
		public static string GetLanguageKey(this Language language)
		{
			return TextStorage.GetLanguageKey(language);
		}
	}
}
