/*
 * Keeps a list of scene cells, loads unit models into them asynchronously, ties occupied cells to
 * unit collection ids, and turns mouse input on cells into callbacks for subclasses and listeners.
 * addUnit starts a loader and a coroutine that waits for the model. Once it arrives, the coroutine
 * parents it to the cell, puts it on the controller's layer, optionally maps it to a collection
 * id, and a frame later calls onUnitLoaded. Each frame, Update raycasts under the pointer to find
 * the pressed cell and dispatches down, up, click and drag; onUpdate then runs a long-press timer
 * that opens a unit window. Subclasses register cells with addCell and tear everything down with
 * onClear, which removes cells in order and returns their models to the pool.
 */
using Common;
using Common.Logger;
using Veltelix.BattleLogic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public abstract class UnitLayoutSceneController : MonoBehaviour
{
	#region Utility
	/// <summary>
	/// Also serves as the "not mapped" value for collection ids; CellBind starts its collectionId
	/// at the same -1.
	/// </summary>
	public static readonly int CELL_ID_INVALID = -1;
	protected static readonly Logger _log = Logger.get(typeof(UnitLayoutSceneController), false);
	/// <summary>
	/// Reads Camera.main on every access; when it is null the screen-position methods return
	/// Vector3.zero.
	/// </summary>
	public Camera eoCamera
	{
		get
		{
			return Camera.main;
		}
	}
	#endregion

	#region Events
	/// <summary>
	/// Arguments are cell id then collection id; raised only when the added unit is mapped to a
	/// collection.
	/// </summary>
	public Action<int, int> onUnitAddedCb;
	public Action<int, int> onUnitRemovedCb;
	/// <summary>
	/// The bool is true on mouse down and false on mouse up for the same mapped cell.
	/// </summary>
	public Action<int, bool> onUnitPressedCb;
	public Action<int> onUnitClickedCb;
	public Action<int, Vector3, Vector3> onUnitDraggedCb;//collection id, delta, total delta
	/// <summary>
	/// Raised for any clicked cell, empty or occupied, before onUnitClickedCb.
	/// </summary>
	public Action<int> onCellClickedCb;
	#endregion

	#region Misc signalling
	/// <summary>
	/// addUnit passes CELL_ID_INVALID when mapToCollection is false, so unmapped units raise no
	/// callback; it fires as soon as loading starts, before the model exists.
	/// </summary>
	protected virtual void onUnitAdded(CellBind cell, int collectionId)
	{
		if (onUnitAddedCb != null && collectionId != UnitLayoutSceneController.CELL_ID_INVALID)
		{
			onUnitAddedCb(cell.cellId, collectionId);
		}
	}
	protected virtual void onUnitRemoved(CellBind cell, int collectionId)
	{
		if (onUnitRemovedCb != null && collectionId != UnitLayoutSceneController.CELL_ID_INVALID)
		{
			onUnitRemovedCb(cell.cellId, collectionId);
		}
	}
	/// <summary>
	/// getCellByCollectionId finds only mapped cells, and mapping happens after the model loads, so
	/// a call before that logs an error and does nothing.
	/// </summary>
	public void renderPhantom(int collectionId)
	{
		UnitLayoutSceneController.CellBind cell = getCellByCollectionId(collectionId);
		if(cell == null)
		{
			UnitLayoutSceneController._log.Error("Can't get cell by id {0}", collectionId);
			return;
		}

		cell.renderMode = UnitRenderMode.Phantom;
	}
	public void renderNormal(int collectionId)
	{
		UnitLayoutSceneController.CellBind cell = getCellByCollectionId(collectionId);
		if (cell == null)
		{
			UnitLayoutSceneController._log.Error("Can't get cell by id {0}", collectionId);
			return;
		}

		cell.renderMode = UnitRenderMode.Normal;
	}
	#endregion

	#region Unit attach process
	/// <summary>
	/// Sets isBeingLoaded so the cell counts as occupied while the prefab loads, then polls once
	/// per frame. When loading is done it creates the instance, sets its skin, starts idle
	/// playback, shows the occluding shadow, moves every child onto the controller's layer and
	/// makes sure a UnitScaleTo exists before mapping.
	/// </summary>
	System.Collections.IEnumerator _waitForUnitLoaded(UnitLoader.IUnitLoadingRequest loader, CellBind cell, Veltelix.BattleLogic.UnitSkinType skinType, bool mapToCollection, UnitInstance unit)
	{
		cell.isBeingLoaded = true;
		while (!loader.isLoaded)
		{
			yield return 0;
		}

		// A cell removed by _removeCell or onClear during loading is no longer in _cells and its
		// GameObject is destroyed, so the coroutine stops without creating an instance.
		if (isCellValid(cell) == false)
		{
			yield break;
		}
		cell.isBeingLoaded = false;

		// The unit setter parents the model under the cell, zeroes its local position and
		// rotation, clears the loading flag and applies any pending non-Normal render mode.
		cell.unit = loader.createInstance();
		UnitBehaviour ub = cell.unit.GetComponent<UnitBehaviour>();
		if (ub == null)
		{
			UnitLayoutSceneController._log.Error("No UnitBehaviour component found");
		}
		else
		{
			ub.SetSkin(skinType);
		}

		AnimPlayer ap = cell.unit.GetComponent<AnimPlayer>();
		if (ap == null)
		{
			UnitLayoutSceneController._log.Error("No AnimPlayer component found");
		}
		else
		{
			ap.PlayStopsDissapearing = false;
			ap.PlayIdleFusion();
		}

		var occludeShadow = cell.unit.GetComponentInChildren<OccludeShadow>();
		if (occludeShadow != null)
		{
			occludeShadow.Show();
		}

		// Recurses through all descendants; _layer is copied from the controller's GameObject in
		// Start and OnEnable.
		GoHelper.iterateThroughChilds<Transform>(cell.unit.transform, (tr) =>
		{
			tr.gameObject.layer = _layer;
		});
		if(cell.unit.GetComponent<UnitScaleTo>() == null)
		{
			cell.unit.AddComponent<UnitScaleTo>();
		}
		if (mapToCollection)
		{
			// Uses the unit's own CollectionId; if another cell already holds that id,
			// _mapToCollection logs an error and leaves this cell unmapped.
			_mapToCollection(cell, unit.CollectionId);
		}
		yield return null;//we need to delay the call so that the component like UnitBehaviour in the child has now Awake()
		onUnitLoaded(cell);
	}

	/// <summary>
	/// Returns the id of the cell whose collider is the nearest hit under the pointer, or
	/// CELL_ID_INVALID.
	/// </summary>
	public int raycastCell()
	{
		CellBind cell = null;
		_raycastCell(out cell);
		return cell != null ? cell.cellId : UnitLayoutSceneController.CELL_ID_INVALID;
	}
	/// <summary>
	/// Result is in screen pixels from WorldToScreenPoint, with z the distance from the camera;
	/// Vector3.zero is returned when there is no camera or the id is not mapped.
	/// </summary>
	public Vector3 getScreenPositionByCollectionId(int collectionId)
	{
		if (eoCamera == null)
		{
			return Vector3.zero;
		}

		UnitLayoutSceneController.CellBind cell = getCellByCollectionId(collectionId);
		if(cell == null)
		{
			_log.Error("Couldn't get cell by collection id {0}", collectionId);
			return Vector3.zero;
		}

		return eoCamera.WorldToScreenPoint(cell.position);
	}
	public Vector3 getScreenPositionByCellId(int cellId)
	{
		if (eoCamera == null)
		{
			return Vector3.zero;
		}

		UnitLayoutSceneController.CellBind cell = getCell(cellId);
		if (cell == null)
		{
			_log.Error("Couldn't get cell by cell id {0}", cellId);
			return Vector3.zero;
		}

		return eoCamera.WorldToScreenPoint(cell.position);
	}
	#endregion

	#region Cell manip
	protected enum UnitRenderMode
	{
		Normal,
		Phantom,
		FaintPhantom,
	}

	/// <summary>
	/// Wraps one cell GameObject, its collider, the unit model parented under it and an optional
	/// collection id. The wrapper owns the cell GameObject, and Dispose destroys it.
	/// </summary>
	protected class CellBind : IDisposable
	{
		public CellBind(int cellId, GameObject cell)
		{
			UnitLayoutSceneController._log.Assert(cellId != UnitLayoutSceneController.CELL_ID_INVALID, "invalid cell id");
			this.cellId = cellId;
			this.attached = new List<GameObject>();
			this.collectionId = -1;
			_collider = cell.GetComponent<Collider>();
			_tryBoundModel = false;
			// Raycasts find cells by collider, so a cell without one gets a BoxCollider;
			// _tryBoundModel records that the collider was added here.
			if(!_collider)
			{
				_collider = cell.AddComponent<BoxCollider>();
				_tryBoundModel = true;
			}
			cell.SetActive(true);
			_cellGo = cell;
		}

		public int cellId { get; private set; }
		public int collectionId { get; private set; }
		/// <summary>
		/// Assigning null also clears collectionId, which is how moveUnit and removeUnitInternal
		/// drop the mapping together with the model.
		/// </summary>
		public GameObject unit
		{
			get
			{
				return _unitGo;
			}
			set
			{
				_unitGo = value;
				if (_unitGo)
				{
					_unitGo.transform.parent = _cellGo.transform;
					_unitGo.transform.localPosition = Vector3.zero;
					_unitGo.transform.localRotation = Quaternion.Euler(Vector3.zero);
					if (_tryBoundModel)
					{
						BoxCollider box = _collider as BoxCollider;
						if(box == null)
						{
							_log.Error("Collider must be a BoxCollider to adjust it to the AABB");
						}
					}
					_isBeingLoaded = false;
					// Only a non-Normal mode is pushed to a newly assigned model; Normal leaves
					// the model as it comes.
					if (renderMode != UnitRenderMode.Normal)
					{
						_setRenderMode(renderMode);
					}
				}
				else
				{
					collectionId = -1;
				}
			}
		}

		public string name
		{
			get
			{
				return !_cellGo ? string.Empty : _cellGo.name;
			}
			set
			{
				if (_cellGo)
				{
					_cellGo.name = value ?? string.Empty;
				}
			}
		}
		/// <summary>
		/// Counting a pending load as occupied stops addUnitInternal from starting a second load
		/// into the same cell.
		/// </summary>
		public bool isOccupied
		{
			get
			{
				return unit != null || _isBeingLoaded;
			}
		}
		public bool isMapped
		{
			get
			{
				return collectionId != UnitLayoutSceneController.CELL_ID_INVALID;
			}
		}
		public bool isBeingLoaded
		{
			get
			{
				return _isBeingLoaded;
			}
			set
			{
				_isBeingLoaded = value;
			}
		}
		/// <summary>
		/// Passing CELL_ID_INVALID always unmaps. A real id is kept only when the cell is occupied
		/// and UserData accepts it; otherwise it falls back to -1 after logging. Uniqueness across
		/// cells is checked by _mapToCollection, not here.
		/// </summary>
		public void mapToUnitCollection(int collectionId)
		{
			if(collectionId != UnitLayoutSceneController.CELL_ID_INVALID)
			{
				if (isOccupied == false)
				{
					_log.Error("Trying to map a cell that doesn't have a unit in it to the unit collection");
					collectionId = UnitLayoutSceneController.CELL_ID_INVALID;
				}
				else if (UserData.UnitCollection.IsCollectionIdValid(collectionId) == false)
				{
					_log.Error("Trying to map to an invalid collection id");
					collectionId = UnitLayoutSceneController.CELL_ID_INVALID;
				}
			}

			this.collectionId = collectionId;
		}

		public Vector3 position
		{
			get
			{
				return _cellGo.transform.position;
			}
			set
			{
				_cellGo.transform.position = value;
			}
		}
		public Vector3 rotation
		{
			get
			{
				return _cellGo.transform.eulerAngles;
			}
			set
			{
				_cellGo.transform.eulerAngles = value;
			}
		}
		public bool colliderEnabled
		{
			get
			{
				return _collider.enabled;
			}
			set
			{
				_collider.enabled = value;
			}
		}

		/// <summary>
		/// The mode is stored even without a model; the unit setter applies it when the model is
		/// assigned.
		/// </summary>
		public UnitRenderMode renderMode
		{
			get
			{
				return _renderMode;
			}
			set
			{
				_renderMode = value;
				if(unit != null)
				{
					_setRenderMode(_renderMode);
				}
			}
		}

		public bool isTheCell(GameObject go)
		{
			return _cellGo == go;
		}

		public bool isTheCollider(Collider col)
		{
			return _collider == col;
		}

		/// <summary>
		/// Objects listed here are destroyed by removeAttachedObjects when the cell is removed.
		/// </summary>
		public List<GameObject> attached;

		/// <summary>
		/// Destroying the cell GameObject also destroys anything still parented under it;
		/// _removeCell returns the unit to the pool before calling this.
		/// </summary>
		public void Dispose()
		{
			if (_cellGo != null)
			{
				UnityEngine.Object.Destroy(_cellGo);
			}
		}

		/// <summary>
		/// Looks for AnimPlayer anywhere in the model's hierarchy; without one nothing changes and
		/// an error is logged.
		/// </summary>
		private void _setRenderMode(UnitRenderMode renderMode)
		{
			AnimPlayer ap = unit.GetComponentInChildren<AnimPlayer>();
			if (ap == null)
			{
				UnitLayoutSceneController._log.Error("No AnimPlayer component found");
				return;
			}

			switch (renderMode)
			{
				case UnitRenderMode.Normal:
					ap.SwitchBackFromPhantom();
					break;
				case UnitRenderMode.Phantom:
					ap.SwitchToPhantom();
					break;
				case UnitRenderMode.FaintPhantom:
					ap.SwitchToFaintPhantom();
					break;
				default:
					UnitLayoutSceneController._log.Error("No implementation for {0}", renderMode);
					break;
			}
		}

		private GameObject _cellGo;
		private GameObject _unitGo;
		private Collider _collider;
		private UnitRenderMode _renderMode;
		private bool _tryBoundModel;
		private bool _isBeingLoaded;
	}

	protected ReadOnlyCollection<CellBind> getCells()
	{
		return _cells.AsReadOnly();
	}
	/// <summary>
	/// Linear search by id; returns null when no cell has that id.
	/// </summary>
	protected CellBind getCell(int cellId)
	{
		UnitLayoutSceneController._log.Assert(cellId != UnitLayoutSceneController.CELL_ID_INVALID, "Invalid cell id");
		for (int i = 0; i < _cells.Count; i++)
		{
			if (_cells[i].cellId == cellId)
			{
				return _cells[i];
			}
		}
		return null;
	}
	/// <summary>
	/// Compares by reference, so a removed CellBind is invalid even if a new cell with the same id
	/// was added.
	/// </summary>
	protected bool isCellValid(CellBind cell)
	{
		for (int i = 0; i < _cells.Count; i++)
		{
			if (_cells[i] == cell)
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Returns the first match; _mapToCollection refuses duplicates, so at most one cell should
	/// carry a given collection id.
	/// </summary>
	protected CellBind getCellByCollectionId(int collectionId)
	{
		UnitLayoutSceneController._log.Assert(collectionId != UnitLayoutSceneController.CELL_ID_INVALID, "unit collection id is invalid");
		for (int i = 0; i < _cells.Count; i++)
		{
			if (_cells[i].collectionId == collectionId)
			{
				return _cells[i];
			}
		}
		return null;
	}
	/// <summary>
	/// Yields a copy from UserData, not the stored instance; unmapped cells give null.
	/// </summary>
	protected UnitInstance getUnitByCell(CellBind cell)
	{
		return cell.collectionId != UnitLayoutSceneController.CELL_ID_INVALID ? UserData.UnitCollection.GetUnitCopy(cell.collectionId) : null;
	}

	/// <summary>
	/// Rejects CELL_ID_INVALID and ids already in use by returning null. The CellBind constructor
	/// adds a collider if needed and activates the GameObject.
	/// </summary>
	protected CellBind addCell(int cellId, GameObject go, string name)
	{
		if (cellId == UnitLayoutSceneController.CELL_ID_INVALID)
		{
			_log.Error("Invalid cell id");
			return null;
		}

		if (getCell(cellId) != null)
		{
			_log.Error("Cell with id {0} already exists", cellId);
			return null;
		}

		CellBind cell = new CellBind(cellId, go);
		_cells.Add(cell);
		return cell;
	}
	/// <summary>
	/// Order: attached objects, then the unit back to the pool, then removal from _cells before
	/// Dispose. Removing from the list first makes a pending load coroutine see the cell as
	/// invalid.
	/// </summary>
	private void _removeCell(CellBind cell)
	{
		int index = _cells.FindIndex((CellBind item) => item == cell);
		if(index == -1)
		{
			_log.Error("Can't find the cell specified in the _cells list");
			return;
		}
		removeAttachedObjects(cell);
		if (cell.isOccupied)
		{
			removeUnitInternal(cell);
		}
		_cells.RemoveAt(index);
		cell.Dispose();
	}

	protected void addUnit(int cellId, UnitRenderMode rendMode, UnitInstance unit, bool mapToCollection)
	{
		CellBind cell = getCell(cellId);
		if (cell == null)
		{
			_log.Error("Cell with id {0} doesn't exist", cellId);
			return;
		}
		addUnit(cell, rendMode, unit, mapToCollection);
	}
	/// <summary>
	/// Unlike addUnitInternal, this also raises onUnitAdded.
	/// </summary>
	protected void addUnit(CellBind cell, UnitRenderMode rendMode, UnitInstance unit, bool mapToCollection)
	{
		_log.Assert(cell != null, "cell is null");

		addUnitInternal(cell, rendMode, unit, mapToCollection);
		onUnitAdded(cell, mapToCollection ? unit.CollectionId : UnitLayoutSceneController.CELL_ID_INVALID);
	}

	protected void addUnitInternal(int cellId, UnitRenderMode rendMode, UnitInstance ui, bool mapToCollection)
	{
		_log.Assert(ui != null, "Assert");
		CellBind cell = getCell(cellId);
		if (cell == null)
		{
			_log.Error("Cell with id {0} doesn't exist", cellId);
			return;
		}
		addUnitInternal(cell, rendMode, ui, mapToCollection);
	}
	/// <summary>
	/// Does nothing if the cell holds a model or a pending load. The render mode is set before the
	/// coroutine starts so it is applied when the model is assigned.
	/// </summary>
	protected void addUnitInternal(CellBind cell, UnitRenderMode rendMode, UnitInstance unit, bool mapToCollection)
	{
		_log.Assert(cell != null, "cell is null");
		_log.Assert(unit != null, "unit is null");

		if (cell.isOccupied)
		{
			_log.Error("Unit in the cell specified already exists");
			return;
		}

		UnitLoader.IUnitLoadingRequest loader = UnitLoader.UnitLoaderManager.getLoader(unit.UnitData.Prefab);
		loader.load();

		cell.renderMode = rendMode;

		StartCoroutine(_waitForUnitLoaded(loader, cell, unit.UnitData.Skin, mapToCollection, unit));
	}
	/// <summary>
	/// Hook for subclasses, called one frame after the model is created and mapped.
	/// </summary>
	protected virtual void onUnitLoaded(CellBind cell)
	{
	}

	private void _mapToCollection(int cellId, int collectionId)
	{
		UnitLayoutSceneController.CellBind cell = getCell(cellId);
		if (cell == null)
		{
			_log.Error("Cell with id {0} doesn't exist", cellId);
			return;
		}
		_mapToCollection(cell, collectionId);
	}
	/// <summary>
	/// Rejects an invalid id, an empty cell, and an id already mapped to any cell, including this
	/// one.
	/// </summary>
	private void _mapToCollection(CellBind cell, int collectionId)
	{
		if (collectionId == UnitLayoutSceneController.CELL_ID_INVALID)
		{
			_log.Error("Trying to map invalid collection id");
			return;
		}

		if (!cell.isOccupied)
		{
			_log.Error("Cell doesn't have a unit");
			return;
		}

		if (getCellByCollectionId(collectionId) != null)
		{
			_log.Error("Collection id {0} is already mapped", collectionId);
			return;
		}

		cell.mapToUnitCollection(collectionId);
	}

	/// <summary>
	/// Any unit already in the destination is pooled first. The source is unmapped before its model
	/// moves, and the destination is mapped after it receives the model so the occupancy check
	/// passes. Example: cell 3 mapped to 12 moving to cell 5 leaves 5 holding the model with id 12
	/// and 3 empty and unmapped.
	/// </summary>
	protected void moveUnit(int cellFromId, int cellToId)
	{
		CellBind cellFrom = getCell(cellFromId);
		CellBind cellTo = getCell(cellToId);

		if(cellTo.isOccupied)
		{
			removeUnitInternal(cellTo);
		}

		int mappedCollId = cellFrom.collectionId;
		cellFrom.mapToUnitCollection(UnitLayoutSceneController.CELL_ID_INVALID);
		cellTo.unit = cellFrom.unit;
		cellFrom.unit = null;
		cellTo.mapToUnitCollection(mappedCollId);
	}

	/// <summary>
	/// Raises no callback. It unmaps the cell, hides the shadow, stops death effects and reverts
	/// phantom display so the pooled model goes back in its normal state. A cell that is only
	/// loading just gets unmapped.
	/// </summary>
	protected void removeUnitInternal(CellBind cell)
	{
		_log.Assert(cell != null, "cell is null");

		if (!cell.isOccupied)
		{
			_log.Error("Cell is not assigned a unit");
			return;
		}

		if (cell.isMapped)
		{
			cell.mapToUnitCollection(UnitLayoutSceneController.CELL_ID_INVALID);
		}

		if (cell.unit)
		{
			var occludeShadow = cell.unit.GetComponentInChildren<OccludeShadow>();
			if (occludeShadow != null)
			{
				occludeShadow.Hide();
			}
			cell.unit.GetComponentInChildren<AnimPlayer>().StopAnyDeathEffect();
			cell.unit.GetComponentInChildren<AnimPlayer>().SwitchBackFromPhantom();
			EtherWorldCore.CharsPool.ReturnToPool(cell.unit);
			cell.unit = null;
		}
	}

	/// <summary>
	/// Raises onUnitRemoved with the cell id the unit occupied.
	/// </summary>
	public void removeUnit(int collectionId)
	{
		CellBind cell = getCellByCollectionId(collectionId);
		if (cell == null)
		{
			//this may often happen e.g. when we exit from the scene before the unit is loaded, so we don't spam
			return;
		}
		removeUnitInternal(cell);
		onUnitRemoved(cell, collectionId);
	}

	/// <summary>
	/// Skips entries that were already destroyed, then empties the list.
	/// </summary>
	protected static void removeAttachedObjects(CellBind cell)
	{
		foreach (GameObject go in cell.attached)
		{
			if (go != null)
			{
				Destroy(go);
			}
		}
		cell.attached.Clear();
	}
	#endregion

	#region Event calls
	/// <summary>
	/// Whether the subclass is handling mouse clicks and triggering events
	/// </summary>
	protected bool _handleClicks = true;

	/// <summary>
	/// Update calls this only when press and release land on the same cell. The cell callback runs
	/// first, then the unit callback for a mapped occupant, then the click sound.
	/// </summary>
	protected virtual void onMouseClick(CellBind cell)
	{
		if(_handleClicks == false)
		{
			return;
		}

		if (cell == null)
		{
			return;
		}

		if (onCellClickedCb != null)
		{
			onCellClickedCb(cell.cellId);
		}

		if (cell.isOccupied && cell.isMapped && onUnitClickedCb != null)
		{
			onUnitClickedCb(cell.collectionId);
		}

		Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.FUSION_ON_CELL_CLICK);
	}
	protected virtual void onMouseUp(CellBind cell)
	{
		if (_handleClicks == false)
		{
			return;
		}

		if (cell == null)
		{
			return;
		}

		if (cell.isOccupied && cell.isMapped && onUnitPressedCb != null)
		{
			onUnitPressedCb(cell.collectionId, false);
		}
	}

	/// <summary>
	/// Arms the long-press timer that onUpdate counts down to open the unit window.
	/// </summary>
	protected virtual void onMouseDown(CellBind cell)
	{
		if (_handleClicks == false)
		{
			return;
		}
		
		if (cell == null)
		{
			return;
		}

		if (cell.isOccupied && cell.isMapped)
		{
			if (onUnitPressedCb != null)
			{
				onUnitPressedCb(cell.collectionId, true);
			}
			_showUnitWindowIn = GameParamStorage.uiParam.unitWindowTapDelay;
		}
	}

	/// <summary>
	/// delta is this frame's pointer movement in pixels; totalDelta is the sum since mouse down.
	/// </summary>
	protected virtual void onMouseDrag(CellBind cell, Vector3 delta, Vector3 totalDelta)
	{
		if (_handleClicks == false)
		{
			return;
		}

		if (cell == null)
		{
			return;
		}
		if (cell.isOccupied && cell.isMapped && onUnitDraggedCb != null)
		{
			onUnitDraggedCb(cell.collectionId, delta, totalDelta);
		}
	}

	public virtual void onStart() { }

	/// <summary>
	/// While the pressed cell is mapped and the timer is positive, moving the pointer off the cell
	/// cancels it. Otherwise it counts down by frame time, e.g. 0.5 s lasts about 30 frames at 60
	/// fps. At zero it stops drag and drop, queues the unit window and clears _pressedCell, so the
	/// coming mouse up raises neither onMouseUp nor onMouseClick.
	/// </summary>
	public virtual void onUpdate()
	{
		if (_pressedCell != null && _pressedCell.isMapped && _showUnitWindowIn > 0)
		{
			CellBind cell = null;
			_raycastCell(out cell);
			if(cell != _pressedCell)
			{
				_showUnitWindowIn = 0;
				return;
			}
			_showUnitWindowIn -= Time.deltaTime;
			if (_showUnitWindowIn <= 0)
			{
				FusionDragController.instance.stopDragAndDrop();
				EtherGUI.LogicTasksWrap.queueFusionUnitWindow(UserData.UnitCollection.GetUnitCopy(_pressedCell.collectionId), false, null, false);
				_pressedCell = null;
				return;
			}

		}
	}

	/// <summary>
	/// Always removes index 0 until the list is empty, because _removeCell shifts the list.
	/// </summary>
	public virtual void onClear()
	{
		_handleClicks = true;
		while (_cells.Count > 0)
		{
			_removeCell(_cells[0]);
		}
	}
	#endregion

	#region Input handling
	/// <summary>
	/// Only the nearest physics hit is checked; if something that is not a cell collider is in
	/// front, the result is null.
	/// </summary>
	private void _raycastCell(out CellBind cell)
	{
		if (Camera.main != null)
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit raycastHit;
			if (Physics.Raycast(ray, out raycastHit))
			{
				for (int i = 0; i < _cells.Count; i++)
				{
					if (_cells[i].isTheCollider(raycastHit.collider))
					{
						cell = _cells[i];
						return;
					}
				}
			}
		}
		cell = null;
	}

	/// <summary>
	/// The layer must be set before onStart, since subclasses may add units there.
	/// </summary>
	void Start()
	{
		_layer = gameObject.layer;
		onStart();
	}

	void OnEnable()
	{
		_layer = gameObject.layer;
	}

	void Update()
	{
		// Presses are ignored while UIGlobalEventReceiver.isPressed is set, and presses on empty
		// space leave _pressedCell null.
		if(Input.GetMouseButtonDown(0) && UIGlobalEventReceiver.isPressed == false)
		{
			CellBind cell = null;
			_raycastCell(out cell);
			if (cell != null)
			{
				_pressedCell = cell;
				_lastTouchPos = Input.mousePosition;
				_totalDelta = Vector3.zero;
				onMouseDown(cell);
			}
		}
		// onMouseUp goes to the pressed cell even when released elsewhere; a click needs release
		// over the same cell.
		if(Input.GetMouseButtonUp(0))
		{
			CellBind cell = null;
			_raycastCell(out cell);
			if(_pressedCell != null)
			{
				onMouseUp(_pressedCell);
				if(cell == _pressedCell)
				{
					onMouseClick(cell);
				}
				_pressedCell = null;
			}
		}
		// Example: press at (100,100), then (104,100), then (110,103) give deltas (4,0) and (6,3)
		// and totalDelta (10,3); frames without movement raise nothing.
		if(_pressedCell != null)
		{
			Vector3 delta = Input.mousePosition - _lastTouchPos;
			if(delta.sqrMagnitude != 0)
			{
				_totalDelta = _totalDelta + delta;
				_lastTouchPos = Input.mousePosition;
				onMouseDrag(_pressedCell, delta, _totalDelta);
			}
		}

		// Runs after input handling, so the long-press timer sees a press made this frame.
		onUpdate();
	}

	private CellBind _pressedCell;
	private UICamera.MouseOrTouch _currentTouch;
	/// <summary>
	/// Seconds left before a long press opens the unit window; 0 means not armed.
	/// </summary>
	private float _showUnitWindowIn = 0;
	private Vector3 _totalDelta = Vector3.zero;
	private Vector3 _lastTouchPos = Vector3.zero;
	#endregion

	public virtual void hide() { }

	protected UIUnitLayoutPanel _uiPanel;
	/// <summary>
	/// Layer given to every transform of loaded unit models.
	/// </summary>
	protected int _layer;
	private List<CellBind> _cells = new List<CellBind>();
}
