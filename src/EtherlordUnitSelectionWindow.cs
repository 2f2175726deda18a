/*
 * Handles dragging and clicking for the three-cell deck scene. The arena press and drag callbacks,
 * connected in onWindowShow, start a drag once the total pointer movement reaches
 * _sceneDragMinDelta. When the drag ends, a raycast finds the drop cell and the dragged unit swaps
 * places with any unit already there. Clicking a cell opens the unit table for that position and
 * applies the chosen selection back to the scene. Every finished drag, whether dropped on a cell
 * or not, ends with updateDeckState, which saves the scene's cell contents to the stored deck.
 */
using UnityEngine;
using Extensions;

public class EtherlordUnitSelectionWindow : UIUnitLayoutPanel
{
	[SerializeField]	private UILabel m_armySizeLbl;
	[SerializeField]	private GameObject m_closeBtn;
	[SerializeField]	private float m_dragFromCellDeltaY;
	[SerializeField]	private float m_dragFromCellDeltaX;



	[SerializeField]	private UIButton _hintButton	= null;
	[SerializeField]	private	float	_sceneDragMinDelta	= 10;


	private EtherlordSceneController _castedScene
	{
		get { return _scene as EtherlordSceneController; }
	}

	protected override void onDragFinished()
	{
		if (!_ignoreDrop)
		{
			int cellForDrop = _castedScene.raycastCell();
			if (cellForDrop != UnitLayoutSceneController.CELL_ID_INVALID)
			{
				// Gives -1 when the drop cell is empty or is not a player cell.
				int collectionId = _castedScene.getCollectionIdByCellId(cellForDrop);
				switch(dragStartPoint)
				{
					case DragPoint.Scene:
						// зеркальная складывание юнитов
						int cellDraggedFrom = _castedScene.getCellIdByCollectionId( dragCollectionId );
						if ( collectionId != -1 )
						{
							_scene.removeUnit( collectionId );
						}
						_scene.removeUnit( dragCollectionId );
						_castedScene.addUnit( cellForDrop, UserData.UnitCollection.GetUnitCopy(dragCollectionId));
						if ( collectionId != -1 )
						{
							_castedScene.addUnit( cellDraggedFrom, UserData.UnitCollection.GetUnitCopy(collectionId));
						}
						break;
				}
			}
		}
		// Runs whether or not the drop landed on a cell.
		_castedScene.updateDeckState();
		base.onDragFinished();
	}

	protected override void onDragStarted()
	{
		UnitInstance ui = UserData.UnitCollection.GetUnitCopy(dragCollectionId);
		switch(dragStartPoint)
		{
			case DragPoint.Scene:
				break;
		}
		base.onDragStarted();
	}

	private void _onDragCollider( GameObject go, Vector2 delta )
	{
	}
	
	/// <summary>
	/// A press allows drops again, and a release always ends the drag.
	/// </summary>
	private void _onPressCollider( GameObject go, bool pressed )
	{
		if ( pressed )
		{
			_ignoreDrop = false;
		}
		
		if ( !pressed )
		{
			finishDrag();
		}
	}

	protected override void onSlotClick(FusionCreatureSlot slot)
	{
		SelectUnit(slot.unitInstance.CollectionId);
	}

	private void _onUnitPressedOnArena( int collectionId, bool pressed )
	{
		// Ignores input unless the window is active; a release finishes the drag only while a drag
		// is in progress.
		if ( windowState == WindowState.Active )
		{
			if ( pressed )
			{
				_ignoreDrop = false;
			}
			
			// можно выйти, если мы не начали дарагить
			if (!pressed && FusionDragController.instance.isDragged)
			{			
				finishDrag();
			}
		}
	}

	private void _onUnitDraggedOnArena( int collectionId, Vector3 delta , Vector3 totalDelta)
	{
		if ( windowState == WindowState.Active && !_ignoreDrop)
		{
			// Ignores zero-length moves and moves during an existing drag. With the default
			// _sceneDragMinDelta of 10, a total movement of 9.9 does nothing and 10 starts a scene
			// drag.
			if (delta.sqrMagnitude == 0 || FusionDragController.instance.isDragged)
			{
				return;
			}

			if (totalDelta.magnitude >= _sceneDragMinDelta)
			{
					startDrag( collectionId, DragPoint.Scene );
			}
		}
	}

	private void _onCellClicked( int cellId )
	{
		UnitTableWindowDefault unitTable = EoUIRoot.get<UnitTableWindowDefault>();
		// The apply callback is replaced on every click, so the table writes its choice back into
		// this scene.
		unitTable.onApplySelectionCb = logic => _castedScene.applySelection(logic.selection as UnitProcessor.DeckSelection) ;
		
		if ( cellId == EtherlordSceneController.CELL_ID_LEFT_UNIT )
		{
			unitTable.show(unitTable.getDeckLeftUnitLogic(_castedScene.selection ), false);
		}
		else if ( cellId == EtherlordSceneController.CELL_ID_CENTRAL_UNIT )
		{
			unitTable.show(unitTable.getDeckCentralUnitLogic(_castedScene.selection ), false);
		}
		else
		{
			unitTable.show(unitTable.getDeckRightUnitLogic(_castedScene.selection ), false);
		}
	}

	protected override void onWindowShow()
	{
		base.onWindowShow();
		// Sends the scene's cell and unit input to this window each time the window is shown.
		_scene.onCellClickedCb = _onCellClicked;
		_scene.onUnitPressedCb = _onUnitPressedOnArena;
		_scene.onUnitDraggedCb = _onUnitDraggedOnArena;
	}


	protected override void onAwake ()
	{
		getEventListener(_hintButton).onClick += go => EoUIRoot.get<TutorialWindow>().show("deckbuilding_comments_name");
	}
}
