using System.Collections.Generic;

namespace EVDEFEN.Kontagent
{
    /// <summary>
    /// Progress events: missions started and finished, quests advanced and finished, boss battles
    /// and the progress of the platform's quests.
    /// </summary>
    public class ProgressLogCategory : LogCategoryBase
    {
        protected override string Category
        {
            get { return "ProgressLog"; }
        }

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
                  .AddBuildingBuffs();
        }

        public void OnMissionStarted()
        {
            SendEvent("MissionStarted", GetCommonData().AddPresetId().Get());
        }

        /// <summary>
        /// A mission that is quit has no quest or boss outcome; both are then sent as unknown.
        /// </summary>
        public void OnMissionFinished(bool? questsCompleted = null, bool? bossDefeated = null)
        {
            var data = GetCommonData()
                  .AddPresetId()
                  .AddBlocksPlaced()
                  .AddQuestStatus(questsCompleted)
                  .AddBossStatus(bossDefeated)
                  .Get();
            SendEvent("MissionFinished", data);
        }

        public void OnQuestProgressed(Ether.QuestInstance quest, List<WorldGridSharedTypes.ZoneInfo> zones)
        {
            var data = GetCommonData().AddZones(zones).Get();
            data["questId"] = quest.Id.ToString();
            SendEvent("QuestProgressed", data);
        }

        public void OnQuestFinished(QuestData quest)
        {
            var data = GetCommonData().Get();
            data["questId"] = quest.Id.ToString();
            SendEvent("QuestFinished", data);
        }

        public void OnGoogleQuestProgress(string questId, int progress)
        {
            SendEvent("GoogleQuestProgressed", GetCommonData().AddGoogleQuestId(questId).AddGoogleQuestStep(progress).Get());
        }

        /// <summary>
        /// The boss id is left out when the boss is not in the table.
        /// </summary>
        public void OnBossBattleFinished(bool isVictory, BossData boss)
        {
            var data = GetCommonData().AddResult(isVictory).AddBossWaveNumber().Get();
            if (boss != null)
            {
                data["bossId"] = boss.Id.ToString();
            }
            SendEvent("BossBattleFinished", data);
        }
    }
}
