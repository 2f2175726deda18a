/*
 * Drives the pre-battle deck-building step of the arena. Clicking a friendly unit opens a unit
 * table, and picking a unit there swaps it into the arena board and the battle's aggressor side;
 * outside custom boss battles it also goes into the player's saved deck. onStartDeckBuilding
 * builds the selection logic once and retargets it while the table stays open, and every close
 * goes through _closeUnitTable, which nulls that logic so the next click builds a new session.
 * changeUnitPosition swaps positions in the deck, the arena and the battle together, and each
 * change ends by refreshing cell highlights. setArenaMain must be called first, because all board,
 * state and camera access goes through it.
 */
using UnityEngine;
using System;

public class ArenaDeckBuilding{
	private static readonly string CAM_TWEEN_DB_ENABLE_TASK 	= "Deck Building.Enable";
	private static readonly string CAM_TWEEN_DB_DISABLE_TASK 	= "Deck Building.Disable";

	private ArenaMain 				_arenaMain;
	private ArenaDeckSelectLogic 	_deckbuildingUILogic;	
	/// <summary>
	/// Without an ArenaMain these properties return null, and the state reads as WaitForStart.
	/// </summary>
	private Veltelix.BattleLogic.IBattlefield _arenaBoard 			{get { return (_arenaMain != null ? _arenaMain.Battlefield : null); } }
	private ArenaMain.StateType 	_arenaState				{get { return (_arenaMain != null ? _arenaMain.ArenaState : ArenaMain.StateType.WaitForStart); } }
	private TweenCam.CameraController _tweenCam				{get { return (_arenaMain != null ? _arenaMain.TweenCamController : null); } }
	private EoCamera				_camera				    {get { return (_arenaMain != null ? _arenaMain.EoCamera : null); } }

	public void 	setArenaMain(ArenaMain arenaMain)
	{
		_arenaMain = arenaMain;
	}

	public bool	onStartDeckBuilding(Veltelix.Battle.Unit unit)
	{		
		if (!_isDeckBuildingAllowed(unit))
		    return false;

		// A new session opens only when none is active; a second click while the table is open
		// just retargets it with setUnit.
		if (_deckbuildingUILogic == null) {
			UnitTableWindowArenaDeckBuilding tableWindow = EoUIRoot.get<UnitTableWindowArenaDeckBuilding>();
			if (Battle.Type == Veltelix.Battle.BattleType.CustomBoss) {
				// Units come from unitDropReferenceMission when it is set, otherwise from the
				// custom boss mission itself.
				_deckbuildingUILogic = new ArenaBossDeckSelectLogic (tableWindow, _arenaMain, unit, Battle.CustomBossMission.unitDropReferenceMission != null ? Battle.CustomBossMission.unitDropReferenceMission : Battle.CustomBossMission);
				_deckbuildingUILogic.onUnitSelected = (unitPos, unitId) => {

					// The state is checked again because this callback runs later, when the arena
					// may have left WaitForStart.
					if(_arenaMain.ArenaState != ArenaMain.StateType.WaitForStart)
					{
						Debug.LogError("Can't replace a unit when the arena is in the state " + _arenaMain.ArenaState);
						return;
					}
					
					// The new instance keeps the replaced unit's level, and below its metagame
					// ability, so only the kind of unit changes.
					int level = _arenaMain.Agressor.GetUnit(unitPos).UnitInstance.Level;
					UnitInstance instance = UnitInstance.CreateNotForCollection(unitId, level, Veltelix.BattleLogic.UnitVariation.Common, true, false);
					if(instance == null)
					{
						Debug.LogError("UnitInstance for id " + unitId + " not found");
						return;
					}
					
					instance.SetMetagameAbility(_arenaMain.Agressor.GetUnit(unitPos).UnitInstance.MetagameAbility);
					
					Veltelix.BattleLogic.ICell cell = _arenaBoard.GetCell(Veltelix.BattleLogic.UnitSide.Agressor, unitPos);
					if(cell == null)
					{
						Debug.LogError("Cell for position " + unitPos + " not found");
						return;
					}
					
					// The arena's aggressor and the battle's aggressor get the same instance so
					// that they stay in step; in this branch the saved deck is left untouched.
					_arenaMain.Agressor.ReplaceUnit(instance, unitPos);
					Battle.Agressor.ReplaceUnit(instance, unitPos);

					// add is handed to DisappearAndDispose together with the cell being cleared;
					// it places, shows and idles the replacement and tells the briefing UI that
					// the board changed.
					System.Action add = () => {
						var unit_ = _arenaMain.Agressor.GetUnit(unitPos);
						
						_arenaBoard.AddUnit(unit_, unitPos);
						unit_.CreateGameObjects();
						unit_.Show();
						unit_.AnimPlayer.Play(Veltelix.Battle.UnitAnim.Idle, true);	
						EoUIRoot.fireEvent(EoUIRoot.EVT_BRIEFING_BOARD_CHANGE);
					};
					
					Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_BRIEFING_REPICK);
					_arenaBoard.View.DisappearAndDispose(cell, () => {}, add);
					tableWindow.hide(UIWindow.WindowMode.Animated);
					_closeUnitTable();
					_updateCellHighlights();
				};

			} else {
				_deckbuildingUILogic = new ArenaDeckSelectLogic (tableWindow, _arenaMain, unit);
				_deckbuildingUILogic.onUnitSelected = (unitPos, collectionId) => {
					_replaceWithUnitFromDeck (unitPos, collectionId);
					tableWindow.hide (UIWindow.WindowMode.Animated);
					
					// Deck slots are addressed by index (Left, Center and Right map to 0, 1 and
					// 2), so replacing the Center unit removes slot 1 and adds the chosen
					// collection id there.
					int index = _getDeckIndexByPos (unitPos);
					UserData.UnitCollection.RemoveFromDeck (index);
					UserData.UnitCollection.AddToDeck (collectionId, index);
					
					Audio.SoundManager.Singleton.PlaySoundOneShot (MgSound.BATTLE_BRIEFING_REPICK);
					GameCore.Session.globalEventSystem.dispatch (new Ether.Events.ArmyUpdatedEventData (), false);
					_closeUnitTable ();
					_updateCellHighlights ();
				};
			}

			// Cancel closes the table without changing anything.
			_deckbuildingUILogic.onCancelled = () => {
				_closeUnitTable();
				_updateCellHighlights();
			};

			
			_showUnitTable();
			_updateCellHighlights();
		}
		else {
			// Retargeting reuses the open window, so the open sound and the camera tween do not
			// repeat.
			_deckbuildingUILogic.setUnit(unit);
			_updateCellHighlights();
		}
		
		// The click was taken for deck building; false comes only from _isDeckBuildingAllowed.
		return true;
	}
	
	public void	changeUnitPosition(Veltelix.Battle.Unit unit, Veltelix.BattleLogic.ICell newPosition)
	{		
		if(!_isDeckBuildingAllowed(unit))
			return;
		
		//no position changes	
		if(unit.Position == newPosition.Position)
			return;

		// Kept from before the move so that the battle units at the old and new positions can be
		// swapped below.
		Veltelix.BattleLogic.ICell oldPosition = unit.Cell;

		UserData.UnitCollection.SwapInDeck(_getDeckIndexByPos(unit.Position), _getDeckIndexByPos(newPosition.Position));	
		
		_arenaMain.ChangeUnitPosition(unit, newPosition);
		_arenaMain.Agressor.ResetStartPositions();		

		// u1 is the battle unit at the old position and u2 the one at the new position, either
		// possibly null for an empty slot; each takes the other's position, so moving Left onto
		// Center leaves u1 at Center and u2 at Left.
		Veltelix.Battle.Unit u1 = Battle.Agressor.GetUnit(oldPosition.Position);
		Veltelix.Battle.Unit u2 = Battle.Agressor.GetUnit(newPosition.Position);
		
		if(u1 != null)
			u1.SetPosition(newPosition.Position);
		
		if(u2 != null)
			u2.SetPosition(oldPosition.Position);

		// Start positions are reset on the battle side too, matching the arena reset above.
		Battle.Agressor.ResetStartPositions();

		_updateCellHighlights();
		EoUIRoot.fireEvent(EoUIRoot.EVT_BRIEFING_BOARD_CHANGE);
	}
	
	public void	onClickEmptyPosition()
	{
		// Skipped while UIGlobalEventReceiver.isPressed holds or when no table is open; otherwise
		// it closes the table and clears every highlight, because the logic is now null.
		if(!UIGlobalEventReceiver.isPressed && _deckbuildingUILogic != null)
		{			
			 _closeUnitTable();
			_updateCellHighlights();
		}
	}

	public void Close()
	{
		if (_deckbuildingUILogic != null)
		{
			 _closeUnitTable();
			_updateCellHighlights();
		}
	}
	
	
	//-------
	// PRIVATE
	//-------	
	
	private bool	_isDeckBuildingAllowed(Veltelix.Battle.Unit unit)
	{
		// Refused in draft battles, in boss battles once any battle has finished, outside
		// WaitForStart, and for enemy or dead units.
		if (Battle.Type == Veltelix.Battle.BattleType.Draft)
			return false;

		if (Battle.Type == Veltelix.Battle.BattleType.Boss && Battle.BattlesFinished > 0)
			return false;

		if(_arenaState != ArenaMain.StateType.WaitForStart)
			return false;
		
		if(unit.Side != Veltelix.BattleLogic.UnitSide.Agressor || unit.IsDead)
			return false;
		
		return true;
	}

	private void	_replaceWithUnitFromDeck(Veltelix.BattleLogic.UnitPos unitPos, int collectionId)
	{
		// This runs from the selection callback, so the state is checked again here.
		if(_arenaMain.ArenaState != ArenaMain.StateType.WaitForStart)
		{
			Debug.LogError("Can't replace a unit when the arena is in the state " + _arenaMain.ArenaState);
			return;
		}
		
		UnitInstance instance = UserData.UnitCollection.GetUnitCopy(collectionId);
		if(instance == null)
		{
			Debug.LogError("UnitInstance for id " + collectionId + " not found");
			return;
		}
		
		Veltelix.BattleLogic.ICell cell = _arenaBoard.GetCell(Veltelix.BattleLogic.UnitSide.Agressor, unitPos);
		if(cell == null)
		{
			Debug.LogError("Cell for position " + unitPos + " not found");
			return;
		}
		
		_arenaMain.Agressor.ReplaceUnit(instance, unitPos);
		Battle.Agressor.ReplaceUnit(instance, unitPos);

		// Analytics events are sent only outside Draft and CustomBoss battles; this one is logged
		// with cell.Unit before add puts the new unit on the board.
		if (Battle.Type != Veltelix.Battle.BattleType.Draft && Battle.Type != Veltelix.Battle.BattleType.CustomBoss) {
			Kontagent.BattleLog.CreatureSwitchedToInventory(cell.Unit as Veltelix.Battle.Unit);
		}

		System.Action add = () => {
			var unit = _arenaMain.Agressor.GetUnit(unitPos);
			
			_arenaBoard.AddUnit(unit, unitPos);
			unit.CreateGameObjects();
			unit.Show();
			unit.AnimPlayer.Play(Veltelix.Battle.UnitAnim.Idle, true);	
			EoUIRoot.fireEvent(EoUIRoot.EVT_BRIEFING_BOARD_CHANGE);
			
			if (Battle.Type != Veltelix.Battle.BattleType.Draft && Battle.Type != Veltelix.Battle.BattleType.CustomBoss) {
				Kontagent.BattleLog.CreatureSwitchedToArmy(unit);
			}
		};
		
		_arenaBoard.View.DisappearAndDispose(cell, () => {}, add);
	}
	
	private void	_showUnitTable()
	{
		EoUIRoot.get<UnitTableWindowArenaDeckBuilding>().show(_deckbuildingUILogic);
		EoUIRoot.fireEvent(EoUIRoot.EVT_DECKBUILDING_ENABLED);
		Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_BRIEFING_DECKBD);
		
		// The tween camera is bound to the arena camera before the enable task runs, and
		// _closeUnitTable's disable task relies on that binding.
		_tweenCam.SetCamera(_camera.camera);
		_tweenCam.ExecuteTask(CAM_TWEEN_DB_ENABLE_TASK);
	}
	
	private void 	_closeUnitTable()
	{
		EoUIRoot.fireEvent(EoUIRoot.EVT_DECKBUILDING_DISABLED);
		EoUIRoot.get<UnitTableWindowArenaDeckBuilding>().hide(UIWindow.WindowMode.Animated);
		_tweenCam.ExecuteTask(CAM_TWEEN_DB_DISABLE_TASK);
		Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_BRIEFING_DECKBD_CLOSE);
		// Nulling the logic marks the table as closed: onStartDeckBuilding then builds a new
		// session, and _updateCellHighlights clears all outlines.
		_deckbuildingUILogic = null;
	}
	
	private void	_updateCellHighlights()
	{
		foreach(Veltelix.BattleLogic.ICell cell in _arenaBoard.GetAllCells())
		{		
			// A cell is highlighted only when both its side and its position match the logic's
			// unit; with no open logic every cell goes to the else branch.
			if(_deckbuildingUILogic != null && cell.Side == _deckbuildingUILogic.unit.Side && cell.Position == _deckbuildingUILogic.unit.Position)
			{				
				// The sound plays only when the highlight turns on, not on every refresh.
				if(!cell.View.Highlight)
					Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_BRIEFING_UNIT_HIGHLIGHT);
				
				cell.View.Highlight = true;
				(cell.Unit as Veltelix.Battle.Unit).Behaviour.SetShader(BattleSettings.DeckbuildingOutlineShader);
				(cell.Unit as Veltelix.Battle.Unit).Behaviour.ForEachMaterial((m) => {
					m.SetColor("_OutlineColor", BattleSettings.DeckbuildingOutlineColor);
					m.SetFloat("_Outline", BattleSettings.DeckbuildingOutlineWidth);
				});
			}
			else
			{
				cell.View.Highlight = false;
				// Empty cells only have their highlight cleared.
				if(cell.Unit != null)
					(cell.Unit as Veltelix.Battle.Unit).Behaviour.SetDefaultShader();
			}			
		}
	}
	
	private static int _getDeckIndexByPos(Veltelix.BattleLogic.UnitPos unitPos)
	{
		switch(unitPos)
		{
		case Veltelix.BattleLogic.UnitPos.Left:
			return 0;
		case Veltelix.BattleLogic.UnitPos.Center:
			return 1;
		case Veltelix.BattleLogic.UnitPos.Right:
			return 2;
		default:
			return -1;
		}
	}
}
