

/*
 * Sends FusionLog analytics events when creatures are fused. Each event starts from the shared
 * player and mission fields built by GetCommonData, then adds its own fields. It is sent through
 * LogCategoryBase, which appends device and session data. One fusion produces one CreatureGetExp
 * event for the base creature, followed by one CreatureGiveExp event for each consumed unit.
 */
namespace EVDEFEN.Kontagent
{
    public class FusionLogCategory : LogCategoryBase
    {
        protected override string Category
        {
            get { return "FusionLog"; }
        }

        private JsonData GetCommonData()
        {
            // A new JsonData is created on every call, so each event starts from its own object.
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

        public void OnCreatureFused(UnitProcessor.EnhanceResult enhanceResult, bool isExcellentOffer, int excellentCost)
        {
            var data = GetCommonData()
                  .AddCreature(enhanceResult.baseUnit)
                  .AddFusionExperience(enhanceResult.exp)
                  .AddFusionCost(enhanceResult.price)
                  .AddFriendPointCost(excellentCost)
                  .AddFusionExcellentOffer(isExcellentOffer)
                  .Get();
            // Sent with the default value of 1 and no subcategory.
            SendEvent("CreatureGetExp", data);

            // Fusing three material units into one base creature sends four events in all. This
            // loop adds one event per material, recording its bonus coefficient and base
            // experience together with the base creature it fed.
            foreach (var item in enhanceResult.units)
            {
                var itemData = GetCommonData()
                      .AddCreature(item.unitInstance)
                      .AddFusionBase(enhanceResult.baseUnit)
                      .AddFusionCoefficient(item.bonusCoeff)
                      .AddFusionExperience(item.baseExp)
                      .AddFriendPointCost(excellentCost)
                      .AddFusionExcellentOffer(isExcellentOffer)
                      .Get();
                SendEvent("CreatureGiveExp", itemData);
            }
        }
    }
}
