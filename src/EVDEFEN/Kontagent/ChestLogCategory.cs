/*
 * Turns a chest and its rewards into events sent through the base class's SendEvent, under the
 * category this class returns. Every event starts from GetCommonData, so each one carries the same
 * shared fields plus the chest's id and number. Collecting works in two levels: the whole-chest
 * call makes one overload call per reward, and the reward's kind then picks the event name and the
 * field that holds the amount.
 */
using SharedTypes;

namespace EVDEFEN.Kontagent
{
    /// <summary>
    /// Chest events: a chest obtained in battle and each reward collected from it, one event per
    /// reward.
    /// </summary>
    public class ChestLogCategory : LogCategoryBase
    {
        protected override string Category
        {
            get { return "ChestLog"; }
        }

        /// <summary>
        /// A new JsonData is built on each call, so no event shares fields with another. Of all the
        /// adders, only AddChestId and AddChestNumber take their value from chest, so chest must
        /// not be null here.
        /// </summary>
        private JsonData GetCommonData(ChestState chest)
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
                  .AddChestType()
                  .AddChestId(chest.id)
                  .AddChestNumber(chest.number);
        }

        public void OnChestObtained(ChestState chest)
        {
            // A null chest sends no event, rather than failing inside GetCommonData.
            if (chest == null)
            {
                return;
            }
            SendEvent("ChestObtained", GetCommonData(chest).Get());
        }

        /// <summary>
        /// Sends every reward still in the chest, so it must run before the chest's lists are
        /// cleared.
        /// </summary>
        public void OnCollectRewards(ChestState chest)
        {
            // Resources are sent before boosters, each as a separate event that repeats the common
            // fields; a chest with both lists empty sends nothing.
            foreach (var reward in chest.resources)
            {
                OnCollectRewards(chest, reward);
            }
            foreach (var reward in chest.boosters)
            {
                OnCollectRewards(chest, reward);
            }
        }

        /// <summary>
        /// The event is named after the resource, e.g. "GoldObtained".
        /// </summary>
        public void OnCollectRewards(ChestState chest, ChestData.RewardResource.Instance reward)
        {
            // The resource type is added before the switch, so every branch carries it, the
            // default one included.
            var data = GetCommonData(chest).AddResourceType(reward.Resource);
            string eventName;
            switch (reward.Resource)
            {
                case UserResource.GOLD:
                    data.AddGoldReward(reward.Value);
                    eventName = "GoldObtained";
                    break;
                case UserResource.ETHER:
                    data.AddEtherReward(reward.Value);
                    eventName = "AetherObtained";
                    break;
                case UserResource.ETHER_WIND:
                    data.AddWindReward(reward.Value);
                    eventName = "WindObtained";
                    break;
                case UserResource.CRYSTALS:
                    data.AddCrystalReward(reward.Value);
                    eventName = "CrystalObtained";
                    break;
                case UserResource.FRIENDS_POINTS:
                    data.AddFriendPointReward(reward.Value);
                    eventName = "FPObtained";
                    break;
                case UserResource.LIVES:
                    data.AddHeartReward(reward.Value);
                    eventName = "HeartObtained";
                    break;
                case UserResource.JOKER:
                    data.AddJokerReward(reward.Value);
                    eventName = "JokerObtained";
                    break;
                default:
                    // Any other resource still gets an event: its value is written as text under
                    // the key reward, with the generic name ResourceObtained, so no kind of reward
                    // is dropped.
                    data.Get()["reward"] = reward.Value.ToString();
                    eventName = "ResourceObtained";
                    break;
            }
            SendEvent(eventName, data.Get());
        }

        /// <summary>
        /// A creature whose id is not in the unit table is sent with Common rarity.
        /// </summary>
        public void OnCollectRewards(ChestState chest, ChestData.RewardBooster.Instance reward)
        {
            var unitData = UnitData.Get(reward.UnitId);
            var rarity = unitData != null ? unitData.Rarity : Veltelix.Battle.UnitRarity.Common;
            var data = GetCommonData(chest)
                  .AddCreature(reward.UnitId, reward.Level, rarity, reward.IsEther)
                  .Get();
            SendEvent("CreatureObtained", data);
        }
    }
}
