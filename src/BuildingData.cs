/*
 * Holds one building definition kept in StorageBase<BuildingData> and answers lookups by id,
 * terrain checks and random picks over the whole storage. Each definition carries a list of prefab
 * descriptions, and each description lists the terrains it supports. A building counts as usable
 * on a terrain when at least one of its descriptions names that terrain. GetRandomBuilding scans
 * every stored item, keeps those that match both type and terrain, and picks one by
 * RandomStatic.Next over the match count. The zone size bounds, weight, maxNumber and cooldown are
 * read by BuildingWithReward and BuildingList when they choose a building to spawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veltelix.BattleLogic;

using UnityEngine;

using TableSerializer;

using SharedTypes;

[Serializable]
public class BuildingData : IStorageData
{
	public BuildingData()
	{
	}

	/// <summary>
	/// Setters are protected, so outside code can read these columns but not change them.
	/// </summary>
	[TableParameter("Id", 1)] 
	public int Id
	{
		get { return m_id; }
		protected set { m_id = value; }
	}

	[TableParameter("Name", 2)] 
	public string Name
	{
		get { return m_name; }
		protected set { m_name = value; }
	}

	[TableParameter("Type", 3)] 
	public BuildingType BuildingType
	{
		get { return m_buildingType; }
		protected set { m_buildingType = value; }
	}

	[TableParameter("minZoneSize", 4)] 
	public int minZoneSize
	{
		get { return m_minZoneSize; }
		protected set { m_minZoneSize = value; }
	}

	[TableParameter("maxZoneSize", 5)] 
	public int maxZoneSize
	{
		get { return m_maxZoneSize; }
		protected set { m_maxZoneSize = value; }
	}

	[TableParameter("weight", 6)] 
	public float weight
	{
		get { return m_weight; }
		protected set { m_weight = value; }
	}

	[TableParameter("maxNumber", 7)] 
	public int maxNumber
	{
		get { return m_maxNumber; }
		protected set { m_maxNumber = value; }
	}

	[TableParameter("cooldownInBlocks", 8)]
	public int cooldownInBlocks
	{
		get { return m_cooldownInBlocks; }
		protected set { m_cooldownInBlocks = value; }
	}

	[TableParameter("numberOfActivations", 9)]
	public int numberOfActivations
	{
		get { return m_numberOfActivations; }
		protected set { m_numberOfActivations = value; }
	}

	public static BuildingData Get(int id)
	{
		return StorageBase<BuildingData>.Instance.Get(id);
	}

	public static bool Exist(int id)
	{
		return StorageBase<BuildingData>.Instance.Contains(id);
	}

	/// <summary>
	/// Returns the first description, in list order, whose terrain list contains the terrain, or
	/// null when none does. When several descriptions match, only the first is ever returned here.
	/// </summary>
	public PrefabDescription GetPrefabDescription(TerrainType terrain)
	{
		return m_prefabs.FirstOrDefault(d => d.CheckTerrain(terrain));
	}

	/// <summary>
	/// Built on GetPrefabDescription, so it is true exactly when some description lists the
	/// terrain.
	/// </summary>
	public bool CheckTerrain(TerrainType terrain)
	{
		return GetPrefabDescription(terrain) != null;
	}

	/// <summary>
	/// Yields one prefab string per description, so a prefab listed twice appears twice.
	/// </summary>
	public IEnumerable<string> GetAllUsedPrefabs()
	{
		return m_prefabs.Select(d => d.Prefab);
	}

	/// <summary>
	/// Builds a fresh candidate list on each call and returns null, not an exception, when no
	/// stored building has this type and terrain.
	/// </summary>
	public static BuildingData GetRandomBuilding(TerrainType terrain, BuildingType type)
	{
		var usedIDs = new List<BuildingData>(); 
		foreach(var b in StorageBase<BuildingData>.Instance.Items)
		{
			if (b.BuildingType != type)
				continue;
			if (!b.CheckTerrain(terrain))
				continue;
			usedIDs.Add(b);
		}

		return usedIDs.Count > 0? usedIDs[RandomStatic.Next(usedIDs.Count)] : null;
	}

	[SerializeField]
	private int m_id = -1;

	[SerializeField]
	private string m_name = string.Empty;

	[SerializeField]
	private BuildingType m_buildingType;
	
	[SerializeField]
	private List<PrefabDescription> m_prefabs = new List<PrefabDescription>();

	/// <summary>
	/// Both zone size bounds default to 4, so an unedited building passes checkSpawn only for zones
	/// of exactly size 4.
	/// </summary>
	[SerializeField]
	private int m_minZoneSize = 4;

	[SerializeField]
	private int m_maxZoneSize = 4;

	/// <summary>
	/// Weight 100 and maxNumber 1 are the defaults that BuildingList reads in its weighted draw and
	/// spawn-count check.
	/// </summary>
	[SerializeField]
	private float m_weight = 100.0f;

	[SerializeField]
	private int m_maxNumber = 1;

	[SerializeField]
	private int m_cooldownInBlocks = 0;

	[SerializeField]
	private int m_numberOfActivations = 1;

	[Serializable]
	public class PrefabDescription
	{

		
		public enum Type
		{
			/// <summary>
			/// Normal building without extra behaviour
			/// </summary>
			Normal,
			BlueVortex
		}
		public Type PType
		{
			get { return m_type; }
		}

		public string Prefab
		{
			get { return m_prefab; }
		}

		[SerializeField]
		private Type m_type;

		[SerializeField] 
		private List<TerrainType> m_terrains = new List<TerrainType>();

		[SerializeField]
		private string m_prefab = string.Empty;

		/// <summary>
		/// Linear search over the terrain list; an empty list matches no terrain.
		/// </summary>
		public bool CheckTerrain(TerrainType terrain)
		{
			return m_terrains.Contains(terrain);
		}
	}


}
