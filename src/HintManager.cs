using System.Collections.ObjectModel;

/// <summary>
/// Hints shown on the transition screen: the hints of the current mission, one after another,
/// starting again from the first after the last.
/// </summary>
public static class HintManager
{
	private static int _nextHint;

	/// <summary>
	/// The next non-empty hint of the current mission, or an empty string when it has none.
	/// </summary>
	public static string getNextHint()
	{
		GameMission mission = UserData.CurrentMission;
		if (mission == null)
			return string.Empty;

		ReadOnlyCollection<string> hints = mission.hints;
		for (int tried = 0; tried < hints.Count; tried++)
		{
			string hint = hints[_nextHint % hints.Count];
			_nextHint = (_nextHint + 1) % hints.Count;
			if (!string.IsNullOrEmpty(hint))
				return hint;
		}
		return string.Empty;
	}
}
