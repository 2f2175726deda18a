/*
 * Shows the quest held in the public _questInstance field, which must be set before the window is
 * shown because onWindowShow reads it. Goals are split into COMPLETE_ZONE entries and a flag for
 * PLACE_ALL_BLOCKS, and a widget list is grown by cloning so zone goals fill the first slots and
 * an enabled pattern goal the next one. Leftover widgets are hidden, the ether reward is shown,
 * and the quest is marked as viewed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Common;
using Ether;
using Extensions;

public class QuestProgressWindow : UIWindow
{
    [SerializeField]
    private UILabel _questName;

    [SerializeField]
    private UILabel _descriptionLabel;

    [SerializeField]
    private UILabel _goalLabel;

    [SerializeField]
    private List<QuestGoalWidget> _goalWidgets;
    
    [SerializeField]
    private UILabel _etherRewardLabel;

    [SerializeField]
    private UIButton2 _okButton;


    public QuestInstance _questInstance;

    public void SetContent(QuestInstance questInstance)
    {
        _questName.text = _questInstance.Name;

        var hint = _questInstance.Hint;
        _questInstance.Data.TryParseAndFormat(hint, out hint);
        _descriptionLabel.text = hint;

        var isPatternRequired = false;
        var _dynamicCompleteZoneGoals = new List<QuestGoal>();

        foreach (var goal in _questInstance.Goals)
        {
            switch ((QuestGoalType)goal.goalType)
            {
                case QuestGoalType.PLACE_ALL_BLOCKS:
                    isPatternRequired = true;
                    break;
                case QuestGoalType.COMPLETE_ZONE:
                    _dynamicCompleteZoneGoals.Add(goal);
                    break;
            }
        }

        // The goal label gets 1 and the mission's maximum size when a pattern goal exists, and 0
        // otherwise.
        if (isPatternRequired)
        {
            _goalLabel.applyLocalize(1, UserData.MissionMaxSize);
        }
        else
        {
            _goalLabel.applyLocalize(0);
        }

        var patternGoal = _questInstance.Data.PatternGoal;
        // Two zone goals plus an enabled pattern goal give three slots; with one widget in the
        // list, two clones are added, slots 0 and 1 take the zone goals and slot 2 the pattern.
        var goalNum = _dynamicCompleteZoneGoals.Count + (patternGoal.enable ? 1 : 0);
        while (_goalWidgets.Count < goalNum)
        {
            // Clones are made from the first widget and share its parent, so the list must hold at
            // least one widget.
            var widget = Instantiate(_goalWidgets[0]) as QuestGoalWidget;
            widget.transform.parent = _goalWidgets[0].transform.parent;
            widget.transform.localScale = Vector3.one;
            _goalWidgets.Add(widget);
        }

        for (var i = 0; i < _dynamicCompleteZoneGoals.Count; ++i)
        {
            UIForm.ui_setActiveRec(_goalWidgets[i], true);
            _goalWidgets[i].setContent(_dynamicCompleteZoneGoals[i]);
        }

        if (patternGoal.enable)
        {
            UIForm.ui_setActiveRec(_goalWidgets[_dynamicCompleteZoneGoals.Count], true);
            _goalWidgets[_dynamicCompleteZoneGoals.Count].setContent(patternGoal, _questInstance.PatternCurrSize);
        }

        // Widgets beyond the needed count, including ones shown for an earlier quest, are hidden.
        for (var i = goalNum; i < _goalWidgets.Count; ++i)
        {
            UIForm.ui_setActiveRec(_goalWidgets[i], false);
        }

        _etherRewardLabel.text = UserData.QuestEtherReward.ToString();

        Ether.EtherWorldQuestManager.MarkQuestAsViewed(_questInstance.Id);
    }

    protected override void onWindowShow()
    {
        SetContent(_questInstance);
    }

    protected override void onAwake()
    {
        _okButton.onAction += () => hide(WindowMode.Animated);
        // The back-button input is bound to the OK button, so back also closes the window.
        bindInputEvent(InputEvent.ButtonBack, _okButton);
    }
}
