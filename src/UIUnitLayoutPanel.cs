/*
 * Abstract window base that lists unit slots and lets a unit be dragged out of a slot through the
 * shared FusionDragController. startDrag fetches the unit by collection id, starts the
 * controller's drag and records where the drag began. finishDrag stops the drag, raycasts the
 * release point to classify it as UI or Scene, calls onDragFinished, and then resets the drag
 * state. While a drag is active, onWindowUpdate watches a unit window area: hovering over it for
 * fusionUnitWindowDelay seconds opens the dragged unit's window and ends the drag. Subclasses
 * override hooks for slot state, clicks, drops and the unit limit.
 */
using UnityEngine;
using System.Collections.Generic;

using Ether;

public abstract class UIUnitLayoutPanel : UIWindow
{
    [SerializeField]
    private FusionCreatureSlot m_creatureSlotPrefab;

    [SerializeField]
    private Collider _uiCollider;

    [SerializeField]
    protected UISprite _unitWindowArea;

    /// <summary>
    /// The flag is true while the pointer is over the unit window area during a drag. The float
    /// holds the seconds left before the unit window opens.
    /// </summary>
    protected bool _unitWindowAreaActive;
    protected float _showUnitWindowIn;

    /// <summary>
    /// Wipe resets every field, using -1 to mean no victim unit.
    /// </summary>
    private class DragFinishInfo 
    {
        public FusionCreatureSlot slot;
        public GameObject dragColliderFrom;
        public GameObject dragColliderTo;
        public int victimUnitId = -1;

        public void Wipe()
        {
            slot = null;
            dragColliderFrom = null;
            dragColliderTo = null;
            victimUnitId = -1;
        }
    }

    protected enum DragPoint
    {
        None = 0,
        Scene,
        UI
    }

    /// <summary>
    /// Both values are None outside a drag. startDrag sets the start point, and finishDrag sets the
    /// finish point before onDragFinished runs.
    /// </summary>
    protected DragPoint dragStartPoint { get; private set; }
    protected DragPoint dragFinishPoint { get; private set; }

    /// <summary>
    /// Holds 0 before the first drag and -1 after any finished drag.
    /// </summary>
    protected int dragCollectionId { get; private set; }
    /// <summary>
    /// While this is true, onSlotDrag cancels the current touch's drag. It is set when hovering
    /// opens the unit window.
    /// </summary>
    protected bool _ignoreDrop = false;
   
    [SerializeField]
    private float m_offsetValue = 30;

    [SerializeField]
    private float m_dragFromSlotDeltaY = 75;
    
    protected List< UnitInstance > _units = new List< UnitInstance >();
    protected List< FusionCreatureSlot > _slots = new List<FusionCreatureSlot>();

    protected UnitLayoutSceneController _scene;

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UIUnitLayoutPanel));

    protected virtual bool canAddAnyMoreUnits()
    {
        return true;
    }

    /// <summary>
    /// Reactivates every slot and refreshes it with its own unit. It then lets the subclass adjust
    /// each slot's state, and finally runs AdditionalWidgetStatesUpdate once.
    /// </summary>
    public virtual void UpdateWidgetStates( bool selectNextSlot )
    {
        foreach( var slot in _slots )
        {
            UIForm.ui_setActiveRec( slot, true );
            slot.setContent( slot.unitInstance );
            UpdateSlotState( slot );
        }

        AdditionalWidgetStatesUpdate();
    }

    protected virtual void UpdateSlotState( FusionCreatureSlot slot )
    {

    }

    protected virtual void AdditionalWidgetStatesUpdate()
    {

    }    

    public virtual void SelectUnit( int unitId )
    {
        // -1 means no unit is selected. Every slot whose unit has a matching collection id is
        // marked as viewed.
        if ( unitId == -1 ) return;

        foreach( var slot in _slots )
        {
            if (slot.unitInstance.CollectionId == unitId)
                slot.unitInstance.MarkAsViewed();
        }
    }

    /// <summary>
    /// Disables any tweener on the area before resetting its scale, so a running tween cannot
    /// overwrite the reset. Each hover growth then starts from fusionUnitWindowScaleFrom.
    /// </summary>
    protected virtual void onDragStarted()
    {
        if (_unitWindowArea.GetComponent<UITweener>() != null)
            _unitWindowArea.GetComponent<UITweener>().enabled = false;
        _unitWindowArea.transform.localScale = GameParamStorage.uiParam.fusionUnitWindowScaleFrom;
        _unitWindowAreaActive = false;
    }

    protected virtual void onSlotDrag(FusionCreatureSlot slot, Vector2 delta)
    {
        if (_ignoreDrop)
        {
            // Clearing dragStarted on the current touch stops the UI from treating this touch as a
            // drag.
            UICamera.currentTouch.dragStarted = false;

            return;
        }

        if (FusionDragController.instance.isDragged) return;

        if (!canAddAnyMoreUnits()) return;
    }

    /// <summary>
    /// Does nothing while a drag is already in progress. dragFinishPoint stays None until
    /// finishDrag classifies the release point.
    /// </summary>
    protected void startDrag(int collectionId, DragPoint startPoint)
    {
        if (!FusionDragController.instance.isDragged)
        {
            UnitInstance unit = UserData.UnitCollection.GetUnitCopy(collectionId);

            FusionDragController.instance.startDragAndDrop(unit);
            
            dragStartPoint = startPoint;
            dragFinishPoint = DragPoint.None;
            dragCollectionId = collectionId;

            onDragStarted();
        }
    }

    /// <summary>
    /// The drag properties still hold this drag's values while onDragFinished runs, so overrides
    /// must read them there; they are reset right afterwards.
    /// </summary>
    protected void finishDrag()
    {
        if (FusionDragController.instance.isDragged)
        {
            FusionDragController.instance.stopDragAndDrop();
            dragFinishPoint = getPointForScreenPos(Input.mousePosition);

            onDragFinished();

            dragStartPoint = DragPoint.None;
            dragFinishPoint = DragPoint.None;

            dragCollectionId = -1;
        }
    }

    /// <summary>
    /// Checks every hit along the ray under the given layer mask. The result is UI if any hit is
    /// _uiCollider, even if other colliders lie in front of it. Otherwise, including when nothing
    /// is hit, the result is Scene.
    /// </summary>
    protected virtual DragPoint getPointForScreenPos(Vector3 scrPos)
    {
        Ray ray = EoUIRoot.uiCamera.ScreenPointToRay(scrPos);

        RaycastHit[] hit = Physics.RaycastAll(ray, float.MaxValue, 256);

        for (int i = 0; i < hit.Length; ++i)
        {
            if (hit[i].collider == _uiCollider)
                return DragPoint.UI;
        }

        return DragPoint.Scene;
    }

    protected virtual void onSlotClick(FusionCreatureSlot slot)
    {
    }
    
    protected FusionCreatureSlot InstantiateCreatureSlot()
    {
        // Each new slot reports its clicks and drags to this panel's overridable handlers.
        FusionCreatureSlot slot = Instantiate( m_creatureSlotPrefab ) as FusionCreatureSlot;
        slot.onSlotClick += onSlotClick;
        slot.onSlotDrag += onSlotDrag;
        return slot;
    }
    
    /// <summary>
    /// Registers this panel with the drag controller; onWindowHidden clears that registration. The
    /// unit window area starts hidden and at its small scale.
    /// </summary>
    protected override void onWindowShow()
    {
        FusionDragController.instance.unitPanel = this;
        UIForm.ui_setActiveRec(_unitWindowArea, false);
        _unitWindowArea.transform.localScale = GameParamStorage.uiParam.fusionUnitWindowScaleFrom;
    }

    protected virtual void SetUnitsContent()
    {
        var units = UserData.UnitCollection.GetAllUnits( true );

        // Adds one slot per unit, in the order the collection returns them.
        foreach( var unitInstance in units )
        {
            AddUnitSlot( unitInstance );
        }
    }

    protected virtual void AddUnitSlot( UnitInstance unit )
    {
        FusionCreatureSlot slot = InstantiateCreatureSlot();

        slot.setContent( unit );

        slot.state = FusionCreatureSlot.State.NORMAL;

        _slots.Add( slot );
    }

    protected virtual void onUnitAdded(int cellIdx, int collectionId)
    {
        // A duplicate collection id is rejected and logged, and the list is left unchanged.
        if (_units.Find(item => item.CollectionId == collectionId) != null)
        {
            _log.Error("Creature specified is already in the list");
            return;
        }

        _units.Add(UserData.UnitCollection.GetUnitCopy(collectionId));

        MoveCorrespondingSlot(collectionId, true);

        UpdateWidgetStates( false );
    }

    protected virtual void onUnitRemoved( int cellId, int id )
    {
        int index = _units.FindIndex(item => item.CollectionId == id);

        // An unknown id is logged and nothing is removed.
        if (index == -1)
        {
            _log.Error("The creature with the id specified is not present in the list");
            return;
        }

        MoveCorrespondingSlot(id, false);
        _units.RemoveAt(index);

        UpdateWidgetStates( false );
    }

    protected void MoveCorrespondingSlot(int unitId, bool added)
    {
    }

    protected virtual void InsertLeadingSlot(FusionCreatureSlot slot)
    {
    }

    public void show(UnitLayoutSceneController sceneController)
    {
        // Chosen units are cleared each time the panel is shown through this overload; the scene
        // controller is kept for subclasses.
        _units.Clear();
        _scene = sceneController;

        show(WindowMode.Animated);
    }

    protected override void onWindowHidden()
    {
        FusionDragController.instance.unitPanel = null;
    }

    protected override void onAwake() { }

    /// <summary>
    /// Runs each frame during a drag. When the pointer enters the area, the area starts scaling up
    /// over the delay and a countdown starts. When the pointer leaves, the area shrinks back and
    /// the countdown is cancelled. For example, with a delay of 0.5, holding over the area for 0.5
    /// s opens the window. The countdown is checked before the raycast, so no time is subtracted on
    /// the frame the pointer enters.
    /// </summary>
    protected override void onWindowUpdate()
    {
        if (FusionDragController.instance.isDragged)
        {
            if (_unitWindowAreaActive)
            {
                _showUnitWindowIn -= Time.deltaTime;
                if (_showUnitWindowIn <= 0.0f)
                {
                    UIForm.ui_setActiveRec(_unitWindowArea, false);
                    EtherGUI.LogicTasksWrap.queueMetagameUnitWindow(UserData.UnitCollection.GetUnitCopy(dragCollectionId), false, null, false, true);
                    // _ignoreDrop is set before finishDrag runs, so onDragFinished overrides
                    // already see the drop as ignored. The return then skips this frame's hover
                    // check.
                    _ignoreDrop = true;
                    finishDrag();
                    _unitWindowAreaActive = false;
                    return;
                }
            }

            RaycastHit hit;
            if (_unitWindowArea.collider.Raycast(EoUIRoot.uiCamera.ScreenPointToRay(Input.mousePosition), out hit, float.MaxValue))
            {
                if (!_unitWindowAreaActive)
                {
                    _showUnitWindowIn = GameParamStorage.uiParam.fusionUnitWindowDelay;
                    TweenScale.Begin(_unitWindowArea.gameObject, _showUnitWindowIn, GameParamStorage.uiParam.fusionUnitWindowScaleTo).method = UITweener.Method.EaseIn;
                    _unitWindowAreaActive = true;
                }
            }
            else
            {
                if (_unitWindowAreaActive)
                {
                    TweenScale.Begin(_unitWindowArea.gameObject, GameParamStorage.uiParam.fusionUnitWindowShrinkDelay, GameParamStorage.uiParam.fusionUnitWindowScaleFrom).method = UITweener.Method.EaseOut;
                    _unitWindowAreaActive = false;
                }
            }
        }
    }

    protected virtual void onDragFinished()
    {
        UIForm.ui_setActiveRec(_unitWindowArea, false);
    }
    
    protected FusionCreatureSlot getSlotByCollectionId(int collectionId)
    {
        // Returns the first slot whose unit has the given collection id, or null if there is none.
        foreach (FusionCreatureSlot l in _slots)
        {
            if (l.unitInstance.CollectionId == collectionId) return l;
        }

        return null;
    }
}
