using System;
using UnityEngine;

/// <summary>
/// Left and right sprite names of a leaderboard row's frame; UiParam holds one per medal place and
/// a default one.
/// </summary>
[Serializable]
public class LeaderboardNodeFrame
{
	[SerializeField] private string _leftPart = string.Empty;
	[SerializeField] private string _rightPart = string.Empty;

	public string leftPart
	{
		get { return _leftPart; }
	}

	public string rightPart
	{
		get { return _rightPart; }
	}
}
