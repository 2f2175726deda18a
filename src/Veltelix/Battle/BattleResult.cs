/*
 * Records the outcome of a battle: participants, reward, end type, duration and round count, plus
 * how many aggressor units survived. The surviving count is fixed in the constructor and drives
 * the gold bonus for surviving units.
 */
using System.Collections.Generic;
using Veltelix.BattleLogic;
using SharedTypes;


namespace Veltelix.Battle
{
    public class BattleResult
    {
        public BattleResult(BattleType battleType, BattleHero agressor, List<BattleHero> 
            defenders, BattleReward reward, BattleEndType endType, float duration, int roundCount)
        {
            Agressor = agressor;
            Defenders = defenders;
            Reward = reward;
            // Counts the aggressor's units that are non-null and not dead; a null aggressor leaves
            // the count at 0.
            if (agressor != null)
            {
                foreach (Unit agressorUnit in agressor.Units)
                {
                    if (agressorUnit != null && !agressorUnit.IsDead)
                    {
                        AliveUnitsCount += 1;
                    }
                }
            }
            BattleType = battleType;
            BattleEnd = endType;
            Duration = duration;
            RoundCount = roundCount;
        }

        public BattleHero Agressor { get; private set; }
        public List<BattleHero> Defenders { get; private set; }
        public BattleReward Reward { get; private set; }
        public BattleType BattleType { get; private set; }
        public BattleEndType BattleEnd { get; private set; }
        public float Duration { get; private set; }
        public int RoundCount { get; private set; }
        public int AliveUnitsCount { get; private set; }

        public int AliveUnitsGoldBonus
        {
            get
            {
                // Returns 0 when the bonus is off for this battle type or there is no current
                // mission. Otherwise 2 survivors give the mission's two-unit bonus, and a count of
                // 0 or more than 3 gives 0.
                if (!GameParamStorage.btlRewardParam.IsAliveUnitBonusEnabled(BattleType) || (UserData.CurrentMission == null))
                    return 0;
                switch (AliveUnitsCount)
                {
                    case 3: return UserData.CurrentMission.allUnitsAliveGoldBonus;
                    case 2: return UserData.CurrentMission.twoUnitsAliveGoldBonus;
                    case 1: return UserData.CurrentMission.oneUnitAliveGoldBonus;
                    default: return 0;
                }
            }
        }
    }
}
