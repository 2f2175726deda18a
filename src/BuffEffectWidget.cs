/*
 * Plays race damage-buff effects one after another when the window is shown. showEffect hides the
 * window, stores the multipliers, then shows it again. Each show links the three effects to the
 * top panel's small icons and resets them. The sequence is skipped when there is no current
 * mission, in rating PvP, or when no multipliers were stored.
 */
using Veltelix.BattleLogic;
using System.Collections;
using UnityEngine;

public class BuffEffectWidget : UIWindow {
    #region Fields

    [SerializeField]
    private BuffUIEffect _kinetBuffEffect;

    [SerializeField]
    private BuffUIEffect _vitalBuffEffect;

    [SerializeField]
    private BuffUIEffect _chaotBuffEffect;

    [SerializeField]
    private float _buffEffectDelayBetween = 1f;

    #endregion

    #region Properties

    public DamageMultipliers damageMultipliers { get; set; }

    #endregion

    #region Methods

    public void showEffect(DamageMultipliers damageMultipliers) {
        hideEffect();

        this.damageMultipliers = damageMultipliers;

        show(WindowMode.NotAnimated, null);
    }

    public void hideEffect() {
        hide(WindowMode.NotAnimated);
    }

    protected override void onWindowHide() {
        _hideBuffEffects();
    }

    protected override void onWindowShow() {
        var battleTopPanel = EoUIRoot.@get<BattleTopPanel>();
        _kinetBuffEffect.buffSmallIconObject = battleTopPanel.raceBuffKinetObject;
        _vitalBuffEffect.buffSmallIconObject = battleTopPanel.raceBuffVitalObject;
        _chaotBuffEffect.buffSmallIconObject = battleTopPanel.raceBuffChaotObject;

        // Resets all three effects on every show, so effects from an earlier show never remain,
        // even when the sequence below is skipped.
        _hideBuffEffects();

        if(UserData.CurrentMissionData == null) {
            return;
        }

        if(Battle.Type == Veltelix.Battle.BattleType.RatingPvP) {
            return;
        }

        if(damageMultipliers == null) {
            return;
        }

        StartCoroutine(_playBuffEffectRoutine());
    }

    /// <summary>
    /// The order is always vital, kinet, chaot, and the pause follows only effects that play. For
    /// example, Vital 10, Kinet 0, Chaot 5 with a 1s delay plays vital at 0s and chaot at 1s.
    /// </summary>
    private IEnumerator _playBuffEffectRoutine() {
        if(damageMultipliers.VitalPercents > 0) {
            _vitalBuffEffect.playEffect(damageMultipliers.VitalPercents);
            yield return new WaitForSeconds(_buffEffectDelayBetween);
        }

        if(damageMultipliers.KinetPercents > 0) {
            _kinetBuffEffect.playEffect(damageMultipliers.KinetPercents);
            yield return new WaitForSeconds(_buffEffectDelayBetween);
        }

        if(damageMultipliers.ChaotPercents > 0) {
            _chaotBuffEffect.playEffect(damageMultipliers.ChaotPercents);
            yield return new WaitForSeconds(_buffEffectDelayBetween);
        }
    }

    private void _hideBuffEffects() {
        _kinetBuffEffect.initAndHide();
        _vitalBuffEffect.initAndHide();
        _chaotBuffEffect.initAndHide();
    }

    #endregion
}
