/*
 * Controller for ordinary buildings that uses the shared sign-and-feedback effect and forwards
 * activation and disable events to it, delaying the disable for dungeon buildings.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BuildingController : BuildingControllerBase<BuildingEffectController> {
    protected override BuildingEffectController getEffectPrefab() {
        return Data.CommonResources.instance.buildingSignAndFeedbackEffect.getComponent<BuildingEffectController>();
    }

    /// <summary>
    /// World point where loot effects start: the centre of the collider if it is a BoxCollider,
    /// otherwise the object's pivot.
    /// </summary>
    public Vector3 effectSpawnPosition {
        get {
            BoxCollider boxCollider = collider as BoxCollider;
            if (boxCollider != null) {
                return transform.position + boxCollider.center;
            } else {
                return transform.position;
            }
        }
    }

    public override void onActivated(bool playSound) {
        if (snfEffect != null) {
            snfEffect.playActivate(playSound);
        }
    }

    public override void onDisabled(bool playSound) {
        if (snfEffect != null) {
            // Dungeon buildings fade out after the effect's configured delay instead of at once.
            if (BuildingData.Get(logicBuilding.BuildingId).BuildingType == SharedTypes.BuildingType.Dungeon) {
                snfEffect.playDisableWithDelay(playSound);
            } else {
                snfEffect.playDisable(playSound);
            }
        }
    }
}
