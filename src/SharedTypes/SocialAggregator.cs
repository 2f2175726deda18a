/*
 * Groups one player's fb, gc, gpgs and guest records. Each starts as a fresh empty object, so
 * input lacking one still yields a non-null record. FacebookData has no BsonElement names, so in
 * BSON its members go under their property names.
 */
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The player's accounts in the social networks the game knows, as the server keeps them.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class SocialAggregator
    {
        public SocialAggregator()
        {
            fb = new FacebookData();
            gc = new GameCenterData();
            gpgs = new GameServicesData();
            guest = new DeviceGuestData();
        }

        [Member(1)]
        [BsonElement("fb")]
        public FacebookData fb { get; set; }

        [Member(2)]
        [BsonElement("gc")]
        public GameCenterData gc { get; set; }

        [Member(3)]
        [BsonElement("gpgs")]
        public GameServicesData gpgs { get; set; }

        [Member(4)]
        [BsonElement("guest")]
        public DeviceGuestData guest { get; set; }

        /// <summary>
        /// The account of the platform's own game network (SocialType.SOC_PREFIX_CUR_GAME_PLATFORM).
        /// </summary>
        public GameServicesData CurGamePlatformData
        {
            // Returns the same object as gpgs, not a copy, so changes made through it show in
            // gpgs. It has no Member number, so Spark neither writes nor reads it.
            get { return gpgs; }
        }
    }

    [BsonIgnoreExtraElements]
    public class FacebookData
    {
        /// <summary>
        /// These start empty rather than null, so id and name read as empty when input lacks them;
        /// gender and locale have no default and stay null.
        /// </summary>
        string _id = string.Empty;
        string _name = string.Empty;

        [Member(1)]
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }

        [Member(2)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Member(3)]
        public string gender { get; set; }

        [Member(4)]
        public string locale { get; set; }
    }
}
