/*
 * Turns mouse input on battlefield cells into unit dragging, tap-to-open deck building and
 * long-press unit windows for the arena. LateUpdate subscribes the four cell handlers to each cell
 * view whenever the battlefield reference changes. It then drives a four-state machine: a
 * mouse-down on a living unit enters WaitActive, the SwapWait timer promotes it to Active, and
 * releasing or Break moves it to WaitInactive. The next LateUpdate returns it to Inactive. Drops
 * on the aggressor's own side go to ArenaDeckBuilding.changeUnitPosition. Start must run first,
 * since every handler relies on the ArenaMain and ArenaDeckBuilding it creates.
 */
using Veltelix.BattleLogic;
using Audio;
using SharedTypes;
using Veltelix.Battle;
using BattleType = Veltelix.Battle.BattleType;
using UnityEngine;
using EtherGUI;


public class ArenaDragController : MonoBehaviour
{
    public ArenaDeckBuilding DeckBuilding
    {
      get{
        return m_deckBuilding;
      }
    }

    public enum DragAndDropState
    {
        Inactive,
        WaitActive,
        Active,
        WaitInactive,
    }

    public DragAndDropState State
    {
        get { return m_dragAndDropState; }
    }

    /// <summary>
    /// Draft battles never allow dragging; otherwise it is allowed only while the arena waits for
    /// start or runs.
    /// </summary>
    protected bool IsDragEnabled
    {
        get
        {
            if (Battle.Type == BattleType.Draft)
            {
                return false;
            }

            if (m_arenaMain.ArenaState != ArenaMain.StateType.WaitForStart && m_arenaMain.ArenaState != ArenaMain.StateType.Run)
                return false;
            return true;
        }

    }
    /// <summary>
    /// Ends any gesture in progress without moving the unit. m_dragAndDropCell stays set until the
    /// next WaitInactive step clears it.
    /// </summary>
    public void Break()
    {
        if (this.m_dragAndDropCell != null)
        {
            this.OnDragAndDropEnd(this.m_dragAndDropCell.Unit as Unit, null);
        }
    }
    /// <summary>
    /// Chooses the aggressor's Center unit, then Left, then Right. If all three slots are empty,
    /// null is passed on.
    /// </summary>
    public void StartDeckbuilding()
    {
      if(! GameCore.isFeatureEnabled(SharedTypes.GameFeature.DeckBuilding))
        return;
      Unit unit = m_arenaMain.Agressor.GetUnit(UnitPos.Center);
      if(unit == null){
        unit = m_arenaMain.Agressor.GetUnit(UnitPos.Left);
        if(unit == null){
          unit = m_arenaMain.Agressor.GetUnit(UnitPos.Right);
        }
      }
      m_deckBuilding.onStartDeckBuilding(unit);

    }
	
    /// <summary>
    /// Returns true if any unit's swap effect is playing, so a new gesture cannot start mid-swap.
    /// Every unit is cast to Unit.
    /// </summary>
    bool IsCurrentlySwapping()
    {
		foreach(IUnit unit in m_arenaMain.Battlefield.GetAllUnits()){
			if ((unit as Unit).Behaviour.SwapEffect.IsPlaying)
				return true;
		}
		return false;
    }

    private void Start()
    {
        m_arenaMain = GetComponent<ArenaMain>();
        m_deckBuilding = new ArenaDeckBuilding();
        m_deckBuilding.setArenaMain(m_arenaMain);

    }

    private void Update()
    {
        if (m_arenaMain == null)
        {
            return;
        }
        if (m_arenaMain.Battlefield == null)
        {
            return;
        }

        // Any left release while idle and no unit window is showing counts as a click outside the
        // arena.
        if (m_dragAndDropState == DragAndDropState.Inactive && Input.GetMouseButtonUp(0) && !EoUIRoot.get<UnitWindowRoot>().isActive())
        {
            //click on empty cell outside arena
            m_deckBuilding.onClickEmptyPosition();
        }

        // m_isClick survives only if the cursor never left the pressed cell. Holding still while
        // Active counts this timer down from unitWindowTapDelay, because WaitActive resets it
        // every frame.
        if (m_isClick && m_dragAndDropState == DragAndDropState.Active)
        {
            if (m_openUnitWindowAfter <= 0.0f)
            {
                // Break leaves m_dragAndDropCell set, so the next line can still read the unit. It
                // also moves the state out of Active, so the window is queued only once.
                Break();
                LogicTasksWrap.queueBattleUnitWindow(m_dragAndDropCell.Unit as Unit , m_arenaMain);
                m_deckBuilding.Close();
            }
            m_openUnitWindowAfter -= Time.deltaTime;
        }
    }
    
    private void LateUpdate()
    {
        if (m_arenaMain == null)
        {
            return;
        }
        if (m_arenaSidesInfoPanel == null)
        {
            m_arenaSidesInfoPanel = EoUIRoot.get<BattleTopPanel>();
        }
        if (m_arenaMain.Battlefield == null)
        {
            return;
        }
        // Comparing references re-subscribes the handlers whenever ArenaMain swaps in a new
        // battlefield.
        if (m_arenaMain.Battlefield != m_battlefield)
        {
            SetArenaBoard(m_arenaMain.Battlefield);
        }

        // The press position is recorded only when no UI element took the press.
        // IsMouseExceededMaxOffset later measures against it.
        if (Input.GetMouseButtonDown(0) && !UIGlobalEventReceiver.isPressed)
        {
            m_mouseDownPos = Input.mousePosition;
        }

        // Make sure we have the right state progression.
        switch (m_dragAndDropState)
        {
            case DragAndDropState.WaitActive:
                OnWaitActiveState();
                break;
            case DragAndDropState.Active:
                OnActiveState();
                break;
            case DragAndDropState.WaitInactive:
                OnWaitInactiveState();
                break;
        }

        // Check for any mouse-up event.
        if (m_dragAndDropState == DragAndDropState.Active && Input.GetMouseButtonUp(0))
        {
            OnDragAndDropEnd(m_dragAndDropCell.Unit as Unit, null);
        }

        // A release within the offset clears the stored press position.
        if (m_mouseDownPos != null && IsMouseClick())
        {
            m_mouseDownPos = null;
        }
    }

    private void OnWaitActiveState()
    {
        m_waitActiveTime -= Time.deltaTime;
        // Keeps the unit-window delay at its full value until the gesture turns Active.
        m_openUnitWindowAfter = GameParamStorage.uiParam.unitWindowTapDelay;
        var unit = m_dragAndDropCell.Unit as Unit;

        if (unit.IsDead)
        {
            // Corpses cannot be dragged.
            m_dragAndDropState = DragAndDropState.WaitInactive;
            return;
        }
        // SwapWait is the long-press threshold. A release before it runs out reaches OnCellMouseUp
        // while still WaitActive and is dropped.
        if (m_waitActiveTime <= 0.0f)
        {
            // Time to be active!!
            m_dragAndDropState = DragAndDropState.Active;
            OnDragAndDropBegin(unit);

            var longTapPos = Vector3.zero;
            // If the ray misses the plane, longTapPos stays Vector3.zero and the window shows
            // there.
            GetRaycastPoint(m_dragPlane, ref longTapPos);
            EoUIRoot.get<LongTapWindow>().Show(longTapPos);
        }
    }

    private void OnActiveState()
    {
    }

    private void OnWaitInactiveState()
    {
        // Set us to inactive.
        m_dragAndDropState = DragAndDropState.Inactive;
        m_dragAndDropCell = null;
    }

    /// <summary>
    /// Checks each axis separately against 4 pixels. Example: press at (100,100) and release at
    /// (105,100) gives 100 &lt; 105 - 4, so it exceeds. A release at (103,102) stays within and
    /// returns false. It also returns false when no press was recorded.
    /// </summary>
    private bool IsMouseExceededMaxOffset()
    {
        if (m_mouseDownPos != null)
        {
            Vector3 mouseDownPos = (Vector3)m_mouseDownPos;
            Vector3 mouseUpPos = Input.mousePosition;
            if ((mouseDownPos.x > mouseUpPos.x + MouseClickMaxOffect || mouseDownPos.x < mouseUpPos.x - MouseClickMaxOffect)
                || (mouseDownPos.y > mouseUpPos.y + MouseClickMaxOffect || mouseDownPos.y < mouseUpPos.y - MouseClickMaxOffect))
            {
                return true;
            }
        }
        return false;
    }

    private bool IsMouseClick()
    {
        return Input.GetMouseButtonUp(0) && !IsMouseExceededMaxOffset();
    }

    /// <summary>
    /// A press is accepted only when the component is enabled, dragging is allowed, no gesture is
    /// running, no UI was hit and no swap is playing.
    /// </summary>
    private void OnCellMouseDown(ICell cell)
    {
        if (!this.enabled)
        {
            return;
        }
        if (!IsDragEnabled)
        {
            return;
        }
        if (m_dragAndDropState != DragAndDropState.Inactive)
        {
            return;
        }
        if (UIGlobalEventReceiver.isPressed)
        {
            return;
        }
        if (IsCurrentlySwapping())
        {
            return;
        }

        if (cell != null)
        {
            var unit = cell.Unit;
            if (unit != null && !unit.IsDead)
            {
                m_dragAndDropState = DragAndDropState.WaitActive;
                m_waitActiveTime = BattleSettings.Timers.SwapWait;
                m_dragAndDropCell = cell;
                m_isClick = true;
                // The plane faces Vector3.back, set at 0.999 of the UI camera's near clip distance
                // along forward, just inside the clip plane. GetRaycastPoint projects the cursor
                // onto it.
                m_dragPlane = new Plane(Vector3.back, Vector3.forward * UICamera.mainCamera.nearClipPlane * 0.999f);
                var hitPoint = Vector3.zero;
                GetRaycastPoint(m_dragPlane, ref hitPoint);
            }
        }
    }

    private void OnCellMouseUp(ICell cell)
    {
        if (!this.enabled)
        {
            return;
        }

        if (!IsDragEnabled)
        {
            return;
        }

        if (m_dragAndDropState == DragAndDropState.Inactive)
        {
            // Mouse up was not handled by us.
            return;
        }

        // Another component got hit with the event.
        if (UIGlobalEventReceiver.isPressed || !GameCore.isFeatureEnabled(SharedTypes.GameFeature.DeckBuilding))
        {
            return;
        }

        var unit = m_dragAndDropCell.Unit as Unit;
        if (unit == null)
        {
            m_mouseOverCell = null;
            m_dragAndDropState = DragAndDropState.WaitInactive;
            return;
        }

        // Still in WaitActive means the press was released before SwapWait. The gesture is
        // discarded.
        if (m_dragAndDropState != DragAndDropState.Active)
        {
            m_dragAndDropState = DragAndDropState.WaitInactive;
            return;
        }

        if (unit.Side == UnitSide.Agressor)
        {
            // Only a living aggressor unit dropped on a cell of its own side is repositioned.
            // Every other drop just ends the gesture.
            if (m_dragAndDropCell.Side == cell.Side && !unit.IsDead)
            {
                OnDragAndDropEnd(unit, cell);
            }
            else
            {
                OnDragAndDropEnd(unit, null);
            }

            // Holding past SwapWait without leaving the cell opens deck building for that unit on
            // release.
            if (m_isClick)
            {
                if (EoUIRoot.get<UnitTableWindowArenaDeckBuilding>().isActive())
                {
                    SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_BRIEFING_DECKBD_CLICK);
                }
                m_deckBuilding.onStartDeckBuilding(unit);
           }
        }
        else    // right side - enemy
        {
            OnDragAndDropEnd(unit, null);
        }
    }

    private void OnCellMouseEnter(ICell cell)
    {
        if (!this.enabled)
        {
            return;
        }
        if (UIGlobalEventReceiver.isPressed || !GameCore.isFeatureEnabled(SharedTypes.GameFeature.DeckBuilding))
        {
            return;
        }

        // The hovered cell is stored even when not dragging, so OnDragAndDropBegin can highlight
        // it once the drag turns Active.
        m_mouseOverCell = cell;

        if (m_dragAndDropState != DragAndDropState.Active)
        {
            // Not dragging now, we just want to highlight, if enabled of course.
            return;
        }

        // Target highlighting happens only before the battle starts, for aggressor drags over a
        // different cell on the same side.
        if (m_arenaMain.ArenaState == ArenaMain.StateType.WaitForStart &&
            m_dragAndDropCell.Side == UnitSide.Agressor &&
            m_dragAndDropCell.Side == cell.Side &&
            m_dragAndDropCell.Position != cell.Position)
        {
            cell.View.Highlight = true;
        }
    }

    private void OnCellMouseExit(ICell cell)
    {
        if (!this.enabled)
        {
            return;
        }
        if (UIGlobalEventReceiver.isPressed)
        {
            return;
        }

        m_mouseOverCell = null;
        // Leaving a cell turns the gesture into a drag. That stops both the timed unit window and
        // deck building on release.
        m_isClick = false;

        if (m_dragAndDropState != DragAndDropState.Active)
        {
            // Not dragging now, we just want to highlight, if enabled of course.
            return;
        }

        if (m_dragAndDropCell.Side == cell.Side && m_dragAndDropCell.Position != cell.Position)
        {
            cell.View.Highlight = false;
        }
    }

    private void OnDragAndDropBegin(Unit unit)
    {
        // The mouse-enter event may have fired before the state became Active, so the current
        // target is highlighted here with the same rules.
        if (m_mouseOverCell != null &&
            m_arenaMain.ArenaState == ArenaMain.StateType.WaitForStart &&
            m_mouseOverCell.Side == UnitSide.Agressor &&
            m_mouseOverCell.Side == m_dragAndDropCell.Side &&
            m_mouseOverCell.Position != m_dragAndDropCell.Position)
        {
            m_mouseOverCell.View.Highlight = true;
        }
    }

    private void OnDragAndDropEnd(Unit unit, ICell endCell)
    {
        m_mouseOverCell = null;
        m_dragAndDropState = DragAndDropState.WaitInactive;
        EoUIRoot.get<LongTapWindow>().Hide();

        // Remove highlitas.
        if (endCell != null && endCell.Position != m_dragAndDropCell.Position)
        {
            endCell.View.Highlight = false;
        }
        //else - endCell == null    we just want to remove highlights

        if (endCell == null)
        {
            return;
        }

        m_deckBuilding.changeUnitPosition(unit, endCell);
    }

    /// <summary>
    /// Subscribes the four handlers to every cell view of the given battlefield and remembers it
    /// for the change check in LateUpdate.
    /// </summary>
    private void SetArenaBoard(IBattlefield battlefield)
    {
        m_battlefield = battlefield;

        foreach (var cell in m_battlefield.GetAllCells())
        {
            cell.View.MouseDownEvent += OnCellMouseDown;
            cell.View.MouseUpEvent += OnCellMouseUp;
            cell.View.MouseEnterEvent += OnCellMouseEnter;
            cell.View.MouseExitEvent += OnCellMouseExit;
        }
    }

    /// <summary>
    /// Casts a ray from the current UI camera through the mouse position into m_dragPlane. point is
    /// written only on a hit; on a miss it is left unchanged and false is returned.
    /// </summary>
    private bool GetRaycastPoint(Plane plane, ref Vector3 point)
    {
        float enter;
        var ray = UICamera.currentCamera.ScreenPointToRay(Input.mousePosition);
        if (m_dragPlane.Raycast(ray, out enter))
        {
            point = ray.GetPoint(enter);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Largest per-axis cursor movement, in screen pixels, for a release to still count as a click.
    /// </summary>
    private const float MouseClickMaxOffect = 4f;
    // References.
    private ArenaMain m_arenaMain;
    private IBattlefield m_battlefield;
    private BattleTopPanel m_arenaSidesInfoPanel;


    // Drag & drop fields.
    private ArenaDeckBuilding m_deckBuilding;
    private ICell m_dragAndDropCell;
    private DragAndDropState m_dragAndDropState;
    private float m_waitActiveTime;
    /// <summary>
    /// Set true on every accepted press and cleared when the cursor leaves a cell. It marks the
    /// gesture as a tap or hold rather than a move.
    /// </summary>
    private bool m_isClick = true;
    /// <summary>
    /// Negative until the first WaitActive frame loads unitWindowTapDelay.
    /// </summary>
    private float m_openUnitWindowAfter = -1f;

    //Highlighting
    private ICell m_mouseOverCell;

    //Click or drag??
    private Vector3? m_mouseDownPos;

    //these are additional fieldss for mouse-touch calculations
    private Plane m_dragPlane;
}
