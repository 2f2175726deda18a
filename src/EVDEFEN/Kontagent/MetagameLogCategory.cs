namespace EVDEFEN.Kontagent
{
    /// <summary>
    /// Map events: buildings created and tapped, and the lives, jokers and expansions bought for
    /// ether during a mission.
    /// </summary>
    public class MetagameLogCategory : LogCategoryBase
    {
        protected override string Category
        {
            get { return "MetagameLog"; }
        }

        private JsonData GetCommonData()
        {
            var data = new JsonData();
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
                  .AddBuildingBuffs()
                  .AddBlocksPlaced();
        }

        /// <summary>
        /// etherCost is the price just paid; times is how many were bought in this mission,
        /// this one included.
        /// </summary>
        public void OnJokerBought(int etherCost, int times)
        {
            SendEvent("JokerBought", GetCommonData().AddEtherCost(etherCost).AddTimes(times).Get());
        }

        public void OnLivesBought(int etherCost, int times)
        {
            SendEvent("LivesBought", GetCommonData().AddEtherCost(etherCost).AddTimes(times).Get());
        }

        public void OnExpansionBought(int etherCost, int times)
        {
            SendEvent("ExpansionBought", GetCommonData().AddEtherCost(etherCost).AddTimes(times).Get());
        }

        public void OnBuildingCreated(WorldGridLogic.Building building)
        {
            SendEvent("BuildingCreated", GetBuildingData(building));
        }

        public void OnBuildingClick(WorldGridLogic.Building building)
        {
            SendEvent("BuildingTapped", GetBuildingData(building));
        }

        /// <summary>
        /// The building type is taken from the building's table row; a building whose row is
        /// missing is reported by its id.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> GetBuildingData(WorldGridLogic.Building building)
        {
            var buildingData = BuildingData.Get(building.BuildingId);
            return GetCommonData()
                  .AddBuildingType(buildingData != null ? buildingData.BuildingType.ToString() : building.BuildingId.ToString())
                  .Get();
        }
    }
}
