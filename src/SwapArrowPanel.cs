/*
 * Shows battle swap arrows in three groups, each covering one pair of the Agressor side's slots
 * (left–center, left–right, center–right), and turns a click on a shown arrow into a queued swap.
 * Awake fills one mode-to-widget dictionary per group and subscribes to every widget's press and
 * release. Show picks one mode per group, and Hide fades all eighteen arrows. A click counts only
 * when the press and the release land on the same widget. OnClick then maps the widget's group to
 * its two cells and asks ArenaMain to move whichever of them holds a living unit.
 */
using System.Collections.Generic;
using UnityEngine;
using Veltelix.BattleLogic;
using Veltelix.Battle;

public class SwapArrowPanel : MonoBehaviour
{
    /// <summary>
    /// Each arrow is assigned in the inspector, and Awake files them by the slot pair they connect
    /// rather than by name prefix, so m_centerToLeftGood lands in the left group and
    /// m_leftToRightGood in the center group.
    /// </summary>
    [SerializeField]
    private SwapArrowWidget m_leftGood;
    [SerializeField]
    private SwapArrowWidget m_leftToCenterGood;
    [SerializeField]
    private SwapArrowWidget m_leftToRightGood;
    [SerializeField]
    private SwapArrowWidget m_leftBad;
    [SerializeField]
    private SwapArrowWidget m_leftToCenterBad;
    [SerializeField]
    private SwapArrowWidget m_leftToRightBad;

    [SerializeField]
    private SwapArrowWidget m_centerGood;
    [SerializeField]
    private SwapArrowWidget m_centerToLeftGood;
    [SerializeField]
    private SwapArrowWidget m_centerToRightGood;
    [SerializeField]
    private SwapArrowWidget m_centerBad;
    [SerializeField]
    private SwapArrowWidget m_centerToLeftBad;
    [SerializeField]
    private SwapArrowWidget m_centerToRightBad;

    [SerializeField]
    private SwapArrowWidget m_rightGood;
    [SerializeField]
    private SwapArrowWidget m_rightToCenterGood;
    [SerializeField]
    private SwapArrowWidget m_rightToLeftGood;
    [SerializeField]
    private SwapArrowWidget m_rightBad;
    [SerializeField]
    private SwapArrowWidget m_rightToCenterBad;
    [SerializeField]
    private SwapArrowWidget m_rightToLeftBad;

    /// <summary>
    /// Stays null until SetArenaMainComponent is called, and OnClick ignores every click while it
    /// is null.
    /// </summary>
    private ArenaMain m_arenaMain = null;

    /// <summary>
    /// Holds the widget that received the last press; it is cleared on every release, so dragging
    /// from one arrow to another never counts as a click.
    /// </summary>
    private SwapArrowWidget m_lastMouseDown = null;

    /// <summary>
    /// One dictionary per slot pair, keyed by the mode Show selects; OnClick also uses them as
    /// membership sets to tell which pair was clicked.
    /// </summary>
    private Dictionary<SwapArrowMode, SwapArrowWidget> m_leftWidgets = new Dictionary<SwapArrowMode, SwapArrowWidget>(6);
    private Dictionary<SwapArrowMode, SwapArrowWidget> m_centerWidgets = new Dictionary<SwapArrowMode, SwapArrowWidget>(6);
    private Dictionary<SwapArrowMode, SwapArrowWidget> m_rightWidgets = new Dictionary<SwapArrowMode, SwapArrowWidget>(6);

    private void Awake()
    {
        // The left group is the left–center pair: GoodLeft and BadLeft point from center to left,
        // and GoodRight and BadRight point from left to center.
        m_leftWidgets[SwapArrowMode.Good] = m_leftGood;
        m_leftWidgets[SwapArrowMode.GoodLeft] = m_centerToLeftGood;
        m_leftWidgets[SwapArrowMode.GoodRight] = m_leftToCenterGood;
        m_leftWidgets[SwapArrowMode.Bad] = m_leftBad;
        m_leftWidgets[SwapArrowMode.BadLeft] = m_centerToLeftBad;
        m_leftWidgets[SwapArrowMode.BadRight] = m_leftToCenterBad;
        foreach (var widget in m_leftWidgets.Values)
        {
            widget.MouseDownEvent += OnMouseDown;
            widget.MouseUpEvent += OnMouseUp;
        }

        // The center group is the long left–right pair, holding the arrows that jump across the
        // center slot.
        m_centerWidgets[SwapArrowMode.Good] = m_centerGood;
        m_centerWidgets[SwapArrowMode.GoodLeft] = m_rightToLeftGood;
        m_centerWidgets[SwapArrowMode.GoodRight] = m_leftToRightGood;
        m_centerWidgets[SwapArrowMode.Bad] = m_centerBad;
        m_centerWidgets[SwapArrowMode.BadLeft] = m_rightToLeftBad;
        m_centerWidgets[SwapArrowMode.BadRight] = m_leftToRightBad;
        foreach (var widget in m_centerWidgets.Values)
        {
            widget.MouseDownEvent += OnMouseDown;
            widget.MouseUpEvent += OnMouseUp;
        }

        // The right group is the center–right pair: GoodLeft and BadLeft point from right to
        // center, and GoodRight and BadRight from center to right.
        m_rightWidgets[SwapArrowMode.Good] = m_rightGood;
        m_rightWidgets[SwapArrowMode.GoodLeft] = m_rightToCenterGood;
        m_rightWidgets[SwapArrowMode.GoodRight] = m_centerToRightGood;
        m_rightWidgets[SwapArrowMode.Bad] = m_rightBad;
        m_rightWidgets[SwapArrowMode.BadLeft] = m_rightToCenterBad;
        m_rightWidgets[SwapArrowMode.BadRight] = m_centerToRightBad;
        foreach (var widget in m_rightWidgets.Values)
        {
            widget.MouseDownEvent += OnMouseDown;
            widget.MouseUpEvent += OnMouseUp;
        }

        // Starts with every arrow hidden and no fade, so nothing shows until Show is called.
        Hide(true);
    }

    public void SetArenaMainComponent(ArenaMain arenaMain)
    {
        m_arenaMain = arenaMain;
    }

    private void OnMouseDown(SwapArrowWidget widget)
    {
        m_lastMouseDown = widget;
    }

    /// <summary>
    /// OnClick fires only when the release happens on the widget that was pressed; a release with
    /// no stored press, or on another widget, just clears the stored press.
    /// </summary>
    private void OnMouseUp(SwapArrowWidget widget)
    {
        if (m_lastMouseDown != null)
        {
            if (m_lastMouseDown == widget)
            {
                OnClick(widget);
            }
        }

        m_lastMouseDown = null;
    }

    private void OnClick(SwapArrowWidget widget)
    {
        // Unity's overloaded == also catches a destroyed ArenaMain or widget, and clicks are
        // dropped while the arena isn't running.
        if (m_arenaMain == null || m_arenaMain.gameObject == null || !m_arenaMain.IsRun) { return; }
        if (widget == null || widget.gameObject == null) { return; }

        ICell source = null;
        ICell target = null;

        // ContainsValue scans the six values of each group in turn, and the first group holding
        // the widget decides the cell pair; for example, m_leftToRightGood is in the center group,
        // which gives Left as source and Right as target.
        if (m_leftWidgets.ContainsValue(widget))
        {
            source = m_arenaMain.Battlefield.GetCell(UnitSide.Agressor, UnitPos.Left);
            target = m_arenaMain.Battlefield.GetCell(UnitSide.Agressor, UnitPos.Center);
        }
        else if (m_centerWidgets.ContainsValue(widget))
        {
            source = m_arenaMain.Battlefield.GetCell(UnitSide.Agressor, UnitPos.Left);
            target = m_arenaMain.Battlefield.GetCell(UnitSide.Agressor, UnitPos.Right);
        }
        else if (m_rightWidgets.ContainsValue(widget))
        {
            source = m_arenaMain.Battlefield.GetCell(UnitSide.Agressor, UnitPos.Right);
            target = m_arenaMain.Battlefield.GetCell(UnitSide.Agressor, UnitPos.Center);
        }
        else
        {
            Debug.LogError("Swap failed");
            return;
        }

        // The pressed arrow animates and fades out at once, before the swap is queued.
        widget.Push();
        widget.SaturateAndDisappear();

        Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_SWAP_ARROW);

        // The arrow's direction is not consulted: a living unit in source moves to target, or else
        // a living unit in target moves to source, so both arrows of a pair queue the same action.
        if (!source.IsEmpty && !source.Unit.IsDead)
        {
            m_arenaMain.EnqueueSwapAction(source.Unit as Unit, target);
        }
        else if (!target.IsEmpty && !target.Unit.IsDead)
        {
            m_arenaMain.EnqueueSwapAction(target.Unit as Unit, source);
        }
        else
        {
            Debug.LogError("Swap failed");
            return;
        }
    }

    /// <summary>
    /// Each argument picks one arrow, or Hide, for its pair, and the other arrows of that pair fade
    /// out.
    /// </summary>
    public void Show(SwapArrowMode leftMode, SwapArrowMode centerMode, SwapArrowMode rightMode)
    {
        SetArrowMode(m_leftWidgets, leftMode);
        SetArrowMode(m_centerWidgets, centerMode);
        SetArrowMode(m_rightWidgets, rightMode);
    }

    private void SetArrowMode(Dictionary<SwapArrowMode, SwapArrowWidget> widgets, SwapArrowMode mode)
    {
        // Hide hides every arrow in the group. Otherwise the chosen arrow appears and the other
        // five fade out. A mode missing from the dictionary throws.
        SwapArrowWidget show = mode == SwapArrowMode.Hide ? null : widgets[mode];
        if (show != null)
        {
            show.Appear();
        }

        foreach (var widget in widgets.Values)
        {
            if (show == null || show != widget)
            {
                widget.Disappear(false);
            }
        }
    }

    /// <summary>
    /// The instantly flag is passed to every widget; it defaults to false, and Awake passes true.
    /// </summary>
    public void Hide(bool instantly = false)
    {
        foreach (var widget in m_leftWidgets.Values)
        {
            widget.Disappear(instantly);
        }
        foreach (var widget in m_centerWidgets.Values)
        {
            widget.Disappear(instantly);
        }
        foreach (var widget in m_rightWidgets.Values)
        {
            widget.Disappear(instantly);
        }
    }
}
