/*
 * Prices and carries out in-game purchases. Each ItemType has a price lambda in _price that builds
 * a fresh Receipt from game parameters and current mission data. Most types also have a buy lambda
 * in _buy that applies the purchase's effect, while store items are priced and applied from
 * StoreItemData. buyItem and buyByStoreItemId get a receipt and call tryAndPay, which goes through
 * _tryAndPayReceipt: it checks that the receipt is unpaid and affordable, runs the effect, and
 * deducts the receipt's amounts only when the effect reports success.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SharedTypes;
using Common;
using System;

namespace Ether {

    public static class EtherWorldEconomicsManager {
        /// <summary>
        /// The type selects both the price lambda and the buy effect. STORE_DATA_ITEM has no price
        /// lambda and is reached only through the store-item-id methods, and INVALID pays without
        /// running any effect.
        /// </summary>
        public enum ItemType {
            PVE_REPICK = 0,
            PVP_REPICK = 1,
            STORE_DATA_ITEM = 2,
            HERO_ABILITY = 3,
            LIFE = 4,
            EXPAND = 5,
            DOUBLE_DROP = 6,
            JOKER = 7,
            INVALID = 8
        }


        /// <summary>
        /// Collects the amount owed per resource for one purchase, together with what is being
        /// bought, and records whether it has been paid so the same instance cannot be charged
        /// twice.
        /// </summary>
        public class Receipt {
            //////////////
            // constructor
            public Receipt(ItemType itemType, int storeDataItemId = -1) {
                this._itemType = itemType;
                this._storeDataItemId = storeDataItemId;
            }
            /// <summary>
            /// A parameterless receipt has type INVALID, so paying it deducts its amounts without
            /// any purchase effect.
            /// </summary>
            public Receipt() : this(ItemType.INVALID) {}


            ////////////
            // variables
            private bool _isPaid;
            private ItemType _itemType = ItemType.INVALID;
            private int _storeDataItemId = -1;
            private Dictionary<UserResource,uint> _table = new Dictionary<UserResource,uint>();


            //////////
            // methods
            public Receipt add(UserResource resource, uint value) {
                if(resource == UserResource.NONE)  return this;

                if(!_table.ContainsKey(resource)) {
                    _table[resource] = value;
                } else {
                    _table[resource] = _table[resource] + value;
                }

                return this;
            }

            public Receipt add(Price price) {
                if(price.resource == UserResource.NONE)  return this;

                // The price value is cast to uint, so it is expected to be non-negative.
                return add(price.resource, (uint)price.value);
            }

            /// <summary>
            /// Adds every component price. An empty ComplexPrice leaves the receipt empty, and
            /// paying it costs nothing.
            /// </summary>
            public Receipt add(ComplexPrice price) {
                foreach(Price p in price.list) {
                    this.add(p);
                }
                return this;
            }

            /// <summary>
            /// Returns the amount of the first entry above zero in dictionary enumeration order, or
            /// 0 when there is none. The buy handlers use it as the logged price for
            /// single-currency receipts.
            /// </summary>
            public uint getFirstNonZeroValue() {
                foreach(var kvp in _table) {
                    if(kvp.Value > 0) {
                        return kvp.Value;
                    }
                }
                return 0;
            }

            /// <summary>
            /// Companion to getFirstNonZeroValue that returns the resource of the first entry above
            /// zero, or NONE.
            /// </summary>
            public UserResource getFirstNonZeroCurrency() {
                foreach(var kvp in _table) {
                    if(kvp.Value > 0) {
                        return kvp.Key;
                    }
                }
                return UserResource.NONE;
            }

            public ReadOnlyCollection<KeyValuePair<UserResource, uint>> readOnlyList {
                // Builds a new list on every read, so callers get a snapshot that later add calls
                // do not change.
                get {
                    var tmpList = new List<KeyValuePair<UserResource, uint>>();
                    foreach(var kvp in _table) {
                        tmpList.Add(kvp);
                    }
                    return tmpList.AsReadOnly();
                }
            }

            public uint get(UserResource resource) {
                return _table.ContainsKey(resource) ? _table[resource] : 0;
            }

            /// <summary>
            /// Every entry must be affordable, so an empty receipt is enough once Stats exists.
            /// Missing Stats counts as not enough instead of throwing.
            /// </summary>
            public bool hasEnough() {
                if(UserData.Stats == null) {
                    _log.Error("UserData.Stats is null");
                    return false;
                }

                foreach(var kvp in _table) {
                    if(!UserData.Stats.IsResEnough(kvp.Key, (int)kvp.Value)) {
                        return false;
                    }
                }
                return true;
            }

            public bool isPaid {
                get {
                    return _isPaid;
                }
                private set {
                    _isPaid = value;
                }
            }

            /// <summary>
            /// On failure isPaid stays false, so the same receipt can be tried again.
            /// </summary>
            public bool tryAndPay() {
                if(_tryAndPayReceipt(this)) {
                    this.isPaid = true;
                    return true;
                }
                return false;
            }

            public ItemType itemType {
                get {
                    return _itemType;
                }
            }

            public int storeDataItemId {
                get {
                    return _storeDataItemId;
                }
            }
        }

        private delegate bool BuyDelegate();
        private delegate Receipt PriceDelegate();

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(EtherWorldEconomicsManager));
        /// <summary>
        /// Static field initializers, including _price and _buy declared further down, run before
        /// this body, so both dictionaries already exist here.
        /// </summary>
        static EtherWorldEconomicsManager() {
            _buy[ItemType.PVE_REPICK] = () => _onBuyPvERepick();
            _buy[ItemType.PVP_REPICK] = () => _onBuyPvPRepick();
            _buy[ItemType.HERO_ABILITY] = () => true;
            _buy[ItemType.INVALID] = () => false;
            // The joker price is read before JokerBoughtTimes is incremented, so the logged price
            // matches the one on the receipt being paid.
            _buy[ItemType.JOKER] = () => {
                    var p = getReceipt(ItemType.JOKER).getFirstNonZeroValue();
                    UserData.Stats.IncrResource(UserResource.JOKER, 1);
                    ++UserData.CurrentMissionData.JokerBoughtTimes;
                    Kontagent.MetagameLog.OnJokerBought((int)p, UserData.CurrentMissionData.JokerBoughtTimes);
                    return true;
            };

            _buy[ItemType.LIFE] = () => {
                    // Once the per-mission purchase count reaches lifeSeqLimit, the handler
                    // returns false and _tryAndPayReceipt deducts nothing.
                    if(UserData.CurrentMissionData.LifeBoughtTimes < GameParamStorage.storeParam.lifeSeqLimit) {
                        var p = getReceipt(ItemType.LIFE).getFirstNonZeroValue();
                        UserData.Stats.IncrResource(UserResource.LIVES, 1);
                        ++UserData.CurrentMissionData.LifeBoughtTimes;
                        Kontagent.MetagameLog.OnLivesBought((int)p, UserData.CurrentMissionData.LifeBoughtTimes);
                        return true;
                    }
                    return false;
            };

            _buy[ItemType.EXPAND] = () => {
                    // Like LIFE, this is refused after maxTimes expansions. A successful expansion
                    // grows MaxSize by the mission's expandNumberOfBlocks.
                    if(UserData.CurrentMissionData.ExtendedTimes < GameParamStorage.mgMissionExt.maxTimes) {
                        var p = getReceipt(ItemType.EXPAND).getFirstNonZeroValue();
                        UserData.CurrentMissionData.MaxSize += UserData.CurrentMission.expandNumberOfBlocks;
                        ++UserData.CurrentMissionData.ExtendedTimes;
                        Kontagent.MetagameLog.OnExpansionBought((int)p, UserData.CurrentMissionData.ExtendedTimes);
                        return true;
                    }
                    return false;
            };

            _buy[ItemType.DOUBLE_DROP] = () => true;

            _price[ItemType.DOUBLE_DROP] = () => new Receipt(ItemType.DOUBLE_DROP).add(UserResource.ETHER_WIND, (uint)GameParamStorage.storeParam.doubleDropPrice);
            _price[ItemType.PVE_REPICK] = () => new Receipt(ItemType.PVE_REPICK).add(UserResource.GOLD, (uint)GameParamStorage.storeParam.pveEnemyRepickPrice);
            // Without a current mission the receipt is empty and the repick is free.
            _price[ItemType.PVP_REPICK] = () => new Receipt(ItemType.PVP_REPICK).add(UserData.CurrentMission == null ? new ComplexPrice() : UserData.CurrentMission.enemyChangePrice);
            // The price grows with the purchase sequence: the coefficient curve is evaluated for
            // the next purchase number and multiplied by the mission's base price. For example,
            // with 1 life already bought, a curve value of 2 at 2 and a base price of 50 give a
            // receipt for 100 ETHER.
            _price[ItemType.LIFE] = () => new Receipt(ItemType.LIFE).add(UserResource.ETHER, (uint)(GameParamStorage.storeParam.lifeSeqToPriceCoeff.evaluateAndRoundToInt(UserData.CurrentMissionData.LifeBoughtTimes + 1) * UserData.CurrentMission.lifeBasePrice));
            // Uses the same sequence pricing, evaluated at ExtendedTimes + 1 and scaled by the
            // mission's zoneEtherReward.
            _price[ItemType.EXPAND] = () => new Receipt(ItemType.EXPAND).add(UserResource.ETHER, (uint)(GameParamStorage.mgMissionExt.seqToPrice.evaluateAndRoundToInt(UserData.CurrentMissionData.ExtendedTimes + 1) * UserData.CurrentMission.zoneEtherReward));
            _price[ItemType.JOKER] = () => new Receipt(ItemType.JOKER).add(UserResource.ETHER, (uint)(GameParamStorage.storeParam.jokerSeqToPriceCoeff.evaluateAndRoundToInt(UserData.CurrentMissionData.JokerBoughtTimes + 1) * UserData.CurrentMission.jokerPriceCoeff));
            // FreeHeroAbility gives an empty receipt. Otherwise, rated PvP battles use the arena
            // price and other battles use the current mission's price, or nothing when there is no
            // mission.
            _price[ItemType.HERO_ABILITY] = () => {
                if(FreeHeroAbility)  return new Receipt(ItemType.HERO_ABILITY).add(new ComplexPrice()); // empty price
                return new Receipt(ItemType.HERO_ABILITY).add(Battle.Type==Veltelix.Battle.BattleType.RatingPvP
                    ? GameParamStorage.btlPvPArenaParam.heroAbilityPrice
                    : (UserData.CurrentMission == null
                       ? new ComplexPrice()
                       : UserData.CurrentMission.heroAbilityPrice)
                    );
            };
            // getReceipt returns this null, so buyItem(INVALID) fails before anything is paid.
            _price[ItemType.INVALID] = () => null;
        }



        /// <summary>
        /// Read each time a HERO_ABILITY receipt is built, so changing it affects only receipts
        /// created afterwards.
        /// </summary>
        public static bool FreeHeroAbility = false;
 
 

        /// <summary>
        /// The order matters: the effect runs first and resources are deducted only afterwards, so
        /// a handler that returns false leaves balances unchanged. Amounts are converted to int for
        /// DecrResource.
        /// </summary>
        private static bool _tryAndPayReceipt(Receipt receipt) {
            if(receipt.isPaid) {
                _log.Error("Can't pay a receipt that is already paid.");
                return false;
            }

            if(!receipt.hasEnough()) {
                _log.Error("Not enough resources to pay");
                return false;
            }

            bool success;
            // INVALID receipts, such as those from getReceiptForHouse, skip any effect and go
            // straight to deduction.
            if(receipt.itemType == ItemType.INVALID) {
                success = true;
            } else if(receipt.itemType == ItemType.STORE_DATA_ITEM) {
                success = _processStoreItem(receipt.storeDataItemId);
                if(!success) {
                    _log.Error("Failed to purchase store data item, id={0}", receipt.storeDataItemId);
                }
            } else {
                BuyDelegate func;
                if(!_buy.TryGetValue(receipt.itemType, out func)) {
                    _log.Error("Buy handler for itemType={0} is not defined", receipt.itemType);
                    success = false;
                } else if(func == null) {
                    _log.Error("Buy handler defined for itemType={0} is null", receipt.itemType);
                    success = false;
                } else {
                    success = func();
                    if(!success) {
                        _log.Error("Handler for itemType={0} returned false!", receipt.itemType);
                    }
                }
            }
            
            if(success) {
                foreach(KeyValuePair<UserResource, uint> entry  in receipt.readOnlyList) {
                    UserData.Stats.DecrResource(entry.Key, (int)entry.Value);
                }
            }

            return success;
        }

        /// <summary>
        /// Only nonzero Gold and RealMoney prices are added, so an item with both at zero gives an
        /// empty receipt that charges nothing.
        /// </summary>
        private static Receipt _getReceiptForStoreItem(int storeItemId) {
            StoreItemData item = StoreItemData.Get(storeItemId);
            if (item == null) {
                _log.Error("Can't get a store item, id={0}", storeItemId);
                return null;
            }

            Receipt receipt = new Receipt(ItemType.STORE_DATA_ITEM, storeItemId);
            if (item.Price.Gold != 0) {
                receipt.add(UserResource.GOLD, (uint)item.Price.Gold);
            }
            if (item.Price.RealMoney != 0) {
                receipt.add(UserResource.REAL_MONEY, (uint)item.Price.RealMoney);
            }

            return receipt;
        }

        /// <summary>
        /// Looks the item up again by id and applies it. Returns false for unknown ids and for item
        /// types other than Resources and Unit.
        /// </summary>
        private static bool _processStoreItem(int storeItemId) {
            StoreItemData item = StoreItemData.Get(storeItemId);
            if (item == null) {
                _log.Error("Can't get a store item, id={0}", storeItemId);
                return false;
            }

            switch (item.Type) {
                case(StoreItemData.ItemType.Resources):
                    foreach (var resource in item.Resources) {
                        switch (resource.Operation) {
                        // Operations other than Increment and Restore are ignored, and the item
                        // still counts as bought.
                        case(StoreItemData.ResourceItem.OperationType.Increment):
                            UserData.Stats.IncrResource(resource.ResourceType, resource.Quantity);
                            break;
                        case(StoreItemData.ResourceItem.OperationType.Restore):
                            UserData.Stats.RestoreResource(resource.ResourceType);
                            break;
                        }
                    }
                    return true;

                case(StoreItemData.ItemType.Unit):
                    var unitInfos = new List<StoreItemData.UnitItem>(item.Units);
                    // Removes invalid entries from a copy of the list. The i-- keeps the index on
                    // the element that shifted into the removed slot.
                    for (int i = 0; i < unitInfos.Count; ++i) {
                        if (!unitInfos[i].IsValid) {
                            unitInfos.RemoveAt(i--);
                        }
                    }
                    if (unitInfos.Count == 0) {
                        _log.Error("No valid units defined for a store item, id={0}", storeItemId);
                        return false;
                    }

                    // UnityEngine.Random.Range with ints excludes the upper bound, so any index
                    // from 0 to Count-1 can be chosen.
                    var unitInfo = unitInfos[UnityEngine.Random.Range(0, unitInfos.Count)]; // random unit from the item's list
                    var unit = UnitDrop.addUnit(unitInfo.UnitId, 0);
                    if (unit != null) {
                        MetagameGui.onCreatureBought(unit);
                    }
                    // A null unit from addUnit makes the purchase fail, so no resources are taken.
                    return unit != null;

                default:
                    return false;
            }
        }

        private static bool _onBuyPvERepick() {
            return true;
        }

        private static bool _onBuyPvPRepick() {
            BattleManager.repickPvPEnemy();
            return true;
        }
 



        /// <summary>
        /// Returns null for an unknown house id. Otherwise it returns a parameterless (INVALID)
        /// receipt with a GOLD entry of 0.
        /// </summary>
        public static Receipt getReceiptForHouse(int houseId) {
            var house = BuildingData.Get(houseId);
            if (house == null) {
                _log.Error("Can't get houseData, id={0}", houseId);
                return null;
            }
            // Blocks are free now
            var price = (int)0;
            return new Receipt().add(UserResource.GOLD, (uint)price);
        }

        




        /// <summary>
        /// Both dictionaries are filled by the static constructor and keyed by ItemType.
        /// </summary>
        private static Dictionary<ItemType, PriceDelegate> _price = new Dictionary<ItemType,PriceDelegate>();
        private static Dictionary<ItemType, BuyDelegate> _buy = new Dictionary<ItemType,BuyDelegate>();
        /// <summary>
        /// Returns false when no receipt can be built, when resources are short, or when the item's
        /// effect refuses.
        /// </summary>
        public static bool buyItem(ItemType itemType) {
            Receipt receipt = getReceipt(itemType);
            if(receipt == null) return false;

            return receipt.tryAndPay();
        }

        /// <summary>
        /// Each call builds a new receipt from current state, so prices reflect purchase counts at
        /// call time. Returns null for types without a price lambda, such as STORE_DATA_ITEM.
        /// </summary>
        public static Receipt getReceipt(ItemType item) {
            PriceDelegate func;
            if(!_price.TryGetValue(item, out func)) {
                _log.Error("Price handler for itemType={0} not defined", item);
                return null;
            }
            if(func == null) {
                _log.Error("Price handler defined for itemType={0} is null", item);
                return null;
            }
            return func();
        }

        /// <summary>
        /// Paying goes through _processStoreItem because the receipt has type STORE_DATA_ITEM.
        /// </summary>
        public static bool buyByStoreItemId(int storeItemId) {
            Receipt receipt = getReceiptByStoreItemId(storeItemId);
            if(receipt == null) return false;

            return receipt.tryAndPay();
        }

        public static Receipt getReceiptByStoreItemId(int storeItemId) {
            return _getReceiptForStoreItem(storeItemId);
        }
    }

}
