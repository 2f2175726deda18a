using System;
using System.Collections.Generic;
using System.Reflection;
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
        /// The message class of each type that carries a message; the other types carry none. A
        /// won arena battle carries the beaten army's id.
        /// </summary>
        private static readonly Dictionary<EVENT_MESSAGE_TYPES, Type> s_messageClasses = new Dictionary<EVENT_MESSAGE_TYPES, Type>
        {
            { EVENT_MESSAGE_TYPES.PLAYER_IS_CAPTURED, typeof(PlayerIsCapturedEventMessage) },
            { EVENT_MESSAGE_TYPES.FRIEND_INVITE, typeof(FriendInvaiteEventMessage) },
            { EVENT_MESSAGE_TYPES.FRIEND_GIFT, typeof(FriendGiftEventMessage) },
            { EVENT_MESSAGE_TYPES.ORDER_VALIDATION_REQUEST, typeof(ValidateOrderEventMessage) },
            { EVENT_MESSAGE_TYPES.RESOURCE_CHANGE, typeof(ChangeResourceEventMessage) },
            { EVENT_MESSAGE_TYPES.ADMIN_CREATURE_GIFT, typeof(AdministratorCreatureGift) },
            { EVENT_MESSAGE_TYPES.ADMIN_UNLOCK_MISSION, typeof(UnlockProgressEventMessage) },
            { EVENT_MESSAGE_TYPES.ADMIN_GOODS, typeof(AdminGoodsGiftMessage) },
            { EVENT_MESSAGE_TYPES.ADMIN_SET_LEVEL, typeof(AdministratorSetLevel) },
            { EVENT_MESSAGE_TYPES.IOS_RESTORE_REQUEST, typeof(RestoreIOSPurchaseMessageRequest) },
            { EVENT_MESSAGE_TYPES.CHANGE_CHEATER_STATUS, typeof(SetCheaterStatus) },
            { EVENT_MESSAGE_TYPES.ORDER_VALIDATION_RESPONSE, typeof(ServerValidationMessage) },
            { EVENT_MESSAGE_TYPES.IOS_RESTORE_RESPONSE, typeof(RestoreIOSPurchaseMessageResponse) },
            { EVENT_MESSAGE_TYPES.PVP_ARENA_REWARD, typeof(PvPArenaRewardMessage) },
            { EVENT_MESSAGE_TYPES.CHANGE_PASSIVE_ABILITY, typeof(ChangePassiveAbilityMessage) },
            { EVENT_MESSAGE_TYPES.REMOVE_CREATURE, typeof(RemoveCreatureMessage) },
            { EVENT_MESSAGE_TYPES.SET_TEST_STATUS, typeof(SetTestStatusMessage) },
            { EVENT_MESSAGE_TYPES.PVP_ARENA_VICTORY, typeof(uint) },
        };

        private static readonly MethodInfo s_deserialize = typeof(Spark).GetMethod("Deserialize");

        /// <summary>
        /// The class of the message an event of the type carries; null when it carries none.
        /// </summary>
        public static Type MessageClass(EVENT_MESSAGE_TYPES type)
        {
            Type messageClass;
            return s_messageClasses.TryGetValue(type, out messageClass) ? messageClass : null;
        }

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
            Type messageClass = MessageClass(msgType);
            if (data == null || messageClass == null)
                return null;
            return s_deserialize.MakeGenericMethod(messageClass).Invoke(null, new object[] { data });
        }
    }
}
