using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;
using SharedTypes;

[BsonIgnoreExtraElements]
#if SERVER_LOGIC
[BsonDiscriminator(Required = true)]
#endif
public class CreatureCounterNew
{
    public const string EJECTED = "ejected";
    public const string FAIL_COUNTER = "failCounter";

    private List<int> m_ejected;
    private List<int> m_failCounter;

    public CreatureCounterNew()
    {
        m_ejected = new List<int>();
        m_failCounter = new List<int>();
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

    [BsonElement(FAIL_COUNTER)]
    [Member (1)]
    public List<int> failCounter
    {
        get {
            return m_failCounter;
        }
        set {
            m_failCounter = value;
        }
    }
}
