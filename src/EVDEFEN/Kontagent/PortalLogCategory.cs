/*
 * Sends PortalLog analytics events when the player opens a red or a blue portal. Each event
 * combines the shared player and mission fields from GetCommonData with the number of placed
 * blocks and the opponent id, then goes through LogCategoryBase.
 */
namespace EVDEFEN.Kontagent
{
    public class PortalLogCategory : LogCategoryBase
    {
        protected override string Category
        {
            get { return "PortalLog"; }
        }

        JsonData GetCommonData()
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
                  .AddBuildingBuffs();
        }

        public void OnRedPortalOppened(int opponentId)
        {
            // The red portal's int id is cast to uint, so both portals record the opponent through
            // the same AddOpponentId.
            var data = GetCommonData()
                  .AddBlocksPlaced()
                  .AddOpponentId((uint)opponentId)
                  .Get();
            SendEvent("RedPortalOpened", data);
        }

        public void OnBluePortalOppened(uint opponentId)
        {
            // The blue portal already receives a uint id, so it is passed unchanged.
            var data = GetCommonData()
                  .AddBlocksPlaced()
                  .AddOpponentId(opponentId)
                  .Get();
            SendEvent("BluePortalOpened", data);
        }

    }
}
