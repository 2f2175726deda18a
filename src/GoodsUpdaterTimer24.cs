/*
 * Runs a daily reset for shop goods based on server time. Init stores the server time sample and
 * the goods list, and resets at once when the stored day of year differs from the current one.
 * While timerActive is set after Init, Update checks each frame whether the current time, shifted
 * by UserData.subHours, has reached timeLimit. If it has, Update moves the limit one day ahead and
 * resets again. A reset zeroes the daily crystal and ether-wind counters, records the day,
 * recomputes crystal costs of consumable goods and dispatches Timer24Complete.
 */
using System.Collections.Generic;
using UnityEngine;
using SharedTypes;
using Logic;
using Ether.Events;

public class GoodsUpdaterTimer24 : MonoBehaviour
{
	public static GoodsUpdaterTimer24 m_instance = null;

	private bool inited = false;
	public bool timerActive = false;

	private List<SharedTypes.GoodsPackage> m_goods;

	/// <summary>
	/// Created on first access as a persistent GameObject when no instance is set.
	/// </summary>
	public static GoodsUpdaterTimer24 instance {
		get {
			if (m_instance == null) {
				var go = new GameObject();
				go.name = "--Timer24";
				DontDestroyOnLoad(go);
				m_instance = go.AddComponent<GoodsUpdaterTimer24>();
			}

			return m_instance;
		}
	}

	public ServerTimeRequestTask serverTimeRequest { get; private set; }
	public int timeLimit		{ get; set; }

	public void Init( ServerTimeRequestTask serverTimeRequestTask, List<SharedTypes.GoodsPackage> goods)
	{
		m_goods = goods;
		serverTimeRequest = serverTimeRequestTask;

		// The current time is the server time plus whole seconds of local run time since the
		// sample: server 1,000,000 sampled at local second 50, read at second 170, gives
		// 1,000,120.
		int currentTime = serverTimeRequest.serverTime + 
						  (Mathf.RoundToInt(Time.realtimeSinceStartup) - serverTimeRequest.localTimeSinceStartup); // calculating of the current time with offset from ServerTimeRequest

		if (UserData.Stats.lastDayCrystals != SharedTypes.TimeManager.getDateTimeFromUnixTime(currentTime).DayOfYear)
		{
			_UpdateCostsAndDispatch();
		}

		inited = true;
	}

	private void _UpdateCostsAndDispatch()
	{
		int currentTime = serverTimeRequest.serverTime + 
						  (Mathf.RoundToInt(Time.realtimeSinceStartup) - serverTimeRequest.localTimeSinceStartup); // calculating of the current time with offset from ServerTimeRequest
		UserData.Stats.crystalsToday = 0;
		UserData.Stats.etherWindToday = 0;
		UserData.Stats.lastDayCrystals = SharedTypes.TimeManager.getDateTimeFromUnixTime(currentTime).DayOfYear;

		foreach (var shopItem in m_goods) {
			if (shopItem.IsConsumables()) {
				shopItem.ResetCrystalsCost( GameMission.GetOrder( UserData.Stats.MaxUnlockedMainMissionId ) );
			}
		}

		GameCore.Session.globalEventSystem.dispatch(new Timer24Complete(this), false);
	}

	public bool _UpdateTime() {
		int currentTime = serverTimeRequest.serverTime + 
						  (Mathf.RoundToInt(Time.realtimeSinceStartup) - serverTimeRequest.localTimeSinceStartup); // calculating of the current time with offset from ServerTimeRequest

		// For example, timeLimit 1,003,700, current time 1,000,000 and subHours 1 give 100, which
		// returns true; at 0 or below the method returns false.
		int unixTimeLimit = timeLimit - (currentTime + UserData.subHours * 3600);
		
		if (unixTimeLimit <= 0) {
			return false;
		}
		
		return true;
	}
	
	protected void Update()
	{
		if ( inited &&  timerActive ) {
			if (!_UpdateTime()) {
				// Advances the limit by one day (86400 s) per frame until it is ahead again,
				// resetting each time.
				timeLimit += 86400;
				_UpdateCostsAndDispatch();
			}
		}
	}

	
}
