using UnityEngine;

/// <summary>
/// Plays the chest-opening animation and lets the player collect the loot once. onAwake saves the
/// animation object's starting position so every show can restart from it. Each show sets it to
/// zero scale, scales it up over 1s and, after 0.5s, moves it to y 250. The buttons depend on
/// whether this is the last chest: Continue if not, otherwise Leave and Fight.
/// </summary>
public class ChestOpenWindow : UIWindow {
    #region Fields

    [SerializeField]
    private GameObject _animationObject;

    [SerializeField]
    private GameObject _rewardObject;

    [SerializeField]
    private UILabel _rewardLabel;

    [SerializeField]
    private GameObject _lootObject;

    [SerializeField]
    private GameObject _continueButton;

    [SerializeField]
    private GameObject _leaveButton;

    [SerializeField]
    private GameObject _fightButton;

    private bool _lootCollected;
    private Vector3 _initialPos = Vector3.zero;
    private ArenaMain _arena;

    #endregion

    #region Methods

    public void show(ArenaMain arena) {
        _arena = arena;
        show(WindowMode.Animated, null);
    }

    protected override void onWindowShow() {
        _animationObject.transform.localScale = Vector3.zero;
        _animationObject.transform.localPosition = _initialPos;
        var tweenPos = TweenPosition.Begin(_animationObject, 1.0f, new Vector3(0, 250, 0));
        tweenPos.delay = 0.5f;
        tweenPos.method = UITweener.Method.EaseOut;
        var tweenScale = TweenScale.Begin(_animationObject, 1.0f, Vector3.one);
        tweenScale.method = UITweener.Method.EaseOut;
        _lootObject.transform.localScale = Vector3.one;
        _rewardObject.transform.localScale = Vector3.zero;
        ui_setActiveRec(_continueButton, !Battle.CurrentChest.isLastChest);
        ui_setActiveRec(_leaveButton, Battle.CurrentChest.isLastChest);
        ui_setActiveRec(_fightButton, Battle.CurrentChest.isLastChest);
        // Reset on each show so the loot can be collected again in the next chest.
        _lootCollected = false;
    }

    protected override void onAwake() {
        _initialPos = _animationObject.transform.localPosition;
        getEventListener(_leaveButton).onClick += (GameObject go) => {
            Logic.TransitionTask.addTransitionTask(_arena.ExitToMetagame);
        };
        getEventListener(_continueButton).onClick += (GameObject go) => {
            hide(WindowMode.Animated);
            // Continue returns to the chest-found window with the same arena, which creates a new
            // chest for the next round.
            EoUIRoot.@get<ChestFoundWindow>().show(_arena);
        };
        getEventListener(_fightButton).onClick += (GameObject go) => {
            EoUIRoot.@get<ResourcesPanel>().hide(WindowMode.NotAnimated);
            hide(WindowMode.NotAnimated);
            _arena.NextBattle();
        };
        getEventListener(_lootObject).onClick += (GameObject go) => {
            // Guards against repeated clicks while or after the loot shrinks; the reward grows
            // only after the 0.2s shrink has finished.
            if(_lootCollected) {
                return;
            }
            TweenScale.Begin(_lootObject, 0.2f, Vector3.zero);
            TweenScale.Begin(_rewardObject, 0.2f, Vector3.one).delay = 0.2f;
            _lootCollected = true;
        };
    }

    #endregion
}
