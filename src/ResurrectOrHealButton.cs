/*
 * Lets the player resurrect a dead unit or heal a wounded one, showing an icon, a cost and a
 * label. setContent binds the unit and arena, then updateState chooses a state from the unit's
 * health and whether the cost can be paid. The state setter queues transition animations only when
 * the value actually changes. With sampleStates, queued animations are dropped and the form is
 * posed directly at frames that match the state. A press reaches onClick only in the Heal or
 * Resurrect state.
 */
using Common.Logger;

using System;

using UnityEngine;

using Ether;

using Veltelix.Battle;

using SharedTypes;
using Veltelix.Common;

public class ResurrectOrHealButton : UIForm {

    public enum State { 
        Resurrect,
        Heal,
        Activated,
        NotEnoughResources,
        Disabled }

    static readonly Logger _log = Logger.get(typeof(ResurrectOrHealButton));

    public Unit unit { get; private set; }
    
    /// <summary>
    /// Starting as Disabled means the first change to Heal or Resurrect queues the enable
    /// animation.
    /// </summary>
    State _state = State.Disabled;
    public State state {
        get { return _state; }
        set {
            if (value != _state) {
                switch (value) {
                    case State.NotEnoughResources:
                        switch (_state) {
                            // Coming from Activated, cast_disable is queued behind the cast
                            // animation; from any other state, disable plays immediately.
                            case State.Activated: queueAnimation(FORM_EVENT_CAST_DISABLED); break;
                            default: playAnimation(FORM_EVENT_DISABLE, true, true); break;
                        }
                        break;
                    case State.Disabled:
                        queueAnimation(FORM_EVENT_CAST_DISABLED);
                        queueAnimation(FORM_EVENT_DEAD);
                        break;
                    case State.Activated:
                        queueAnimation(FORM_EVENT_CAST);
                        break;
                    case State.Heal:
                    case State.Resurrect:
                        // Switching between Heal and Resurrect, or from Activated, queues nothing.
                        if (_state == State.Disabled || _state == State.NotEnoughResources)
                            queueAnimation(FORM_EVENT_ENABLE);
                        break;
                }
                _state = value;
            }
        }
    }

    public ArenaMain arena { get; private set; }

    static UIForm.Event FORM_EVENT_CAST = UIForm.Event.get("cast");
    static UIForm.Event FORM_EVENT_DISABLE = UIForm.Event.get("disable");
    static UIForm.Event FORM_EVENT_CAST_DISABLED = UIForm.Event.get("cast_disable");
    static UIForm.Event FORM_EVENT_ENABLE = UIForm.Event.get("enable");
    static UIForm.Event FORM_EVENT_DEAD = UIForm.Event.get("dead");
    static UIForm.Event FORM_EVENT_HIGHLIGHT = UIForm.Event.get("highlight");
    static UIForm.Event FORM_EVENT_PRESSED = UIForm.Event.get("pressed");
    static UIForm.Event FORM_EVENT_RELEASED = UIForm.Event.get("released");

    [SerializeField]
    GameObject _button;

    [SerializeField]
    UISprite _icon;
    [SerializeField]
    UILabel _costLabel;
    [SerializeField]
    UILabel _nameLabel;

    public Action<ResurrectOrHealButton> onClick;

    protected override void onInitEvents() {
        registerEvent(FORM_EVENT_CAST);
        registerEvent(FORM_EVENT_DISABLE);
        registerEvent(FORM_EVENT_CAST_DISABLED);
        registerEvent(FORM_EVENT_ENABLE);
        registerEvent(FORM_EVENT_DEAD);
        registerEvent(FORM_EVENT_HIGHLIGHT);
        registerEvent(FORM_EVENT_PRESSED);
        registerEvent(FORM_EVENT_RELEASED);
    }

    public void setContent(ArenaMain arena, Unit unit) {
        this.unit = unit;
        this.arena = arena;

        // Passing true poses the form at once instead of animating on first binding.
        updateState(true);
    }

    /// <summary>
    /// unit must already be set by setContent. Dead is checked before health, so a dead unit always
    /// gets the resurrect option. A living unit at full health becomes Disabled, and its icon and
    /// labels keep their previous text.
    /// </summary>
    public void updateState(bool sampleStates = false) {
        if (unit.IsDead) {
            //resurrect
            EtherWorldEconomicsManager.Receipt cost = BattleProcessor.getUnitResurrectionCost();
            state = cost.hasEnough() ? State.Resurrect : State.NotEnoughResources;

            //show
            _icon.spriteName = GameParamStorage.uiParam.resurrectIcon;
            // Shows only the first non-zero amount in the receipt.
            _costLabel.text = cost.getFirstNonZeroValue().ToString();
            _nameLabel.text = TextStorage.GetText("battle_briefing_resurrect");
        } else if (unit.Health < unit.MaxHealth) {
            //heal
            EtherWorldEconomicsManager.Receipt cost = BattleProcessor.getUnitHealCost();
            state = cost.hasEnough() ? State.Heal : State.NotEnoughResources;

            //show
            _icon.spriteName = GameParamStorage.uiParam.healIcon;
            _costLabel.text = cost.getFirstNonZeroValue().ToString();
            _nameLabel.text = TextStorage.GetText("battle_briefing_heal");
        } else {
            state = State.Disabled;
        }

        if (sampleStates) {
            // Drops whatever the state setter just queued, so those animations do not overwrite
            // the sampled pose.
            clearAnimationQueue();
            switch (state) {
                case State.Heal:
                case State.Resurrect:
                    
                    // The dead animation's first frame followed by the enable animation's last
                    // frame gives the enabled look.
                    sampleAnimation(FORM_EVENT_DEAD, SampleMethod.FirstFrame);
                    sampleAnimation(FORM_EVENT_ENABLE, SampleMethod.LastFrame);
                    break;
                case State.Disabled:
                    sampleAnimation(FORM_EVENT_DISABLE, SampleMethod.LastFrame);
                    sampleAnimation(FORM_EVENT_DEAD, SampleMethod.LastFrame);
                    break;
                case State.NotEnoughResources:
                    sampleAnimation(FORM_EVENT_DEAD, SampleMethod.FirstFrame);
                    sampleAnimation(FORM_EVENT_DISABLE, SampleMethod.LastFrame);
                    break;
                // Activated has no sampled pose and keeps the form as it is.
                default:
                    break;
            }
        }
    }

    private void _onPress(GameObject go, bool isPressed) { 
        if ((state == State.Heal) || (state == State.Resurrect)) {
            if (isPressed) {
                clearAnimationQueue();
                queueAnimation(FORM_EVENT_PRESSED);
                Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BUTTON_SPECIAL_ABILITY);
            } else {
                // A release counts as a click only if the touch ends on the object it pressed;
                // otherwise the released animation is queued. With no onClick handler, nothing
                // happens.
                if (UICamera.currentTouch.pressed == UICamera.currentTouch.current) {
                    if (onClick != null) {
                        onClick(this);
                        Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BUTTON_SPECIAL_ABILITY_RELEASE);
                    }
                } else {
                    queueAnimation(FORM_EVENT_RELEASED);
                }
            }
        }
        else {
            // In every other state a press only plays the locked sound.
            if (isPressed)
                Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BUTTON_SPECIAL_ABILITY_LOCKED);
        }
    }

    protected override void onAwake() {
        // The press handler is attached once when the form awakes.
        getEventListener(_button).onPress += _onPress;
    }

}
