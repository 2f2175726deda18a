/*
 * Defines one reward chest, kept in StorageBase<ChestData>, as three lists of reward templates:
 * resources, unit boosters and buffs. Each template stores a chance and a min-max range, and the
 * processing methods turn templates into Instance objects that hold a concrete value.
 * ProcessResources rolls each resource on its own, and crystal and ether wind chances are lowered
 * by a replay penalty. ProcessBoosters expands each passing booster into several unit instances.
 * getBuffByWeight and getResourceByWeight use the chances as weights to pick a single entry, while
 * getResourcesByChance rolls each resource and then trims or pads the result to an exact count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Veltelix.BattleLogic;
using Veltelix.Common;

using UnityEngine;

using SharedTypes;

[Serializable]
public class ChestData : IStorageData
{

	[Serializable]
	public abstract class RewardBase
	{
		/// <summary>
		/// The float overload of UnityEngine.Random.Range includes both ends of the range.
		/// </summary>
		public float RandomValue { get { return UnityEngine.Random.Range(m_minValue, m_maxValue); } }
		/// <summary>
		/// The int overload excludes its upper bound, hence the +1. The floats are truncated first,
		/// so min 1.9 and max 3.2 give 1, 2 or 3.
		/// </summary>
		public int RandomIntValue { get { return UnityEngine.Random.Range((int)m_minValue, (int)m_maxValue + 1); } }
		
		public int Chance { get { return m_chance; } set { m_chance = value; } }
		
		public float MinValue { get { return m_minValue; } set { m_minValue = value; } }
		
		public float MaxValue { get { return m_maxValue; } set { m_maxValue = value; } }

		[SerializeField]
		private int m_chance;

		[SerializeField]
		private float m_minValue;
		[SerializeField]
		private float m_maxValue;

		/// <summary>
		/// Rolls Chance through MathMisc.checkChance.
		/// </summary>
		public bool CheckChance()
		{
			return MathMisc.checkChance(Chance);
		}

		protected RewardBase()
		{
		}

		/// <summary>
		/// Base of the rolled results; Value holds the amount fixed when the instance is created.
		/// </summary>
		public abstract class Instance
		{
			[Spark.Member(1)]
			protected int m_value;
			public Instance(int value)
			{
				m_value = value;
			}

			public Instance()
			{
			}

			public int Value { get { return m_value; } }
		}
	}

	[Serializable]
	public sealed class RewardResource : RewardBase
	{
		public UserResource Resource { get { return m_resource; } set { m_resource = value; } }

		[SerializeField]
		private UserResource m_resource;

		/// <summary>
		/// Both bounds default to 100, so an unedited template yields 100 times the mission
		/// multiplier.
		/// </summary>
		public RewardResource()
		{
			const float value = 100;
			MinValue = value;
			MaxValue = value;
		}

		/// <summary>
		/// The multiplier is 1 unless a mission is given and the resource is GOLD or ETHER, which
		/// use the mission's pvpVictoryGoldReward or zoneEtherReward. The random value times the
		/// multiplier is truncated: a range of 100-100 with multiplier 3 gives 300, and 150.7 would
		/// give 150.
		/// </summary>
		public Instance GetInstance(GameMission mission = null)
		{
			var curValue = 1;

			if (mission != null)
			{
				switch (Resource)
				{
					case UserResource.GOLD:
						curValue = mission.pvpVictoryGoldReward;
						break;
					case UserResource.ETHER:
						curValue = mission.zoneEtherReward;
                        break;
				}
			}

			return new Instance(this, (int) (RandomValue * curValue));
		}

		public class Instance : RewardBase.Instance
		{
			[Spark.Member(100)]
			private UserResource m_resource;
			public Instance(RewardResource reward, int value)
				: base(value)
			{
				m_resource = reward.Resource;
			}

			public Instance()
			{
			}

			public UserResource Resource { get { return m_resource; } }
		}

		/// <summary>
		/// The factories clamp negative bounds to 0 and keep min and max in the order given.
		/// GetResource takes the resource type as an argument; GetEther, GetCrystal and
		/// GetEtherWind each set a fixed type.
		/// </summary>
		public static RewardResource GetResource(UserResource resourceType, int minValue, int maxValue)
		{
			var resource = new RewardResource();
			resource.m_resource = resourceType;
			resource.MinValue = Mathf.Max(0, minValue);
			resource.MaxValue = Mathf.Max(0, maxValue);
			return resource;
		}

		public static RewardResource GetEther(int minValue, int maxValue)
		{
			var resource = new RewardResource();
			resource.m_resource = UserResource.ETHER;
			resource.MinValue = Mathf.Max(0, minValue);
			resource.MaxValue = Mathf.Max(0, maxValue);
			return resource;
		}

		public static RewardResource GetCrystal(int minValue, int maxValue)
		{
			var resource = new RewardResource();
			resource.m_resource = UserResource.CRYSTALS;
			resource.MinValue = Mathf.Max(0, minValue);
			resource.MaxValue = Mathf.Max(0, maxValue);
			return resource;
		}

		public static RewardResource GetEtherWind(int minValue, int maxValue)
		{
			var resource = new RewardResource();
			resource.m_resource = UserResource.ETHER_WIND;
			resource.MinValue = Mathf.Max(0, minValue);
			resource.MaxValue = Mathf.Max(0, maxValue);
			return resource;
		}
	}

	[Serializable]
	public sealed class RewardBooster : RewardBase
	{
		public BoosterSkinType SkinType { get { return m_skinType; } set { m_skinType = value; } }

		/// <summary>
		/// Resolved through StoreItemData storage on each access; setting null stores -1.
		/// </summary>
		public StoreItemData Booster { get { return StoreItemData.Get(m_boosterId); } set { m_boosterId = (value == null ? -1 : value.Id); } }

		public int EtherCreatureChance { get { return m_EtherCreatureChance; } set { m_EtherCreatureChance = value; } }

		[SerializeField]
		private BoosterSkinType m_skinType;

		[SerializeField]
		private int m_boosterId = -1;

		[SerializeField] 
		private int m_EtherCreatureChance = 10;

		public RewardBooster()
		{
			const float value = 1f;
			MinValue = value;
			MaxValue = value;
		}

		/// <summary>
		/// A missing booster logs an error and returns an empty list, while a non-Unit booster or
		/// an empty unit list logs an error and returns null. Otherwise it makes RandomIntValue
		/// instances. Each one gets a unit drawn from the booster's list, its level from
		/// curMission.boosterLvlDrop, and value 1.
		/// </summary>
		public List<Instance> GetInstances(GameMission curMission, GameMission maxMission)
		{
			if (Booster == null)
			{
				Debug.LogError("Booster with id " + m_boosterId + " not exist");
				return new List<Instance>();
			}
			if (Booster.Type != StoreItemData.ItemType.Unit)
			{
				Debug.LogError("Booster type must be set to Unit");
				return null;
			}
			if (Booster.Units.Count == 0)
			{
				Debug.LogError("Booster's unit list is empty");
				return null;
			}

			var instances = new List<Instance>();
			var count = RandomIntValue;
			for (var i = 0; i < count; i++)
			{
				var item = Booster.Units[RandomStatic.Next(Booster.Units.Count)];
				var id = item.UnitId;
				var level = curMission.boosterLvlDrop;
				var theIsEther = false;
				// A unit's own positive EtherChance takes precedence over the template-wide
				// EtherCreatureChance, which defaults to 10.
				if (item.EtherChance > 0)
				{
					theIsEther = item.checkEtherChance();
				}
				else
				{
					theIsEther = CheckEtherCreatureChance();
				}
				instances.Add(new Instance(id, level, 1, m_skinType, theIsEther));
			}
			
			return instances;
		}

		public bool CheckEtherCreatureChance()
		{
			return MathMisc.checkChance(EtherCreatureChance);
		}

		public class Instance : RewardBase.Instance
		{
			public int UnitId { get { return m_unitId; } }
			public int Level { get { return m_level; } }
			public bool IsEther { get { return m_isEther; } }
			public BoosterSkinType SkinType { get { return m_skinType; } }

			private int m_unitId;
			private int m_level;
			private BoosterSkinType m_skinType;
			private bool m_isEther;
			private string m_prefab = string.Empty;

			public Instance(int unitId, int level, int value, BoosterSkinType skinType, bool theIsEther)
				: base(value)
			{
				m_unitId = unitId;
				m_level = level;
				m_skinType = skinType;
				m_isEther = theIsEther;
			}
		}
	}

	[Serializable]
	public sealed class RewardBuff : RewardBase
	{
		public UnitRace Race { get { return m_race; } set { m_race = value; } }

		[SerializeField]
		private UnitRace m_race = UnitRace.Vital;

		/// <summary>
		/// Value is always 1; the min-max range is not read.
		/// </summary>
		public Instance GetInstance()
		{
			return new Instance(Race);
		}

		public class Instance : RewardBase.Instance
		{
			public UnitRace Race { get { return m_race; } }

			[Spark.Member(100)]
			private UnitRace m_race = UnitRace.Vital;

			public Instance(UnitRace Race)
				: base(1)
			{
				m_race = Race;
			}
		}
	}

	public ChestData()
	{
	}

	[TableSerializer.TableParameter("Id", 1)]
	public int Id
	{
		get { return m_id; }

		protected set { m_id = value; }
	}

	[TableSerializer.TableParameter("Name", 2)]
	public string Name
	{
		get { return m_name; }

		protected set { m_name = value; }
	}

	public static ChestData Get(int id)
	{
		return StorageBase<ChestData>.Instance.Get(id);
	}

	public static bool Exist(int id)
	{
		return StorageBase<ChestData>.Instance.Contains(id);
	}

	/// <summary>
	/// Crystals and ether wind roll a penalised chance, and every other resource rolls its raw
	/// Chance. Each template that passes adds one instance scaled by the mission.
	/// </summary>
	public List<RewardResource.Instance> ProcessResources(GameMission mission)
	{
		var result = new List<RewardResource.Instance>();
		foreach (var rr in this.m_resources)
		{
			if (rr.Resource == UserResource.CRYSTALS)
			{
				//check enable penalty
				var crystalChance = ChestData.GetCrystalDropChanceWithPenalty(rr.Chance);
				if (MathMisc.checkChance(crystalChance))
				{
					result.Add(rr.GetInstance(mission));
				}
			}
			else if (rr.Resource == UserResource.ETHER_WIND)
			{
				var etherWindChance = ChestData.GetEtherWindDropChanceWithPenalty(rr.Chance);
				if (MathMisc.checkChance(etherWindChance))
				{
					result.Add(rr.GetInstance(mission));
				}
			}
			else if (rr.CheckChance())
			{
				result.Add(rr.GetInstance(mission));
			}
		}

		return result;
	}

	public List<RewardBooster.Instance> ProcessBoosters(GameMission curMission, GameMission maxMission)
	{
		var result = new List<RewardBooster.Instance>();
		foreach (var rb in m_boosters)
		{
			if (rb.CheckChance())
			{
				result.AddRange(rb.GetInstances(curMission, maxMission));
			}
		}

		return result;
	}

	/// <summary>
	/// Only buffs with a positive Chance enter the draw, weighted by that chance. An instance is
	/// built for each candidate before the pick.
	/// </summary>
	public RewardBuff.Instance getBuffByWeight()
	{
		var randomizer = new WeightedRandomizer<RewardBuff.Instance>();

		foreach (var rb in m_buffs)
		{
			if (rb.Chance > 0)
			{
				randomizer.Set(rb.GetInstance(), rb.Chance);
			}
		}

		return randomizer.Next();
	}

	/// <summary>
	/// Same as getBuffByWeight but over resources. GetInstance receives no mission here, so the
	/// multiplier is 1.
	/// </summary>
	public RewardResource.Instance getResourceByWeight()
	{
		var randomizer = new WeightedRandomizer<RewardResource.Instance>();

		foreach (var rb in m_resources)
		{
			if (rb.Chance > 0)
			{
				randomizer.Set(rb.GetInstance(), rb.Chance);
			}
		}

		return randomizer.Next();
	}

	public List<RewardResource.Instance> getResourcesByChance(int count)
	{
		// Negative counts become 0.
		count = Mathf.Max(count, 0);
		var resources = new List<RewardResource>();
		// Rolls every resource in ascending chance order, so the rolled list stays sorted by
		// chance.
		foreach (var item in m_resources.OrderBy(i => i.Chance))
		{
			if (MathMisc.checkChance(item.Chance))
			{
				resources.Add(item);
			}
		}

		// With too few, it pads with unrolled resources, lowest chance first, until count is
		// reached or the resources run out. With too many, it drops from the front, which removes
		// the lowest chances first. For count 2 with chances 10, 40 and 70 all rolled, 40 and 70
		// are kept.
		if (resources.Count < count)
		{
			foreach (var item in m_resources.OrderBy(i => i.Chance))
			{
				if (resources.Contains(item))
				{
					continue;
				}
				resources.Add(item);

				if (resources.Count == count)
				{
					break;
				}
			}
		}
		else
		{
			while (resources.Count > count)
			{
				resources.RemoveAt(0);
			}
		}

		// These instances get no mission, so their multiplier is 1.
		return resources.Select(r => r.GetInstance()).ToList();
	}

	/// <summary>
	/// The penalty applies only when DataSync is initialised, stats exist, the current mission id
	/// is already in CompletedMissions, and chance exceeds the configured minimum. Chance then
	/// drops by the penalty fraction, is rounded half up, and is floored at that minimum. With
	/// chance 50, penalty 0.3 and minimum 20, (int)(50 - 15 + 0.5) gives 35.
	/// </summary>
	public static int GetCrystalDropChanceWithPenalty(int chance)
	{
		var storyMissionFirstPassing = DataSync.IsInit && 
			DataSync.UserStats.HasWorkingCopy && 
				UserData.Stats != null && 
					UserData.Stats.CompletedMissions.Contains(UserData.CurrentMission.Id);
		if (storyMissionFirstPassing && chance > GameParamStorage.mgCommonParam.minCrystalDropChanceWithPenalty)
		{
			chance = Mathf.Max((int)(chance - chance * GameParamStorage.mgCommonParam.crystalDropPenaltyOnReplay + 0.5f), GameParamStorage.mgCommonParam.minCrystalDropChanceWithPenalty);
		}
		return chance;
	}

	/// <summary>
	/// Follows the crystal rule, using the ether wind minimum and penalty parameters instead.
	/// </summary>
	public static int GetEtherWindDropChanceWithPenalty(int chance)
	{
		var storyMissionFirstPassing = DataSync.IsInit && 
			DataSync.UserStats.HasWorkingCopy && 
				UserData.Stats != null && 
					UserData.Stats.CompletedMissions.Contains(UserData.CurrentMission.Id);
		if (storyMissionFirstPassing && chance > GameParamStorage.mgCommonParam.minEtherWindDropChanceWithPenalty)
		{
			chance = Mathf.Max((int)(chance - chance * GameParamStorage.mgCommonParam.etherWindDropPenaltyOnRepaly + 0.5f), GameParamStorage.mgCommonParam.minEtherWindDropChanceWithPenalty);
		}
		return chance;
	}

	[SerializeField]
	private int m_id = -1;

	[SerializeField]
	private string m_name = string.Empty;

	[SerializeField]
	private List<RewardResource> m_resources = new List<RewardResource>();

	[SerializeField]
	private List<RewardBooster> m_boosters = new List<RewardBooster>();

	[SerializeField]
	private List<RewardBuff> m_buffs = new List<RewardBuff>();
}
