/*
 * Defines the ViralityLog event category for social and sharing actions; GetCommonData gathers a
 * wide set of player-state fields such as mission progress, currencies, creature count and test
 * group.
 */
using System.Collections.Generic;

namespace EVDEFEN.Kontagent
{
	public class ViralityLogCategory : LogCategoryBase
	{
		protected override string Category
		{
			get { return "ViralityLog"; }
		}
		
		private JsonData GetCommonData()
		{
			JsonData data = new JsonData();
			
			return data
				.AddMissionCode()
				.AddMissionTotalNumber()
				
				.AddGrindNumber()
				.AddGold()
				.AddEther()
				.AddFriendsPoint()
				.AddCreaturesCount()
				.AddDebugRestarts()
				.AddIsCheatsOn()
				.AddABTestGroup()
				.AddBuildingBuffs();
		}

		public void OnFbConnected(int goodsId)
		{
			// This event builds its own dictionary rather than starting from GetCommonData, so it
			// carries only the goods id.
			Dictionary<string, string> parameters = new Dictionary<string, string>();

			parameters.Add("goodsId", goodsId.ToString());

			SendEvent("FbConnected", parameters, 1);
		}

		public void OnSharingPosted()
		{
		}
		
		public void OnOgPosted()
		{
		}
		
		public void OnFbFriendInvited()
		{
		}
		
		public void OnFriendGiftSent()
		{
		}
		
		public void OnFriendGiftRecived()
		{
		}
		
		public void OnSharingHostRecived()
		{
		}
		
		public void OnSharingGuestRecived()
		{
		}
	}
}
