/*
 * Reports the outcome of a draft battle as a BattleResult event under the DraftBattle group. It
 * sends the player's name, like flag, text and win flag, plus the names and levels of both the
 * player's units and the AI's units. Episode and mission are left to CategoryBase, which takes
 * them from the player's current mission.
 */
using System.Collections.Generic;
using Veltelix.Battle;

namespace EVDEFEN.Kontagent
{
    public class CategoryDraftBattle : CategoryBase
    {
        protected override string Category
        {
            get
            {
                return "DraftBattle";
            }
        }

        public void SendBattleResult(BattleResult battleResult, bool isLiked, string text)
        {
            var data = new Dictionary<string, string>();

            data["player_name"] = battleResult.Agressor.Name;
            data["is_liked"] = isLiked.ToString();
            data["text"] = text;
            data["win"] = (battleResult.BattleEnd == Veltelix.Battle.BattleEndType.Victory).ToString();

            // Добавляем в данные имена юнитов и их лвл
            var units = battleResult.Agressor.Units;
            for (int i = 0; i < units.Count; i++)
            {
                string UnitNameKey = string.Format("player_unit_{0}_name", i + 1);
                string UnitLevelKey = string.Format("player_unit_{0}_level", i + 1);

                int unitId = units[i].UnitData.Id;
                // Names are read from the English text table, so the values are the same whatever
                // language the player uses.
                data[UnitNameKey] = Veltelix.Common.TextStorage.Units[Veltelix.Common.Language.English, unitId].Name;
                data[UnitLevelKey] = units[i].Level.ToString();
            }

            // Добавляем в данные имена юнитов и их лвл ИИ
            if (battleResult.Defenders.Count > 0)
            {
                // Only the first defender's units are reported, and this block is skipped when
                // there are no defenders. AI keys use the same 1-based numbering with the ai_unit_
                // prefix.
                units = battleResult.Defenders[0].Units;
                for (int i = 0; i < units.Count; i++)
                {
                    string UnitNameKey = string.Format("ai_unit_{0}_name", i + 1);
                    string UnitLevelKey = string.Format("ai_unit_{0}_level", i + 1);

                    int unitId = units[i].UnitData.Id;
                    data[UnitNameKey] = Veltelix.Common.TextStorage.Units[Veltelix.Common.Language.English, unitId].Name;
                    data[UnitLevelKey] = units[i].Level.ToString();
                }
            }
            // Value is 1 for a liked battle and 0 otherwise, and level stays 0.
            SendEvent("BattleResult", data, isLiked ? 1 : 0);
        }
    }
}
