using System;
using System.Collections.Generic;
using Common;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

/// <summary>
/// Серверная таблица лута.
/// У таблиц лута есть параметр отвечающий за имя - lootTableName.
/// </summary>
[BsonIgnoreExtraElements]
public class LootTable<T> where T: IComparable<T> {
	
    #region BsonElements
    /// <summary>
    /// Ключ идентификатора таблицы лута.
    /// </summary>
	[BsonIgnore]
	public const string LOOT_TABLE_ID = "_id";
	
    /// <summary>
    /// Запись в таблице все сущностей, с их вероятностями появления и инкрементами.
    /// </summary>
	[BsonIgnore]
	public const string WEIGHT_TABLE = "weightTable";
	
    /// <summary>
    /// Имя таблицы лута.
    /// </summary>
	[BsonIgnore]
	public const string LOOT_TABLE_NAME = "lootTableName";
    #endregion
	
    #region Variables
    /// <summary>
    /// Id лутовой таблицы.
    /// </summary>
	int m_lootTableId;
	
    /// <summary>
    /// Таблица сущностей указанного класса и их вероятности доставания.
    /// </summary>
	List<LootableEntity<T>> m_weightTable;
	
    /// <summary>
    /// Имя лут-таблицы.
    /// </summary>
	string m_lootTableName;
    #endregion

    #region Accessors
	/// <summary>
	/// Protobuf member order is 0, 1, 2 across id, weightTable and name. These numbers must stay
	/// stable so serialized data keeps matching.
	/// </summary>
	[Member(0), BsonId]
	public int lootTableId {
		get { return this.m_lootTableId; }
		set { this.m_lootTableId = value; }
	}
	
	[Member(2), BsonElement(LOOT_TABLE_NAME)]
	public string lootTableName {
		get { return this.m_lootTableName;	}
		set { this.m_lootTableName = value;	}
	}
	
	[Member(1), BsonElement(WEIGHT_TABLE)]
	public List<LootableEntity<T>> weightTable {
		get { return this.m_weightTable; }
		set { this.m_weightTable = value; }
	}
    #endregion

    #region Constructors
    /// <summary>
    /// Defaults keep the table and name non-null for freshly created tables.
    /// </summary>
    public LootTable(){
        m_weightTable = new List<LootableEntity<T>>();
        m_lootTableName = string.Empty;
    }
    #endregion

    #region Classes
    /// <summary>
    /// A half-open range [begin, end), so adjacent intervals sharing a bound never both match one
    /// number. For example, 5 falls only in [5, 10), not in [0, 5).
    /// </summary>
    private class Interval {
        public int begin, end;
        public LootableEntity<T> lootableEntity;
        public bool isFromInterval(int number) {
            return (number >= begin) && (number < end);
        }
    }
    #endregion
}
