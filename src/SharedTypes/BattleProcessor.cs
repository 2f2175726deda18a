/*
 * Static battle helpers. They classify an enemy against the player using effect offsets from
 * btlRatingParam, build ether receipts for resurrection and healing costs, and scale invasion
 * point amounts by the capture coefficients. The float results are truncated toward zero when cast
 * to int.
 */
namespace SharedTypes
{
	public static class BattleProcessor
	{
		/// <summary>
		/// Фунция подсчета награды за pvp
		/// </summary>
		private static int _getGoldReward(int enemyEffect, float rewardCoeff)
		{
			int reward = (int)(enemyEffect * rewardCoeff);

			// Rounds to the nearest multiple of 10, with halves rounding up. For example, 123
			// becomes 123 - 8 + 5 = 120, and 125 becomes 125 - 0 + 5 = 130.
			reward = reward - ((reward + 5) % 10) + 5;

			return reward;
		}
		
		public enum EnemyStrength
		{
			VeryEasy,
			Easy,
			Normal,
			Hard,
			VeryHard
		};

		/// <summary>
		/// The checks run from easiest to hardest, and the first match wins. VeryEasy and Easy
		/// include their threshold (&lt;=), while Normal and Hard exclude theirs (&lt;). With
		/// player effect 1000 and offsets -200, -100, 100, 200, an enemy at 1100 is Hard and one at
		/// 900 is Easy.
		/// </summary>
		public static EnemyStrength estimateEnemyStrength(Veltelix.Battle.BattleHero player, Veltelix.Battle.BattleHero enemy)
		{
			int playerEffect = player.Effect;
			int enemyEffect = enemy.Effect;
			int veryEsayThresholdEffect = playerEffect + GameParamStorage.btlRatingParam.thresholdVeryEasyBattle;
			int easyThresholdEffect = playerEffect + GameParamStorage.btlRatingParam.thresholdEasyBattle;
			int hardThresholdEffect = playerEffect + GameParamStorage.btlRatingParam.thresholdHardBattle;
			int veryHardThresholdEffect = playerEffect + GameParamStorage.btlRatingParam.thresholdVeryHardBattle;

			if (enemyEffect <= veryEsayThresholdEffect)
			{
				return EnemyStrength.VeryEasy;
			}

			if (enemyEffect <= easyThresholdEffect)
			{
				return EnemyStrength.Easy;
			}

			if (enemyEffect < hardThresholdEffect)
			{
				return EnemyStrength.Normal;
			}

			if (enemyEffect < veryHardThresholdEffect)
			{
				return EnemyStrength.Hard;
			}

			return EnemyStrength.VeryHard;
		}
		
		public static Ether.EtherWorldEconomicsManager.Receipt getUnitResurrectionCost()
		{
			var receipt = new Ether.EtherWorldEconomicsManager.Receipt();
			// The cost comes from btlResurrectionParam and is cast to uint before it is added as
			// ETHER.
			receipt.add(UserResource.ETHER, (uint)GameParamStorage.btlResurrectionParam.resurrectionCost);
			return receipt;	
		}
		
		public static Ether.EtherWorldEconomicsManager.Receipt getUnitHealCost()
		{
			var receipt = new Ether.EtherWorldEconomicsManager.Receipt();
			receipt.add(UserResource.ETHER, (uint) GameParamStorage.btlResurrectionParam.healCost);
			return receipt;	
		}
		
		public static int getInvasionDefenceCost(int stolenFriendPoints)
		{
			// Truncates toward zero: 7 points with a coefficient of 1.5 give 10.
			return (int) (stolenFriendPoints * GameParamStorage.btlCaptureParam.invasionDefenceBattleCostK);
		}
		
		public static int getInvasionStolenResource(int agressorReward)
		{
			return (int) (agressorReward * GameParamStorage.btlCaptureParam.stealFriendPointsK);
		}
	}
}
