/*
 * Shows a newly found chest on the arena and lets the player leave or fight the next battle. show
 * removes any earlier chest objects and creates a chest from the current chest state, or from a
 * new one if none exists. It then starts the camera's first-look task, hides all battlefield units
 * and opens the window. The chest object is destroyed again when the window hides.
 */
using System;
using UnityEngine;

public class ChestFoundWindow : UIWindow {
    #region Fields

    [SerializeField]
    private UIButton2 _leaveButton;

    [SerializeField]
    private UIButton2 _fightButton;

    private ArenaMain _arena;
    private ChestBehaviour _chest;

    #endregion

    #region Methods

    /// <summary>
    /// Returns the delegate the button holds at call time; handlers added afterwards are not part
    /// of the returned value.
    /// </summary>
    public Action getLeaveButtonAction() {
        if(_leaveButton == null) {
            return null;
        }
        return _leaveButton.onAction;
    }

    public void show(ArenaMain arena) {
        if(_chest != null) {
            Destroy(_chest.gameObject);
        }
        if(arena.ChestController != null) {
            Destroy(arena.ChestController.gameObject);
        }

        var chestState = Battle.CurrentChest == null ? new ChestState() : Battle.CurrentChest;
        _chest = ChestBehaviour.createChest(Vector3.zero, Vector3.zero, arena, chestState, ChestBehaviour.StartMode.FallWithLocks);
        arena.TweenCamController.ExecuteTask("Chest.First Look");

        // Casting to object forces a reference comparison, so a skin is applied only when the real
        // current chest was used, not a newly created fallback.
        if((object)chestState == (object)Battle.CurrentChest) {
            _chest.SetSkin(chestState.number + 1);
        }

        foreach(var item in arena.Battlefield.GetAllUnits()) {
            (item as Veltelix.Battle.Unit).Hide(true);
        }

        _arena = arena;

        show(WindowMode.Animated, null);
    }

    protected override void onWindowHide() {
        if(_chest != null) {
            Destroy(_chest.gameObject);
            _chest = null;
        }
    }

    private void _onLeaveClicked() {
        Logic.TransitionTask.addTransitionTask(_arena.ExitToMetagame);
    }

    private void _onFightClicked() {
        EoUIRoot.@get<ResourcesPanel>().hide(WindowMode.NotAnimated);
        hide(WindowMode.NotAnimated);
        _arena.NextBattle();
    }

    protected override void onAwake() {
        _leaveButton.onAction += _onLeaveClicked;
        _fightButton.onAction += _onFightClicked;
        // The back input triggers the leave button, so it leads to the same exit as clicking
        // Leave.
        bindInputEvent(InputEvent.ButtonBack, _leaveButton);
    }

    #endregion
}
