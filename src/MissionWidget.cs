/*
 * Shows a mission's progress as "current / goal" text plus a bar, and toggles a details panel
 * between a remaining-amount message and a completion view. SetBuildingGoalState reads the current
 * and maximum size from UserData and passes them to SetProgress. Reaching the goal exactly sets a
 * completion flag, which UpdateInnerContent uses whenever the details are open. Clicks on the
 * optional collider object call SwitchDetails, which plays the open or close animation, refreshes
 * the content on opening and then notifies onSwitchState.
 */
using UnityEngine;
using System;
using Extensions;

public class MissionWidget : UIForm
{
    [SerializeField]
    private UILabel m_objectiveLabel;
    [SerializeField]
    private UILabel m_progressLabel;
    [SerializeField]
    private UISlicedProgressBar m_progressBar;
    [SerializeField]
    private GameObject m_colliderObject;
    [SerializeField]
    private GameObject m_detailsPanel;
    [SerializeField]
    private UILabel m_uncompletedLabel;
    [SerializeField]
    private UILabel m_completedLabel;
    [SerializeField]
    private UILabel m_completedDescLabel;
    [SerializeField]
    private GameObject m_completedIcon;

    /// <summary>
    /// Set once progress equals the goal; nothing in this class clears it again.
    /// </summary>
    private bool m_completed;
    /// <summary>
    /// Records which animation was played last; SwitchDetails flips it and Reset clears it.
    /// </summary>
    private bool m_isOpen;

    private static UIForm.Event EVT_OPEN = UIForm.Event.get("open");
    private static UIForm.Event EVT_CLOSE = UIForm.Event.get("close");

    protected override void onInitEvents()
    {
        registerEvent(EVT_OPEN);
        registerEvent(EVT_CLOSE);
    }

    public void SetBuildingGoalState()
    {
        m_objectiveLabel.applyLocalize(LocalizedLabel.LOC_IDX_DEFAULT);
        SetProgress(UserData.CurrentMissionData.CurrSize, UserData.MissionMaxSize);
    }

    /// <summary>
    /// Invoked after every toggle, both on opening and on closing.
    /// </summary>
    public System.Action onSwitchState;

    public void SwitchDetails()
    {
        if (m_isOpen)
        {
            m_isOpen = false;
            playAnimation(EVT_CLOSE, true, true);
        }
        else
        {
            m_isOpen = true;
            playAnimation(EVT_OPEN, true, true);
            // Content is refreshed only when opening; OnCompletion refreshes it if the panel is
            // already open.
            UpdateInnerContent();
        }

        if (onSwitchState != null)
            onSwitchState();
    }

    public void HideDetails()
    {
        // Deactivates the panel without changing m_isOpen, so the next SwitchDetails still acts on
        // the previous open state.
        UIForm.ui_setActiveRec(m_detailsPanel, false);
    }

    private void UpdateInnerContent()
    {
        if (m_completed)
        {
            UIForm.ui_setActiveRec(m_uncompletedLabel, false);
            UIForm.ui_setActiveRec(m_completedIcon, true);
            UIForm.ui_setActiveRec(m_completedLabel, true);
            UIForm.ui_setActiveRec(m_completedDescLabel, true);
            m_completedDescLabel.applyLocalize(LocalizedLabel.LOC_IDX_DEFAULT, UserData.CurrentMissionData.CurrSize,
                UserData.MissionMaxSize);
        }
        else
        {
            UIForm.ui_setActiveRec(m_uncompletedLabel, true);
            UIForm.ui_setActiveRec(m_completedIcon, false);
            UIForm.ui_setActiveRec(m_completedLabel, false);
            UIForm.ui_setActiveRec(m_completedDescLabel, false);
            // Remaining amount is max minus current, e.g. max 10 and current 7 shows 3.
            m_uncompletedLabel.applyLocalize(LocalizedLabel.LOC_IDX_DEFAULT,
                UserData.MissionMaxSize - UserData.CurrentMissionData.CurrSize);
        }
    }

    private void SetProgress(int currValue, int goalValue)
    {
        m_progressLabel.text = string.Format("{0} / {1}", currValue, goalValue);
        // Bar fill is the ratio of the two values, e.g. 3 of 4 gives 0.75.
        m_progressBar.setValue(((float)currValue) / ((float)goalValue));
        // Only exact equality counts as completion; a current value above the goal does not
        // trigger it.
        if (currValue == goalValue)
            OnCompletion();
    }

    private void OnCompletion()
    {
        m_completed = true;
        if (m_isOpen)
            UpdateInnerContent();
    }

    protected override void onAwake()
    {
        // The collider is optional; without it the details can only be toggled by calling
        // SwitchDetails directly.
        if (m_colliderObject != null)
        {
            getEventListener(m_colliderObject).onClick += (GameObject go) =>
            {
                SwitchDetails();
            };
        }
    }

    public void Reset()
    {
        // Jumps to the last frame of the close animation instead of playing it, so the panel ends
        // up closed at once.
        sampleAnimation(EVT_CLOSE, UIForm.SampleMethod.LastFrame, true);
        m_isOpen = false;
    }
}
