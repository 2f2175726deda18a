/*
 * Pairs a building id with a reward chest id and decides which paired building, if any, spawns in
 * a zone. BuildingList puts a shared empty sentinel into a weighted draw next to every entry that
 * resolves both ids, fits the terrain and passes checkSpawn. A sentinel result is then mapped back
 * to null.
 */
using Common;
using Veltelix.Common;

using System;
using System.Collections.Generic;

using SharedTypes;

using UnityEngine;

[Serializable]
public class BuildingWithReward
{
	/// <summary>
	/// Both ids default to -1. The data properties resolve them through storage on every access, so
	/// a changed id takes effect at once.
	/// </summary>
	[SerializeField]
	private int _buildingId = -1;
	[SerializeField]
	private int _rewardId = -1;

	public int buildingId
	{
		get { return _buildingId; }
		set { _buildingId = value; }
	}
	public int rewardId
	{
		get { return _rewardId; }
		set { _rewardId = value; }
	}

	public bool IsBuildingAssigned { get { return BuildingData != null; } }
	public bool IsRewardAssigned { get { return RewardData != null; } }
	public BuildingData BuildingData { get { return global::BuildingData.Get(_buildingId); } }
	public ChestData RewardData { get { return ChestData.Get(_rewardId); } }

	/// <summary>
	/// Needs an assigned building, because every check reads BuildingData; randomizeBuilding checks
	/// IsBuildingAssigned first. It passes only if the spawned count is below maxNumber,
	/// minZoneSize &lt;= zoneSize &lt;= maxZoneSize, and cooldown is zero or less. With the
	/// defaults, count 0, size 4 and cooldown 0 pass, but size 5 fails.
	/// </summary>
	public bool checkSpawn(int spawnedCount, int zoneSize, int cooldown)
	{
		if(spawnedCount >= BuildingData.maxNumber)
		{
			return false;
		}
		if(zoneSize < BuildingData.minZoneSize)
		{
			return false;
		}
		if(zoneSize > BuildingData.maxZoneSize)
		{
			return false;
		}
		if(cooldown > 0)
		{
			return false;
		}
		return true;
	}
}

[Serializable]
public class BuildingList
{
	[SerializeField, Spark.Member(3)]
	private bool _enabledForLastZone;
	[SerializeField]
	private List<BuildingWithReward> _list = new List<BuildingWithReward>();
	[SerializeField, Spark.Member(2)]
	private float _withoutBuildingWeight = 100.0f;
	/// <summary>
	/// Sentinel for "no building", compared by reference and drawn with weight
	/// _withoutBuildingWeight.
	/// </summary>
	private static readonly BuildingWithReward _nullBuilding = new BuildingWithReward();

	public bool hasAny { get { return _list.Count > 0; } }
	public List<BuildingWithReward> list { get { return _list; } }
	public bool enabledForLastZone { get { return _enabledForLastZone; } }
	/// <summary>
	/// The callbacks map a building id to its current spawn count and its remaining cooldown.
	/// </summary>
	public BuildingWithReward randomizeBuilding(TerrainType terrain, int size, Func<int, int> getBuildingCount, Func<int, int> getBuildingCooldown)
	{
		var weightedRandomizer = new WeightedRandomizer<BuildingWithReward>();
		weightedRandomizer.Set(_nullBuilding, _withoutBuildingWeight);
		foreach (var b in _list)
		{
			if(!b.IsBuildingAssigned)
			{
				continue;
			}
			if (!b.IsRewardAssigned)
			{
				continue;
			}
			if(!b.BuildingData.CheckTerrain(terrain))
			{
				continue;
			}
			if(!b.checkSpawn(getBuildingCount(b.BuildingData.Id), size, getBuildingCooldown(b.BuildingData.Id)))
			{
				continue;
			}
			weightedRandomizer.Set(b, b.BuildingData.weight);
		}
		var building = weightedRandomizer.Next();
		return building == _nullBuilding ? null : building;
	}
}
