/*
 * Turns game events into achievement unlocks. InitEvents subscribes the handlers to the session
 * event system. Each handler updates the player's counters in
 * UserData.Stats.UserAchievmentsStorage and picks matching achievements from AchievementsStorage.
 * addAchievment then records each new id and reports it to the social manager. Counter events
 * unlock on an exact match, honor points and friends unlock over a range, and one-off events
 * unlock every achievement of their type. SyncAchievments resends all recorded unlocks when Google
 * Play or Game Center connects. Some handlers only forward events to SocialServiceProxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ether.Events;
using static SharedConsts;

public class AchievmentsManager{

	private static AchievmentsManager m_instance;
	/// <summary>
	/// Created on first access. The same instance is returned after that.
	/// </summary>
	public static AchievmentsManager Instance {
		get {
			if (m_instance == null) {
				m_instance = new AchievmentsManager();
			}
			return m_instance;
		}
	}
	
	public void SyncAchievments(){
		// Re-reports every recorded unlock. If an id is no longer in storage, ad stays null and
		// that id is skipped.
		foreach (int achId in UserData.Stats.UserAchievmentsStorage.UnlockedUchievments) {
			AchievementData ad = null;
			((AchievementsStorage)StorageBase<AchievementData>.Instance).TryGet(achId, out ad);
			if(ad!=null){
				GameCore.Session.SocialManager.UnlockAchievment(ad);
			}
		}

	}

	/// <summary>
	/// Nothing unlocks until this has been called, because every handler is attached here.
	/// </summary>
	public void InitEvents(){
		UnityEngine.Debug.Log("[GameCompleted] InitEvents");
		
		GameCore.Session.globalEventSystem.addListener<NewUniqueUnitObtained>(OnNewUnitObtained);

		GameCore.Session.globalEventSystem.addListener<UnitFusedEventData>(OnUnitFused);

		GameCore.Session.globalEventSystem.addListener<UnitExcellentFusionEventData>(OnExcellentUnitFusion);

		GameCore.Session.globalEventSystem.addListener<FacebookConneted>(OnFBConnect);

		GameCore.Session.globalEventSystem.addListener<GooglePlayConneted>(onGooglePlayConnected);
		GameCore.Session.globalEventSystem.addListener<GameCenterConneted>(onGameCenterConnected);

		GameCore.Session.globalEventSystem.addListener<TutorialCompleted>(OnTutorialComplite);

		GameCore.Session.globalEventSystem.addListener<GameCompleted>(OnGameComplete);

		GameCore.Session.globalEventSystem.addListener<HonorPointsSent>(OnhonorPointsSent);

		GameCore.Session.globalEventSystem.addListener<APVPRevengeVictoryEventData>(OnAPVPRevenge);

		GameCore.Session.globalEventSystem.addListener<APVPAttackVictoryEventData>(OnAPVPAttack);
		
		GameCore.Session.globalEventSystem.addListener <FriendListUpdateEventData>(OnFriendListUpdate);
		
		GameCore.Session.globalEventSystem.addListener <ArmyUpdatedEventData>(OnArmyUpdated);

		GameCore.Session.globalEventSystem.addListener <FriendsInvitesSend>(OnFriendsInvitedFB);

		GameCore.Session.globalEventSystem.addListener<AddPlayerFB>(OnAddPlayerFB);

		GameCore.Session.globalEventSystem.addListener<ParseRegistered>(onParseConnected);
	}
	
	public void onParseConnected(ParseRegistered evnt_data){
		UnityEngine.Debug.Log("[Parse]call remote addCleanParseInstalls "+evnt_data.objectId);
		SocialServiceProxy.remoteInstance.CleanParseInstalls(evnt_data.objectId,(ServerResponseCodes c)=>{
			switch(c){
			case ServerResponseCodes.OK:{
					break;
				} 
			default:{break;}
				
			}
		});
	}

	public void onGooglePlayConnected(GooglePlayConneted evnt_data){
		SyncAchievments();
	}
	public void onGameCenterConnected(GameCenterConneted evnt_data){
		SyncAchievments();
	}

	public void OnFriendsInvitedFB(FriendsInvitesSend evnt_data){
		SocialServiceProxy.remoteInstance.AddInvitedFriends(evnt_data.ids,(ServerResponseCodes c)=>{
			switch(c){
			case ServerResponseCodes.OK:{
					break;
				} 
			default:{break;}
				
			}
		});
	}

	public void OnAddPlayerFB(AddPlayerFB evnt_data){
		SocialServiceProxy.remoteInstance.addPlayerFB((ServerResponseCodes c)=>{
			switch(c){
			case ServerResponseCodes.OK:{
				break;
			} 
			default:{break;}
				
			}
		});
	}

	public void OnFriendListUpdate(FriendListUpdateEventData evnt_data)
	{
		// A lower border of 0 unlocks each InGameFriends achievement whose Parameter is from 1 up
		// to the current friend count.
		checkAchievmentsInBorders(AchievementData.AchievmentType.InGameFriends,0,evnt_data.Count);
	}

	public void OnhonorPointsSent(HonorPointsSent evnt_data)
	{
		// The old total is kept so that the range check covers every threshold crossed by this
		// single gift. For example, 90 plus 20 makes 110, which unlocks Parameters 100 and 110 but
		// not 90, since 90 lies outside (90, 110].
		int oldAmount = UserData.Stats.UserAchievmentsStorage.HonorPointsCounter;
		UserData.Stats.UserAchievmentsStorage.HonorPointsCounter+=evnt_data.Amount;

		checkAchievmentsInBorders(AchievementData.AchievmentType.HonorPoints, oldAmount, UserData.Stats.UserAchievmentsStorage.HonorPointsCounter);
	}

	public void OnFBConnect(FacebookConneted evnt_data)
	{
		// The persisted flag means this branch runs only the first time, even if the event arrives
		// again.
		if (!UserData.Stats.UserAchievmentsStorage.FacebookConnected)
		{
			UserData.Stats.UserAchievmentsStorage.FacebookConnected = true;
			UnityEngine.Debug.LogError(EtherWorldCore.worldState);
			// The reward window is queued only when additional units are unlocked and either the
			// world state is not its default or the lobby is loaded. Otherwise the reward is
			// marked as postponed.
			if (UnitData.AreAdditionalUnitsUnlocked() && (EtherWorldCore.worldState != default(EtherWorldCore.EtherWorldState) || Lobby.lobbyIsLoaded))
			{
				FacebookRewardWindow.Enqueue();
			}
			else
			{
				UserData.Stats.UserAchievmentsStorage.FacebookPostponedReward = true;
			}
		
			checkAchievmentsExists(AchievementData.AchievmentType.FBConnect);

			// The dispatched AddPlayerFB event reaches OnAddPlayerFB, which calls the server.
			GameCore.Session.globalEventSystem.dispatch(new Ether.Events.AddPlayerFB(), false);

			SyncAchievments();
		}
	}
	
	public void OnTutorialComplite(TutorialCompleted evnt_data)
	{
		checkAchievmentsExists(AchievementData.AchievmentType.TutorialComplition);
	}
	
	public void OnGameComplete(GameCompleted evnt_data)
	{
		UnityEngine.Debug.Log("[GameComplete] OnGameComplete");
		checkAchievmentsExists(AchievementData.AchievmentType.GameCompleted);
	}
	
	public void OnAPVPAttack(APVPAttackVictoryEventData evnt_data)
	{
		int at = (int)AchievementData.AchievmentType.APVPFlagAttack;
		// The counter is pre-incremented, so the first victory compares 1 against each Parameter.
		checkAchievmentsEqual((AchievementData.AchievmentType)at, ++UserData.Stats.UserAchievmentsStorage.APVPAttackCounter);

	}
	
	public void OnAPVPRevenge(APVPRevengeVictoryEventData evnt_data)
	{
		int at = (int)AchievementData.AchievmentType.APVPFlagRevenge;
		checkAchievmentsEqual((AchievementData.AchievmentType)at, ++UserData.Stats.UserAchievmentsStorage.APVPRevengeCounter);
	}
	
	public void OnNewUnitObtained(NewUniqueUnitObtained evnt_data){
		int at = (int)AchievementData.AchievmentType.NewCreatures;
		// For example, NewCreaturesCounter 4 becomes 5, and only NewCreatures achievements with
		// Parameter exactly 5 unlock.
		checkAchievmentsEqual((AchievementData.AchievmentType)at, ++UserData.Stats.UserAchievmentsStorage.NewCreaturesCounter);
	}
	
	public void OnExcellentUnitFusion(UnitExcellentFusionEventData evnt_data)
	{
		int at = (int)AchievementData.AchievmentType.ExcellentEnchance;
		checkAchievmentsEqual((AchievementData.AchievmentType)at, ++UserData.Stats.UserAchievmentsStorage.ExcellentEnchanceCounter);
	}
	
	public void OnUnitFused(UnitFusedEventData evnt_data)
	{
		int at = (int)AchievementData.AchievmentType.Enchance;
		checkAchievmentsEqual((AchievementData.AchievmentType)at, ++UserData.Stats.UserAchievmentsStorage.EnchanceCounter);
	}

	public void OnArmyUpdated(ArmyUpdatedEventData evnt_data){
		int deckEffect = UserData.UnitCollection.GetDeckEffect();
		// This only raises the stored maximum. A weaker deck leaves it unchanged.
		if (deckEffect > UserData.Stats.UserAchievmentsStorage.MaxArmyEffectiveness)
		{
			UserData.Stats.UserAchievmentsStorage.MaxArmyEffectiveness = deckEffect;
		}
	}
	
	#region Storage Logic
	/// <summary>
	/// Unlocks only the achievements of this type whose Parameter equals param exactly.
	/// </summary>
	private void checkAchievmentsEqual(AchievementData.AchievmentType at, int param)
	{
		List<AchievementData> myList = ((AchievementsStorage)StorageBase<AchievementData>.Instance).GetAchivmentsListByType(at);

		foreach (AchievementData i in myList) {
			if(i.Parameter == param ){
				addAchievment(i);
			}
		}
	}
	/// <summary>
	/// Unlocks the achievements whose Parameter lies in the half-open range (leftBorder,
	/// rightBorder].
	/// </summary>
	private void checkAchievmentsInBorders(AchievementData.AchievmentType at, int leftBorder, int rightBorder)
	{
		List<AchievementData> myList = ((AchievementsStorage)StorageBase<AchievementData>.Instance).GetAchivmentsListByType(at);
		
		foreach (AchievementData i in myList) {
			if(i.Parameter <= rightBorder && i.Parameter > leftBorder){
				addAchievment(i);
			}
		}
	}
	
	/// <summary>
	/// Unlocks every achievement of the type, whatever its Parameter. addAchievment skips the ones
	/// already recorded.
	/// </summary>
	private void checkAchievmentsExists(AchievementData.AchievmentType at)
	{
		List<AchievementData> myList = ((AchievementsStorage)StorageBase<AchievementData>.Instance).GetAchivmentsListByType(at);

		foreach (AchievementData i in myList) {
			UnityEngine.Debug.Log("[GameComplete] "+i.Name+" exists "+AchievementData.Exist(i.Id));
			addAchievment(i);
			
		}
	}

	private void addAchievment(AchievementData ad){

			// UnlockedUchievments is kept sorted so that BinarySearch works. A negative result is
			// the complement of the insertion point: for [3, 7] and id 5 the search returns -2,
			// and ~(-2) is 1, giving [3, 5, 7]. An id that is found is ignored, so each
			// achievement is reported once.
			int search =  UserData.Stats.UserAchievmentsStorage.UnlockedUchievments.BinarySearch(ad.Id);
			if(search < 0 )
			{
				UserData.Stats.UserAchievmentsStorage.UnlockedUchievments.Insert(~search,ad.Id);

				GameCore.Session.SocialManager.UnlockAchievment(ad);
			}
	}


	#endregion




}
