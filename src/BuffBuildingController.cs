/*
 * Picks the buff effect prefab that matches the race of a buff building and plays that effect's
 * disable animation when the building is disabled. The base class instantiates whatever
 * getEffectPrefab returns, so the race chosen here decides which effect appears on the building.
 */
using UnityEngine;

public class BuffBuildingController : BuildingControllerBase<BuffBuildingEffect> {
    protected override BuffBuildingEffect getEffectPrefab() {
        Data.ResourceLink link = null;

        if (logicBuilding is WorldGridLogic.BuffBuilding) {
            WorldGridLogic.BuffBuilding buffBuilding = (WorldGridLogic.BuffBuilding)logicBuilding;

            switch (buffBuilding.buffRace) {
                case Veltelix.BattleLogic.UnitRace.Vital:
                    link = Data.CommonResources.instance.buildingVitalBuffEffect;
                    break;

                case Veltelix.BattleLogic.UnitRace.Kinet:
                    link = Data.CommonResources.instance.buildingKinetBuffEffect;
                    break;

                case Veltelix.BattleLogic.UnitRace.Chaot:
                    link = Data.CommonResources.instance.buildingChaotBuffEffect;
                    break;
            }
        }

        // Falls back to the Kinet effect when the logic building is not a BuffBuilding or its race
        // has no case above.
        if (link == null) {
            link = Data.CommonResources.instance.buildingKinetBuffEffect;
        }

        return link.getComponent<BuffBuildingEffect>();
    }

    public override void onActivated(bool playSound) {
    }

    public override void onDisabled(bool playSound) {
        snfEffect.playDisable();
    }
}
