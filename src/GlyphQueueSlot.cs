/*
 * Shows one glyph queue slot as one of four sprites, chosen by state (Active, Used or None), and
 * sets the race-specific active and inactive sprite names through two lookup delegates that
 * callers assign. SetState and SetRace can apply a change at once or, through a coroutine, after
 * transitionDelay plus 0.15 seconds. Each new request stops any pending coroutine of the same
 * kind. The state and race properties take the requested values at once, so they can run ahead of
 * what is on screen during a delay.
 */
using System;
using System.Collections;

using Veltelix.BattleLogic;

using UnityEngine;



public class GlyphQueueSlot: UIForm
{
    public enum State
    {
        None,
        Active,
        Used
    }



    [SerializeField]
    UISprite _activeIcon;

    [SerializeField]
    UISprite _inactiveIcon;

    [SerializeField]
    UISprite _crossedIcon;

    [SerializeField]
    UISprite _emptyIcon;



    /// <summary>
    /// Both delegates must be assigned before SetRaceInternal runs, because it calls them directly.
    /// </summary>
    public Func<UnitRace, String> getActiveIcon;
    public Func<UnitRace, String> getInactiveIcon;



    /// <summary>
    /// Added to transitionDelay for every delayed change; for example, a transitionDelay of 0.3
    /// gives a 0.45 second wait.
    /// </summary>
    static readonly float DELAY = 0.15f;



    MyCoroutine _setRaceCoroutine;
    MyCoroutine _setStateCoroutine;



    public State state {
        get;
        private set;
    }



    public bool controlledByAnimations {
        get;
        set;
    }



    public UnitRace race {
        get;
        private set;
    }



    public float transitionDelay {
        get;
        set;
    }



    /// <summary>
    /// Each case enables exactly one icon. None also resets race to NoRace when it is applied,
    /// which may be after the delay.
    /// </summary>
    void SetStateInternal(State state, bool force)
    {
        switch (state) {
            case State.Active:
                _activeIcon.gameObject.SetActive(true);
                _inactiveIcon.gameObject.SetActive(false);
                _emptyIcon.gameObject.SetActive(false);
                _crossedIcon.gameObject.SetActive(false);
                break;
            case State.Used:
                _activeIcon.gameObject.SetActive(false);
                _inactiveIcon.gameObject.SetActive(false);
                _emptyIcon.gameObject.SetActive(false);
                _crossedIcon.gameObject.SetActive(true);
                break;
            case State.None:
                _activeIcon.gameObject.SetActive(false);
                _inactiveIcon.gameObject.SetActive(false);
                _emptyIcon.gameObject.SetActive(true);
                _crossedIcon.gameObject.SetActive(false);
                race = UnitRace.NoRace;
                break;
        }
    }



    IEnumerator SetStateCoroutine(State state, bool force)
    {
        yield return new WaitForSeconds(transitionDelay + DELAY);

        SetStateInternal(state, force);
    }



    public void SetState(State state, bool force, bool delayed)
    {
        // A request for the state already recorded is ignored unless force is set.
        if (this.state != state || force) {
            // Stopping the pending coroutine keeps an older delayed change from landing after a
            // newer one.
            if (_setStateCoroutine != null) {
                _setStateCoroutine.stopCoroutine();
            }
            if (delayed) {
                _setStateCoroutine = this.StartCoroutineExt(SetStateCoroutine(state, force));
            }
            else {
                SetStateInternal(state, force);
            }
            // Recorded before any delayed visual change, so a repeat call during the wait is
            // skipped as unchanged.
            this.state = state;
        }
    }



    void SetRaceInternal(UnitRace race)
    {
        _activeIcon.spriteName = getActiveIcon(race);
        _inactiveIcon.spriteName = getInactiveIcon(race);
    }



    IEnumerator SetRaceCoroutine(UnitRace race)
    {
        yield return new WaitForSeconds(transitionDelay + DELAY);

        SetRaceInternal(race);
    }



    public void SetRace(UnitRace race, bool delayed)
    {
        // The race is stored at once, even when the sprite names change later.
        this.race = race;

        if (_setRaceCoroutine != null) {
            _setRaceCoroutine.stopCoroutine();
        }
        if (delayed) {
            _setRaceCoroutine = this.StartCoroutineExt(SetRaceCoroutine(race));
        }
        else {
            SetRaceInternal(race);
        }
    }
    


    protected override void onInitEvents()
    {
        registerEvent(GlyphQueuePanel.EVT_GLYPH_SKIP);
        registerEvent(GlyphQueuePanel.EVT_GLYPH_SPAWN);
    }
}
