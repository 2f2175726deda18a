/*
 * Sells store goods either for in-game resources or through Google Play billing, then turns each
 * order into rolled package copies, mails them to the player and queues an order-validation event
 * to the server. ProcessOrder is the entry point: resource purchases are checked and debited at
 * once, while real-money purchases run through purchaseProductAndroid's purchase-then-consume
 * callbacks. Both paths end in TryResoluteOrderOffline, which calls GenerateGoods, then Unpack
 * when granting locally, then ValidateReceipt. BoosterGenerator rolls booster contents using
 * per-player counters kept in UserData.Stats, so repeated misses raise the odds of a table or of a
 * new creature. Restored transactions wait in a list until the session and player data are
 * initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ether.Events;
using UnityEngine;

[System.Reflection.Obfuscation]
public class AppStoreProcessor
{
    /// <summary>
    /// Starts a Google purchase and wires the static GoogleIABEventListener handlers. Because those
    /// handlers are static fields, each call replaces the handlers of any earlier purchase. Goods
    /// are only granted after the purchase succeeds and the product is then consumed.
    /// </summary>
    private void purchaseProductAndroid(SharedTypes.GoodsPackage orderedGoods, System.Action<string> onFail, System.Action onCancel, SharedTypes.PurchaseSource purchaseSource, System.Action beforeValidate, SharedTypes.GoodsBundle goodsBundle, int placeholderId)
    {
        GoogleIAB.purchaseProduct(orderedGoods.shopId);
        var JSONDict = new Dictionary<string, string>();

        GoogleIABEventListener.OnPurchaseSucceeded = delegate (GooglePurchase purchase)
        {
            // Consuming first makes the product purchasable again; the receipt is built and the
            // order resolved only in OnConsumeSucceeded, so a consume failure grants nothing and
            // reports through onFail.
            GoogleIAB.consumeProduct(purchase.productId);
            GoogleIABEventListener.OnConsumeFailed = (error) =>
            {
                onFail(error);
            };

            GoogleIABEventListener.OnConsumeSucceeded = (consumedPurchase) =>
            {
                if (beforeValidate != null)
                    beforeValidate();

                // The receipt carries the store type, base cost, resource type name, the raw
                // purchase JSON and its signature, so the server has the signed data for the
                // purchase.
                JSONDict.Add(SharedTypes.StoreDataType.STORE_TYPE_NAME, SharedTypes.StoreDataType.GOOGLEPLAY_NAME);
                JSONDict.Add(SharedTypes.StoreDataType.CURRENT_GOODS_COST_NAME, orderedGoods.baseCost.ToString());
                JSONDict.Add(SharedTypes.StoreDataType.CURRENT_RESOURCE_NAME, orderedGoods.resourceType.ToString());
                JSONDict.Add(SharedTypes.StoreDataType.CONTENT, consumedPurchase.originalJson);
                JSONDict.Add(SharedTypes.StoreDataType.DIGEST, consumedPurchase.signature);

                string JSONReceipt = MiniJSON.Json.Serialize(JSONDict);

				TryResoluteOrderOffline(orderedGoods, goodsBundle, JSONReceipt, purchaseSource, placeholderId);
			};
		};

		// A failed purchase goes straight to onFail; consume failures are handled separately
		// above.
		GoogleIABEventListener.OnPurchaseFailed = onFail;
	}

    /// <summary>
    /// Lazily creates the single instance on first access; the private constructor makes this the
    /// only way to obtain one.
    /// </summary>
    public static AppStoreProcessor Instance
    {
        get
        {
			if (AppStoreProcessor.instance == null)
            {
				AppStoreProcessor.instance = new AppStoreProcessor();
            }
			return AppStoreProcessor.instance;
        }
    }

    /// <summary>
    /// Returns the player's current balance for an in-game resource. FREE reports 0, and any other
    /// type, REAL_MONEY included, throws, so callers must pass only in-game currencies.
    /// </summary>
    private int GetCurrentResource(SharedTypes.UserResource userResource)
    {
        switch (userResource)
        {
            case SharedTypes.UserResource.ETHER:
                return UserData.Stats.Ether;

            case SharedTypes.UserResource.GOLD:
                return UserData.Stats.Gold;

            case SharedTypes.UserResource.FRIENDS_POINTS:
                return UserData.Stats.FriendPoints;

            case SharedTypes.UserResource.CRYSTALS:
                return UserData.Stats.Crystals;

            case SharedTypes.UserResource.ETHER_WIND:
                return UserData.Stats.EtherWind;

            case SharedTypes.UserResource.FREE:
                return 0;
            default:
                throw new Exception("Not supported resource type!");
        }
    }

    /// <summary>
    /// Routes on resourceType: anything but REAL_MONEY is paid from the player's balance here,
    /// REAL_MONEY goes to Google billing. A placeholderId of -1 means no store slot's sales count
    /// is updated.
    /// </summary>
    public void ProcessOrder(SharedTypes.GoodsBundle goodsBundle, SharedTypes.GoodsPackage orderedGoods, SharedTypes.PurchaseSource purchaseSource, System.Action<string> onFail, System.Action onCancel, System.Action beforeValidate, int placeholderId = -1)
    {
        if (orderedGoods.resourceType != SharedTypes.UserResource.REAL_MONEY)
        {
            var JSONDict = new Dictionary<string, string>();

            int neededAmount = -1;

            // Consumable packs are priced by GetActualCrystalsCost, which changes with daily
            // purchases; other goods use their fixed cost.
            if (orderedGoods.IsConsumables())
            {
                if (orderedGoods.crystalGoods.Count > 0)
                {
                    neededAmount = orderedGoods.GetActualCrystalsCost();
                }
                else
                {
                    neededAmount = orderedGoods.GetActualCrystalsCost();
                }
            }
            else
            {
                neededAmount = orderedGoods.cost;
            }

            // The price is written onto the package before it is copied in GenerateGoods.
            orderedGoods.actualCost = neededAmount;

            int currentAmount = UserData.Stats.GetResource(orderedGoods.resourceType);
            // Example: price 100 with a balance of 80 calls onCancel, shows the message box and
            // returns without debiting or granting anything.
            if (currentAmount < neededAmount)
            {
                onCancel();
                NotEnoughResources(orderedGoods.resourceType);
                return;
            }
            else
            {
                // goodsCost is the price recorded in the receipt. For consumables it is read again
                // before UpdateCrystalsCost runs, so the receipt shows the price just charged
                // rather than the next one.
                int goodsCost = orderedGoods.cost;

                if (orderedGoods.IsConsumables())
                {
                    goodsCost = orderedGoods.GetActualCrystalsCost();
                    if (orderedGoods.crystalGoods.Count > 0)
                    {
                        // Each crystal good adds its count to the daily and all-time totals.
                        // UpdateCrystalsCost then gets the new daily total and the order of the
                        // highest unlocked main mission, so the next price depends on today's buys
                        // and the player's progress.
                        foreach (var goods in orderedGoods.crystalGoods)
                        {
                            UserData.Stats.crystalsToday += goods.count;
                            UserData.Stats.allDaysCrystals += goods.count;
                        }

                        orderedGoods.UpdateCrystalsCost(UserData.Stats.crystalsToday, GameMission.GetOrder(UserData.Stats.MaxUnlockedMainMissionId));

                        GameCore.Session.globalEventSystem.dispatch(new CrystalsBought(orderedGoods.goodsId, UserData.Stats.crystalsToday), false);
                    }
                    else
                    {
                        // Ether wind packs feed etherWindToday instead. The same CrystalsBought
                        // event is dispatched, carrying that counter.
                        foreach (var goods in orderedGoods.etherWindGoods)
                        {
                            UserData.Stats.etherWindToday += goods.count;
                        }

                        orderedGoods.UpdateCrystalsCost(UserData.Stats.etherWindToday, GameMission.GetOrder(UserData.Stats.MaxUnlockedMainMissionId));

                        GameCore.Session.globalEventSystem.dispatch(new CrystalsBought(orderedGoods.goodsId, UserData.Stats.etherWindToday), false);
                    }
                }

                if (orderedGoods.resourceType != SharedTypes.UserResource.REAL_MONEY)
                {
                    // The debit uses neededAmount, the same value checked against the balance
                    // above.
                    UserData.Stats.DecrResource(orderedGoods.resourceType, neededAmount);
                }

                JSONDict.Add(SharedTypes.StoreDataType.STORE_TYPE_NAME, SharedTypes.StoreDataType.EOSTORE_NAME);
                JSONDict.Add(SharedTypes.StoreDataType.CURRENT_GOODS_COST_NAME, goodsCost.ToString());
                // Read after the debit, so the receipt carries the balance remaining after the
                // purchase.
                JSONDict.Add(SharedTypes.StoreDataType.CURRENT_RESOURCE_NAME, GetCurrentResource(orderedGoods.resourceType).ToString());

                string JSONReceipt = MiniJSON.Json.Serialize(JSONDict);

                // beforeValidate runs after the debit and before any goods are generated.
                if (beforeValidate != null)
                    beforeValidate();

                TryResoluteOrderOffline(orderedGoods, goodsBundle, JSONReceipt, purchaseSource, placeholderId);
            }
        }
        else
        {
            purchaseProductAndroid(orderedGoods, onFail, onCancel, purchaseSource, beforeValidate, goodsBundle, placeholderId);
        }
    }
    
    /// <summary>
    /// Adds quantity to the units-sold count of a store slot, creating its state on first sale; -1
    /// skips the update.
    /// </summary>
    private void updatePlaceholderState(int placeholderId, int quantity)
    {
        if (placeholderId == -1)
            return;

        SharedTypes.StoreItemState itemState = UserData.Stats.GetOrCreateStoreItemState(placeholderId);
        itemState.unitsSold += quantity;
    }

    /// <summary>
    /// Always generates the goods locally, which also advances the booster counters. When
    /// IAPViolation is false, the slot count is updated and the goods are mailed at once. When it
    /// is true, nothing is granted here and the server event check period is set to 2. Both cases
    /// queue the validation message, which carries the offlineMode flag.
    /// </summary>
    private void TryResoluteOrderOffline(SharedTypes.GoodsPackage orderedGoods, SharedTypes.GoodsBundle bundle, string JSONString, SharedTypes.PurchaseSource purchaseSource, int placeholderId)
    {
        var generatedGoods = GenerateGoods(orderedGoods, bundle);

        bool offlineMode = !UserData.Stats.IAPViolation;

        Debug.LogError(offlineMode);

        if (offlineMode)
        {
            updatePlaceholderState(placeholderId, orderedGoods.quantity);
            Unpack(generatedGoods);
        }
        else
        {
            GameCore.Session.ServerEventsManager.eventCheckPeriod = 2;
        }

        ValidateReceipt(JSONString, generatedGoods, purchaseSource, offlineMode, placeholderId);
    }

    /// <summary>
    /// Makes one independent copy of the ordered package per unit of quantity, then rolls every
    /// booster in every copy separately. Example: quantity 3 with one booster gives three packages,
    /// each with its own rolled unit. Quantity 0 returns an empty list.
    /// </summary>
    public List<SharedTypes.GoodsPackage> GenerateGoods(SharedTypes.GoodsPackage orderedGoods, SharedTypes.GoodsBundle bundle)
    {
        // Serialized once; deserializing the same bytes on each pass yields fresh objects, so
        // rolls written to one copy do not affect the others.
        var cachedPackage = Spark.Serialize(orderedGoods);
        List<SharedTypes.GoodsPackage> generatedGoodsList = new List<SharedTypes.GoodsPackage>();
        for (int i = 0; i < orderedGoods.quantity; i++)
        {
            generatedGoodsList.Add(Spark.Deserialize<SharedTypes.GoodsPackage>(cachedPackage));
        }

        foreach (var package in generatedGoodsList)
        {
            foreach (var boosterGoods in package.boosterGoods)
            {
				BoosterData boosterData = BoosterGenerator.GetCreatureForBooster (
					package.goodsId,
					BoosterType.Store,
					boosterGoods,
					bundle.lootTables,
					bundle.newCreatureTables
				);

				// If the roll failed, BoosterGenerator returns unitId -1 with a default offset and
				// isEther, and those values are stored as-is.
				boosterGoods.unitId = boosterData.unitId;
				boosterGoods.isCurrentEther = boosterData.isEther;
				boosterGoods.offset = boosterData.offset;
            }
        }

        return generatedGoodsList;
    }

    /// <summary>
    /// Always adds the goods to the mailbox first. If a purchase task is running and no unpack task
    /// exists yet, the mails go to a new GoodsUnpackTask and null is returned, so callers must
    /// handle a null result. The UI refresh happens only when no purchase task runs.
    /// onPurchaseSucceeded is always called.
    /// </summary>
    public Dictionary<MailboxEntry, SharedTypes.GoodsPackage> Unpack(List<SharedTypes.GoodsPackage> goods)
    {
        var generatedMails = Instance.AddToMail(goods);
        if(GameCore.Session.TaskManager.hasTaskOfType<Logic.PurchaseLogicBaseTask>() 
           && !GameCore.Session.TaskManager.hasTaskOfType<Logic.GoodsUnpackTask>())
        {
			GameCore.Session.TaskManager.addTask(new Logic.GoodsUnpackTask(generatedMails));
            generatedMails = null;
        }

        if (!GameCore.Session.TaskManager.hasTaskOfType<Logic.PurchaseLogicBaseTask>())
            EoUIRoot.fireUpdateEvent();

		Logic.PurchaseLogicBaseTask.onPurchaseSucceeded();

        return generatedMails;
    }

    /// <summary>
    /// Flattens the content of all packages into one queue and splits it into mails of at most five
    /// items each. Example: 12 items give mails of 5, 5 and 2. Name, description and resource type
    /// come from the first package. Each mail is stored serialized in the player's mailbox and
    /// mapped to its unserialized package in the result.
    /// </summary>
    private Dictionary<MailboxEntry, SharedTypes.GoodsPackage> AddToMail(List<SharedTypes.GoodsPackage> goodsPackages)
    {
        var generatedMails = new Dictionary<MailboxEntry, SharedTypes.GoodsPackage>();
        var goodsQueue = new Queue<IGoods>();
        
        foreach (var package in goodsPackages)
        {
            foreach (var container in package.content)
            {
                goodsQueue.Enqueue(container);
            }
        }

        int mailStorageCapacity = 5;
        var divisionByFive = new List<int>();
        // Integer division gives the number of full mails; for 12 items that is 2.
        for (int i = 0; i < goodsQueue.Count / mailStorageCapacity; i++)
        {
            divisionByFive.Add(mailStorageCapacity);
        }
        // The remainder becomes one last, smaller mail. An empty input produces no mails and never
        // reads goodsPackages[0].
        if (goodsQueue.Count % mailStorageCapacity != 0)
        {
            divisionByFive.Add(goodsQueue.Count % mailStorageCapacity);
        }

        foreach (var count in divisionByFive)
        {
            SharedTypes.GoodsPackage goodsPackage = new SharedTypes.GoodsPackage();
            goodsPackage.mailboxName = goodsPackages[0].mailboxName;
            goodsPackage.mailboxDesc = goodsPackages[0].mailboxDesc;
            goodsPackage.resourceType = goodsPackages[0].resourceType;
            for (int i = 0; i < count; i++)
            {
                goodsPackage.Add(goodsQueue.Dequeue());
            }
            
            var mailboxEntry = new MailboxEntry() { MessageType = MailboxEntry.Type.Goods, serializedData = Spark.Serialize(goodsPackage) };
            generatedMails.Add(mailboxEntry, goodsPackage);
            UserData.Stats.MailBox.Add(mailboxEntry);
        }
        
        return generatedMails;
    }

    /// <summary>
    /// Wraps a restored receipt as a real-money entry with cost "0" and no signature, tags it
    /// GOOGLE, queues it, then tries to send the queue right away.
    /// </summary>
    public void RestoreTransaction(string receiptString, string shopId)
    {
		var JSONDict = new Dictionary<string, string>();

		JSONDict.Add(SharedTypes.StoreDataType.STORE_TYPE_NAME, SharedTypes.StoreDataType.APPSTORE_NAME);
		JSONDict.Add(SharedTypes.StoreDataType.CURRENT_GOODS_COST_NAME, "0");
        JSONDict.Add(SharedTypes.StoreDataType.CURRENT_RESOURCE_NAME, SharedTypes.UserResource.REAL_MONEY.ToString());
        JSONDict.Add(SharedTypes.StoreDataType.CONTENT, receiptString);

		string JSONReceipt = MiniJSON.Json.Serialize(JSONDict);

        var restoredTransaction = new RestoredTransaction()
        {
            shopId = shopId,
            JSONReceipt = JSONReceipt,
            type = SharedTypes.AppStoreType.GOOGLE,
        };

        restoredTransactions.Add(restoredTransaction);

        ProcessRestoredTransactions();
    }
    
    /// <summary>
    /// Returns early, leaving the queue intact, until the session, DataSync and UserData are all
    /// initialized, so it must be called again after startup to flush. Otherwise it queues one
    /// IOS_RESTORE_REQUEST server event per transaction and empties the list.
    /// </summary>
    public void ProcessRestoredTransactions()
    {
        if (GameCore.Session == null || !DataSync.IsInit || !UserData.IsInit)
            return;

        foreach (var restoredTransaction in restoredTransactions)
        {
            var dataToServer = new SharedTypes.RestoreIOSPurchaseMessageRequest()
            {
                JSONreceipt = restoredTransaction.JSONReceipt,
                shopId = restoredTransaction.shopId,
                type = restoredTransaction.type,
            };
            
            var eventData = new SharedTypes.PlayerWebEventData() { msgType = SharedTypes.EVENT_MESSAGE_TYPES.IOS_RESTORE_REQUEST, receiverId = 0 };
            eventData.serializeToBytes(dataToServer);
            
            GameCore.Session.ServerEventsManager.AddEvent(eventData);
        }

        restoredTransactions.Clear();
    }
    
    /// <summary>
    /// Packs the receipt, the generated packages, the source, the offline flag and the slot id into
    /// an ORDER_VALIDATION_REQUEST addressed to receiver 0. After queuing, it sets updateImmediate
    /// on the events manager.
    /// </summary>
    public void ValidateReceipt(string JSONreceipt, List<SharedTypes.GoodsPackage> goodsList, SharedTypes.PurchaseSource purchaseSource, bool offlineMode, int placeholderId)
    {
        var validateOrderMessage = new SharedTypes.ValidateOrderEventMessage 
        {
            JSONreceipt = JSONreceipt,
            purchaseSource = purchaseSource,
            packages = goodsList,
            offlineMode = offlineMode,
            placeholderId = placeholderId
        };

        var eventData = new SharedTypes.PlayerWebEventData() { msgType = SharedTypes.EVENT_MESSAGE_TYPES.ORDER_VALIDATION_REQUEST, receiverId = 0 };
		eventData.serializeToBytes(validateOrderMessage);

        GameCore.Session.ServerEventsManager.AddEvent(eventData);
        GameCore.Session.ServerEventsManager.updateImmediate = true;
    }
    
    /// <summary>
    /// Only forwards the failure to PurchaseLogicBaseTask; nothing here reverses a debit or removes
    /// mailed goods.
    /// </summary>
    public void ValidationFailed()
    {
        Logic.PurchaseLogicBaseTask.onPurchaseFailed();
    }
    
    /// <summary>
    /// Friends points get their own text and title; every other resource shares a generic text with
    /// an empty title. Both close buttons hide the box, and it is shown once its content is set.
    /// </summary>
    public void NotEnoughResources(SharedTypes.UserResource resource)
    {
        switch (resource)
        {
            case SharedTypes.UserResource.FRIENDS_POINTS:
                EoUIRoot.get<UIMessageBox>().setContent(Veltelix.Common.TextStorage.GetText("insufficient_fp"), string.Empty, Veltelix.Common.TextStorage.GetText("MsgNotEnoughHonorPointsTitle"), () =>
                {
                    EoUIRoot.get<UIMessageBox>().hide(UIWindow.WindowMode.Animated);
                });
                break;
            default:
                EoUIRoot.get<UIMessageBox>().setContent(Veltelix.Common.TextStorage.GetText("insufficient_resource"), string.Empty, string.Empty, () =>
                {
                    EoUIRoot.get<UIMessageBox>().hide(UIWindow.WindowMode.Animated);
                });
                break;
        }

        EoUIRoot.get<UIMessageBox>().show(UIWindow.WindowMode.Animated);
    }

    /// <summary>
    /// Stores the fetched layout in storeLayout before calling the callback; the response argument
    /// is ignored.
    /// </summary>
    public void RequestStoreLayout(System.Action<SharedTypes.StoreLayout> onCompleteCallback)
    {
		ItemMallServiceProxy.remoteInstance.GetStoreLayout((layout, response) =>
			{
				storeLayout = layout;

				onCompleteCallback(layout);
			});
    }

    /// <summary>
    /// Grants goods queued in goodsToProcess, but only once the cached request task reports
    /// Success; otherwise the list is kept for a later call.
    /// </summary>
    public void TryToProcessPendingGoods()
    {
        var requestLogic = Logic.RequestGoodsLogicTask.getCachedRequestOrCreate();

        if (requestLogic.state == Logic.RequestGoodsLogicTask.State.Success)
        {
            foreach (var item in UserData.Stats.goodsToProcess)
            {
                SharedTypes.GoodsBundle goodsBundle = requestLogic.goodsBundle;
                SharedTypes.GoodsPackage package = null;
                switch (item.goodsSource)
                {
                    // Restored iOS transactions are matched by shop id, all other sources by goods
                    // id.
                    case SharedTypes.PurchaseSource.RESTORED_IOS_TRANSACTION:
                        package = goodsBundle.goodsList.FirstOrDefault(x => (x.shopId == item.shopId));
                        break;
                    default:
                        package = goodsBundle.goodsList.FirstOrDefault(x => (x.goodsId == item.goodsId));
                        break;
                }
                
                // Items with no matching package are skipped, yet they are still removed when the
                // list is cleared below.
                if (package == null)
                    continue;

                var generatedGoods = Instance.GenerateGoods(package, goodsBundle);
                var generatedMails = Instance.Unpack(generatedGoods);

                UserData.LogPurchase(generatedGoods, item.timeStamp, item.goodsSource);

                // The reward window is shown only when Unpack returned the mails instead of
                // handing them to an unpack task, and only for the item whose time stamp matches
                // the last arena reward.
                if (item.goodsSource == SharedTypes.PurchaseSource.PVP_ARENA_REWARD && generatedMails != null)
                {
                    if (UserData.Stats.LastPvpArenaReward != null && UserData.Stats.LastPvpArenaReward.timeStamp == item.timeStamp)
                        GameCore.Session.TaskManager.addTask(new Logic.ArenaPvPManager.ShowPvpRewardTask(generatedMails));
                }
            }

            UserData.Stats.goodsToProcess.Clear();
        }
    }

    /// <summary>
    /// Set by RequestStoreLayout; null until the first layout arrives.
    /// </summary>
    SharedTypes.StoreLayout storeLayout;

    private AppStoreProcessor()
    {
    }

    // RECEIPT PROCESSING 

    private List<RestoredTransaction> restoredTransactions = new List<RestoredTransaction>();

    /// <summary>
    /// Backing field for Instance, created on first access.
    /// </summary>
    static AppStoreProcessor instance = null;
}

/// <summary>
/// One loot-table option of a booster: its base weight and the weight added per roll in which it
/// was not chosen.
/// </summary>
public class Drop
{
    public int weight { get; set; }
    public int increment { get; set; }
}

/// <summary>
/// A loot-table index paired with its weight after the miss bonus.
/// </summary>
public class CalculatedDrop
{
    public int index { get; set; }
    public int actualWeight { get; set; }
}

/// <summary>
/// Result of a booster roll; unitId is -1 when the roll failed.
/// </summary>
public class BoosterData
{
    public int unitId { get; set; }
    public int offset { get; set; }
    public bool isEther { get; set; }
}

public static class BoosterGenerator
{   
    /// <summary>
    /// Rolls in two stages. First a loot table is picked by weight plus misses times increment; the
    /// winner's miss count resets and every other table's count grows by one. Then a new or
    /// already-seen creature is chosen, with a success chance that grows with consecutive failures.
    /// Any exception is logged and yields unitId -1.
    /// </summary>
    public static BoosterData GetCreatureForBooster(int id, BoosterType boosterType, SharedTypes.BoosterGoods booster, List<LootTable<int>> lootTables, List<NewCreatureTable> newCreatureTables)
    {
        try
        {
            var drops = new List<Drop>();
            // The booster's lists are parallel and share one index: weights, increments, isEther,
            // offsetLevels, uniqueTables and lootTables.
            for (int i = 0; i < booster.lootTables.Count; i++)
            {
                drops.Add(new Drop()
                {
                    weight = booster.weights[i],
                    increment = booster.increments[i],
                });
            }

            var randomizer = new SharedTypes.WeightedRandomizer<CalculatedDrop>();

            // Counters are keyed by goods id, booster internal id and booster type. They start at
            // zero for every table and are stored in UserData.Stats, so the miss counts persist
            // between purchases.
            var counter = UserData.Stats.GetCounter(id, booster.boosterInternalId, boosterType);
            if (counter == null)
            {
                counter = new LootCounterNew()
                {
                    id = id,
                    boosterType = boosterType,
                    boosterId = booster.boosterInternalId
                };

                for (int i = 0; i < booster.lootTables.Count; i++)
                {
                    counter.selected.Add(i, 0);
                }

                UserData.Stats.AddCounter(counter);
            }

            var hashTable = new List<CalculatedDrop>();
            foreach (var counterKey in counter.selected.Keys)
            {
                // Example: weights 10 and 5, increments 0 and 2, with the second table missed
                // three times, gives 10 against 5 + 3 * 2 = 11.
                hashTable.Add(new CalculatedDrop()
                {
                    index = counterKey, 
                    actualWeight = drops[counterKey].weight + counter.selected[counterKey] * drops[counterKey].increment
                });
            }

            // A lone option with zero weight is raised to 1, so the randomizer still has a nonzero
            // total to draw from.
            if (hashTable.Count == 1 && hashTable[0].actualWeight == 0)
            {
                hashTable[0].actualWeight = 1;
            }

            foreach (var hash in hashTable)
            {
                randomizer.Set(hash, hash.actualWeight);
            }

            var calculatedDrop = randomizer.Next();
            counter.selected[calculatedDrop.index] = 0;

            // Iterates a copy of the keys because the loop writes to the dictionary, and
            // enumerating its live key collection while assigning would throw.
            foreach (var index in counter.selected.Keys.ToList())
            {
                if (index != calculatedDrop.index)
                {
                    counter.selected[index]++;
                }
            }

            // booster.lootTables and uniqueTables hold indices into the bundle's lootTables and
            // newCreatureTables lists.
            var selectedDropTable = lootTables[booster.lootTables[calculatedDrop.index]];

            var selectedDropTableIsEther = booster.isEther[calculatedDrop.index];

            var offset = booster.offsetLevels[calculatedDrop.index];

            var unitTable = newCreatureTables[booster.uniqueTables[calculatedDrop.index]];
            var booleanRandomizer = new SharedTypes.WeightedRandomizer<bool>();

            var learningCurveGraph = new Common.LinearTableFunction();
            var increasrCurveGraph = new Common.LinearTableFunction();
            var parameterValuePairList = new List<Common.LinearTableFunction.ParameterValuePair>();
            var parameterValuePairIncList = new List<Common.LinearTableFunction.ParameterValuePair>();
            // Each item maps a count of distinct creatures already obtained to a base success
            // chance and a per-failure increment, both clamped to 0..1. The curves are later
            // evaluated at getcount.
            foreach (var item in unitTable.items)
            {
                parameterValuePairList.Add(new Common.LinearTableFunction.ParameterValuePair(item.count, Mathf.Clamp01(item.successChance)));
                parameterValuePairIncList.Add(new Common.LinearTableFunction.ParameterValuePair(item.count, Mathf.Clamp01(item.successIncrement)));
            }
            learningCurveGraph.setList(parameterValuePairList);
            increasrCurveGraph.setList(parameterValuePairIncList);

            // Creature counters are kept per chosen loot table id and start empty.
            if (!counter.creatureCounters.Keys.Contains(selectedDropTable.lootTableId))
            {
                counter.creatureCounters.Add(selectedDropTable.lootTableId, new CreatureCounterNew());
            }

            var newCreatureCounter = counter.creatureCounters.FirstOrDefault(x => x.Key == selectedDropTable.lootTableId);

            // getcount is the number of distinct units already drawn from this table. failCounter
            // is indexed by it and padded with zeros so that index exists. Example: 3 ejected with
            // a list of length 1 adds 3 zeros, giving length 4.
            var getcount = newCreatureCounter.Value.ejected.Count;
            if (newCreatureCounter.Value.failCounter.Count < getcount + 1)
            {
                int missingCount = getcount - newCreatureCounter.Value.failCounter.Count + 1;
                for (int i = 0; i < missingCount; i++)
                {
                    newCreatureCounter.Value.failCounter.Add(0);
                }
            }

            var fail = newCreatureCounter.Value.failCounter[getcount];
            UnityEngine.Debug.LogError(fail);
            // Example: 4 failures, an increment of 0.05 and a base of 0.1 give 4 * 0.05 + 0.1 =
            // 0.3 success and 0.7 failure.
            var successchance = Mathf.Clamp01(fail * increasrCurveGraph.evaluate(getcount) + learningCurveGraph.evaluate(getcount));
            var failchance = 1 - successchance;

            booleanRandomizer.Set(true, successchance);
            booleanRandomizer.Set(false, failchance);

            var isNewCreature = booleanRandomizer.Next();

            // The failure count for this getcount level resets on success and grows by one on
            // failure.
            if (isNewCreature)
            {
                newCreatureCounter.Value.failCounter[getcount] = 0;
            }
            else
            {
                newCreatureCounter.Value.failCounter[getcount]++;
            }

            // Success keeps only entities not yet ejected, failure only ones already ejected. If
            // that leaves nothing, for example a failure before anything was ejected, the whole
            // table is used.
            var weightTableFiltered = selectedDropTable.weightTable.Select(x => x.entity).Where(x => newCreatureCounter.Value.ejected.Contains(x) != isNewCreature).ToList();
            if(weightTableFiltered.Count == 0)
            {
                weightTableFiltered = selectedDropTable.weightTable.Select(x => x.entity).ToList();
            }

            var result = new BoosterData();

            // Random.Range with int bounds excludes the upper bound, so this picks a uniform index
            // into the filtered list.
            result.unitId = weightTableFiltered.ElementAt(UnityEngine.Random.Range(0, weightTableFiltered.Count));
            result.offset = offset;
            result.isEther = selectedDropTableIsEther;

            // ejected only grows with distinct ids, so getcount rises only when a new unit comes
            // out.
            if (!newCreatureCounter.Value.ejected.Contains(result.unitId))
                newCreatureCounter.Value.ejected.Add(result.unitId);
         
            return result;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning("Error while generating booster ");
            UnityEngine.Debug.LogException(e);
        }

        // Reached only when the try block threw.
        return new BoosterData() { unitId = -1 };
    }
}

namespace SharedTypes
{
    using MongoDB.Bson.Serialization.Attributes;

    /// <summary>
    /// BSON-mapped store page layout holding its goods placeholders; elements in stored documents
    /// that have no matching member are ignored.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class PageLayout
    {
        [BsonIgnore]
        public const string GOODS_PLACE_HOLDERS = "goodsPlaceHolders";
        private List<StorePlaceHolder> m_goodsPlaceHolders;

        /// <summary>
        /// Stored under the GOODS_PLACE_HOLDERS element name in BSON and as member 0 for Spark
        /// serialization.
        /// </summary>
        [BsonElement(GOODS_PLACE_HOLDERS)]
        [Spark.Member(0)]
        public List<StorePlaceHolder> goodsPlaceholders
        {
            get { return m_goodsPlaceHolders; }
            set { m_goodsPlaceHolders = value; }
        }

        /// <summary>
        /// Starts with an empty list, so a newly constructed layout never exposes a null
        /// placeholder list.
        /// </summary>
        public PageLayout()
        {
            m_goodsPlaceHolders = new List<StorePlaceHolder>();
        }
    }
}
