/*
 * Logic building that holds a queue of resource rewards, one drawn per activation. Each click pays
 * out the first queued reward, credits it to user stats, spawns the matching loot effect at the
 * view, spends one activation and saves. Auto-activation repeats the payout until no activations
 * remain and then disables the view silently.
 */
using UnityEngine;
using System.Collections.Generic;

using static Spark;

using WorldGridSharedTypes;

namespace WorldGridLogic {
    public class TreasureBuilding : Building {
        [Member(113)]
        public List<ChestData.RewardResource.Instance> resourceRewards { get; private set; }

        public TreasureBuilding() {
            resourceRewards = new List<ChestData.RewardResource.Instance>();
        }

        public TreasureBuilding(int activations, GridItemPos gridPos, BuildingWithReward buildingParam, SharedTypes.TerrainType terrain) : base(activations, gridPos, buildingParam.BuildingData, terrain) {
            _setRewards(buildingParam);
        }

        private void _setRewards(BuildingWithReward buildingParam) {
            resourceRewards = new List<ChestData.RewardResource.Instance>();
            for (int i = 0; i < Activations; i++) {
                ChestData.RewardResource.Instance reward = buildingParam.RewardData.getResourceByWeight();
                // Null draws are skipped, so the queue can be shorter than Activations; the extra
                // activations then credit nothing.
                if (reward != null) {
                    resourceRewards.Add(reward);
                }
            }
        }

        private void _lootResource() {
            if (resourceRewards.Count == 0) {
                return;
            }

            // Rewards are consumed first in, first out.
            ChestData.RewardResource.Instance reward = resourceRewards[0];
            resourceRewards.RemoveAt(0);

            SharedTypes.UserResource resource = reward.Resource;
            int value = reward.Value;
            // Stats are credited before the view check, so the resource is granted even when the
            // controller is not a BuildingController.
            UserData.Stats.IncrResource(resource, value);

            BuildingController buildingController = controller as BuildingController;
            if (buildingController == null) {
                return;
            }

            Vector3 spawnPosition = buildingController.effectSpawnPosition;
            // The switch only drives the flying loot effect; a resource without a case is still
            // credited but shows nothing.
            switch (reward.Resource) {
            case SharedTypes.UserResource.GOLD:
                LootManager.addGold(value, spawnPosition, true);
                break;
            case SharedTypes.UserResource.ETHER:
                LootManager.addEther(value, spawnPosition, true);
                break;
            case SharedTypes.UserResource.JOKER:
                LootManager.addJokers(value, spawnPosition, true);
                break;
            case SharedTypes.UserResource.FRIENDS_POINTS:
                LootManager.addFriendPoints(value, spawnPosition, true);
                break;
            case SharedTypes.UserResource.LIVES:
                LootManager.addLives(value, spawnPosition, true);
                break;
            case SharedTypes.UserResource.CRYSTALS:
                LootManager.addCrystals(value, spawnPosition, true);
                break;
            case SharedTypes.UserResource.ETHER_WIND:
                LootManager.addRunes(value, spawnPosition, true);
                break;
            }
        }

        public override void AutoActivate() {
            if (!Active) {
                return;
            }

            // A do-while works here because Active was checked above; with 3 activations it loots
            // three times and leaves Activations at 0.
            do {
                _lootResource();
                Activations -= 1;
            } while (Active);

            controller.onDisabled(false);
            SaveData();
        }

        public override void OnClick(BuildingControllerBase controller) {
            if (!Active) {
                return;
            }

            Kontagent.MetagameLog.OnBuildingClick(this);
            _lootResource();
            Activations -= 1;

            // The last click still plays the activation, silently, and then the disable with
            // sound.
            if (Active) {
                controller.onActivated(true);
            } else {
                controller.onActivated(false);
                controller.onDisabled(true);
            }

            SaveData();
        }
    }
}
