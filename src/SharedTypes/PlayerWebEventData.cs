using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// One event between players, or between a player and the server, as it travels: who sends
    /// it to whom, its type and its message, serialized. The type tells which message class the
    /// bytes hold.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class PlayerWebEventData
    {
        /// <summary>
        /// The message class of each type that carries a message; the other types carry none.
        /// </summary>
        private static readonly Dictionary<EVENT_MESSAGE_TYPES, Func<byte[], object>> s_messageReaders = new Dictionary<EVENT_MESSAGE_TYPES, Func<byte[], object>>
        {
            { EVENT_MESSAGE_TYPES.PLAYER_IS_CAPTURED, bytes => Spark.Deserialize<PlayerIsCapturedEventMessage>(bytes) },
            { EVENT_MESSAGE_TYPES.FRIEND_INVITE, bytes => Spark.Deserialize<FriendInvaiteEventMessage>(bytes) },
            { EVENT_MESSAGE_TYPES.FRIEND_GIFT, bytes => Spark.Deserialize<FriendGiftEventMessage>(bytes) },
            { EVENT_MESSAGE_TYPES.ORDER_VALIDATION_REQUEST, bytes => Spark.Deserialize<ValidateOrderEventMessage>(bytes) },
            { EVENT_MESSAGE_TYPES.RESOURCE_CHANGE, bytes => Spark.Deserialize<ChangeResourceEventMessage>(bytes) },
            { EVENT_MESSAGE_TYPES.ADMIN_CREATURE_GIFT, bytes => Spark.Deserialize<AdministratorCreatureGift>(bytes) },
            { EVENT_MESSAGE_TYPES.ADMIN_UNLOCK_MISSION, bytes => Spark.Deserialize<UnlockProgressEventMessage>(bytes) },
            { EVENT_MESSAGE_TYPES.ADMIN_GOODS, bytes => Spark.Deserialize<AdminGoodsGiftMessage>(bytes) },
            { EVENT_MESSAGE_TYPES.ADMIN_SET_LEVEL, bytes => Spark.Deserialize<AdministratorSetLevel>(bytes) },
            { EVENT_MESSAGE_TYPES.IOS_RESTORE_REQUEST, bytes => Spark.Deserialize<RestoreIOSPurchaseMessageRequest>(bytes) },
            { EVENT_MESSAGE_TYPES.CHANGE_CHEATER_STATUS, bytes => Spark.Deserialize<SetCheaterStatus>(bytes) },
            { EVENT_MESSAGE_TYPES.ORDER_VALIDATION_RESPONSE, bytes => Spark.Deserialize<ServerValidationMessage>(bytes) },
            { EVENT_MESSAGE_TYPES.IOS_RESTORE_RESPONSE, bytes => Spark.Deserialize<RestoreIOSPurchaseMessageResponse>(bytes) },
            { EVENT_MESSAGE_TYPES.PVP_ARENA_REWARD, bytes => Spark.Deserialize<PvPArenaRewardMessage>(bytes) },
            { EVENT_MESSAGE_TYPES.CHANGE_PASSIVE_ABILITY, bytes => Spark.Deserialize<ChangePassiveAbilityMessage>(bytes) },
            { EVENT_MESSAGE_TYPES.REMOVE_CREATURE, bytes => Spark.Deserialize<RemoveCreatureMessage>(bytes) },
            { EVENT_MESSAGE_TYPES.SET_TEST_STATUS, bytes => Spark.Deserialize<SetTestStatusMessage>(bytes) },
        };

        public PlayerWebEventData()
        {
            msgType = EVENT_MESSAGE_TYPES.UNTYPED;
        }

        /// <summary>
        /// Set by the client before sending, so that the server can tell two equal events apart.
        /// </summary>
        [Member(0)]
        [BsonElement("uid")]
        public string UId { get; set; }

        /// <summary>
        /// Place of the event in the receiver's inbox, set by the server.
        /// </summary>
        [Member(1)]
        [BsonElement("inboxId")]
        public uint InboxId { get; set; }

        /// <summary>
        /// Client ids; 0 is the server.
        /// </summary>
        [Member(2)]
        [BsonElement("senderId")]
        public uint senderId { get; set; }

        [Member(3)]
        [BsonElement("receiverId")]
        public uint receiverId { get; set; }

        [Member(4)]
        [BsonElement("msgType")]
        public EVENT_MESSAGE_TYPES msgType { get; set; }

        [Member(5)]
        [BsonElement("data")]
        public byte[] data { get; set; }

        /// <summary>
        /// The message is written as the class it is passed as.
        /// </summary>
        public void serializeToBytes<T>(T message)
        {
            data = Spark.Serialize(message);
        }

        /// <summary>
        /// The message, as the class msgType names; null when the type carries no message or no
        /// bytes came.
        /// </summary>
        public object deserializeFromBytes()
        {
            Func<byte[], object> read;
            if (data == null || !s_messageReaders.TryGetValue(msgType, out read))
                return null;
            return read(data);
        }
    }
}
