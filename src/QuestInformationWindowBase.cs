/*
 * Base for windows that show quest information: briefing pages, current status with hint, rewards
 * and zone progress, debriefing, or a boss hint. A show overload stores either a quest instance or
 * a boss id together with the information type, and onWindowShow dispatches on that type to the
 * content setters. While briefing pages are shown, clicks on the background step through them and
 * then switch to the status view; otherwise a click closes the window. Reward entries and progress
 * elements are created per show and cleared in onWindowHidden, and _autoScale resizes the
 * background to the laid-out content after each content change.
 */
using System.Collections.Generic;
using UnityEngine;

using Common;
using Veltelix.BattleLogic;
using Ether;
using Logic;
using Veltelix.Common;
using Extensions;

public abstract class QuestInformationWindowBase : UIWindow
{
    public QuestInstance questInstance { get; protected set; }
    
    public int bossId { get; protected set; }

    public ShowQuestWindowTask.InformationType informationType { get; protected set; }

    [SerializeField]
    private UILabel _charNameLabel;

    [SerializeField]
    private UISprite _charIcon;

    [SerializeField]
    private UILabel _titleLabel;

    [SerializeField]
    private UILabel _descLabel;
    
    [SerializeField]
    private UILabel _hintLabel;

    [SerializeField]
    private RewardPanel _rewardPanel;

    [SerializeField]
    private GameObject _rewardForm;

    [SerializeField]
    private UICentrer_old _progressTable;

    [SerializeField]
    private UITable _layout;

    [SerializeField]
    private UISprite _backgroundSpr;

    /// <summary>
    /// _isBriefing marks that a briefing page is on screen, and _briefingIdx is its index in the
    /// briefing texts; the background click handler reads both.
    /// </summary>
    private bool _isBriefing;
    private int _briefingIdx;

    /// <summary>
    /// Progress elements instantiated for zone goals, kept so they can be destroyed when the window
    /// hides.
    /// </summary>
    private List<QuestProgressElement> _progressItems = new List<QuestProgressElement>();

    public void show(QuestInstance questInstance, ShowQuestWindowTask.InformationType informationType, LogicTask task = null)
    {
        this.questInstance = questInstance;
        this.informationType = informationType;
        show(WindowMode.Animated, task);
    }

    /// <summary>
    /// Only bossId is set here, so this overload goes with the BossQuest type, whose content uses
    /// the boss id rather than a quest instance.
    /// </summary>
    public void show(int bossId, ShowQuestWindowTask.InformationType informationType, LogicTask task = null)
    {
        this.bossId = bossId;
        this.informationType = informationType;
        show(WindowMode.Animated, task);
    }
    protected override void onAwake()
    {
        getEventListener(backgroundCollider).onClick += (go) => 
        {
            // HintOnly never pages, so a click there closes the window even if the briefing flag
            // is set.
            if (_isBriefing && informationType != ShowQuestWindowTask.InformationType.HintOnly)
            {
                // Переход в следующий пункт
                if (questInstance.Data.BriefingTexts.Count > _briefingIdx + 1)
                {
                    setBriefingContent(_briefingIdx + 1);
                }
                else
                {
                    setStatusContent();
                }
                // Paging changes the text height, so the background is resized after every step.
                _autoScale();
                return;
            }
            hide(WindowMode.Animated);
        };
    }

    /// <summary>
    /// Only GOLD, CREATURE and ETHER rewards are added; the reward form is hidden again when none
    /// of them is present. Progress elements are created only for COMPLETE_ZONE goals, then the
    /// tree, tables and aligners are reapplied so the new children are laid out.
    /// </summary>
    private void _addRewardsAndProgress()
    {
        ui_setActiveRec(_rewardForm, true);

        var isReward = false;

        foreach (var reward in questInstance.Rewards)
        {
            switch (reward.rewardType)
            {
                case QuestRewardType.GOLD:
                    _rewardPanel.addGoldReward(reward.rewardValue, RewardPanel.GoldRewardType.Normal);
                    isReward = true;
                    break;
                case QuestRewardType.CREATURE:
                    _rewardPanel.addUnitReward(UnitInstance.CreateNotForCollection(
                        reward.rewardValue, reward.param1,
                        UnitVariation.Common)
                    );
                    isReward = true;
                    break;
                case QuestRewardType.ETHER:
                    _rewardPanel.addEtherReward(reward.rewardValue);
                    isReward = true;
                    break;
            }
        }

        if (!isReward)
        {
            ui_setActiveRec(_rewardForm, false);
        }
        
        foreach (var goal in questInstance.Goals)
        {
            var goalType = goal.goalType;
            if (goalType != QuestGoalType.COMPLETE_ZONE)
            {
                continue;
            }

            _addGoal(goal);
        }

        traverseTree();
        applyTables();
        applyAligners();
    }

    /// <summary>
    /// Goals whose terrain has no icon (null or empty name) are skipped and get no progress
    /// element.
    /// </summary>
    private void _addGoal(QuestGoal goal)
    {
        var terrain = (SharedTypes.TerrainType)goal.eqConditions[0];
        var icon = GameParamStorage.uiParam.questTerrainIcon(terrain);
        if (string.IsNullOrEmpty(icon))
        {
            return;
        }

        var progressItem = Instantiate(GameParamStorage.uiParam.questProgressPrefab) as QuestProgressElement;
        progressItem.setContent(terrain, goal.curValue, goal.goalValue);
        progressItem.transform.parent = _progressTable.transform;
        // The clone is parented under the progress table with unit scale and a local position of
        // one unit back on z.
        progressItem.transform.localScale = Vector3.one;
        progressItem.transform.localPosition = Vector3.back;

        _progressItems.Add(progressItem);
    }

    protected void setCommonContent()
    {
        _setCharName(questInstance.CharName);
        _setTitle(questInstance.Name);
    }

    /// <summary>
    /// The hint is passed through the quest data's TryParseAndFormat before display, and the
    /// description is cleared.
    /// </summary>
    protected void setStatusContent()
    {
        _isBriefing = false;
        var hint = questInstance.Hint;
        questInstance.Data.TryParseAndFormat(hint, out hint);
        _setDesc(string.Empty);
        _setHint(hint);
        _addRewardsAndProgress();
    }

    /// <summary>
    /// Hides the reward form while a briefing page is shown; rewards appear only in status or
    /// debriefing content.
    /// </summary>
    protected void setBriefingContent(int idx)
    {
        _isBriefing = true;
        _briefingIdx = idx;
        ui_setActiveRec(_rewardForm, false);
        _setDesc(questInstance.Data.BriefingTexts[idx]);
        _setHint(string.Empty);
    }

    protected void setDebriefingContent()
    {
        _isBriefing = false;
        _setDesc(questInstance.CompletionDesc);
        _setHint(string.Empty);
        _addRewardsAndProgress();
    }

    /// <summary>
    /// The boss view sets only the title and a fixed hint text; the character name is not set here.
    /// </summary>
    protected void setBossContent()
    {
        _isBriefing = false;

        var bossData = BossData.Get(bossId);
        _setTitle(bossData.Name);
        _setHint(TextStorage.GetText("Mg_Boss_Hint"));
        ui_setActiveRec(_rewardForm, false);
    }

    protected override void onWindowShow()
    {
        switch (informationType)
        {
            case ShowQuestWindowTask.InformationType.HintOnly:
                // A HintOnly request without a quest instance closes the window instead of showing
                // content.
                if (questInstance != null)
                {
                    _titleLabel.text = questInstance.Name;
                    setStatusContent();
                }
                else
                {
                    hide(WindowMode.Animated);
                }
                break;
            case ShowQuestWindowTask.InformationType.QuestBriefing:
                setCommonContent();
                // A quest without briefing texts goes straight to the status view.
                if (questInstance.Data.BriefingTexts.Count > 0)
                {
                    setBriefingContent(0);
                }
                else
                {
                    setStatusContent();
                }
                break;
            case ShowQuestWindowTask.InformationType.QuestProgress:
                setCommonContent();
                setStatusContent();
                break;
            case ShowQuestWindowTask.InformationType.QuestDebriefing:
                setCommonContent();
                setDebriefingContent();
                break;

            case ShowQuestWindowTask.InformationType.BossQuest:
                setBossContent();
                break;
        }
        _autoScale();
    }

    /// <summary>
    /// The background height is twice the layout's half-height plus 120; half-height 150.7
    /// truncates to 150 and gives 420. Aligners run first so the bounds reflect the current layout,
    /// and anchors afterwards so dependent widgets follow the new size.
    /// </summary>
    private void _autoScale()
    {
        applyAligners();
        var bound = NGUIMath.CalculateRelativeWidgetBounds(transform, _layout.transform);

        _backgroundSpr.height = (int)bound.extents.y * 2 + 120;

        applyAnchors();
    }

    protected override void onWindowHidden()
    {
        // Clearing rewards and destroying progress elements here keeps the next show from adding
        // to the previous quest's entries.
        _rewardPanel.clear();
        foreach (var element in _progressItems)
        {
            Destroy(element.gameObject);
        }
        _progressItems.Clear();
    }

    /// <summary>
    /// The label setters skip labels not assigned in the inspector, so subclasses may omit any of
    /// them.
    /// </summary>
    private void _setCharName(string name)
    {
        if (_charNameLabel)
        {
            _charNameLabel.text = name;
        }
    }

    private void _setTitle(string title)
    {
        if (_titleLabel)
        {
            _titleLabel.text = title;
        }
    }

    private void _setDesc(string desc)
    {
        if (_descLabel)
        {
            _descLabel.text = desc;
        }
    }

    private void _setHint(string hint)
    {
        if (_hintLabel)
        {
            // An empty hint clears the label; a non-empty one goes through applyLocalizeDefault.
            if (string.IsNullOrEmpty(hint))
            {
                _hintLabel.text = string.Empty;
            }
            else
            {
                _hintLabel.applyLocalizeDefault(hint);
            }
        }
    }
}
