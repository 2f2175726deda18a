/*
 * Sends interface events under this class's category, all built on GetCommonData. Button and
 * window events go through SendButton and carry nothing but the common fields. The two offer
 * events share GetOfferData and differ only in their names.
 */
using SharedTypes;

namespace EVDEFEN.Kontagent
{
    /// <summary>
    /// Interface events: main buttons pressed, offers taken, and the auth error and version
    /// windows shown and answered.
    /// </summary>
    public class InterfaceLogCategory : LogCategoryBase
    {
        protected override string Category
        {
            get { return "InterfaceLog"; }
        }

        /// <summary>
        /// Unlike the chest events, these carry no building, chest or reward fields. A new JsonData
        /// is made on each call.
        /// </summary>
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
                  .AddABTestGroup();
        }

        /// <summary>
        /// The string sent is the event's name in the log and need not match the method's name:
        /// OnVersionMismatchWindowShow sends OutToDateScreen, so search the logs by the string.
        /// </summary>
        private void SendButton(string eventName)
        {
            SendEvent(eventName, GetCommonData().Get());
        }

        public void OnArenaButton() { SendButton("ArenaButton"); }

        public void OnBattleButton() { SendButton("BattleButton"); }

        public void OnFusionButton() { SendButton("FusionButton"); }

        public void OnShopButton() { SendButton("ShopButton"); }

        public void OnSocialButton() { SendButton("SocialButton"); }

        public void OnGoogleQuestButton() { SendButton("GoogleQuestButtom"); }

        public void OnAutobuildingButton() { SendButton("AutobuildingButton"); }

        public void OnEventInviteShow() { SendButton("EventInviteShow"); }

        public void OnAuthErrorWindow() { SendButton("AuthErrorWindow"); }

        public void OnAuthWindowTryAgain() { SendButton("AuthErrorWindowTryAgain"); }

        public void OnAuthWindowRelogin() { SendButton("AuthErrorWindowRelogin"); }

        public void OnVersionMismatchWindowShow() { SendButton("OutToDateScreen"); }

        public void OnVersionMismatchWindowOK() { SendButton("OutToDateScreenOK"); }

        public void OnOfferAccepted(OfferPackage offer, GoodsPackage goods)
        {
            SendEvent("OfferAccepted", GetOfferData(offer, goods));
        }

        /// <summary>
        /// Same payload as OnOfferAccepted; only the event name tells the two apart.
        /// </summary>
        public void OnOfferRewardLoaded(OfferPackage offer, GoodsPackage goods)
        {
            SendEvent("OfferRewardLoaded", GetOfferData(offer, goods));
        }

        /// <summary>
        /// The goods are not known yet when an offer is taken by its id; they are then left out.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> GetOfferData(OfferPackage offer, GoodsPackage goods)
        {
            // offer is read at once through its slot, so a null offer throws; the slot becomes the
            // offer type.
            var data = GetCommonData().AddOfferType(offer.slot);
            if (goods != null)
            {
                data.AddGoodsId(goods.goodsId);
            }
            var result = data.Get();
            // The offer id is written as text into the finished dictionary, after the typed
            // fields.
            result["offerId"] = offer.id.ToString();
            return result;
        }
    }
}
