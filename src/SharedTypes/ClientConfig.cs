/*
 * Carries the client's settings in two encodings: MongoDB BSON under the camel-case element names,
 * and the Spark binary stream under the Member numbers. The constructor sets the defaults first.
 * Each reader then overwrites only the members its input holds, so a document or stream written
 * before a setting existed still yields the default. A stored document's unknown elements are
 * skipped rather than failing the read.
 */
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace gmtool
{
    /// <summary>
    /// Settings the server hands the client at login: test switches, timeouts and periods in
    /// seconds, and leaderboard batch sizes. A setting the server leaves out keeps the value the
    /// client uses without a config.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ClientConfig
    {
        /// <summary>
        /// Only the periods, timeouts, batch sizes and ShopEnabeled get defaults here. The two test
        /// switches and AppleApproveOfferLogic stay false, MinMissionFacebookConnect stays 0 and
        /// LoadTestBalancerUrl stays null until input sets them.
        /// </summary>
        public ClientConfig()
        {
            // A config that lacks commitPeriodSeconds leaves this 10 in place. One that stores 0
            // sets 0, because nothing here checks ranges.
            CommitPeriodSeconds = 10;
            // Both values are in seconds: 300 and 3600, so with defaults the offline lifetime
            // spans twelve update periods.
            GameCoeffUpdatePeriod = 300;
            GameCoeffOfflineLifeTime = 3600;
            RemoteDataRequestPeriod = 10;
            CheckGameDataUpdatePeriod = 10;
            LoadShopDataTimeout = 10;
            LoadOfferDataTimeout = 10;
            LoadEventDataTimeout = 10;
            LoadRateUsWindowTimeout = 10;
            FBRewardsRequestTimeout = 10;
            PvPArenaRequestTimeout = 10;
            PvPArenaRequestPeriod = 300;
            // The first batch and every later one both default to 50 rows; the server may set them
            // apart.
            LeaderboardFirstDataBatchSize = 50;
            LeaderboardDataBatchSize = 50;
            LeaderboardRefreshNewPickDelay = 3;
            LeaderboardRefreshNewPickInterval = 15;
            LeaderboardRefreshNewSeasonInterval = 300;
            ShopEnabeled = true;
        }

        /// <summary>
        /// Renaming a property changes neither its BSON element name nor its Spark number, so the
        /// C# name may change while both keys must not.
        /// </summary>
        [Member(0)]
        [BsonElement("kontagentTestMode")]
        public bool KontagentTestMode { get; set; }

        [Member(1)]
        [BsonElement("localNotificationsTestMode")]
        public bool LocalNotificationsTestMode { get; set; }

        [Member(2)]
        [BsonElement("commitPeriodSeconds")]
        public int CommitPeriodSeconds { get; set; }

        [Member(3)]
        [BsonElement("gameCoeffUpdatePeriod")]
        public int GameCoeffUpdatePeriod { get; set; }

        [Member(4)]
        [BsonElement("gameCoeffOfflineLifeTime")]
        public int GameCoeffOfflineLifeTime { get; set; }

        [Member(5)]
        [BsonElement("remoteDataRequestPeriod")]
        public int RemoteDataRequestPeriod { get; set; }

        [Member(6)]
        [BsonElement("checkGameDataUpdatePeriod")]
        public int CheckGameDataUpdatePeriod { get; set; }

        [Member(7)]
        [BsonElement("loadShopDataTimeout")]
        public int LoadShopDataTimeout { get; set; }

        [Member(8)]
        [BsonElement("loadOfferDataTimeout")]
        public int LoadOfferDataTimeout { get; set; }

        [Member(9)]
        [BsonElement("loadEventDataTimeout")]
        public int LoadEventDataTimeout { get; set; }

        [Member(10)]
        [BsonElement("loadRateUsWindowTimeout")]
        public int LoadRateUsWindowTimeout { get; set; }

        [Member(11)]
        [BsonElement("fbRewardsRequestTimeout")]
        public int FBRewardsRequestTimeout { get; set; }

        [Member(12)]
        [BsonElement("pvpArenaRequestTimeout")]
        public int PvPArenaRequestTimeout { get; set; }

        [Member(13)]
        [BsonElement("pvpArenaRequestPeriod")]
        public int PvPArenaRequestPeriod { get; set; }

        [Member(14)]
        [BsonElement("leaderboardFirstDataBatchSize")]
        public int LeaderboardFirstDataBatchSize { get; set; }

        [Member(15)]
        [BsonElement("leaderboardDataBatchSize")]
        public int LeaderboardDataBatchSize { get; set; }

        [Member(16)]
        [BsonElement("leaderboardRefreshNewPickDelay")]
        public int LeaderboardRefreshNewPickDelay { get; set; }

        [Member(17)]
        [BsonElement("leaderboardRefreshNewPickInterval")]
        public int LeaderboardRefreshNewPickInterval { get; set; }

        [Member(18)]
        [BsonElement("leaderboardRefreshNewSeasonInterval")]
        public int LeaderboardRefreshNewSeasonInterval { get; set; }

        /// <summary>
        /// While set, the game shows no offers, as while the store reviews a build.
        /// </summary>
        [Member(19)]
        [BsonElement("appleApproveOfferLogic")]
        public bool AppleApproveOfferLogic { get; set; }

        /// <summary>
        /// The mission from which the game offers to connect Facebook.
        /// </summary>
        [Member(20)]
        [BsonElement("minMissionFacebookConnect")]
        public int MinMissionFacebookConnect { get; set; }

        /// <summary>
        /// The element name is matched exactly as written, shopEnabeled. A document using any other
        /// spelling has it dropped by BsonIgnoreExtraElements, leaving the default true.
        /// </summary>
        [Member(21)]
        [BsonElement("shopEnabeled")]
        public bool ShopEnabeled { get; set; }

        /// <summary>
        /// Where load-test clients find their balancer; empty for players.
        /// </summary>
        [Member(22)]
        [BsonElement("loadTestBalancerUrl")]
        public string LoadTestBalancerUrl { get; set; }
    }
}
