/*
 * Serializable record of a named table of creature items, mapped to MongoDB BSON and to Spark
 * member slots 0 to 2; the constants hold the BSON element names.
 */
using UnityEngine;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

[BsonIgnoreExtraElements]
public class NewCreatureTable
{
    [BsonIgnore]
    public const string NEW_CREATURE_TABLE_ID = "_id";

    [BsonIgnore]
    public const string NEW_CREATURE_TABLE_NAME = "name";

    [BsonIgnore]
    public const string NEW_CREATURE_ITEMS = "items";

    private int m_id;
    private string m_name;
    private List<NewCreatureItem> m_Items;

    /// <summary>
    /// Starts with id 0, an empty name and an empty, non-null item list.
    /// </summary>
    public NewCreatureTable()
    {
        m_id = 0;
        m_Items = new List<NewCreatureItem>();
        m_name = string.Empty;
    }

    /// <summary>
    /// Stored as the document's _id through BsonId.
    /// </summary>
    [Spark.Member(0)]
    [BsonId]
    public int id
    {
        get { return m_id; }
        set { m_id = value; }
    }

    [Spark.Member(1)]
    [BsonElement(NEW_CREATURE_TABLE_NAME)]
    public string name
    {
        get { return m_name; }
        set { m_name = value; }
    }

    [Spark.Member(2)]
    [BsonElement(NEW_CREATURE_ITEMS)]
    public List<NewCreatureItem> items
    {
        get { return m_Items; }
        set { m_Items = value; }
    }
}
