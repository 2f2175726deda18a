/*
 * Sends PassiveAbilityLog analytics events when a passive ability is disassembled for ether or
 * inserted into a creature. Both events start from the same shared player and mission fields built
 * by GetCommonData. Each adds the ability and either the ether reward or the target creature, then
 * goes through LogCategoryBase, which appends device and session data.
 */
namespace EVDEFEN.Kontagent
{
    public class PassiveAbilityLogCategory : LogCategoryBase
    {
        protected override string Category
        {
            get { return "PassiveAbilityLog"; }
        }

        JsonData GetCommonData()
        {
            // A new object is made per call, so each event fills its own set of fields.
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

        public void OnPassiveAbilityDisassembled(int etherReward, PassiveAbility passiveAbility)
        {
            var data = GetCommonData()
                .AddEtherReward(etherReward)
                .AddPassiveAbilityReward(passiveAbility)
                .Get();
            // Sent with the default value of 1 and no subcategory.
            SendEvent("PassiveAbilityDisassembled", data);
        }

        public void OnPassiveAbilityInserted(UnitInstance creature, PassiveAbility passiveAbility)
        {
            var data = GetCommonData()
                .AddCreature(creature)
                .AddPassiveAbilityReward(passiveAbility)
                .Get();
            // The creature that receives the ability is recorded next to the ability itself.
            SendEvent("PassiveAbilityInserted", data);
        }
    }
}
