using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SharedTypes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SharedTypesTests
    {
        // The unit drop and the shop's boosters rest on this pick: an item comes up in proportion
        // to its weight, and one of weight 0 never does.
        [Fact]
        public void WeightedRandomizer_PicksInProportionToWeight()
        {
            var randomizer = new WeightedRandomizer<string>();
            randomizer.Set("rare", 1f, "rare");
            randomizer.Set("common", 3f, "common");
            randomizer.Set("never", 0f, "never");

            var counts = new Dictionary<string, int> { { "rare", 0 }, { "common", 0 }, { "never", 0 } };
            const int draws = 8000;
            for (int i = 0; i < draws; i++)
                counts[randomizer.Next()]++;

            Assert.Equal(0, counts["never"]);
            double commonShare = counts["common"] / (double)draws;
            Assert.InRange(commonShare, 0.70, 0.80);
        }

        // Set on an item already held replaces its weight, as the tutorial shop's packages and the
        // fusion's bool rolls rely on; with nothing of positive weight the pick is the default,
        // which TutorialShopHelper tests for null.
        [Fact]
        public void WeightedRandomizer_SetReplacesWeight_AndNothingToPickGivesDefault()
        {
            var empty = new WeightedRandomizer<string>();
            Assert.Null(empty.Next());

            var randomizer = new WeightedRandomizer<bool>();
            randomizer.Set(true, 5f, string.Empty);
            randomizer.Set(false, 1f, string.Empty);
            randomizer.Set(true, 0f, string.Empty);

            for (int i = 0; i < 200; i++)
                Assert.False(randomizer.Next());
        }

        // Each offer OffersServiceProxy reads sets the player's offer state through
        // OfferState.updateParams, and RateUsServiceProxy's reply sets the rate-us state through
        // RateUsState.setParams.
        [Fact]
        public void Offers_SetThePlayersOfferState()
        {
            var offer = new OfferPackage
            {
                id = 17,
                slot = OfferSlots.Boss_Fight_Lose,
                minUnlockedId = 1004,
                maxUnlockedId = 1020,
                cooldown = 3,
                limit = 2,
                maxTime = 1700000000,
                platforms = SupportedPlatform.GOOGLE,
            };

            OfferState state = OfferState.create(17);
            Assert.True(state.updateParams(offer));
            Assert.Equal(OfferSlots.Boss_Fight_Lose, state.slotType);
            Assert.Equal(1004, state.minMissionId);
            Assert.Equal(1020, state.maxMissionId);
            Assert.False(OfferState.create(19).updateParams(offer));

            var rateUsState = new RateUsState();
            Assert.False(rateUsState.correctConditions());
            rateUsState.setParams(new OfferRateUs { minMissionId = 1003, cooldown = 2, imgAndroidLinkId = "rate", Revision = 5 });
            Assert.Equal(1003, rateUsState.minMissionId);
            Assert.Equal(2, rateUsState.cooldownValue);
            Assert.True(rateUsState.correctConditions());
        }

        // ConsumWindow and OfferPreviewWindow count down to the next midnight of server time as
        // StartOfDay().AddDays(1), a time of unspecified kind, read as server (UTC) time.
        [Fact]
        public void TimeManager_NextServerMidnight_IsCountedInUtc()
        {
            int serverTime = 1700050000; // 2023-11-15 12:06:40 UTC
            DateTime tomorrow = TimeManager.getDateTimeFromUnixTime(serverTime).StartOfDay().AddDays(1);

            Assert.Equal(1700092800, TimeManager.convertDateTimeToUnixTime(tomorrow));
            Assert.Equal(15, TimeManager.getDateTimeFromUnixTime(serverTime).Day);
        }
    }

    // Goods as the shop and the mailbox hand them to the player: a purchase charges its price and
    // mails what was bought, and each goods, once unpacked, adds to the player's resources.
    public class SharedTypesGoodsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "goods-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _persistent = Engine.PersistentDataPath;
        private readonly GameObject _sync;

        // A player of a new game, offline: the session, and the data sync with new stats and
        // collection loaded from an empty data folder.
        public SharedTypesGoodsTests()
        {
            typeof(GameCore).GetField("_session", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Logic.LogicSession(null));
            DataLoader.Run(false);
            ScriptableObject.CreateInstance<GameParamStorage>();
            ScriptableObject.CreateInstance<GameMissionStorage>();
            Engine.PersistentDataPath = _folder;
            _sync = new GameObject("data sync");
            _sync.AddComponent<DataSync>();
            DataSync.Init();
        }

        public void Dispose()
        {
            DataSync.Enabled = false;
            UnityEngine.Object.DestroyImmediate(_sync);
            Engine.PersistentDataPath = _persistent;
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        [Fact]
        public void Purchase_ChargesThePrice_MailsEachCopy_AndUnpackingAddsTheGoods()
        {
            UserData.Stats.IncrResource(UserResource.GOLD, 100);
            var ordered = new GoodsPackage { goodsId = 31, resourceType = UserResource.GOLD, cost = 30, quantity = 2 };
            ordered.etherPackageGoods.Add(new EtherPackageGoods { etherCount = 5 });
            ordered.honorPackageGoods.Add(new HonorPackageGoods { honorCount = 7 });
            int validated = 0;

            AppStoreProcessor.Instance.ProcessOrder(new GoodsBundle(), ordered, PurchaseSource.STORE, error => Assert.Fail(error), () => Assert.Fail("cancelled"), () => validated++, 4);

            Assert.Equal(70, UserData.Stats.Gold);
            Assert.Equal(1, validated);
            Assert.Equal(2, UserData.Stats.GetOrCreateStoreItemState(4).unitsSold);

            // The receipt goes to the server with the copies the player got.
            PlayerWebEventData request = Assert.Single(UserData.Stats.ClientEventBuffer);
            Assert.Equal(EVENT_MESSAGE_TYPES.ORDER_VALIDATION_REQUEST, request.msgType);
            var receipt = Assert.IsType<ValidateOrderEventMessage>(request.deserializeFromBytes());
            Assert.True(receipt.offlineMode);
            Assert.Equal(4, receipt.placeholderId);
            Assert.Equal(2, receipt.packages.Count);

            // Both copies' goods, in one letter, read as the message list reads it.
            MailboxEntry letter = Assert.Single(UserData.Stats.MailBox.Entries);
            Assert.Equal(MailboxEntry.Type.Goods, letter.MessageType);
            GoodsPackage mailed = Spark.Deserialize<GoodsPackage>(letter.serializedData);
            Assert.Equal(4, mailed.content.Count);

            foreach (IGoods goods in mailed.content)
                goods.Unpack();

            Assert.Equal(10, UserData.Stats.Ether);
            Assert.Equal(14, UserData.Stats.FriendPoints);
        }

        // A player flagged for store violations is charged at once but gets the goods only when
        // the server, answering the receipt, hands them back as a stored event.
        [Fact]
        public void FlaggedPlayer_GetsTheGoodsOnlyWhenTheServerValidatesTheOrder()
        {
            UserData.Init();
            UserData.Stats.IAPViolation = true;
            UserData.Stats.IncrResource(UserResource.GOLD, 50);
            var ordered = new GoodsPackage { goodsId = 32, resourceType = UserResource.GOLD, cost = 20 };
            ordered.etherPackageGoods.Add(new EtherPackageGoods { etherCount = 9 });

            AppStoreProcessor.Instance.ProcessOrder(new GoodsBundle(), ordered, PurchaseSource.STORE, error => Assert.Fail(error), () => Assert.Fail("cancelled"), null, 6);

            Assert.Equal(30, UserData.Stats.Gold);
            Assert.Empty(UserData.Stats.MailBox.Entries);
            var receipt = (ValidateOrderEventMessage)Assert.Single(UserData.Stats.ClientEventBuffer).deserializeFromBytes();
            Assert.False(receipt.offlineMode);

            var answer = new PlayerWebEventData { msgType = EVENT_MESSAGE_TYPES.ORDER_VALIDATION_RESPONSE, InboxId = 1 };
            answer.serializeToBytes(new ServerValidationMessage { packages = receipt.packages, purchaseSource = receipt.purchaseSource, placeholderId = receipt.placeholderId });
            GameCore.Session.ServerEventsManager.onPopStoredEvents(new List<PlayerWebEventData> { answer });
            GameCore.Session.TaskManager.proceedTasks();

            GoodsPackage mailed = Spark.Deserialize<GoodsPackage>(Assert.Single(UserData.Stats.MailBox.Entries).serializedData);
            Assert.Equal(9, Assert.IsType<EtherPackageGoods>(Assert.Single(mailed.content)).etherCount);
            Assert.Equal(1, UserData.Stats.GetOrCreateStoreItemState(6).unitsSold);
        }

        // Crystals are consumables: their price is the package's cost times the cost table's
        // multiplier for the crystals bought today, and each purchase adds to that count.
        [Fact]
        public void Crystals_CostMoreTheMoreWereBoughtToday()
        {
            UserData.Stats.IncrResource(UserResource.GOLD, 100);
            var crystals = new CrystalGoods { count = 5 };
            crystals.costTable.costRecords.Add(new CostTableRecord { argument = 0, multiplier = 1f });
            crystals.costTable.costRecords.Add(new CostTableRecord { argument = 10, multiplier = 3f });
            crystals.costMissionTable.costRecords.Add(new CostTableRecord { argument = 0, multiplier = 1f });
            var ordered = new GoodsPackage { goodsId = 33, resourceType = UserResource.GOLD, cost = 10 };
            ordered.crystalGoods.Add(crystals);
            // The order of the main missions, as built from the episodes: none are loaded here.
            FieldInfo missionsOrder = typeof(GameMission).GetField("m_cachedMissionsOrder", BindingFlags.NonPublic | BindingFlags.Static);
            missionsOrder.SetValue(null, new Dictionary<int, int>());
            try
            {
                // The shop's day timer sets the day's first price.
                ordered.ResetCrystalsCost(GameMission.GetOrder(UserData.Stats.MaxUnlockedMainMissionId));

                AppStoreProcessor.Instance.ProcessOrder(new GoodsBundle(), ordered, PurchaseSource.STORE, error => Assert.Fail(error), () => Assert.Fail("cancelled"), null);
                Assert.Equal(90, UserData.Stats.Gold);
                Assert.Equal(5, UserData.Stats.crystalsToday);

                AppStoreProcessor.Instance.ProcessOrder(new GoodsBundle(), ordered, PurchaseSource.STORE, error => Assert.Fail(error), () => Assert.Fail("cancelled"), null);
                Assert.Equal(70, UserData.Stats.Gold);
                Assert.Equal(10, UserData.Stats.crystalsToday);
                Assert.Equal(30, ordered.GetActualCrystalsCost());

                foreach (MailboxEntry letter in UserData.Stats.MailBox.Entries)
                    foreach (IGoods goods in Spark.Deserialize<GoodsPackage>(letter.serializedData).content)
                        goods.Unpack();
                Assert.Equal(10, UserData.Stats.Crystals);
            }
            finally
            {
                missionsOrder.SetValue(null, null);
            }
        }
    }
}
