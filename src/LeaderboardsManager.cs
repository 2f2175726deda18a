/*
 * Reports the player's deck effect value to every army-rating leaderboard whenever the global
 * event system raises an army update; InitEvents must run to subscribe.
 */
using Data;
using Ether.Events;
using static GameCore;
using UnityEngine;

public class LeaderboardsManager
{
	private static LeaderboardsManager m_instance;

	public static LeaderboardsManager Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new LeaderboardsManager();
			}
			return m_instance;
		}
	}

	public void InitEvents()
	{
		Debug.Log("[LeaderboardsManager] InitEvents");
		Session.globalEventSystem.addListener<ArmyUpdatedEventData>(OnArmyUpdated);
	}
	
	public void OnArmyUpdated(ArmyUpdatedEventData evnt_data)
	{
		// When storage holds no army-rating leaderboards the list is empty and nothing is
		// reported.
		foreach (LeaderboardData leaderboard_data in ((LeaderboardsStorage)LeaderboardsStorage.Instance).GetLeaderboardsListByType(LeaderboardData.LeaderboardType.ArmyRating))
		{
			Session.SocialManager.ReportScore(leaderboard_data, UserData.UnitCollection.GetDeckEffect());
		}
	}
}
