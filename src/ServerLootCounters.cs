using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;
using SharedTypes;

[BsonIgnoreExtraElements]
#if SERVER_LOGIC
[BsonDiscriminator(Required = true)]
#endif
public class ServerLootCounters<T>  {
    [BsonIgnore]
    public const string USER_ID = "userId";
    [BsonIgnore]
    public const string LOOT_COUNTERS = "lootCounters";
    [BsonIgnore]
    public const string COUNTER_NAME = "counterName";
    [BsonIgnore]
    public const string REFERRED_OBJECT_ID="referredObject";
    [BsonIgnore]
    public const string REFERRED_COLLECTION_NAME="referredCollection";
    [BsonIgnore]
    public const string REFERRED_UNIQUE = "referredUnique";

    private uint m_userId;
    private List<T> m_lootCounters;
    private string m_counterName;
    private int m_referredObjectId;
    private string m_referredCollection;
    private int m_referredUnique;

    public ServerLootCounters() {
        m_lootCounters = new List<T>();
        m_referredObjectId = 0;
        m_counterName = string.Empty;
        m_referredUnique = -1;
        m_userId =0;
    }

    [BsonElement(USER_ID)]
    [Member(0)]
    public uint userId {
        get {
            return m_userId;
        }
        set {
            m_userId = value;
        }
    }
   
    [BsonElement(LOOT_COUNTERS)]
    [Member(1)]
    public List<T> lootCounters {
        get {
            return m_lootCounters;
        }
        set {
            m_lootCounters = value;
        }
    }

    [BsonElement(COUNTER_NAME)]
    [Obsolete]
    [Member(2)]
    public string counterName {
        get {
            return m_counterName;
        }
        set {
            m_counterName = value;
        }
    }

    [BsonElement(REFERRED_OBJECT_ID)]
    [Member(3)]
    [Obsolete]
    public int referredObjectId
    {
        get {
            return m_referredObjectId;
        }
        set {
            m_referredObjectId = value;
        }
    }

    [BsonElement(REFERRED_COLLECTION_NAME)]
    [Member(4)]
    [Obsolete]
    public string referredCollection {
        get {
            return m_referredCollection;
        }
        set {
            m_referredCollection = value;
        }
    }

    [BsonElement(REFERRED_UNIQUE)]
    [Obsolete]
    [Member(5)]
    public int referredUnique {
        get {
            return m_referredUnique;
        }
        set {
            m_referredUnique = value;
        }
    }
}
