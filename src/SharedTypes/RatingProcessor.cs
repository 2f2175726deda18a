/*
 * Computes PvP enemy effect bounds from a mission's effect interval plus a bonus that grows with
 * the win streak. It also sums the effects of a set of units and rounds the total to an integer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SharedTypes
{
	public static class RatingProcessor
	{
		/// <summary>
		/// Key k of the streak (1-based) adds getStreakEffectStepByChest(k / numberOfKeysForChest),
		/// using integer division. With 3 keys per chest and a streak of 7, the keys use chests
		/// 0,0,1,1,1,2,2, which gives base + 2·s0 + 3·s1 + 2·s2. A zero key count returns the base
		/// and avoids dividing by zero.
		/// </summary>
		public static int _getEnemyEffect(GameMission mission,int baseValue,int streakValue)
		{
			if (mission.numberOfKeysForChest == 0)
			{
				return baseValue;
			}
			int chestsCout = streakValue / mission.numberOfKeysForChest;
			int keysForJackpot = streakValue - mission.numberOfKeysForChest*chestsCout;
			int effect = baseValue;
			for (int i = 0; i < chestsCout; i++)
			{
				if (i == 0)
				{
					effect += (mission.numberOfKeysForChest - 1) * mission.getStreakEffectStepByChest(i);
				}
				else
				{
					effect += mission.numberOfKeysForChest*mission.getStreakEffectStepByChest(i);
				}
			}
			effect += (keysForJackpot + (chestsCout > 0 ? 1 : 0)) * mission.getStreakEffectStepByChest(chestsCout);
			return effect;
		}

		public static int getEnemyMinEffect(int missionId,
		                                    PvPIntervalType intervalType,
		                                    int streakValue)
		{
			// A negative streak is treated as 0, so no chest or key counts go negative.
			if (streakValue < 0)
				streakValue = 0;
			GameMission mission = StorageBase<GameMission>.Instance.Get(missionId);
			GameMission.EffectRange effectRange = mission.getPvPInterval(intervalType);
			
			return _getEnemyEffect(mission,effectRange.minValue,streakValue); 
		}
		
		public static int getEnemyMaxEffect(int missionId,
		                                    PvPIntervalType intervalType,
		                                    int streakValue)
		{
			if (streakValue < 0)
				streakValue = 0;
			GameMission mission = StorageBase<GameMission>.Instance.Get(missionId);
			GameMission.EffectRange effectRange = mission.getPvPInterval(intervalType);
			
			return _getEnemyEffect(mission,effectRange.maxValue,streakValue);
		}
		
		/// <summary>
		/// Skips null entries and units without UnitData, logging the latter. Adding 0.5 before the
		/// cast rounds a non-negative total to the nearest integer, so 12.5 gives 13 and 12.4 gives
		/// 12.
		/// </summary>
		public static int calcEffect(IEnumerable<UnitInstance> units)
		{
			float effect = 0;
			foreach (UnitInstance u in units)
			{
				if (u!=null)
				{
					if (u.UnitData == null)
					{
						Debug.LogError("Invalid unit instance, unitId=" + u.UnitId);
					}
					else
					{
						effect += u.Effect;
					}
				}
			}
			return (int) (effect + 0.5f);
		}
		
	}
}
