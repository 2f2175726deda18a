/*
 * Sends login and logout events under the "ActivityLog" category, each carrying the same set of
 * fields built by GetCommonData, converted with Get and passed to SendEvent.
 */
namespace EVDEFEN.Kontagent
{
    public class ActivityLogCategory : LogCategoryBase
    {
        protected override string Category { get { return "ActivityLog"; } }

        private JsonData GetCommonData()
        {
            JsonData jdata = new JsonData();

            // OnLogIn and OnLogOut both use this chain, so a field added here appears in both
            // events.
            return jdata.AddMissionCode().AddMissionTotalNumber().AddGrindNumber().AddGold().AddEther().AddFriendsPoint().AddCreaturesCount().AddDebugRestarts().AddIsCheatsOn().AddABTestGroup().AddBuildingBuffs();
        }

        public void OnLogIn()
        {
            var param = GetCommonData().Get();
            SendEvent("LogIn", param);
        }

        public void OnLogOut()
        {
            var param = GetCommonData().Get();
            SendEvent("LogOut", param);
        }
    }
}
