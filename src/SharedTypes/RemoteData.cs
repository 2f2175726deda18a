using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// Everything the server configures for the shop, offers, events and news, fetched as one
    /// piece under one revision; any part may be null when the server has none.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class RemoteData : IVersioned
    {
        [Member(0)]
        [BsonElement("revision")]
        public int Revision { get; set; }

        [Member(1)]
        [BsonElement("ts")]
        public long Ts { get; set; }

        [Member(2)]
        [BsonElement("goodsBundle")]
        public GoodsBundle goodsBundle { get; set; }

        [Member(3)]
        [BsonElement("storeLayout")]
        public StoreLayout storeLayout { get; set; }

        [Member(4)]
        [BsonElement("offersBundle")]
        public OfferBundle offersBundle { get; set; }

        [Member(5)]
        [BsonElement("offerRateUs")]
        public OfferRateUs offerRateUs { get; set; }

        [Member(6)]
        [BsonElement("imagesBundle")]
        public ImagesBundle imagesBundle { get; set; }

        [Member(7)]
        [BsonElement("eventData")]
        public GameEventData eventData { get; set; }

        [Member(8)]
        [BsonElement("googleRewards")]
        public GoogleRewards googleRewards { get; set; }

        [Member(9)]
        [BsonElement("fbRewards")]
        public FBRewards fbRewards { get; set; }

        [Member(10)]
        [BsonElement("notificationData")]
        public NotificationData notificationData { get; set; }
    }
}
