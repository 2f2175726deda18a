/*
 * Fills one quest goal slot from either a regular goal or a pattern goal. Each overload picks
 * which labels, icons and frames are active and sets the sprite names from the UI parameter
 * storage. Optional parts such as the background, the small frame icon and the counter background
 * are touched only when assigned. The _isInWindow flag switches COMPLETE_ZONE goals between a
 * goal-only layout and a current/goal counter.
 */
using Common.Logger;
using Ether;
using UnityEngine;

public class QuestGoalWidget : UIForm
{
    [SerializeField]
    private UILabel _count;

    [SerializeField]
    private UILabel _currValue;

    [SerializeField]
    private UILabel _goalValue;

    [SerializeField]
    private UISprite _icon;

    [SerializeField]
    private UISprite _smallFrameIcon;

    [SerializeField]
    private UISprite _patternIcon;

    [SerializeField]
    private UISprite _frameSmall;

    [SerializeField]
    private UISprite _frameFull;

    [SerializeField]
    private UISprite _counterBackground;

    [SerializeField]
    private bool _isInWindow;

    [SerializeField]
    private GameObject _background;

    private static readonly Logger _log = Logger.@get(typeof(QuestGoalWidget));

    /// <summary>
    /// Only COMPLETE_ZONE and PLACE_ALL_BLOCKS are handled; any other type is logged and the whole
    /// widget is hidden.
    /// </summary>
    public void setContent(QuestGoal goal)
    {
        // Re-enabled first because an earlier call for a single-step goal may have hidden it.
        if (_background != null)
        {
            _background.gameObject.SetActive(true);
        }

        switch ((QuestGoalType)goal.goalType)
        {
            case QuestGoalType.COMPLETE_ZONE:
                ui_setActiveRec(this, true);

                if (_isInWindow)
                {
                    _currValue.text = string.Empty;
                    // A goal value of 1 shows no number and hides the background, so only
                    // multi-step goals get a visible target.
                    _goalValue.text = (goal.goalValue > 1) ? goal.goalValue.ToString() : string.Empty;

                    if (_background != null)
                    {
                        _background.gameObject.SetActive(goal.goalValue > 1);
                    }
                }
                else
                {
                    // The current value is clamped to the range 0 to the goal value, so a current
                    // value of 7 with a goal of 5 shows "5" followed by "/5".
                    _currValue.text = Mathf.Clamp(goal.curValue, 0, goal.goalValue).ToString();
                    _goalValue.text = "/" + goal.goalValue;
                }

                // The first entry of eqGtConditions is used as a count; values below 1 hide the
                // count label.
                var count = goal.eqGtConditions[0];
                if (count < 1)
                {
                    ui_setActiveRec(_count, false);
                }
                else
                {
                    ui_setActiveRec(_count, true);
                    _count.text = count.ToString();
                }

                // The first entry of eqConditions is read as the terrain type that selects the
                // icon.
                _icon.spriteName = GameParamStorage.uiParam.questTerrainIcon((SharedTypes.TerrainType)goal.eqConditions[0]);

                ui_setActiveRec(_patternIcon, false);
                if (_smallFrameIcon != null)
                {
                    ui_setActiveRec(_smallFrameIcon, false);
                    ui_setActiveRec(_frameSmall, false);
                }
                break;

            case QuestGoalType.PLACE_ALL_BLOCKS:
                // This goal's widget is only visible when the QuestIcon feature is enabled.
                ui_setActiveRec(this, (GameCore.isFeatureEnabled(SharedTypes.GameFeature.QuestIcon)));

                ui_setActiveRec(_currValue, false);
                ui_setActiveRec(_goalValue, false);
                ui_setActiveRec(_count, false);

                // Layouts with a small frame icon take the mission setting icon there and hide the
                // full icon and frame; other layouts put it on the main icon.
                if (_smallFrameIcon != null)
                {
                    _smallFrameIcon.spriteName = GameParamStorage.uiParam.questSettingIcon(UserData.CurrentMission.setting);
                    ui_setActiveRec(_icon, false);
                    ui_setActiveRec(_frameFull, false);
                }
                else
                {
                    _icon.spriteName = GameParamStorage.uiParam.questSettingIcon(UserData.CurrentMission.setting);
                }
                ui_setActiveRec(_patternIcon, false);
                break;

            default:
                _log.Error("Unsupported goal type {0}", goal.goalType);
                ui_setActiveRec(this, false);
                break;
        }
    }

    /// <summary>
    /// Used for the pattern goal: counters are hidden, the terrain icon goes to the small frame
    /// when one exists, and the pattern icon is shown.
    /// </summary>
    public void setContent(QuestPatternGoal goal, int currVal)
    {
        ui_setActiveRec(this, true);
        ui_setActiveRec(_currValue, false);
        ui_setActiveRec(_goalValue, false);
        ui_setActiveRec(_count, false);

        if (_smallFrameIcon != null)
        {
            ui_setActiveRec(_smallFrameIcon, true);
            ui_setActiveRec(_frameSmall, true);
            ui_setActiveRec(_icon, false);
            ui_setActiveRec(_frameFull, false);
            _smallFrameIcon.spriteName = GameParamStorage.uiParam.questTerrainIcon(goal.terrain);
        }
        else
        {
            _icon.spriteName = GameParamStorage.uiParam.questTerrainIcon(goal.terrain);
        }

        if (_counterBackground != null)
        {
            ui_setActiveRec(_counterBackground, false);
        }

        ui_setActiveRec(_count, false);
        ui_setActiveRec(_patternIcon, true);
    }
}
