/*
 * Record of a count, a success chance and that chance's increment. BSON stores it under fixed
 * element names and ignores extra elements, and each property carries a Member id from 0 to 2.
 */
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

[BsonIgnoreExtraElements]
public class NewCreatureItem
{
	/// <summary>
	/// The element names are constants, so attributes and other code share one spelling.
	/// </summary>
	[BsonIgnore]
	public const string COUNT = "count";
	[BsonIgnore]
	public const string SUCCESS_CHANCE = "newChance";
	[BsonIgnore]
	public const string SUCCESS_INCREMENT = "successIncrement";

	public NewCreatureItem ()
	{
	}

	private int m_count;
	private float m_newChance;
	private float m_successIncrement;

    [Member((ushort)0)]
	[BsonElement(COUNT)]
	public int count
	{
		get { return m_count; }
		set { m_count = value; }
	}

	/// <summary>
	/// successChance is stored under the element name newChance.
	/// </summary>
	[BsonElement(SUCCESS_CHANCE)]
    [Member((ushort)1)]
	public float successChance
	{
		get { return m_newChance; }
		set { m_newChance = value; }
	}

	[BsonElement(SUCCESS_INCREMENT)]
    [Member((ushort)2)]
	public float successIncrement
	{
		get { return m_successIncrement; }
		set { m_successIncrement = value; }
	}
}
