/*
 * Logic building that starts a battle against a stored enemy army when clicked. The constructor
 * draws one reward list per activation. A victory removes the first list and one activation, then
 * either disables the view or draws a new army, and saves. Auto-activation clears all activations
 * at once without rewards and disables the view silently.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using static Spark;

using WorldGridSharedTypes;

namespace WorldGridLogic {
    public class DungeonBuilding : Building {
        [Member(116)]
        public List<List<ChestData.RewardResource.Instance>> resourceRewards { get; private set; }

        [Member(117)]
        public SharedTypes.ArmyDescription enemyArmy { get; private set; }

        public DungeonBuilding() {
            resourceRewards = new List<List<ChestData.RewardResource.Instance>>();
        }

        public DungeonBuilding(int activations, GridItemPos gridPos, BuildingWithReward buildingParam, SharedTypes.TerrainType terrain) : base(activations, gridPos, buildingParam.BuildingData, terrain) {
            _setRewards(buildingParam);
            enemyArmy = LocalApvpPool.GetArmyDungeon();
        }

        private void _setRewards(BuildingWithReward buildingParam) {
            resourceRewards = new List<List<ChestData.RewardResource.Instance>>();
            // Builds one entry per remaining activation, each drawn using the full activation
            // count from the building data.
            for (int i = 0; i < Activations; i++) {
                List<ChestData.RewardResource.Instance> rewards = buildingParam.RewardData.getResourcesByChance(buildingParam.BuildingData.numberOfActivations);
                resourceRewards.Add(rewards.OfType<ChestData.RewardResource.Instance>().ToList());
            }
        }

        public void OnVictory() {
            if (!Active) {
                return;
            }

            Activations -= 1;
            // Removing the first list together with the activation keeps index 0 as the reward for
            // the next fight.
            resourceRewards.RemoveAt(0);

            if (!Active) {
                controller.onDisabled(true);
            } else {
                enemyArmy = LocalApvpPool.GetArmyDungeon();
            }

            SaveData();
        }

        public override void AutoActivate() {
            if (!Active) {
                return;
            }

            Activations = 0;
            controller.onDisabled(false);
            SaveData();
        }

        public override void OnClick(BuildingControllerBase controller) {
            if (!Active) {
                return;
            }

            // The battle starts only when an army and at least one reward list exist; it receives
            // the first list, which OnVictory later removes.
            if (enemyArmy != null && resourceRewards != null && resourceRewards.Count > 0) {
                Kontagent.MetagameLog.OnBuildingClick(this);
                controller.onActivated(true);
                GameCore.Instance.StartCoroutine(MetagameLocation.StartDungeonBattle(X, Y, enemyArmy, resourceRewards[0]));
            }
        }
    }
}
