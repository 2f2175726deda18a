/*
 * Builds bot armies from a pool of unit templates. Static factories fill the pool through _addUnit
 * from one of three sources: every non-boss matchmaking unit, a mission's unlocked units, or a
 * mission's drop lists plus, for strong missions, epic and legendary units. getArmyInstByEffect
 * splits a target effect into three shares. For each share, _getUnit randomly picks a template
 * whose effect range covers it, or else one of the nearest templates, and creates a fresh instance
 * at the closest level. defaultGenerator is built on first access and then reused from a static
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using UnityEngine;

namespace SharedTypes
{
	public class ArmyGenerator
	{
		public ArmyGenerator()
		{
		}
		
		private static ArmyGenerator _defaultGenerator;
		static ArmyGenerator()
		{
		}

		/// <summary>
		/// Lowest MinEffect among added units. It starts at float.MaxValue so that the first added
		/// unit's value replaces it.
		/// </summary>
		private float _minEffect = float.MaxValue;

		private List<UnitInstance> _allUnits = new List<UnitInstance>();
		public ReadOnlyCollection<UnitInstance> allUnits
		{
			get { return _allUnits.AsReadOnly(); }
		}

		public static ArmyGenerator defaultGenerator
		{
			get
			{
				if (_defaultGenerator == null)
				{
					_defaultGenerator = _createDefaultGenerator();
				}
				return _defaultGenerator;
			}
		}

		/// <summary>
		/// Returns null when no unit outside unitList covers unitEffect and no unit lies outside
		/// the effect's range. Only in-range units are filtered by unitList, so the nearest-unit
		/// fallback can repeat a unit id already in the army.
		/// </summary>
		private UnitInstance _getUnit(float unitEffect, int collectionId, List<int> unitList)
		{
			List<UnitInstance> generateList = new List<UnitInstance>();
			float minCommonDif = float.MaxValue;
			List<UnitInstance> nearestList = new List<UnitInstance>();
			foreach (UnitInstance currentInstance in _allUnits)
			{
				if (unitEffect >= currentInstance.MinEffect && unitEffect <= currentInstance.MaxEffect)
				{
					if (unitList.Contains(currentInstance.UnitId))
						continue;
					generateList.Add(currentInstance);
				}
				else
				{
					// Distance to the closer end of the unit's range. For a range of 100–200 and
					// an effect of 250, this gives min(150, 50) = 50.
					float intervalDif = Math.Min(Math.Abs(currentInstance.MinEffect - unitEffect)
						,Math.Abs(currentInstance.MaxEffect - unitEffect));
					
					if (intervalDif < minCommonDif)
					{
						minCommonDif = intervalDif;
						nearestList.Clear();
						nearestList.Add(currentInstance);
					}
					else if (intervalDif == minCommonDif)
					{
						nearestList.Add(currentInstance);
					}
				}
			}
			if (generateList.Count == 0)
			{
				if (nearestList.Count > 0)
				{
					generateList.AddRange(nearestList);
				}
				else
				{
					return null;
				}
				
			}
			// Uniform random choice among covering units, or among the nearest units when none
			// cover the effect.
			UnitInstance unitToCopy = generateList[RandomStatic.Next(generateList.Count)];
			
			
			int level = unitToCopy.GetNearestLevelForEffect(unitEffect);
			// The new instance takes the template's unit id at the level closest to the effect,
			// with Common variation and no property.
			var instance = UnitInstance.Create(collectionId, 
			                                   unitToCopy.UnitId,
			                                   level,
			                                   Veltelix.BattleLogic.UnitVariation.Common,
			                                   Veltelix.BattleLogic.UnitProperty.None, false);

			return instance;
		}

		/// <summary>
		/// Each of three shares is the effect divided by a random value in [2.8, 3.2), truncated to
		/// an integer and capped at what remains. For an effect of 300 with divisor 2.8 every time,
		/// the shares are 107, 107, then 86, capped from 107. With divisor 3.2 every time they are
		/// 93, 93, 93.
		/// </summary>
		public List<UnitInstance> getArmyInstByEffect(float effect)
		{
			int unitCount = 3;
			float[] effects = new float[unitCount];
			float fullEffect = 0;
			for (int i = 0; i < unitCount; i++)
			{
				float unitEffect = (int)(effect/(2.8f + RandomStatic.NextDouble()*0.4f));
				effects[i] = unitEffect;
				if (effects[i] > effect - fullEffect)
				{
					effects[i] = effect - fullEffect;
				}
				fullEffect += effects[i];
			}

			// Adds the leftover to a random share so the shares sum to the target. In the 3.2
			// case, 21 goes to one of the 93s.
			effects[RandomStatic.Next(effects.Length)] += effect - fullEffect;

			List<UnitInstance> armyList = new List<UnitInstance>();
			List<int> unitIdList = new List<int>();
			// Advances only when a unit is added, so the collection ids stay consecutive from 0.
			var collectionId = 0;
			foreach (float battleUnitEffect in effects)
			{
				float dummyBattleUnitEffect = battleUnitEffect;
				UnitInstance dummyBattleUnit = _getUnit(dummyBattleUnitEffect, collectionId, unitIdList);
				// A share with no usable unit is skipped, so the army can hold fewer than three
				// units.
				if (dummyBattleUnit == null)
					continue;
				armyList.Add(dummyBattleUnit);
				// Recording the id keeps later shares from picking the same unit from their
				// covering set.
				unitIdList.Add(dummyBattleUnit.UnitId);
				collectionId ++;
			}
            return armyList;
		}

		/// <summary>
		/// Creates a template instance at the unit's initial level. If creation fails, it logs an
		/// error and leaves the pool and _minEffect unchanged.
		/// </summary>
		private void _addUnit(UnitData unitData)
		{
			UnitInstance unit = UnitInstance.CreateNotForCollection(unitData.Id
			                                                        , unitData.InitialLevel
			                                                        , Veltelix.BattleLogic.UnitVariation.Common
			                                                        , true
			                                                        , false);
			if (unit == null)
			{
				UnityEngine.Debug.LogError("Couldn't create a unit instance for id=" + unitData.Id);
				return;
			}
			_allUnits.Add(unit);
			_minEffect = Math.Min(_minEffect, unit.MinEffect);
		}
		
		/// <summary>
		/// The pool includes every stored unit except bosses and units not allowed in matchmaking.
		/// </summary>
		private static ArmyGenerator _createDefaultGenerator()
		{
			ArmyGenerator result = new ArmyGenerator();
			
			foreach (UnitData unitData in StorageBase<UnitData>.Instance.Items)
			{
				if (unitData.DevStatus == Veltelix.Battle.UnitDevStatus.Boss)
				{
					// do not use the boss for bots
					continue;
				}
				if (!unitData.CanUseInMatchmaking)
				{
					continue;
				}
				result._addUnit(unitData);
			}

			return result;
		}
		
		/// <summary>
		/// Builds a pool from the mission's unlocked units. It drops ids without UnitData and units
		/// whose prefab config is missing or not marked Include.
		/// </summary>
		public static ArmyGenerator createGeneratorForMissionOnlyInitialPack(GameMission mission)
		{
			ArmyGenerator result = new ArmyGenerator();
			foreach (UserStats.UnitUnlocked unit in mission.getUnlockedUnits()) 
			{
				UnitData unitData = UnitData.Get(unit.UnitId);
				if (unitData == null)
				{
					continue;
				}
				UnitStorage.Config prefabConfig = UnitStorage.GetPrefabConfig(unitData.Prefab);
				if (prefabConfig == null || !prefabConfig.Include)
				{
					continue;
				}
				result._addUnit(UnitData.Get(unit.UnitId));
			}
			return result;
		}
		
		public static ArmyGenerator createGeneratorForMission(GameMission mission)
		{
			ArmyGenerator result = new ArmyGenerator();
			List<UserStats.UnitUnlocked> unitsUnlocked = new List<UserStats.UnitUnlocked>(mission.getUnlockedUnits());
			List<int> dummyList = new List<int>();
			List<int> firstTimeBoosterDrop = new List<int>();
			List<int> bossBattleDrop = new List<int>();
			List<int> possibleBattleStreak = new List<int>();
			// The four lists go in by ref, and their combined ids below become the pool.
			UnitDrop.getUnitDropForMission(mission, unitsUnlocked, ref dummyList, ref firstTimeBoosterDrop, 
				ref bossBattleDrop, ref possibleBattleStreak);
			// Union removes duplicates across the four lists, so each id from this pass is added
			// once.
			foreach (int unitId in dummyList.Union(firstTimeBoosterDrop).Union(bossBattleDrop).Union(possibleBattleStreak).Distinct())
			{
				UnitData unitData = UnitData.Get(unitId);
				if (unitData == null)
				{
					continue;
				}
				result._addUnit(UnitData.Get(unitId));
			}
			// For strong missions, epic and legendary matchmaking units are added as well. A unit
			// already added from the drop lists becomes a second pool entry, which makes it more
			// likely to be picked.
			if (mission.bossReferenceEffect > GameParamStorage.btlBotParam.legendaryBoreder)
			{
				foreach (UnitData unitData in StorageBase<UnitData>.Instance.Items)
				{
					if (unitData.Rarity == Veltelix.Battle.UnitRarity.Legendary || unitData.Rarity == Veltelix.Battle.UnitRarity.Epic)
					{
						if (unitData.CanUseInMatchmaking)
						{
							result._addUnit(unitData);
						}
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Among missions in Normal episodes listed in gameEpisodeIds, finds the one whose
		/// bossReferenceEffect is closest to the effect, and returns -1 if none qualify. The strict
		/// comparison keeps the earlier mission on ties. For an effect of 500, a mission at 450
		/// stays ahead of a later one at 550.
		/// </summary>
		public static int getMissionIdForEffect(int effect)
		{
			GameMission resultMissionData = null;
			foreach (GameMission missionData in StorageBase<GameMission>.Instance.Items)
			{
				if (missionData.episode.type != GameEpisode.Type.Normal)
				{
					continue;
				}
				if (!GameParamStorage.gameEpisodeIds.Contains(missionData.episode.Id))
				{
					continue;
				}
				if (resultMissionData == null)
				{
					resultMissionData = missionData;
				}
				else
				{
					if (Math.Abs(missionData.bossReferenceEffect - effect) < Math.Abs(resultMissionData.bossReferenceEffect - effect))
					{
						resultMissionData = missionData;
					}
				}
			}
			return resultMissionData == null ? -1 : resultMissionData.Id;
		}
	}
}
