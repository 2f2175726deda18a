/*
 * Drives an arena mana bar from round-state changes and repeated setValue calls. The round-state
 * switch decides whether setValue may advance a timer-based fill. Separately, setValue plays a
 * fill sound when the floored mana rises to a new positive whole unit. onEnable restores the
 * starting state.
 */
using UnityEngine;

using Veltelix.BattleLogic;

public class ArenaManaBar : UIForm
{
    [SerializeField]
    private UISlicedProgressBar _currManaUnitProgressBar;

    private bool _canSetValue;
    private float _autoAttackTimer;

    /// <summary>
    /// -1 makes the first setValue register a change; a value of 0.7 floors to 0, which is stored
    /// silently because 0 is not above 0.
    /// </summary>
    private int _currIntMana = -1;

    #region public mehods

    public ArenaManaBar()
    {
    }

#region overrides methods

    protected override void onInitEvents()
    {
        registerEvent(EoUIRoot.EVT_ABILITY_SLOT_CLICKED);
    }

#endregion //overrides methods

    // reset when round state changes
    public void onRoundSystemStateChanged(RoundState currState)
    {
        switch (currState)
        {
            case RoundState.AutoAttackBegin:
                _currManaUnitProgressBar.alpha = 1;
                _canSetValue = true;
                _autoAttackTimer = 0;
                break;
            case RoundState.PlayerTurn:
                _currManaUnitProgressBar.setValue(1);
                _canSetValue = false;
                break;
            case RoundState.RoundEnd:
                _currManaUnitProgressBar.setValue(0);
                break;
        }
    }

    public void setValue(float value, float maxMana, float playerTurnTimeLeft)
    {
        int intMana = Mathf.FloorToInt(value);

        if (intMana != _currIntMana)
        {
            if(intMana > _currIntMana && intMana > 0)
            {
                Audio.SoundManager.Singleton.PlaySoundOneShot(
                    GameConst.GetSound(MgSound.MANA_FILL));
            }
            _currIntMana = intMana;
        }

        if(_canSetValue)
        {
                // Fill is the elapsed timer over six times MinAttackTime. The timer grows by frame
                // time only when this branch runs, and only after the bar is set, so each call
                // shows the previous total.
                _currManaUnitProgressBar.setValue(
                    _autoAttackTimer / (BattleSettings.Timers.MinAttackTime * 6)
                );

                _autoAttackTimer += Time.deltaTime;
        }
    }

    protected override void onEnable()
    {
        _currManaUnitProgressBar.setValue(0);
        _currIntMana = -1;
        _canSetValue = false;
        _autoAttackTimer = 0;
    }

    #endregion //public mehods

}
