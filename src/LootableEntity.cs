using System;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

/// <summary>
/// Серверный класс, хранящий указанную сущность и ее вероятность выпадения в лутовой таблице.
/// </summary>
[BsonIgnoreExtraElements]
public class LootableEntity<T> where T:IComparable<T> {
	
    #region BsonElements
    [BsonIgnore] public const string ENTITY = "entity";//запись, хранящая предмет.
	[BsonIgnore] public const string WEIGHT = "weight";//запись, хранящая общую вероятность выпадения.
	[BsonIgnore] public const string INCREMENT = "increment";//запись, хранящая инкремент вероятности выпадения.
    #endregion
	
    #region Variables
    /// <summary>
    /// Сущность, которая появляется в луте и имеет свою долю вероятности появления.
    /// </summary>
    T m_entity;

    /// <summary>
    /// Общая вероятность появления.
    /// </summary>
    int m_weight;
	
    /// <summary>
    /// Доля, часть вероятности.
    /// </summary>
    int m_increment;
    #endregion

    #region Accessors
	/// <summary>
	/// Protobuf members are 0, 2 and 3, with no member 1. Existing numbers must not be reused or
	/// shifted.
	/// </summary>
	[Member(0), BsonElement(ENTITY)]
	public T entity {
		get { return this.m_entity; }
		set { this.m_entity = value; }
	}
	
	[Member(2), BsonElement(WEIGHT)]
	public int weight {
		get { return this.m_weight; }
		set { this.m_weight = value; }
	}

	[Member(3), BsonElement(INCREMENT)]
	public int increment {
		get { return this.m_increment; }
		set { this.m_increment = value; }
	}
    #endregion

    #region Overrides
    /// <summary>
    /// The hash uses only the entity, so entries for the same entity hash alike whatever their
    /// weight. A null entity throws here.
    /// </summary>
    public override int GetHashCode() {
        return m_entity.GetHashCode();
    }
    #endregion
}
