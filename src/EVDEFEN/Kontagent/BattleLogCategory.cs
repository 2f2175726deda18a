using Veltelix.Battle;

namespace EVDEFEN.Kontagent
{
    /// <summary>
    /// Battle events: start and end, opponent repicks, crystals bought during a battle and
    /// creatures moved between the army and the inventory before it.
    /// </summary>
    public class BattleLogCategory : LogCategoryBase
    {
        protected override string Category
        {
            get { return "BattleLog"; }
        }

        /// <summary>
        /// The battle's own fields (type, ratings, opponent, wave, streak and arena place) come
        /// with every event of this category.
        /// </summary>
        private JsonData GetCommonData()
        {
            var data = new JsonData();
            return data
                  .AddMissionCode()
                  .AddMissionTotalNumber()
                  .AddGrindNumber()
                  .AddGold()
                  .AddEther()
                  .AddFriendsPoint()
                  .AddCreaturesCount()
                  .AddDebugRestarts()
                  .AddIsCheatsOn()
                  .AddABTestGroup()
                  .AddBuildingBuffs()
                  .AddBattleType()
                  .AddPlayerRating()
                  .AddEnemyRating()
                  .AddEnemyId()
                  .AddBossWaveNumber()
                  .AddStrikeNumber()
                  .AddLeague();
        }

        public void OnBattleBegin()
        {
            SendEvent("BattleBegin", GetCommonData().Get());
        }

        /// <summary>
        /// gold already holds the bonus for surviving units.
        /// </summary>
        public void OnBattleEnd(bool isVictory, int gold, int friendPoints, int pvpPoints, int roundCount)
        {
            var data = GetCommonData()
                  .AddResult(isVictory)
                  .AddGoldReward(gold)
                  .AddFriendPointReward(friendPoints)
                  .AddArenaPointsReward(pvpPoints)
                  .Get();
            data["rounds"] = roundCount.ToString();
            SendEvent("BattleEnd", data);
        }

        /// <summary>
        /// Sends the opponent that was replaced; the battle's fields already show the new one.
        /// </summary>
        public void OnOpponentRepicked(BattleHero prevEnemy)
        {
            var data = GetCommonData().Get();
            data["repickedOpponentId"] = prevEnemy.Id.ToString();
            data["repickedOpponentRating"] = prevEnemy.Effect.ToString();
            SendEvent("OpponentRepicked", data);
        }

        /// <summary>
        /// The arena's server picked a new set of opponents since the player's last pick.
        /// </summary>
        public void OnArenaOpponentGenerated()
        {
            SendEvent("ArenaOpponentGenerated", GetCommonData().AddArenaBasket().Get());
        }

        /// <summary>
        /// cost is what the crystals cost in the currency of their package; allDaysCrystals counts
        /// every crystal bought so far.
        /// </summary>
        public void OnCrystalBought(int cost, int allDaysCrystals)
        {
            var data = GetCommonData().Get();
            data["cost"] = cost.ToString();
            data["crystalsTotalBought"] = allDaysCrystals.ToString();
            SendEvent("CrystalBought", data);
        }

        public void CreatureSwitchedToInventory(Unit unit)
        {
            SendEvent("CreatureSwitchedToInventory", GetCommonData().AddCreature(unit != null ? unit.UnitInstance : null).Get());
        }

        public void CreatureSwitchedToArmy(Unit unit)
        {
            SendEvent("CreatureSwitchedToArmy", GetCommonData().AddCreature(unit != null ? unit.UnitInstance : null).Get());
        }
    }
}
