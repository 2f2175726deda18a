using System.Collections.Generic;

/// <summary>
/// Lookups in dictionaries that may lack the key, such as a text kept per language.
/// </summary>
public static class DictionaryExtensions
{
	/// <summary>
	/// The value of the key, or the type's default when the dictionary is null or lacks the key.
	/// </summary>
	public static TValue GetSafe<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
	{
		TValue value;
		if (dictionary == null || key == null || !dictionary.TryGetValue(key, out value))
			return default(TValue);
		return value;
	}
}
