/*
 * Announces a unit unlocked through a boss: bossData must be set before the window shows, since
 * onWindowShow looks up the unlocked unit and fills the icon, name and text from it. The OK and
 * close buttons both hide the window.
 */
using UnityEngine;
using Extensions;

public class UnitUnlockedMessageWindow : UIWindow
{
    [SerializeField]
    private UITexture _unitIcon;
    [SerializeField]
    private UILabel _unitName;
    [SerializeField]
    private UIButton2 _okButton;
    [SerializeField]
    private UIButton2 _closeButton;
    [SerializeField]
    private UILabel _textLabel;

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UnitUnlockedMessageWindow), false);

    public BossData bossData { get; set; }

    private void _onButtonClicked()
    {
        hide(WindowMode.Animated);
    }

    protected override void onWindowShow()
    {
        var unitData = UnitData.Get(bossData.UnlockedUnit);
        // On a failed lookup the error is logged with both ids and the widgets keep their previous
        // content.
        if (unitData == null)
        {
            _log.Error("Get get the data for the unit unlocked, bossId = {0}, unitId = {1}", bossData.Id, bossData.UnlockedUnit);
            return;
        }

        _unitIcon.textureName = unitData.Icon;
        _unitName.text = unitData.Name;

        _textLabel.applyLocalizeDefault(unitData.Name);
    }

    protected override void onAwake()
    {
        _okButton.onAction += _onButtonClicked;
        _closeButton.onAction += _onButtonClicked;
    }
}
