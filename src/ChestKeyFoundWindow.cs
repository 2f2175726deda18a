/*
 * Tells the player how many keys are still needed and offers leave or fight buttons. show stores
 * the arena used later by the click handlers. On each show the label is filled with maxKeys minus
 * currentKeys; for example, 3 and 1 give 2. Battle.CurrentChest must exist at that point.
 */
using Extensions;
using UnityEngine;

public class ChestKeyFoundWindow : UIWindow {
    #region Fields

    [SerializeField]
    private GameObject _leaveButton;

    [SerializeField]
    private GameObject _fightButton;

    [SerializeField]
    private UILabel _textLabel;

    private ArenaMain _arena;

    #endregion

    #region Methods

    public UIFormEventListener getLeaveButtonListener() {
        if(_leaveButton == null) {
            return null;
        }
        return getEventListener(_leaveButton);
    }

    public void show(ArenaMain arena) {
        _arena = arena;
        show(WindowMode.Animated, null);
    }

    protected override void onWindowShow() {
        _textLabel.applyLocalizeDefault(ChestState.maxKeys - Battle.CurrentChest.currentKeys);
    }

    private void _onLeaveClicked(GameObject go) {
        Logic.TransitionTask.addTransitionTask(
            _arena.ExitToMetagame
        );
    }

    private void _onFightClicked(GameObject go) {
        EoUIRoot.@get<ResourcesPanel>().hide(WindowMode.NotAnimated);
        hide(WindowMode.NotAnimated);
        _arena.NextBattle();
    }

    protected override void onAwake() {
        getEventListener(_leaveButton).onClick += _onLeaveClicked;
        getEventListener(_fightButton).onClick += _onFightClicked;
    }

    #endregion
}
