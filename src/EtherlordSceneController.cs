/*
 * Manages a three-cell deck scene. On start it reads the player's deck from UserData, creates one
 * cell per cell object, places the deck units in them and adds a selection marker to each cell,
 * then shows the unit selection window. The left, central and right collection ids record which
 * unit is in cells 0 to 2, and -1 means the cell is empty; onUnitAdded and onUnitRemoved keep
 * these ids current. updateDeckState copies those ids back into the stored deck one slot at a
 * time, so changes made by dragging or in the unit table are kept. initScene either loads the
 * scene additively or reactivates the existing static instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Extensions;
using Veltelix.Common;

using Common;

public class EtherlordSceneController : UnitLayoutSceneController
{
	/// <summary>
	/// Player cell ids 0 to 2 are also the deck slot indexes used by updateDeckState and
	/// _onStartCT.
	/// </summary>
	public const int 					CELL_ID_LEFT_UNIT			= 0;
	public const int 					CELL_ID_CENTRAL_UNIT		= 1;
	public const int 					CELL_ID_RIGHT_UNIT			= 2;

	/// <summary>
	/// Enemy cell ids start at 10, apart from the player cell ids.
	/// </summary>
	public const int 					CELL_ID_LEFT_ENEMY			= 10;
	public const int 					CELL_ID_CENTRAL_ENEMY		= 11;
	public const int 					CELL_ID_RIGHT_ENEMY			= 12;

	public static EtherlordSceneController			instance;

	/// <summary>
	/// Collection id of the unit in each player cell, or -1 when that cell is empty.
	/// </summary>
	public int				leftCollectionId									{ get; private set; }
	public int				rightCollectionId									{ get; private set; }
	public int				centralCollectionId									{ get; private set; }

	private static readonly string		SCENE_NAME						= "mg_deckbuilding";

	[SerializeField]	private List<GameObject>		_cellObjects		= new List<GameObject>();
	[SerializeField]	private GameObject				_selectedPrefab		= null;

	/// <summary>
	/// Set to false while _onStartCT fills the cells and to true once they are filled; onClear also
	/// sets it to false.
	/// </summary>
	bool _shouldUpdateUnitCollection = false;

	/// <summary>
	/// Slot 0 is the left cell, 1 the central cell and 2 the right cell.
	/// </summary>
	public void updateDeckState()
	{	
		_updateDeckSlot(0, leftCollectionId);
		_updateDeckSlot(1, centralCollectionId);
		_updateDeckSlot(2, rightCollectionId);
	}

	/// <summary>
	/// Returns -1 for any id other than 0, 1 or 2, for example enemy cell 10.
	/// </summary>
	public int getCollectionIdByCellId( int cellId )
	{
		if ( cellId == 0 )
		{
			return leftCollectionId;
		}
		else if ( cellId == 1 )
		{
			return centralCollectionId;
		}
		else if ( cellId == 2 )
		{
			return rightCollectionId;
		}
		else
		{
			return -1;
		}
	}
	
	public int getCellIdByCollectionId( int collectionId )
	{
		return getCellByCollectionId( collectionId ).cellId;
	}

	/// <summary>
	/// Does nothing when both the cell and ui are empty, or when the cell already holds the same
	/// collection id. Otherwise it removes the current occupant. Before ui is added here,
	/// removeUnit is called with ui's collection id so that its previous placement is cleared. A
	/// null ui only empties the cell.
	/// </summary>
	private void replaceUnit( CellBind cell, UnitInstance ui )
	{
		if ( ui == null && !cell.isOccupied )
		{
			return;
		}

		if ( ui != null && cell.collectionId == ui.CollectionId )
		{
			return;
		}

		if ( cell.isOccupied )
		{
			removeUnitInternal( cell );
		}

		if ( ui != null )
		{
			removeUnit( ui.CollectionId );
			addUnit( cell, UnitRenderMode.Normal, ui, true );
		}
	}

	/// <summary>
	/// Applies all three cells, then saves the result through updateDeckState; it always returns
	/// true.
	/// </summary>
	public bool applySelection( UnitProcessor.DeckSelection selection )
	{
		replaceUnit( getCell(CELL_ID_LEFT_UNIT), selection.leftUnit );
		replaceUnit( getCell(CELL_ID_CENTRAL_UNIT), selection.centralUnit );
		replaceUnit( getCell(CELL_ID_RIGHT_UNIT), selection.rightUnit );

		updateDeckState();
		return true;
	}

	/// <summary>
	/// Builds a new DeckSelection on every read from what the cells hold, so it reflects the scene
	/// and not the stored deck.
	/// </summary>
	public UnitProcessor.DeckSelection selection
	{
		get
		{
			UnitProcessor.DeckSelection selection = new UnitProcessor.DeckSelection();

			selection.leftUnit = getUnitByCell( getCell(CELL_ID_LEFT_UNIT) );
			selection.centralUnit = getUnitByCell( getCell(CELL_ID_CENTRAL_UNIT) );
			selection.rightUnit = getUnitByCell( getCell(CELL_ID_RIGHT_UNIT) );

			return selection;
		}
	}

	/// <summary>
	/// Records the id only for player cells; other cell ids go straight to the base handler.
	/// </summary>
	protected override void onUnitAdded( CellBind cell, int collectionId )
	{
		switch ( cell.cellId )
		{
			case CELL_ID_LEFT_UNIT:
				leftCollectionId = collectionId;
				break;

			case CELL_ID_CENTRAL_UNIT:
				centralCollectionId = collectionId;
				break;

			case CELL_ID_RIGHT_UNIT:
				rightCollectionId = collectionId;
				break;
		}

		base.onUnitAdded( cell, collectionId );
	}

	protected override void onUnitRemoved( CellBind cell, int collectionId )
	{
		switch ( cell.cellId )
		{
			case CELL_ID_LEFT_UNIT:
				leftCollectionId = -1;
				break;
			
			case CELL_ID_CENTRAL_UNIT:
				centralCollectionId = -1;
				break;
			
			case CELL_ID_RIGHT_UNIT:
				rightCollectionId = -1;
				break;
		}

		base.onUnitRemoved( cell, collectionId );
	}

	public void addUnit(int cellId, UnitInstance ui)
	{
		addUnit(cellId, UnitRenderMode.Normal, ui, true);
	}

	private IEnumerator _onStartCT()
	{
		// Clears callbacks and previous cells before rebuilding, and registers this object as the
		// instance.
		onClear();
		instance = this;
		List<UnitInstance> deck = UserData.UnitCollection.GetDeck();
		_shouldUpdateUnitCollection = false;

		// deck is indexed by the cell index, so the deck list needs an entry for each cell object;
		// a null entry gives id -1 and leaves the cell empty.
		for ( int i = 0; i < _cellObjects.Count; i++ )
		{
			switch ( i )
			{
				case 0:
					leftCollectionId = _unitIdFromDeck( deck[i] );
					break;
				
				case 1:
					centralCollectionId = _unitIdFromDeck( deck[i] );
					break;
				
				case 2:
					rightCollectionId = _unitIdFromDeck( deck[i] );
					break;
			}

			// The template is deactivated before Instantiate, so the copy also starts inactive.
			// addCell receives it under a name such as _deckCell_0.
			_cellObjects[i].SetActive( false );
			addCell( i, Instantiate( _cellObjects[i] ) as GameObject, string.Format("_deckCell_{0}", i) );
				

			if ( _unitIdFromDeck(deck[i]) != -1 )
			{
				addUnit( i, UnitRenderMode.Normal, deck[i], true );
			}
		}

		_shouldUpdateUnitCollection = true;

		foreach ( var cell in getCells() )
		{
			_attachSelectedObject( cell );
		}
		
		// Waits one frame after building the cells before changing the UI.
		yield return 0;
		
		EoUIRoot.get<TransitionEffectWindow>().hide( UIWindow.WindowMode.Animated );
		
		// Leaves only the resources panel and the transition effect visible. It then shows the
		// selection window bound to this scene, and the bottom panel.
		EoUIRoot.hideAllWindowsBut( new UIWindow[] { 
		 	EoUIRoot.get<ResourcesPanel>(),
		 	EoUIRoot.get<TransitionEffectWindow>()
		 } );
		 
		 _uiPanel = EoUIRoot.get<EtherlordUnitSelectionWindow>();
		 _uiPanel.show( this );

		EoUIRoot.get<MetagameBottomPanel>().show( UIWindow.WindowMode.Animated );
	}

	/// <summary>
	/// Removes a sold unit by its collection id, but only while the scene is active.
	/// </summary>
	private void _onUnitSold( Ether.Events.UnitSoldEventData evt )
	{
		if ( isActive() )
		{
			removeUnit( evt.collectionId );
		}
	}

	public override void onStart()
	{
		GameCore.Session.globalEventSystem.addListener<Ether.Events.UnitSoldEventData>( _onUnitSold );
		
		StartCoroutine( _onStartCT() );

		EoUIRoot.fireUpdateEvent();
	}

	/// <summary>
	/// Writes the deck from the current ids before onClear runs, then deactivates the whole object
	/// hierarchy.
	/// </summary>
	public override void hide()
	{
		if ( instance == null ) 
		{
			_log.Error("No instance exists");
			return;
		}

		updateDeckState();
			
		instance.onClear();
		instance.gameObject.SetActiveRecursively( false );
		base.hide();
	}

	public override void onClear()
	{
		// The add and remove callbacks are set to null before base.onClear runs.
		onUnitAddedCb = null;
		onUnitRemovedCb = null;

		_shouldUpdateUnitCollection = false;
		
		base.onClear();
	}

	/// <summary>
	/// Example: for slot 1 and unitId 57, where the stored slot holds another unit, this calls
	/// AddToDeck(57, 1). A unitId of -1 calls RemoveFromDeck(1), and a matching slot does nothing.
	/// </summary>
	private void _updateDeckSlot(int slotIdx, int unitId)
	{	
		if ( UserData.UnitCollection.IsDeckSlotEquals(slotIdx, unitId) )
		{			
			return;
		}

		if (unitId == -1)
		{
			UserData.UnitCollection.RemoveFromDeck(slotIdx);
		}
		else
		{
			UserData.UnitCollection.AddToDeck(unitId, slotIdx);
		}
	}

	private static int _unitIdFromDeck(UnitInstance unitInDeck)
	{
		return unitInDeck == null ? -1 : unitInDeck.CollectionId;
	}
	
	/// <summary>
	/// The first call loads the scene additively, and Awake in the loaded controller then sets
	/// instance. Later calls reactivate the existing object and call onStart directly.
	/// </summary>
	public static IEnumerator initScene()
	{
		if( instance == null )
		{
			Application.LoadLevelAdditive( SCENE_NAME );
			yield return 0;
		}
		else
		{
			instance.gameObject.SetActiveRecursively( true );
			instance.onStart();
		}
	}

	/// <summary>
	/// False when there is no instance or when its GameObject is inactive.
	/// </summary>
	public static bool isActive()
	{
		return instance != null && instance.gameObject.active;
	}

	/// <summary>
	/// Keeps the prefab's own scale through the reparenting. It places the marker at the cell
	/// position under this object with zero rotation, moves it to the scene's layer and stores it
	/// in cell.attached.
	/// </summary>
	private void _attachSelectedObject( CellBind cell )
	{
		GameObject attached = Instantiate( _selectedPrefab ) as GameObject;
		Vector3 scale = attached.transform.localScale;
		attached.transform.parent = gameObject.transform;
		attached.transform.localScale = scale;
		attached.transform.localPosition = cell.position;
		attached.transform.eulerAngles = Vector3.zero;
		attached.setLayerRecursively ( _layer );
		cell.attached.Add( attached );
	}

	void Awake()
	{
		instance = this;
	}
}
