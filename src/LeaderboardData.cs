/*
 * Describes one stored leaderboard: its type, numeric id, a sort parameter and per-platform ids.
 * The display name comes from a text table indexed by id, and the static helpers reach the shared
 * LeaderboardsStorage.
 */
using System;
using Common;
using UnityEngine;

[Serializable]
public class LeaderboardData : IStorageData
{
	public enum LeaderboardType
	{
		Undefined,
		ArmyRating
	};
	
	[SerializeField] private LeaderboardType m_type;
	/// <summary>
	/// Both stay -1 when the serialized data does not set them.
	/// </summary>
	[SerializeField] private int m_id = -1;
	[SerializeField] private int m_parameter = -1;
	[SerializeField] private string m_gc_id = String.Empty;
	[SerializeField] private string m_gpgs_id = String.Empty;
	[SerializeField] private string m_fb_id = String.Empty;
	[SerializeField] private string m_fb_id_live = String.Empty;

	public int Id
	{
		get
		{
			return m_id;
		}
	}
	
	public LeaderboardType Type
	{
		get
		{
			return m_type;
		}
	}

	public int Parameter
	{
		get { return m_parameter; }
	}
	
	public string GCId
	{
		get { return m_gc_id; }
	}
	
	public string GPGSId
	{
		get { return m_gpgs_id; }
	}
	
	public string Name
	{
		get
		{
			return Veltelix.Common.TextStorage.Leaderboards[m_id].Name;
		}
	}

	public string FBId
	{
		get { return Social.FBOpenGraph.LiveApp ? m_fb_id_live : m_fb_id; }
	}

	/// <summary>
	/// Sorts ascending by parameter: with a at 3 and b at 5 it returns -1, so a comes first.
	/// Comparing instead of subtracting avoids int overflow for far-apart values.
	/// </summary>
	public static int CompareLeaderboardsByParam(LeaderboardData a, LeaderboardData b)
	{
		if (a.m_parameter > b.m_parameter)
		{
			return 1;
		}
		if (a.m_parameter < b.m_parameter)
		{
			return -1;
		}
		return 0;
	}

	public static LeaderboardData Get(int id)
	{
		return LeaderboardsStorage.Instance.Get(id);
	}

	public static bool Exist(int id)
	{
		return LeaderboardsStorage.Instance.Contains(id);
	}
}
