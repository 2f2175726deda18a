using System;
using System.Collections.Generic;
using SharedTypes;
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
            Assert.Equal(3, randomizer.Count);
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

            Assert.Equal(2, randomizer.Count);
            for (int i = 0; i < 200; i++)
                Assert.False(randomizer.Next());
        }

        // OffersServiceProxy reads the offers with Spark; each offer then sets the player's offer
        // state through OfferState.updateParams, and RateUsServiceProxy's reply sets the rate-us
        // state through RateUsState.setParams.
        [Fact]
        public void Offers_RoundTripThroughSpark_AndSetThePlayersOfferState()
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
            offer.name["en"] = "Sale";
            var sent = new OfferBundle { Revision = 4 };
            sent.offersList.Add(offer);
            sent.offersList.Add(new OfferPackage { id = 18, isInfo = true });

            var read = Spark.Deserialize<OfferBundle>(Spark.Serialize(sent));

            Assert.Equal(4, read.Revision);
            Assert.Equal(2, read.offersList.Count);
            OfferPackage readOffer = read.offersList[0];
            Assert.Equal("Sale", readOffer.name["en"]);
            Assert.Equal(SupportedPlatform.GOOGLE, readOffer.platforms);
            Assert.True(read.offersList[1].isInfo);
            Assert.Equal(SupportedPlatform.OTHER, read.offersList[1].platforms);

            OfferState state = OfferState.create(17);
            Assert.True(state.updateParams(readOffer));
            Assert.Equal(OfferSlots.Boss_Fight_Lose, state.slotType);
            Assert.Equal(1004, state.minMissionId);
            Assert.Equal(1020, state.maxMissionId);
            Assert.False(OfferState.create(19).updateParams(readOffer));

            var rateUs = Spark.Deserialize<OfferRateUs>(Spark.Serialize(new OfferRateUs { minMissionId = 1003, cooldown = 2, imgAndroidLinkId = "rate", Revision = 5 }));
            var rateUsState = new RateUsState();
            Assert.False(rateUsState.correctConditions());
            rateUsState.setParams(rateUs);
            Assert.Equal(1003, rateUsState.minMissionId);
            Assert.Equal(2, rateUsState.cooldownValue);
            Assert.True(rateUsState.correctConditions());
            Assert.Equal("rate", rateUs.imgAndroidLinkId);
            Assert.Equal(5, rateUs.Revision);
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
}
