/*
 * Previews models of approved units. Showing the window stops music, spawns a viewer camera and a
 * fresh ArenaMain in preview mode, and collects approved unit ids sorted by prefab. A unit picked
 * from the unit table, or stepped to with next/previous, is wrapped in a Unit, handed to
 * ArenaMain, and described in the labels by name, prefab and the animation names of three actions.
 * Buttons, or keys 1 to 4, play the auto ability, the special ability or damage, or rebuild the
 * last unit. ArenaMain is ticked in late update while the window is active and destroyed on hide.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Veltelix.Battle;
using Audio;

public class ModelViewerWindow : UIWindow
{
	#region Serialize Fields

	[SerializeField] UIButton _autoButton;
	[SerializeField] UIButton _specialButton;
	[SerializeField] UIButton _damageButton;
	[SerializeField] UIButton _resetButton;
	[SerializeField] UIButton _selectUnitButton;
	[SerializeField] UIButton _closeButton;
	[SerializeField] UIButton _nextUnitButton;
	[SerializeField] UIButton _prevUnitButton;
	
	[SerializeField] UILabel _unitNameLabel;
	[SerializeField] UILabel _unitPrefabLabel;
	[SerializeField] UILabel _autoAnimLabel;
	[SerializeField] UILabel _specialAnimLabel;
	[SerializeField] UILabel _damageAnimLabel;
	
	#endregion
	
	#region Variables

	EoCamera _camera;
	Unit _unit;
	ArenaMain _arenaMain;
	/// <summary>
	/// Source for reset and for next/previous; null until a unit has been chosen, so reset does
	/// nothing before that.
	/// </summary>
	UnitInstance _lastUnitInstance;
	/// <summary>
	/// Approved unit ids ordered by prefab name; _currentUnitIndex indexes into it.
	/// </summary>
	List<int> _unitsIndices = new List<int>();
	int _currentUnitIndex;
	#endregion

	public void initAnimationViewer()
	{
		// Hides every window except the transition effect, then hides that one too, before showing
		// this window.
		EoUIRoot.hideAllWindowsBut(new UIWindow[] { EoUIRoot.get<TransitionEffectWindow>() }); 
		EoUIRoot.get<TransitionEffectWindow>().hide();
		show();
	}
	
	protected override void onWindowShow()
	{
		MusicManager.Singleton.Stop();
		MusicManager.Ambient.Stop();
		_camera = Instantiate(GameParamStorage.uiParam.modelViewerCamera, Vector3.zero, Quaternion.identity) as EoCamera;
		
		var go = new GameObject();
		
		_arenaMain = go.AddComponent<ArenaMain>();
		_arenaMain.ModelPreview_Init();
		
		_unitNameLabel.text = string.Empty;
		_unitPrefabLabel.text = string.Empty;
		_autoAnimLabel.text = "...";
		_specialAnimLabel.text = "...";
		_damageAnimLabel.text = "...";
		_lastUnitInstance = null;
		
		_unitsIndices.AddRange(UnitStorage.GetUnitsIds(false));
		
		// Keeps only Approved units, then orders them by their Prefab strings using
		// string.CompareTo.
		_unitsIndices.RemoveAll(x => UnitData.Get(x).DevStatus != UnitDevStatus.Approved);
		_unitsIndices.Sort((x, y) => UnitData.Get(x).Prefab.CompareTo(UnitData.Get(y).Prefab));
		
	}
	
	protected override void onWindowHidden()
	{
		// The camera is destroyed through its GameObject only if it still exists. Clearing _unit
		// makes the action handlers return early.
		if (_camera)
		{
			GameObject.Destroy(_camera.gameObject);
		}
		GameObject.Destroy(_arenaMain.gameObject);	
		_unit = null;
	}
	
	/// <summary>
	/// Each of the three action handlers is a no-op until _createUnit has set _unit.
	/// </summary>
	void _onAutoAttack()
	{
		if (_unit == null) {
			return;
		}
		_arenaMain.ModelViewer_AutoAbility();
	}
	
	void _onSpecialAttack()
	{
		if (_unit == null) {
			return;
		}
		_arenaMain.ModelViewer_SpecialAbility();
	}
	
	void _onTakeDamage()
	{
		if (_unit == null) {
			return;
		}
		_arenaMain.ModelViewer_Damage();
	}
	
	protected override void onAwake()
	{
		getEventListener(_selectUnitButton).onClick += (GameObject go) => {
			
			UnitTableWindowDefault window = EoUIRoot.get<UnitTableWindowDefault>();
			// Opens the unit table with the model-preview selection logic; confirming a choice
			// calls _onUnitSelected.
			window.show(window.getModelPreviewLogic(), false);
			window.onApplySelectionCb = _onUnitSelected;
			
		};
		getEventListener(_closeButton).onClick += (GameObject go) => {
			
			// Inside a location, closing returns to the metagame. Otherwise it resets the world
			// state and queues a lobby load.
			if (UserData.IsInLocation)
			{
				MetagameGui.TransitionToMetagame(false);
			}
			else
			{
				EtherWorldCore.setWorldState(EtherWorldCore.EtherWorldState.NotInit);
				Lobby.addLoadLobbyTask(true);
			}
			
		};
		
		getEventListener(_autoButton).onClick += (GameObject go) => {
			_onAutoAttack();
		};
		getEventListener(_specialButton).onClick += (GameObject go) => {
			_onSpecialAttack();
		};
		getEventListener(_damageButton).onClick += (GameObject go) => {
			_onTakeDamage();
		};
		getEventListener(_resetButton).onClick += (GameObject go) => {
			if (_lastUnitInstance != null)
			{
				_createUnit(_lastUnitInstance.Clone());
			}
		};
		
		getEventListener(_nextUnitButton).onClick += (GameObject go) => {
			CreateNextUnit();
		};
		getEventListener(_prevUnitButton).onClick += (GameObject go) => {
			CreatePrevUnit();
		};
	}
	
	protected override void onWindowUpdate()
	{
		// Keys 1 to 3 mirror the three action buttons and key 4 mirrors reset. GetKeyUp fires once
		// per key release.
		if (Input.GetKeyUp(KeyCode.Alpha1) || Input.GetKeyUp(KeyCode.Keypad1))
		{
			_onAutoAttack();
		}
		
		if (Input.GetKeyUp(KeyCode.Alpha2) || Input.GetKeyUp(KeyCode.Keypad2))
		{
			_onSpecialAttack();
		}
		
		if (Input.GetKeyUp(KeyCode.Alpha3) || Input.GetKeyUp(KeyCode.Keypad3))
		{
			_onTakeDamage();
		}
		
		if (Input.GetKeyUp(KeyCode.Alpha4) || Input.GetKeyUp(KeyCode.Keypad4))
		{
			if (_lastUnitInstance != null)
			{
				_createUnit(_lastUnitInstance.Clone());
			}
		}
	}
	
	protected override void onLateUpdate()
	{
		if (windowState != WindowState.Active) {
			return;
		}
		_arenaMain.ModelPreview_Update();
	}
	
	/// <summary>
	/// Each call builds a new Unit as Agressor at Center and hands it to ArenaMain. The labels are
	/// then filled from that unit and from ArenaMain's animation-name lists, joined one per line.
	/// </summary>
	void _createUnit(UnitInstance unitInstance)
	{
		_unit = new Unit(
			unitInstance,
			Veltelix.BattleLogic.UnitSide.Agressor,
			Veltelix.BattleLogic.UnitPos.Center);
		
		_arenaMain.ModelPreview_SetUnit(_unit);
		
		_unitNameLabel.text = _unit.Name;
		_unitPrefabLabel.text = _unit.UnitData.Prefab;
		_autoAnimLabel.text	= string.Join(Environment.NewLine, _arenaMain.ModelViewer_AutoGetAnimationNames().ToArray());
		_specialAnimLabel.text = string.Join(Environment.NewLine, _arenaMain.ModelViewer_SpecialGetAnimationNames().ToArray());
		_damageAnimLabel.text = string.Join(Environment.NewLine, _arenaMain.ModelViewer_DamageGetAnimationNames().ToArray());
	}
	
	void _onUnitSelected(ISelectLogic logic)
	{
		// A logic object of any other type makes l null, and the next line throws.
		var l = logic as ModelViewerSelectLogic;
		_lastUnitInstance = l.unitInstance;

		_createUnit(l.unitInstance.Clone());
		
		// Syncs the next/previous position with the chosen unit's id. If the id is not in the
		// approved list, _currentUnitIndex keeps its old value.
		for (int i = 0; i < _unitsIndices.Count; i++)
		{
			if (_unitsIndices[i] == _lastUnitInstance.UnitId)
			{
				_currentUnitIndex = i;
				break;
			}
		}
		
	}

	void CreateNextUnit()
	{
		// Wraps forward: with 5 ids, index 4 becomes 5 and then 0. If the list is empty, index 0
		// is used and the lookup below throws.
		_currentUnitIndex++;
		
		if (_currentUnitIndex >= _unitsIndices.Count)
			_currentUnitIndex = 0;

		_lastUnitInstance = UnitInstance.CreateNotForCollection(_unitsIndices[_currentUnitIndex],
		                                                        10,
		                                                        Veltelix.BattleLogic.UnitVariation.Common,
		                                                        true);
		
		_createUnit(_lastUnitInstance);
	}

	void CreatePrevUnit()
	{
		// Wraps backward: with 5 ids, index 0 becomes -1 and then 4.
		_currentUnitIndex--;

		if (_currentUnitIndex < 0)
			_currentUnitIndex = _unitsIndices.Count - 1;

		_lastUnitInstance = UnitInstance.CreateNotForCollection(_unitsIndices[_currentUnitIndex],
		                                                        10,
		                                                        Veltelix.BattleLogic.UnitVariation.Common,
		                                                        true);
		
		_createUnit(_lastUnitInstance);
	}
}
