/*
 * Runs a fusion scene in which unit cells are cloned from template objects, a selection places
 * units onto those cells, and a coroutine plays the fusion effect before the HUD shows results.
 * Awake stores the single static instance. initScene either loads the scene additively or
 * reactivates the existing instance and calls onStart, and hide tears the instance down. Loading
 * is tracked by shared state: _applySelectionCoroutine clears isAllLoaded and counts queued units,
 * and onUnitLoaded counts arrivals and sets the flag again. _createEffect and later apply passes
 * wait on that flag. Cell ids are 0 for the base unit, 1 upward for donors and 100 for the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ether;
using Logic;

public class FusionSceneController : UnitLayoutSceneController
{
	/// <summary>
	/// Number of units queued by the latest apply pass; onUnitLoaded compares its own counter
	/// against this to decide when loading is finished.
	/// </summary>
	private int unitsToLoad;
	private int unitsLoaded;

	/// <summary>
	/// The base cell is 0 and donors follow it contiguously from 1 (see _onStartCT). The result
	/// cell sits at 100, well above the donor ids, so a donor scan that stops at the first missing
	/// id normally never reaches it.
	/// </summary>
	public static readonly int CELL_ID_BASE_UNIT = 0;
	public static readonly int CELL_ID_RESULT_UNIT_CELL = 100;
	public static readonly int CELL_ID_FIRST_DONOR_UNIT = FusionSceneController.CELL_ID_BASE_UNIT + 1;

	[SerializeField] private AnimationClip additionalUnitAnim;
	[SerializeField] private AnimationClip baseUnitAnim;
	[SerializeField] private AnimationClip resultUnitAnim;
	[SerializeField] private Renderer _fusionMachine;
	[SerializeField] private Texture2D _fusionMachineNormal;
	[SerializeField] private Texture2D _fusionMachineExcellent;
	[SerializeField] private GameObject _baseUnitCellObj;
	[SerializeField] private List<GameObject> _donorUnitCellObjs;
	[SerializeField] private GameObject[] _fusionObjectsToActivate;
	[SerializeField] private GameObject[] _excellentFusionObjectsToActivate;
	[SerializeField] private Animation[] animationsToActivate;
	[SerializeField] private AnimationClip[] animationClipsToActivate;
	[SerializeField] private AnimationClip[] animationClipsToStop;
	[SerializeField] private GameObject[] m_souls;
	[SerializeField] private GameObject[] m_smokes;
	[SerializeField] private Animation[] animationsToStop;
	[SerializeField] private Shader cutoffShafer;
	[SerializeField] private AnimationClip cutoffClip;
	[SerializeField] private Texture dissolveMask;

	/// <summary>
	/// Indexed by cell id: entry 0 belongs to the base cell and entries from 1 belong to donors,
	/// which is why the OnFusion loop in _createEffect starts at 1.
	/// </summary>
	[SerializeField] private List<FusionPedestalController> _unitPedestals = new List<FusionPedestalController>();

	/// <summary>
	/// Seconds _createEffect waits before showing results when the player does not click to skip.
	/// </summary>
	[SerializeField] private float m_allEffectsDurationCap = 8f;
	[SerializeField] private float m_surrUnitEffectsDurationCap = 8f;

	[SerializeField] private GameObject excellentStart;
	[SerializeField] private GameObject excellentIdle;
	[SerializeField] private GameObject excellentEnd;
	[SerializeField] private GameObject excellentGodlight;
	[SerializeField] private GameObject sceneRootObject;

	private FusionSelectLogic m_fusionSelectLogic;

	public static FusionSceneController instance;

	private static readonly string SCENE_NAME = "mg_fusion_scene";

	/// <summary>
	/// Starts true so the first apply pass does not wait; it stays false while a batch of units is
	/// loading.
	/// </summary>
	private bool _isAllLoaded = true;
	/// <summary>
	/// Static so the value captured in initScene is still available to hide even after the instance
	/// is replaced.
	/// </summary>
	private static float _storedShadowDistance = 0f;

	private bool m_allowFusionSkipping = true;

	private UnitProcessor.FusionSelection m_selection;
	private UnitLayoutSceneController.CellBind _phantomCell;

	public bool isAllLoaded
	{
		get { return _isAllLoaded; }
		set { _isAllLoaded = value; }
	}

	public FusionSelectLogic fusionSelectLogic
	{
		get { return m_fusionSelectLogic; }
		set { m_fusionSelectLogic = value; }
	}

	/// <summary>
	/// Created on first read, so callers never get null from this property.
	/// </summary>
	public UnitProcessor.FusionSelection selection
	{
		get
		{
			if (m_selection == null)
				m_selection = new UnitProcessor.FusionSelection();
			return m_selection;
		}
	}

	public void sampleCameraFirstFrame()
	{
	}

	public void sampleCameraLastFrame()
	{
	}

	/// <summary>
	/// Waits for any earlier batch first so the load counters of two batches never mix. It then
	/// diffs the layout against cells 0..donor count. A cell is skipped when both it and its slot
	/// are empty, or when it already holds the same collection id. Otherwise its old unit and
	/// pedestal are cleared and the new unit is queued. Example: cells hold [A, C] and the layout
	/// is [A, B]. Cell 0 is skipped, cell 1 drops C and queues B, and unitsToLoad ends at 1.
	/// </summary>
	IEnumerator _applySelectionCoroutine(UnitProcessor.FusionSelection selection)
	{
		while (!isAllLoaded)
		{
			yield return null;
		}

		List<UnitInstance> unitsLayout = selection.allUnitsLayout;
		isAllLoaded = false;
		unitsToLoad = 0;

		List<KeyValuePair<UnitLayoutSceneController.CellBind, UnitInstance>> unitList = new List<KeyValuePair<UnitLayoutSceneController.CellBind, UnitInstance>>();
		for (int cellId = FusionSceneController.CELL_ID_BASE_UNIT; cellId < FusionSceneController.CELL_ID_BASE_UNIT + _donorUnitCellObjs.Count + 1; cellId++)
		{
			// A layout shorter than the cell range counts as empty for the remaining cells, so any
			// unit still standing there is removed.
			UnitInstance unitInstance = cellId >= unitsLayout.Count ? null : unitsLayout[cellId];
			UnitLayoutSceneController.CellBind cell = getCell(cellId);
			if (unitInstance == null && !cell.isOccupied)
				continue;

			if (unitInstance != null && cell.collectionId == unitInstance.CollectionId)
				continue;

			if (cell.isOccupied)
			{
				removeUnitInternal(cell);
				_unitPedestals[cellId].OnUnitRemoved();
			}

			if (unitInstance != null)
			{
				removeUnit(unitInstance.CollectionId);
				++unitsToLoad;

				// The cell is flagged as loading across the yields below, between removing its old
				// unit and adding the new one.
				cell.isBeingLoaded = true;
				unitList.Add(new KeyValuePair<UnitLayoutSceneController.CellBind, UnitInstance>(cell, unitInstance));
			}
		}

		// Waits a frame, then lets Resources.UnloadUnusedAssets finish, so assets of removed units
		// can be released before new units are added.
		yield return 0;
		yield return Resources.UnloadUnusedAssets();

		unitList.ForEach(p =>
		{
			p.Key.isBeingLoaded = false;
			addUnitInternal(p.Key, UnitLayoutSceneController.UnitRenderMode.Normal, p.Value, true);
			_unitPedestals[p.Key.cellId].OnUnitAdded();
		});

		// When nothing was queued, no onUnitLoaded call will arrive, so the flag must be restored
		// here. Without this, _createEffect and the next apply pass would wait forever.
		if (unitsToLoad == 0)
			isAllLoaded = true;
	}

	public bool applySelection(UnitProcessor.FusionSelection selection)
	{
		StartCoroutine(_applySelectionCoroutine(selection));

		return true;
	}

	protected override void onUnitLoaded(CellBind cell)
	{
		unitsLoaded++;

		if (cell.unit == null)
		{
			_log.Error("Unit gameobject is null");
			return;
		}

		var scaler = cell.unit.GetComponent<UnitScaleTo>();

		// Base and result units are drawn at the foreground scale, and every donor at the
		// background scale.
		if (cell.cellId == FusionSceneController.CELL_ID_BASE_UNIT || cell.cellId == FusionSceneController.CELL_ID_RESULT_UNIT_CELL)
		{
			scaler.SetScale(GameParamStorage.unitFusionParam.unitForegroundScale);
		}
		else
		{
			scaler.SetScale(GameParamStorage.unitFusionParam.unitBackgroundScale);
		}

		// Example: with two units queued, the second callback sets the flag and resets the counter
		// for the next batch.
		if (unitsLoaded == unitsToLoad)
		{
			isAllLoaded = true;
			unitsLoaded = 0;
		}
	}

	public bool isCellOccupied(int cellId)
	{
		CellBind cell = getCell(cellId);
		// A missing cell reports as occupied, so callers never try to place a unit into it.
		if (cell == null)
			return true;

		return cell.isOccupied;
	}

	public UnitInstance getBaseUnit()
	{
		var cell = _getBaseUnitCell();
		if (cell == null || !cell.isOccupied)
			return null;

		return getUnitByCell(cell);
	}

	/// <summary>
	/// Collects units in donor cell id order and skips cells for which getUnitByCell returns null,
	/// so the list can be shorter than the number of donor cells.
	/// </summary>
	public List<UnitInstance> getDonorUnits()
	{
		var result = new List<UnitInstance>();

		var cells = _getDonorUnitCells();
		for (int i = 0; i < cells.Count; ++i)
		{
			var unitInst = getUnitByCell(cells[i]);
			if (unitInst != null)
				result.Add(unitInst);
		}

		return result;
	}

	private CellBind _getBaseUnitCell()
	{
		return getCell(FusionSceneController.CELL_ID_BASE_UNIT);
	}

	/// <summary>
	/// Walks ids upward from the first donor id until getCell returns null, which depends on donor
	/// ids being contiguous as _onStartCT assigns them.
	/// </summary>
	private List<CellBind> _getDonorUnitCells()
	{
		var cells = new List<CellBind>();

		int cnt = FusionSceneController.CELL_ID_FIRST_DONOR_UNIT;
		while (true)
		{
			var c = getCell(cnt);
			if (c == null)
				break;

			cells.Add(c);
			cnt++;
		}

		return cells;
	}


	/// <summary>
	/// Checks the base cell first, then donors in id order, and returns null when every checked
	/// cell is occupied.
	/// </summary>
	protected CellBind getEmptyCell()
	{
		CellBind cellBind = getCell(FusionSceneController.CELL_ID_BASE_UNIT);
		if (!cellBind.isOccupied)
			return cellBind;

		for (int i = FusionSceneController.CELL_ID_FIRST_DONOR_UNIT; i < getCells().Count; i++)
		{
			cellBind = getCell(i);
			if (!cellBind.isOccupied)
				return cellBind;
		}

		return null;
	}


	/// <summary>
	/// Hides all UI except the resources and bottom panels and stops click handling. It waits for
	/// loading, plays the sound, then switches on the normal or excellent object set and its mask
	/// texture. Next it stops and starts the scene animations, dissolves donors and activates
	/// pedestals. It then waits for the duration cap or a skip click, cleans up both paths alike
	/// and asks the HUD to show results.
	/// </summary>
	IEnumerator _createEffect(FusionResult fusionResult, Action onPlaySound)
	{
		List<UIWindow> visibleWindows = new List<UIWindow> {
			EoUIRoot.get<ResourcesPanel>(),
			EoUIRoot.get<FusionRoundBottomPanel>()
		};

		EoUIRoot.hideAllWindowsBut(visibleWindows);
		EoUIRoot.get<FusionRoundBottomPanel>().hide(UIWindow.WindowMode.Animated);

		_handleClicks = false;

		while (!isAllLoaded)
			yield return 0;

		if (onPlaySound != null)
			onPlaySound.Invoke();

		if (fusionResult.ExcellentFusion)
		{
			if (_fusionMachine && _fusionMachineExcellent)
				_fusionMachine.sharedMaterial.SetTexture("_MaskTex", _fusionMachineExcellent);

			foreach (GameObject g in _excellentFusionObjectsToActivate)
				g.SetActive(true);
		}
		else
		{
			if (_fusionMachine && _fusionMachineExcellent)
				_fusionMachine.sharedMaterial.SetTexture("_MaskTex", _fusionMachineNormal);

			foreach (GameObject g in _fusionObjectsToActivate)
				g.SetActive(true);
		}

		for (int i = 0; i < animationsToStop.Length; i++)
			animationsToStop[i].Stop();

		// animationsToActivate and animationClipsToActivate are parallel arrays: entry i of one
		// plays entry i of the other, so the clip array needs at least as many entries.
		for (int i = 0; i < animationsToActivate.Length; i++)
			animationsToActivate[i].Play(animationClipsToActivate[i].name);

		var unitCells = _getDonorUnitCells();
		// m_smokes and m_souls are indexed by donor position, so each needs an entry for every
		// donor cell that holds a unit.
		for (int i = 0; i < unitCells.Count; ++i)
		{
			var cellBind = unitCells[i];

			if (cellBind.unit != null)
			{
				m_smokes[i].SetActive(true);
				m_souls[i].SetActive(true);

				// Gives the donor's skinned mesh a per-renderer material with the cutoff shader
				// and dissolve mask, then plays the cutoff clip. The scale-to-zero tween receives
				// the clip length minus 1.3 and 1.3 as its timing values; for example, a 2 s clip
				// gives 0.7 and 1.3.
				var render = cellBind.unit.GetComponentInChildren<SkinnedMeshRenderer>();
				render.material.shader = cutoffShafer;
				render.material.SetTexture("_Dissolve", dissolveMask);

				var animation = render.GetComponent<Animation>();
				animation.AddClip(cutoffClip, cutoffClip.name);
				animation.clip = cutoffClip;
				animation.Play();

				float delay = 1.3f;

				TgTween.ScaleTo(cellBind.unit.transform, new Vector3(0,0,0), animation.clip.length - delay, delay, false, null, null, null);
			}
		}

		_getBaseUnitCell().mapToUnitCollection(-1);
		_getBaseUnitCell().unit.GetComponent<OccludeShadow>().Hide();

		var donors = _getDonorUnitCells();
		for (int i = 0; i < donors.Count; ++i)
		{
			if (!donors[i].isOccupied)
				continue;

			donors[i].unit.GetComponentInChildren<AnimPlayer>().PlayDisappearance();
		}

		for (int i = 1; i < _unitPedestals.Count; ++i)
		{
			_unitPedestals[i].OnFusion();
		}

		float currTime = Time.time;
		float waitUntil = currTime + m_allEffectsDurationCap;
		float dontCreateResultUntil = currTime + m_surrUnitEffectsDurationCap;

		// The time is checked before each yield, so the loop ends once the cap has passed or on
		// the first frame a left mouse release is seen.
		while (true)
		{
			if (Time.time > waitUntil)
				break;

			yield return 0;

			// Skipping finishes donor disappearance, snaps each activated animation to its last
			// frame (normalizedTime 1, enabled, then Sample), hides the active object set and
			// tells the HUD about the skip.
			if (m_allowFusionSkipping && Input.GetMouseButtonUp(0))
			{
				foreach (CellBind surroundingCell in donors)
				{
					if (surroundingCell.isOccupied)
						surroundingCell.unit.GetComponentInChildren<AnimPlayer>().FinishDisappearance();
				}

				for (int i = 0; i < animationsToActivate.Length; ++i)
				{
					var anim = animationsToActivate[i];
					var animClip = animationClipsToActivate[i];

					anim[animClip.name].normalizedTime = 1f;
					anim[animClip.name].enabled = true;

					anim.Sample();
				}

				if (fusionResult.ExcellentFusion)
				{
					foreach (GameObject g in _excellentFusionObjectsToActivate)
						g.SetActive(false);
				}
				else
				{
					foreach (GameObject g in _fusionObjectsToActivate)
						g.SetActive(false);
				}

				EoUIRoot.get<FusionHUD>().OnFusionSkip();

				break;
			}
		}

		// Cleanup shared by the timed and skipped paths: both object sets, all souls and all
		// smokes are switched off before results are shown.
		foreach (GameObject g in _fusionObjectsToActivate)
			g.SetActive(false);
		foreach (GameObject g in _excellentFusionObjectsToActivate)
			g.SetActive(false);

		foreach (var soul in m_souls)
			soul.SetActive(false);

		foreach (var smoke in m_smokes)
			smoke.SetActive(false);

		EoUIRoot.get<FusionHUD>().onShowResults();
	}


	/// <summary>
	/// Clears the scene, then clones the base and donor templates. Each template is deactivated and
	/// its clone is registered with addCell under the matching id, so the templates stay as
	/// untouched sources. It wires the unit table and bottom panel so both call applySelection, and
	/// opens the base unit picker only when no base unit is selected yet.
	/// </summary>
	IEnumerator _onStartCT()
	{
		onClear();

		_baseUnitCellObj.SetActive(false);
		var newCell = UnityEngine.Object.Instantiate(
			_baseUnitCellObj, _baseUnitCellObj.transform.position,
			_baseUnitCellObj.transform.rotation) as GameObject;

		newCell.transform.parent = _baseUnitCellObj.transform.parent;
		addCell(FusionSceneController.CELL_ID_BASE_UNIT, newCell, "_baseUnitCell");


		for (int i = 0; i < _donorUnitCellObjs.Count; ++i)
		{
			_donorUnitCellObjs[i].SetActive(false);
			var donorcell = UnityEngine.Object.Instantiate(
				_donorUnitCellObjs[i], _donorUnitCellObjs[i].transform.position,
				_donorUnitCellObjs[i].transform.rotation) as GameObject;

			donorcell.transform.parent = _donorUnitCellObjs[i].transform.parent;
			addCell(CELL_ID_FIRST_DONOR_UNIT + i, donorcell, String.Format("_donorUnit_{0}", i));
		}

		EoUIRoot.hideAllWindowsBut(new UIWindow[] { 
			EoUIRoot.get<ResourcesPanel>(), 
			EoUIRoot.get<TransitionEffectWindow>() 
		});
		EoUIRoot.get<TransitionEffectWindow>().hideDelayed();

		var unitTableWindow = EoUIRoot.get<UnitTableWindowDefault>();
		unitTableWindow.onApplySelectionCb = (logic) =>
		{
			applySelection(logic.selection as UnitProcessor.FusionSelection);
		};

		if (selection.baseUnit == null)
		{
			unitTableWindow.show(unitTableWindow.getFusionBaseUnitLogic(selection), false);
		}

		var fusionRoundBottomPanel = EoUIRoot.get<FusionRoundBottomPanel>();
		fusionRoundBottomPanel.onApplyDeckSelection = () => applySelection(selection);
		fusionRoundBottomPanel.show(FusionRoundBottomPanel.RoundPanelState.DECK_SELECTION, selection);

		yield break;
	}

	public void StartFusionAnimations()
	{

	}

	/// <summary>
	/// Re-enables clicks, clears added units from the selection and removes every unit except those
	/// in the base and result cells, along with their pedestals. It then reopens the add-unit table
	/// and queues a task that shows the round panel in deck selection state.
	/// </summary>
	public void onRestore()
	{
		_handleClicks = true;

		selection.clearAddUnits();
		foreach (CellBind cellBind in getCells())
		{
			if (cellBind.cellId != CELL_ID_BASE_UNIT && cellBind.cellId != CELL_ID_RESULT_UNIT_CELL && cellBind.isOccupied)
			{
				removeUnitInternal(cellBind);
				_unitPedestals[cellBind.cellId].OnUnitRemoved();
			}
		}

		EoUIRoot.hideAllWindowsBut(new UIWindow[] { 
			EoUIRoot.get<ResourcesPanel>(), 
			EoUIRoot.get<UnitWindowRoot>()});

		var unitTableWindow = EoUIRoot.get<UnitTableWindowDefault>();
		var logic = unitTableWindow.getFusionAddUnitLogic(selection);
		unitTableWindow.show(logic, false);
		if (logic is FusionSelectLogic)
		{
			(logic as FusionSelectLogic).ResetBaseUnit();
		}
		var fusionRoundBottomPanel = EoUIRoot.get<FusionRoundBottomPanel>();
		fusionRoundBottomPanel.onApplyDeckSelection = () => { applySelection(selection); };
		GameCore.Session.TaskManager.addTask(new ShowFusionRoundPanel(FusionRoundBottomPanel.RoundPanelState.DECK_SELECTION, selection));
	}

	public override void onStart()
	{
		// This listener is removed again in hide.
		GameCore.Session.globalEventSystem.addListener<Ether.Events.UnitSoldEventData>(_onUnitSold);

		StartCoroutine(_onStartCT());

		EoUIRoot.fireUpdateEvent();
	}

	/// <summary>
	/// Acts only while the scene is active, and removes the sold unit only if some cell holds its
	/// collection id.
	/// </summary>
	void _onUnitSold(Ether.Events.UnitSoldEventData evt)
	{
		if (isActive())
		{
			var cell = getCellByCollectionId(evt.collectionId);
			if (cell != null)
				removeUnit(evt.collectionId);
		}
	}

	protected bool MaxSurroundingUnitsAdded()
	{
		return false;
	}

	public void startEffect(FusionResult fusionResult, Action onPlaySound)
	{
		StartCoroutine(_createEffect(fusionResult, onPlaySound));
	}

	public override void onClear()
	{
		base.onClear();

		foreach (var smoke in m_smokes)
			smoke.SetActive(false);

		foreach (var soul in m_souls)
			soul.SetActive(false);
	}

	/// <summary>
	/// Works on the static instance rather than this object. It clears the scene, unsubscribes,
	/// destroys the scene root, drops the instance and restores the shadow distance stored by
	/// initScene.
	/// </summary>
	public override void hide()
	{
		if (instance == null)
		{
			_log.Error("No instance exists");
			return;
		}

		instance.onClear();
		GameCore.Session.globalEventSystem.removeListener<Ether.Events.UnitSoldEventData>(instance._onUnitSold);
		Destroy(instance.sceneRootObject);

		instance = null;

		EoUIRoot.get<FusionHUD>().hide(UIWindow.WindowMode.Animated);

		QualitySettings.shadowDistance = _storedShadowDistance;
		base.hide();
	}

	/// <summary>
	/// Stores the current shadow distance and raises it to 130 while the scene is shown. On the
	/// first call the scene is loaded additively and its Awake sets instance; later calls
	/// reactivate the instance's parent and restart it through onStart.
	/// </summary>
	public static IEnumerator initScene(int baseUnitId)
	{
		_storedShadowDistance = QualitySettings.shadowDistance;
		QualitySettings.shadowDistance = 130.0f;

		if (instance == null)
		{
			Application.LoadLevelAdditive(FusionSceneController.SCENE_NAME);
			yield return 0;
		}
		else
		{
			instance.gameObject.transform.parent.gameObject.SetActive(true);
			instance.onStart();
		}

		Audio.MusicManager.PlayMusicAndAmbient(Audio.MusicManager.MusicType.Fusion, false);
	}

	public static IEnumerator initScene()
	{
		return initScene(-1);
	}

	public static bool isActive()
	{
		// Requires both an instance and its parent active in the hierarchy; initScene toggles that
		// parent object.
		return instance != null && instance.transform.parent.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Registers this object as the static instance, and destroys the scene's own UIRoot child when
	/// a global UI root already exists, so only one remains.
	/// </summary>
	void Awake()
	{
		instance = this;

		if (EoUIRoot.instance != null)
		{
			UIRoot uiRoot = this.GetComponentInChildren<UIRoot>();
			if (uiRoot)
				UnityEngine.Object.DestroyImmediate(uiRoot.gameObject);
		}
	}
}
