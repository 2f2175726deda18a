/*
 * Builds shop events under this class's category from GetCommonData. Paid items go through
 * GetPackageData, which adds the goods id, the currency and a cost field chosen by that currency.
 * Declines, admin gifts and the arena and quest rewards carry only the goods id and, except for
 * declines, a fixed purchase source. SendGoods stands apart: callers choose when to send one event
 * per item in a package's content.
 */
using System.Collections.Generic;
using SharedTypes;

namespace EVDEFEN.Kontagent
{
    /// <summary>
    /// Purchases and gifts of goods packages: the package itself, then one event per goods in it
    /// through SendGoods.
    /// </summary>
    public class ShopLogCategory : LogCategoryBase
    {
        protected override string Category
        {
            get { return "ShopLog"; }
        }

        /// <summary>
        /// A new JsonData on each call, with the same shared fields as the interface events.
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
        /// A package paid with real money costs its tier; tierForConsumable is then -1. A
        /// consumable paid with game currency costs tierForConsumable in the package's currency.
        /// </summary>
        private JsonData GetPackageData(GoodsPackage package, int tierForConsumable)
        {
            var data = GetCommonData().AddGoodsId(package.goodsId).AddResourceType(package.resourceType);
            // The cost for game currencies is tierForConsumable when it is 0 or more, else
            // package.tier: tier 3 with tierForConsumable 50 in GOLD logs a gold cost of 50, and
            // with -1 a gold cost of 3.
            int cost = tierForConsumable >= 0 ? tierForConsumable : package.tier;
            switch (package.resourceType)
            {
                // Real money always logs package.tier, whatever tierForConsumable is; a currency
                // not listed here gets no cost field at all.
                case UserResource.REAL_MONEY: data.AddRealCost(package.tier); break;
                case UserResource.GOLD: data.AddGoldCost(cost); break;
                case UserResource.ETHER: data.AddEtherCost(cost); break;
                case UserResource.CRYSTALS: data.AddCrystalsCost(cost); break;
                case UserResource.ETHER_WIND: data.AddEtherWindCost(cost); break;
                case UserResource.FRIENDS_POINTS: data.AddFriendPointCost(cost); break;
                case UserResource.LIVES: data.AddHeartCost(cost); break;
            }
            return data;
        }

        public void OnShopItemBought(GoodsPackage package, int tierForConsumable)
        {
            SendEvent("ShopItemBought", GetPackageData(package, tierForConsumable).Get());
        }

        public void OnOfferAccepted(GoodsPackage package, PurchaseSource purchaseSource, int tierForConsumable)
        {
            // The event name OfferAccepted is also sent by InterfaceLogCategory, with offer fields
            // instead of package fields.
            SendEvent("OfferAccepted", GetPackageData(package, tierForConsumable).AddPurchaseSource(purchaseSource).Get());
        }

        public void OnOfferDeclined(int goodsId)
        {
            // Only the goods id is known here, so no cost or currency is sent.
            SendEvent("OfferDeclined", GetCommonData().AddGoodsId(goodsId).Get());
        }

        public void OnGoodsPackageGivenByAdministration(GoodsPackage package)
        {
            SendEvent("GoodsGivenByAdministration", GetCommonData().AddGoodsId(package.goodsId).AddPurchaseSource(PurchaseSource.GIVEN_BY_ADMIN).Get());
        }

        public void OnArenaRewardObtained(List<GoodsPackage> packages)
        {
            // One event per package, with the arena fields added after the purchase source; an
            // empty list sends nothing and a null list throws.
            foreach (var package in packages)
            {
                var data = GetCommonData()
                      .AddGoodsId(package.goodsId)
                      .AddPurchaseSource(PurchaseSource.PVP_ARENA_REWARD)
                      .AddLeaguePosition()
                      .AddSeasonNumber()
                      .AddArenaBasket()
                      .Get();
                SendEvent("ArenaRewardObtained", data);
            }
        }

        public void OnGoogleQuestReward(List<GoodsPackage> packages)
        {
            foreach (var package in packages)
            {
                // One event per package like the arena rewards, but without the arena fields.
                SendEvent("GoogleQuestReward", GetCommonData().AddGoodsId(package.goodsId).AddPurchaseSource(PurchaseSource.GOOGLE_QUEST_REWARD).Get());
            }
        }

        /// <summary>
        /// One event per goods in the package, named after its kind, e.g. "CreatureBought".
        /// </summary>
        public void SendGoods(GoodsPackage package)
        {
            // A fresh common set per goods item, so one item's fields never reach the next;
            // package.content must not be null.
            foreach (IGoods goods in package.content)
            {
                var data = GetCommonData().AddGoodsId(package.goodsId);
                string eventName;
                // The is checks run in order and also match subclasses, so a type derived from an
                // earlier one takes that earlier branch.
                if (goods is CreatureGoods)
                {
                    var creature = (CreatureGoods)goods;
                    var unitData = UnitData.Get(creature.unitId);
                    // A unit missing from UnitData is logged with Common rarity, as in
                    // ChestLogCategory.
                    data.AddCreature(creature.unitId, creature.unitLvl, unitData != null ? unitData.Rarity : Veltelix.Battle.UnitRarity.Common, creature.isEther);
                    eventName = "CreatureBought";
                }
                else if (goods is BoosterGoods)
                {
                    // Boosters log only the common fields and the goods id, with no amount.
                    eventName = "BoosterBought";
                }
                else if (goods is CrystalGoods)
                {
                    data.AddCrystalsReward(((CrystalGoods)goods).count);
                    eventName = "CrystalBought";
                }
                else if (goods is EtherPackageGoods)
                {
                    data.AddEtherReward(((EtherPackageGoods)goods).etherCount);
                    eventName = "AetherBought";
                }
                else if (goods is EtherWindGoods)
                {
                    data.AddEtherWindReward(((EtherWindGoods)goods).count);
                    eventName = "WindBought";
                }
                else if (goods is JokerPackageGoods)
                {
                    data.AddJokerReward(((JokerPackageGoods)goods).jokerCount);
                    eventName = "JokerBought";
                }
                else if (goods is HonorPackageGoods)
                {
                    // Honor's count is written as text straight into the dictionary under
                    // honorReward.
                    data.Get()["honorReward"] = ((HonorPackageGoods)goods).honorCount.ToString();
                    eventName = "HonorBought";
                }
                else
                {
                    // Any other kind of goods is skipped without an event, so a goods type sends
                    // nothing until it has a branch here.
                    continue;
                }
                SendEvent(eventName, data.Get());
            }
        }
    }
}
