using System;
using Veltelix.Common;

/// <summary>
/// Checks of the text a player types in. The words a name may not hold are the text of the
/// "dirty_words" key in the player's language, separated by commas or line breaks.
/// </summary>
public static class StringUtils
{
	public static readonly string DIRTY_WORDS_KEY = "dirty_words";

	private static readonly char[] DIRTY_WORDS_SEPARATORS = { ',', '\n', '\r' };

	/// <summary>
	/// True when the text holds one of the words anywhere, whatever the letter case.
	/// </summary>
	public static bool isContainsDirtyWord(string text)
	{
		string words;
		if (string.IsNullOrEmpty(text) || !TextStorage.TryGetText(DIRTY_WORDS_KEY, out words) || string.IsNullOrEmpty(words))
			return false;

		foreach (string entry in words.Split(DIRTY_WORDS_SEPARATORS, StringSplitOptions.RemoveEmptyEntries))
		{
			string word = entry.Trim();
			if (word.Length > 0 && text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
				return true;
		}
		return false;
	}
}
