using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Common control enabling showing of limited info about a particular unit (unit instance).
/// It enables to show unit's name, current level, species and exp slide bar.
/// </summary>
public class UnitWidgetBase : UIForm
{
    [SerializeField]
    private UILabel _unitName;
    [SerializeField]
    private UIProgressBar _expProgress;
    [SerializeField]
    private UILabel _unitLevel;
    [SerializeField]
    private List<UISprite> _formIcons;
    [SerializeField]
    private UISprite _raceIcon;

    /// <summary>
    /// Every label and sprite is optional and skipped when unassigned, so one widget prefab can
    /// show any subset; unitInstance itself must not be null. Form icons are never touched here.
    /// </summary>
    public virtual void setContent(UnitInstance unitInstance)
    {
        if (_unitName != null)
        {
            _unitName.text = unitInstance.UnitData.Name;
        }
        if (_unitLevel != null)
        {
            _unitLevel.text = unitInstance.Level.ToString();
        }
        if (_expProgress != null)
        {
            // Experience01 goes straight into a progress bar, so it is expected in the range 0 to
            // 1.
            _expProgress.value = unitInstance.Experience01;
        }
        if (_raceIcon != null)
        {
            Gui.IconsAdjuster.setUnitRaceIcon(_raceIcon, unitInstance);
        }
    }
}
