/*
 * Logic building that grants a buff of one unit race. The race is chosen by weight from the reward
 * data at creation and stored as a serialized member; clicks and auto-activation do nothing.
 */
using UnityEngine;
using static Spark;

using WorldGridSharedTypes;

namespace WorldGridLogic {
    public class BuffBuilding : Building {
        [Member(101)]
        public Veltelix.BattleLogic.UnitRace buffRace { get; private set; }

        public BuffBuilding(GridItemPos gridPos, BuildingWithReward buildingParam, SharedTypes.TerrainType terrain) : base(1, gridPos, buildingParam.BuildingData, terrain) {
            ChestData.RewardBuff.Instance buffInstance = buildingParam.RewardData.getBuffByWeight();
            // Kinet is used when the reward data yields no buff.
            buffRace = buffInstance != null ? buffInstance.Race : Veltelix.BattleLogic.UnitRace.Kinet;
        }

        public BuffBuilding() {
        }

        public override void OnClick(BuildingControllerBase controller) {
        }

        public override void AutoActivate() {
        }
    }
}
