/*
 * Groups the loaded leaderboards by type when the storage is enabled and serves those groups, each
 * sorted by ascending parameter.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class LeaderboardsStorage : StorageBase<LeaderboardData>
{
	private Dictionary<string, List<LeaderboardData>> LeaderboardsByType;

	public List<LeaderboardData> GetLeaderboardsListByType(LeaderboardData.LeaderboardType type)
	{
		// The dictionary is null until OnEnable has run. A missing type yields a new empty list; a
		// present one returns the stored list itself, so a caller's changes alter it.
		if (LeaderboardsByType.ContainsKey(type.ToString()))
		{
			return LeaderboardsByType[type.ToString()];
		}
		return new List<LeaderboardData>();
	}

	public override StorageType StorageType
	{
		get
		{
			return StorageType.LeaderBoards;
		}
	}

	public override string BinarySavePath
	{
		get
		{
			return string.Empty;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		
		LeaderboardsByType = new Dictionary<string, List<LeaderboardData>>();
		foreach (LeaderboardData.LeaderboardType type in Enum.GetValues(typeof(LeaderboardData.LeaderboardType)))
		{
			LeaderboardData.LeaderboardType current_type = type;
			List<LeaderboardData> leaderboards_by_type = m_items.FindAll(leaderboard => leaderboard.Type == current_type);
			if (leaderboards_by_type.Count != 0)
			{
				leaderboards_by_type.Sort(LeaderboardData.CompareLeaderboardsByParam);
				LeaderboardsByType.Add(type.ToString(), leaderboards_by_type);
			}
		}
		
		// After this, the grouped lists are the only place these leaderboards are kept.
		m_items.Clear();
	}
}
