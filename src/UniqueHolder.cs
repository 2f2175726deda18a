using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

#if SERVER_LOGIC
[BsonDiscriminator(Required = true)]
#endif
public class UniqueHolder
{
    public const string EJECTED = "ejected";
    public const string UNIQUE_ID = "uniqueId";
    public const string CLIENT_ID = "clientId";

    private List<int> m_ejected;
    private int m_uniqueId;
    private uint m_clientId;

    public UniqueHolder() {
        m_ejected = new List<int>();
        m_uniqueId = 0;
        m_clientId = 0;
    }

    [Member (0)]
    [BsonElement(EJECTED)]
    public List<int> ejected
    {
        get {
            return m_ejected;
        }
        set {
            m_ejected = value;
        }
    }

    [BsonElement(UNIQUE_ID)]
    [Member (1)]
    public int uniqueId
    {
        get {
            return m_uniqueId;
        }
        set {
            m_uniqueId = value;
        }
    }

    [BsonElement(CLIENT_ID)]
    [Member(2)]
    [Obsolete]
    public uint clientId
    {
        get {
            return m_clientId;
        }
        set {
            m_clientId = value;
        }
    }
}
