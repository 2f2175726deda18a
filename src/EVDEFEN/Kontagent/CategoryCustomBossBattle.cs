/*
 * Reports the outcome of a custom boss battle as a BattleResult event under the CustomBossBattle
 * group. It packs the player's name, like flag, free text, win flag, boss progress and each player
 * unit's English name and level into a string dictionary. The dictionary goes to
 * CategoryBase.SendEvent with the boss's own episode and mission rather than the player's current
 * ones.
 */
using System.Collections.Generic;
using Veltelix.Battle;

namespace EVDEFEN.Kontagent
{
    public class CategoryCustomBossBattle : CategoryBase
    {
        protected override string Category
        {
            get
            {
                return "CustomBossBattle";
            }
        }

        public void SendBattleResult(BattleResult battleResult, bool isLiked, string text)
        {
            var data = new Dictionary<string, string>();

            data["player_name"] = battleResult.Agressor.Name;
            data["is_liked"] = isLiked.ToString();
            data["text"] = text;
            data["win"] = (battleResult.BattleEnd == Veltelix.Battle.BattleEndType.Victory).ToString();

            // The episode and mission suffixes come from the mission mapped to the current boss,
            // so the event is grouped by that boss and not by the mission the player is on.
            GameMission gameMission = BossData.BossIdToMission[Battle.BossId];
            
            // Progress is written as index over count, so defender 2 of 5 gives "2/5".
            data["boss_progress"] = string.Format("{0}/{1}", Battle.DefenderIndx, Battle.DefenderCount);

            // Добавляем в данные имена юнитов и их лвл
            var units = battleResult.Agressor.Units;
            for (int i = 0; i < units.Count; i++)
            {
                // Keys are numbered from 1, so the first unit yields player_unit_1_name and
                // player_unit_1_level.
                string UnitNameKey = string.Format("player_unit_{0}_name", i + 1);
                string UnitLevelKey = string.Format("player_unit_{0}_level", i + 1);

                int unitId = units[i].UnitData.Id;
                data[UnitNameKey] = Veltelix.Common.TextStorage.Units[Veltelix.Common.Language.English, unitId].Name;
                data[UnitLevelKey] = units[i].Level.ToString();
            }
            
            // Value is 1 for a liked battle and 0 otherwise. The episode and mission are turned
            // into 1-based numbers, and the base class replaces them with the current mission only
            // if either of them equals -1.
            SendEvent("BattleResult", data, isLiked ? 1 : 0, 0, gameMission.episodeIndex + 1, gameMission.mainMissionIndex + 1);
        }
    }
}
