/*
 * A tooltip window that closes itself with an animation when its background collider is clicked.
 */
using Veltelix.BattleLogic;
using UnityEngine;

public class BattleTopPanelTooltip : UIWindow {
    #region Methods

    protected override void onAwake() {
        getEventListener(backgroundCollider).onClick += (GameObject go) => {
            hide(UIWindow.WindowMode.Animated);
        };
    }

    #endregion
}
