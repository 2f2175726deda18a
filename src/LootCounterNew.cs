using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.IdGenerators;
using static Spark;
using SharedTypes;

[BsonIgnoreExtraElements]
#if SERVER_LOGIC
[BsonDiscriminator(Required = true)]
#endif
public class LootCounterNew
{
    public const string CREATURE_COUNTERS = "creatureCounters";
    public const string SELECTED = "selected";
    public const string ID = "id";
    public const string BOOSTER_TYPE = "boosterType";
    public const string BOOSTER_ID = "boosterId";

    
    /// <summary>
    /// Key - порядковый номер существа, Value - список счетчиков атак
    /// </summary>
    private Dictionary<int, CreatureCounterNew> m_creatureCounters;
    /// <summary>
    /// Key - номер существа, Value - порядковый номер существа
    /// </summary>
    private Dictionary<int, int> m_selected;
    private int m_id;
    private BoosterType m_boosterType;
    private int m_boosterId;
       
    public LootCounterNew() {
        m_creatureCounters = new Dictionary<int, CreatureCounterNew>();
        selected = new Dictionary<int, int>();
    }
    
    [BsonElement(CREATURE_COUNTERS)]
    [Member (0)]
    public Dictionary<int, CreatureCounterNew> creatureCounters
    {
        get {
            return m_creatureCounters;
        }
        set {
            m_creatureCounters = value;
        }
    }

    [BsonElement(SELECTED)]
    [Member (1)]
    public Dictionary<int, int> selected {
        get {
            return m_selected;
        }
        set {
            m_selected = value;
        }
    }

    [BsonElement(ID)]
    [Member (2)]
    public int id
    {
        get {
            return m_id;
        }
        set {
            m_id = value;
        }
    }

    [BsonElement(BOOSTER_TYPE)]
    [Member(3)]
    public BoosterType boosterType{
        get {
            return m_boosterType;
        }
        set {
            m_boosterType = value;
        }
    }
        
    [BsonElement(BOOSTER_ID)]
    [Member(4)]
    public int boosterId
    {
        get {
            return m_boosterId;
        }
        set {
            m_boosterId = value;
        }
    }
}
