/*
 * Shows, hides and handles clicks for three swap arrows over the aggressor side of the
 * battlefield. Each widget reports mouse-down and mouse-up to this panel, which only counts a
 * click when both come from the same widget. A click becomes a unit move between two cells, either
 * as a queued swap during the Run state or as a direct position change otherwise. Show picks each
 * arrow's look from a mode and lets at most one arrow stay highlighted. SetArenaMainComponent must
 * be called first, because clicks are ignored while the arena is null or not initialized.
 */
using UnityEngine;
using Veltelix.Battle;
using BattleType = Veltelix.Battle.BattleType;
using Veltelix.BattleLogic;
using SharedTypes;

public class SwapArrowPanel2 : MonoBehaviour 
{
	[SerializeField]
	[GameTag(Tag_UIForm.SwapArrow_Left)]
	private SwapArrowWidget2 m_left;
	
	[SerializeField]
	[GameTag(Tag_UIForm.SwapArrow_Center)]
	private SwapArrowWidget2 m_center;
	
	[GameTag(Tag_UIForm.SwapArrow_Right)]
	[SerializeField]
	private SwapArrowWidget2 m_right;
	
	private ArenaMain m_arenaMain = null;
	/// <summary>
	/// Widget that got the latest mouse-down. A click counts only when mouse-up arrives on this
	/// same widget. It is cleared on every mouse-up, so pressing one arrow and releasing on another
	/// does nothing.
	/// </summary>
	private SwapArrowWidget2 m_lastMouseDown = null;


    /// <summary>
    /// Write-only. It passes the flag to all three widgets, whose setter toggles their colliders
    /// and so the raycast-driven mouse events.
    /// </summary>
    public bool ClickEnabled
    {
        set
        {
            m_left.ClickEnabled = value;
            m_center.ClickEnabled = value;
            m_right.ClickEnabled = value;
        }
    }
	
	
	
	private void Awake()
	{
		m_left.MouseDownEvent += OnMouseDown;
		m_left.MouseUpEvent += OnMouseUp;
		
		m_center.MouseDownEvent += OnMouseDown;
		m_center.MouseUpEvent += OnMouseUp;
		
		m_right.MouseDownEvent += OnMouseDown;
		m_right.MouseUpEvent += OnMouseUp;
		
		// Starts with every arrow hidden; for each widget, Hide also plays its deactivate clip.
		Hide(true);
	}
	
	public void SetArenaMainComponent(ArenaMain arenaMain)
	{
		m_arenaMain = arenaMain;
	}
	
	private void OnMouseDown(SwapArrowWidget2 widget)
	{
		m_lastMouseDown = widget;
	}
	
	private void OnMouseUp(SwapArrowWidget2 widget)
	{
		if (m_lastMouseDown != null && m_lastMouseDown == widget)
		{
			OnClick(widget);
		}
					
		m_lastMouseDown = null;
	}
	
	/// <summary>
	/// Ignores the click while the arena is not ready, a drag is in progress, any unit's swap
	/// effect is playing, units are loading asynchronously, or a unit is being disposed. This way a
	/// swap never overlaps another change to the field.
	/// </summary>
	private void OnClick(SwapArrowWidget2 widget)
	{
		// Checking
		if (m_arenaMain == null || m_arenaMain.gameObject == null || !m_arenaMain.Initialized)
		{
			return;
		}

		if (m_arenaMain.DragController.State != ArenaDragController.DragAndDropState.Inactive)
		{
			return;
		}
		
		foreach (IUnit item in m_arenaMain.Battlefield.GetAllUnits())
		{
			Unit unit = item as Unit;
			
			if (unit.Behaviour.SwapEffect.IsPlaying)
			{
				return;
			}
		}
		
		if (m_arenaMain.AsyncLoadUnitsCoroutinePlaying || m_arenaMain.Battlefield.View.DisappearAndDisposeUnit)
		{
			return;
		}

        if (widget == null || widget.gameObject == null)
        {
			return;
        }
        // Swaping
		{
			ICell a = null;
			ICell b = null;

			// Each arrow joins a pair of aggressor cells: the left arrow joins Left and Center,
			// the center arrow joins Left and Right, and the right arrow joins Right and Center.
			if (m_left == widget)
			{
				a = m_arenaMain.Battlefield.GetCell(UnitSide.Agressor, UnitPos.Left);
				b = m_arenaMain.Battlefield.GetCell(UnitSide.Agressor, UnitPos.Center);

			}
			else if (m_center == widget)
			{
				a = m_arenaMain.Battlefield.GetCell(UnitSide.Agressor, UnitPos.Left);
				b = m_arenaMain.Battlefield.GetCell(UnitSide.Agressor, UnitPos.Right);

			}
			else if (m_right == widget)
			{
				a = m_arenaMain.Battlefield.GetCell(UnitSide.Agressor, UnitPos.Right);
				b = m_arenaMain.Battlefield.GetCell(UnitSide.Agressor, UnitPos.Center);
			}
			else
			{
				Debug.LogError("Swap failed");
				return;
			}
				
			widget.Push();
            
            Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_SWAP_ARROW);
			
			// The living unit in a moves to b. If a is empty or dead, the living unit in b moves
			// to a instead. During Run the swap is queued on the arena; otherwise it is applied
			// straight to the deck-building positions.
			if (!a.IsEmpty && !a.Unit.IsDead)
			{
                if (m_arenaMain.ArenaState == ArenaMain.StateType.Run)
                {
                    m_arenaMain.EnqueueSwapAction(a.Unit as Unit, b);
                }
                else
                {
                    m_arenaMain.DragController.DeckBuilding.changeUnitPosition(a.Unit as Unit, b);
                }
			}
			else if (!b.IsEmpty && !b.Unit.IsDead)
			{
				if (m_arenaMain.ArenaState == ArenaMain.StateType.Run)
                {
                    m_arenaMain.EnqueueSwapAction(b.Unit as Unit, a);
                }
                else
                {
                    m_arenaMain.DragController.DeckBuilding.changeUnitPosition(b.Unit as Unit, a);
                }
			}
			else
			{
				Debug.LogError("Swap failed");
				return;
			}
		}
	}
	
	/// <summary>
	///   <para>Show swap arrows different modes. It should happen after newly round has been proceed or at the stage of initializing a new battle.</para>
	/// </summary>
	public void Show(SwapArrowMode leftMode, SwapArrowMode centerMode, SwapArrowMode rightMode)
	{
        // Arrows are shown only in Draft or CustomBoss battles, or when the SwapArrows feature is
        // enabled. Otherwise the widgets keep their current state.
        if (Battle.Type != BattleType.Draft && Battle.Type != BattleType.CustomBoss && !GameCore.isFeatureEnabled(GameFeature.SwapArrows))
        {
            return;
        }

        // GoodLeft and GoodRight count as good, the same as Good.
        bool left = leftMode == SwapArrowMode.Good || leftMode == SwapArrowMode.GoodLeft || leftMode == SwapArrowMode.GoodRight;
        bool center = centerMode == SwapArrowMode.Good || centerMode == SwapArrowMode.GoodLeft || centerMode == SwapArrowMode.GoodRight;
        bool right = rightMode == SwapArrowMode.Good || rightMode == SwapArrowMode.GoodLeft || rightMode == SwapArrowMode.GoodRight;

        // The case when we have more than 1 good allies

        if (left && center)
        {
            if (System.DateTime.Now.Millisecond % 2 == 0)
            {
                left = false;
                leftMode = SwapArrowMode.Bad;
            }
            else
            {
                center = false;
                centerMode = SwapArrowMode.Bad;
            }
        }

        if (left && right)
        {
            if (System.DateTime.Now.Millisecond % 2 == 0)
            {
                left = false;
                leftMode = SwapArrowMode.Bad;
            }
            else
            {
                right = false;
                rightMode = SwapArrowMode.Bad;
            }
        }

        if (right && center)
        {
            if (System.DateTime.Now.Millisecond % 2 == 0)
            {
                right = false;
                rightMode = SwapArrowMode.Bad;
            }
            else
            {
                center = false;
                centerMode = SwapArrowMode.Bad;
            }
        }

		SetArrowMode(m_left, leftMode);
		SetArrowMode(m_center, centerMode);
		SetArrowMode(m_right, rightMode);
	}
	
	/// <summary>
	/// Hide takes the disappear path, and the good modes appear with a highlight. Every other mode,
	/// Bad included, appears without one.
	/// </summary>
	private void SetArrowMode(SwapArrowWidget2 widget, SwapArrowMode mode)
	{
		switch(mode)
		{
		case SwapArrowMode.Hide:
		{
			widget.Disappear();
			break;
		}
			
		case SwapArrowMode.GoodLeft:
		case SwapArrowMode.GoodRight:
		case SwapArrowMode.Good:
		{
			widget.Appear(true);
			break;
		}
			
		default:
		{
			widget.Appear(false);
			break;
		}
		}
	}

    /// <summary>
    /// Plays each arrow's deactivate clip without hiding the arrow.
    /// </summary>
    public void Deactivate()
    {
        m_left.Deactivate();
        m_center.Deactivate();
        m_right.Deactivate();
    }
	
	public void Hide(bool instantly = false)
	{
		m_left.Disappear(instantly);
		m_center.Disappear(instantly);
		m_right.Disappear(instantly);
	}
}
