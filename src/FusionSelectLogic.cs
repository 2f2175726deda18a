/*
 * Drives the fusion screen of a unit table window: the player first picks a base unit from the
 * card grid, then toggles feeder units, and both choices are stored in a shared selection object.
 * Picking a base fades its card out, slides the cards after it one cell left and floats the grid
 * up under the base panel; resetting the base reverses this by cloning a card back into the grid
 * and sliding cards right. Click handlers placed on new cards call onSlotClick and then
 * updateWidgetStates, which rebuilds hints, card states, grid position and the feeder counter from
 * the selection. The flags isFloating, m_isFeederFloating and m_removingBaseUnitFromGrid mark
 * running animations and are reported together through IsFloating. Cleanup delays come from
 * GameParamStorage.uiParam, so input is turned back on only after the longest animation.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using EtherGUI;

using Common;
using Veltelix.Common;
using Veltelix.BattleLogic;



using Audio;


/// <summary>
/// Selection logic for fusion mode, switching between picking a base unit and picking feeder units
/// for it.
/// </summary>
public class FusionSelectLogic : SelectLogicBase
{
	/// <summary>
	/// BaseUnit applies until a base is chosen; onSelectBaseUnit switches to FeederUnit, and
	/// _onResetBaseUnit or updateWidgetStates (when the base is missing) switch back.
	/// </summary>
	public enum Select {
		BaseUnit,
		FeederUnit
	};

	/// <summary>
	/// Card re-created for the base unit by _onResetBaseUnit; _activateSlot copies its unit into
	/// the slot it fades in.
	/// </summary>
	FusionCreatureSlot			currentBaseSlot;
	Select						_selectMode;
	UnitProcessor.FusionSelection			_selection;
	UnitProcessor.FusionSelection			_passedSelection;
	UnitTableWindowBase			_window;
	FusionHUD					m_fusionHUD;
	/// <summary>
	/// Raised while the grid floats or a base is being chosen or reset, and lowered when the grid
	/// tween or the reset completion ends.
	/// </summary>
	bool						isFloating;
	/// <summary>
	/// Raised when a base is chosen and lowered only when the last card has finished sliding left.
	/// </summary>
	bool						m_isFeederFloating;
	/// <summary>
	/// Stays true until the delayed callback has removed the chosen card's object from the table.
	/// </summary>
	bool						m_removingBaseUnitFromGrid;

	public FusionSelectLogic(UnitTableWindowBase window, Select selectMode, UnitProcessor.FusionSelection selection) {
		_window = window;
		_selectMode = selectMode;
		_selection = selection;
		_window._baseUnitPanel.onResetBaseUnit = 
		delegate
		{
		   _onResetBaseUnit();
		};

		// Reset is refused when neither selection nor focus is enabled, and also while cards or
		// the grid are still moving.
		_window._baseUnitPanel.canResetBaseUnit = 
		delegate
		{
			if( !UnitTableWindowBase.selectionEnabled &&  !UnitTableWindowBase.isFocusActive)
				return false;
			return !m_isFeederFloating && !isFloating;
		};

		// Starts with the base stretch offset; choosing a base switches to the top offset and a
		// reset restores this one.
		_window.stretchZone.sizeOffset = _window.baseStretchOffset;

	}

	public override UnitProcessor.ISelection selection {
		get {
			return _selection;
		}
	}

	/// <summary>
	/// True while any of the three animation flags is set.
	/// </summary>
	public override bool IsFloating {
		get {
			return isFloating || m_isFeederFloating || m_removingBaseUnitFromGrid;
		}
	}

	/// <summary>
	/// Both modes order units the same way, with in-deck units first; any other mode gives no
	/// comparator.
	/// </summary>
	public override System.Comparison<UnitInstance> defaultSort {
		get {
			switch(_selectMode) {
				case Select.BaseUnit:
					return _sortForBaseUnit;
				case Select.FeederUnit:
					return _sortForFeeders;
				default:
					return null;
			}
		}
	}

	/// <summary>
	/// Calls beforeCallback at once, waits the given seconds of scaled time, then calls
	/// afterCallback; null callbacks are skipped. It only runs when started with StartCoroutine.
	/// </summary>
	IEnumerator _WaitForSeconds(System.Action beforeCallback, System.Action afterCallback, float seconds)
	{
		if( beforeCallback != null)
			beforeCallback();
		yield return new WaitForSeconds(seconds);
		if( afterCallback != null)
			afterCallback();
	}
	
	void _deactivateSlot(FusionCreatureSlot slot, System.Action onStart = null, System.Action onComplete = null) {
		slot.BeginDissapearnace(onStart, onComplete);
	}

	/// <summary>
	/// Reloads the panel with the current base and feeders before it fades in, so it shows up to
	/// date content.
	/// </summary>
	void _activateBasePanel(System.Action onStart = null, System.Action onComplete = null) {
		_window.traverseTree();
		_window._baseUnitPanel.setContent(_selection.baseUnit, _selection.addUnits);
		_window._baseUnitPanel.SetMetagameAbility();
		_window._baseUnitPanel.BeginAppearance(onStart, onComplete);
	}

	/// <summary>
	/// Shows currentBaseSlot's unit in the slot with all race icons cleared, then starts its
	/// fade-in.
	/// </summary>
	void _activateSlot(FusionCreatureSlot slot, System.Action onStart = null, System.Action onComplete = null) {
		slot.setContent(currentBaseSlot.unitInstance);
		slot.DeactivateAllRaceIcons(); 
		slot.BeginAppearance(onStart, onComplete);
	}

	/// <summary>
	/// A card that is already selected, or in any state other than NORMAL, is ignored.
	/// </summary>
	IEnumerator onSelectBaseUnit(FusionCreatureSlot slot) {
		if (slot.state == FusionCreatureSlot.State.SELECTED) {
			yield break;
		} else if(slot.state == FusionCreatureSlot.State.NORMAL) {

			// A collection of three or fewer units only shows a message; nothing in the selection
			// or the grid changes.
			if (UserData.UnitCollection.UnitsCollection.Count <= 3)
			{
				LogicTasksWrap.queueInfoMessageTask(TextStorage.ParseAndFormat("FusionWindow_Min_units"), string.Empty, string.Empty);
			}
			else if (slot.unitInstance.IsMaxLevel)
			{
				LogicTasksWrap.queueInfoMessageTask(TextStorage.ParseAndFormat("FusionWindow_MaxLevel", slot.unitInstance.MaxLevel), string.Empty, string.Empty);
			}
			else
			{
				SoundManager.Singleton.PlaySoundOneShot(MgSound.FUSION_BASE_SELECT);

				// Input is locked for the whole animation: filters, the base panel and this card
				// stop taking clicks, and the floating flags make IsFloating true.
				_window.stretchZone.sizeOffset = _window.topStretchOffset;
				_window.SetFiltersInteractiveMode(false);
				_window._baseUnitPanel.collider.enabled = false;
				isFloating = true;
				m_isFeederFloating = true;
				slot.collider.enabled = false;

				// The saved order is narrowed to cards whose slot is active before the cards to
				// the right of the chosen one are read.
				_window._grid.SaveOrder();

				var filteredList = new List<GameObject>();
				foreach(GameObject go in _window._grid.orderedPositionsList) {
					if (GoHelper.ui_isActive(go.GetComponent<FusionCreatureSlot>())) {
						filteredList.Add(go);
					}
				}

				_window._grid.orderedPositionsList = filteredList;

				var toMoveElems = new List<GameObject>();
				var leftTailElems = new List<GameObject>();

				List<GameObject> rightElems = _window._grid.getRightRelativeTo(slot.gameObject);

				// From here on, clicks on cards go to the feeder branch of onSlotClick.
				_selection.setBaseUnit(slot.unitInstance);
				_selectMode = Select.FeederUnit;

				// The cleanup delay is the longest of the base fade-in, the fade-out and the card
				// slide. With a between-delay of 0.05, 6 cards to the right, a global delay of 0.1
				// and a duration of 0.3, the slide takes 0.3 + 0.1 + 0.3 = 0.7 seconds.
				float appTime = GameParamStorage.uiParam.baseAppearanceAlphaDuration + GameParamStorage.uiParam.baseAppearanceAlphaDelay;
				float disappTime = GameParamStorage.uiParam.baseDisappearanceAlphaDuration + GameParamStorage.uiParam.baseDisappearanceAlphaDelay;
				float cardFloatingTime = GameParamStorage.uiParam.slotsFloatingBetweenDelay*rightElems.Count + GameParamStorage.uiParam.slotsFloatingGlobalDelay + GameParamStorage.uiParam.slotsFloatingDuration;
				float maxTime = Mathf.Max(new float[]{ appTime,disappTime,cardFloatingTime });
				
				m_removingBaseUnitFromGrid = true;
				
				yield return new WaitForEndOfFrame();
				// The extra 0.01 s puts the removal of the chosen card after every tween,
				// including one that ends exactly at maxTime; it also gives back panel clicks and
				// filters.
				_window.StartCoroutine(_WaitForSeconds(() =>
				{
				},
				() =>
				{
					_window._grid.DestroyElementFromTable(slot.gameObject);
					_window._baseUnitPanel.collider.enabled = true;
					_window.SetFiltersInteractiveMode(true);
					m_removingBaseUnitFromGrid = false;
				}, maxTime + 0.01f));

				// Fades the chosen card out, refreshing the tree and the ability display when the
				// fade starts.
				_deactivateSlot(slot, new System.Action(() => {
					_window.traverseTree();
				_window._baseUnitPanel.SetMetagameAbility();
				}), null);
				// The panel is made active but fully transparent and unclickable when its fade
				// starts; the delayed callback above turns its collider back on.
				_activateBasePanel(new System.Action(() => {
					GoHelper.ui_setActiveRec(_window._baseUnitPanel, true);
					_window._baseUnitPanel.alpha = 0f;
					_window._baseUnitPanel.collider.enabled = false;
					_window._baseUnitPanel.SetMetagameAbility();
				}), null);

				yield return new WaitForEndOfFrame();
				float screenWidth = _window._scrollView.panel.finalClipRegion.z;

				// Floats the grid to the top position; isFloating follows this tween only, while
				// the card slides are tracked by m_isFeederFloating.
				TgTween.MoveTo(
					_window._gridParent,
					_window._topGridPosition,
					GameParamStorage.uiParam.gridFloatingDuration,
					GameParamStorage.uiParam.gridFloatingDelay,
					false,
					Space.Self,
					GameParamStorage.uiParam.gridFloatingCurve,
					null,
					null,
					delegate {
					isFloating = true;
				},
					null,
					delegate {
					isFloating = false;
				});
				// Every active card to the right, except the chosen one, moves one cell left. When
				// a card ends its row and a card follows, that following card is cloned one cell
				// beyond the row end, so the clone slides into the last column, while the original
				// slides off the start of the next row and is listed in leftTailElems to be
				// destroyed.
				for(int i = 0; i < rightElems.Count; i++) {
					if (GoHelper.ui_isActive(rightElems[i].GetComponent<FusionCreatureSlot>())) {
						if (rightElems[i] != slot.gameObject) {
							toMoveElems.Add(rightElems[i]);
						}

						if (_window._grid.IsLastInRow(rightElems[i])) {
							if (i + 1 < rightElems.Count) {
								GameObject additionalElem = Object.Instantiate(rightElems[i + 1]) as GameObject;
								additionalElem.transform.parent = rightElems[i+1].transform.parent;
								additionalElem.transform.localScale = rightElems[i+1].transform.localScale;
								additionalElem.transform.localPosition = new Vector3(rightElems[i].transform.localPosition.x + _window._grid.cellWidth, rightElems[i].transform.localPosition.y, rightElems[i].transform.localPosition.z);
								
								FusionCreatureSlot fcsAdditional = additionalElem.GetComponent<FusionCreatureSlot>();
								FusionCreatureSlot fcsBase = rightElems[i + 1].GetComponent<FusionCreatureSlot>();
								fcsAdditional.setContent(fcsBase.unitInstance);
								// The clone gets the same click handling as other cards:
								// onSlotClick followed by updateWidgetStates.
								void j (FusionCreatureSlot thisSlot) {
									onSlotClick(thisSlot);
									updateWidgetStates();
								}
								fcsAdditional.onSlotClick = j;
								additionalElem.SetActive(true);

								toMoveElems.Add(additionalElem);
								leftTailElems.Add(rightElems[i + 1]);
								_window.UpdateLabels(fcsAdditional);
							}
						}
					}
				}
				// Removes the row-start originals after the slides, refreshes the window and
				// lowers m_isFeederFloating.
				System.Action onComplete = new System.Action(() => {
					_window._grid.DestroyElementFromTable( leftTailElems );
					_window.traverseTree();
					_window._baseUnitPanel.SetMetagameAbility();
					m_isFeederFloating = false;
				});
				// With nothing to move, completion runs right away; otherwise one frame passes
				// before the tweens start.
				if( toMoveElems.Count == 0)
					onComplete();
				else
					yield return new WaitForEndOfFrame();
					
				for(int i = 0; i < toMoveElems.Count; i++) {
					Transform moveElementTransform = toMoveElems[i].transform;
					Vector3 fromPos = moveElementTransform.localPosition;
					Vector3 moveTo = new Vector3(fromPos.x - _window._grid.cellWidth, moveElementTransform.localPosition.y, moveElementTransform.localPosition.z);
					int localIndex = i;
					// Start times are staggered by index, but a tail original reuses the delay of
					// the clone just before it. With a between-delay of 0.05 and a global delay of
					// 0.1, a clone at index 3 and its original at index 4 both start at 0.25 s.
					int indexDelay = !leftTailElems.Contains( toMoveElems[i] ) ? i : i - 1;
					// Only the last tween triggers completion; all slides share one duration, and
					// the delays never shrink with index, so it ends no earlier than the others.
					void l () {
						if (localIndex == toMoveElems.Count - 1) {
							onComplete();
						}
					}
					TgTween.MoveTo(
						moveElementTransform,
						moveTo,
						GameParamStorage.uiParam.slotsFloatingDuration,
						GameParamStorage.uiParam.slotsFloatingBetweenDelay * indexDelay + GameParamStorage.uiParam.slotsFloatingGlobalDelay,
						false,
						Space.Self,
						GameParamStorage.uiParam.slotsFloatingCurve,
						null,
						null,
						null,
						null,
						l);
				}
			}
        }
    }

	/// <summary>
	/// In base mode the selection runs as a coroutine on GameCore; in feeder mode the click toggles
	/// the card as a feeder.
	/// </summary>
	public	override void		onSlotClick(FusionCreatureSlot slot) {
		switch(_selectMode) {
		case Select.BaseUnit:
			GameCore.Instance.StartCoroutine(onSelectBaseUnit(slot));
			break;
		case Select.FeederUnit:
			_window.traverseTree();
			_window._baseUnitPanel.SetMetagameAbility();
			// Before this click is applied, an empty feeder list fires the first-feeder event and
			// turns the apply button on.
			if( _selection.addUnits.Count  == 0)
			{
				EoUIRoot.fireEvent( UnitTableWindowBase.EVT_FIRST_FEEDER_SELECTED , new object[0]);
				EoUIRoot.get<FusionRoundBottomPanel>().EnableApplyButton();
			}
			if (slot.state == FusionCreatureSlot.State.SELECTED) {
				// Deselecting removes the feeder by CollectionId and turns apply off once no
				// feeders are left.
				_selection.removeUnit(slot.unitInstance.CollectionId);
				slot.wasSelected = false;
				_window._baseUnitPanel.setContent(_selection.baseUnit, _selection.addUnits);
				SoundManager.Singleton.PlaySoundOneShot(MgSound.FUSION_FEEDER_DESELECT);
				if (_selection.addUnits.Count == 0)
					EoUIRoot.get<FusionRoundBottomPanel>().DisableApplyButton();
			} else if(slot.state == FusionCreatureSlot.State.NORMAL) {
				// A false result from addUnit shows the max-slots message and ends the click here.
				if(!_selection.addUnit(slot.unitInstance)) {
					LogicTasksWrap.queueInfoMessageTask(TextStorage.GetText("FusionWindow_MaxSlots"), string.Empty, string.Empty);
					return;
				}

				// A max-level base shows the cap message and returns before the panel or the sound
				// is updated.
				if(_selection.baseUnit != null && _selection.baseUnit.IsMaxLevel) {
					LogicTasksWrap.queueInfoMessageTask(TextStorage.GetText("FusionWindow_WillReachCap"), string.Empty, string.Empty);
					return;
				}		
				if (_selection.baseUnit != null && _selection.addUnits.Count > 0) {
					_window._baseUnitPanel.setContent(_selection.baseUnit, _selection.addUnits);
					slot.wasSelected = true;
					SoundManager.Singleton.PlaySoundOneShot(MgSound.FUSION_FEEDER_SELECT);
				}
			}
			break;
		}
	}

	public	override void		onCancelClick() {
		MetagameGui.TransitionToMetagame(false);
	}

	/// <summary>
	/// Only acts when the window has an apply callback; the callback gets this logic, and then the
	/// fusion HUD is shown with animation.
	/// </summary>
	public	override void		onApplyClick() {		
		if( _window.onApplySelectionCb != null)
		{
			_window.onApplySelectionCb(this);
			EoUIRoot.get<FusionHUD>().show(UIWindow.WindowMode.Animated, null);
		}
	}

	/// <summary>
	/// Only base selection asks the table to reposition.
	/// </summary>
	public	override bool		needReposition() {
		if(_selectMode == Select.BaseUnit) {
			return true;
		}
		return false;
	}

	public	override void		updateWidgetStates() {
		// Counts grid children whose FusionCreatureSlot component is enabled; zero selects the
		// no-creatures hint.
		int count = 0;
		foreach (Transform t in _window._grid.transform)
		{
			FusionCreatureSlot slotWrap = t.GetComponent<FusionCreatureSlot>();
			if (slotWrap.enabled)
				count++;
		}

		// With a base, the feeder hint stays while fewer than 4 feeders are chosen and the
		// collection holds more units than base plus feeders. With 5 units and 3 feeders, 5 > 4
		// keeps the hint; with 4 feeders it clears. Without a base, the base hint needs more than
		// 3 units, the same minimum that onSelectBaseUnit enforces.
		if (_selection.baseUnit != null) {
			_window._baseUnitPanel.setContent(_selection.baseUnit, _selection.addUnits);
			if (_selection.addUnits.Count == 0)
			{
				EoUIRoot.get<FusionRoundBottomPanel>().DisableApplyButton();
			}

			if( count == 0)
				_window.setHintTextMode(UnitTableWindowBase.HintTextMode.NoCreatures);
			else if(_selection.addUnits.Count < 4 
				&& UserData.UnitCollection.Count > _selection.addUnits.Count + 1)
				_window.setHintTextMode(UnitTableWindowBase.HintTextMode.Fusion_Feeder);
			else
				_window.setHintTextMode(UnitTableWindowBase.HintTextMode.None);
		}
		else if( count == 0)
			_window.setHintTextMode(UnitTableWindowBase.HintTextMode.NoCreatures);
		else if(UserData.UnitCollection.Count > 3)
			_window.setHintTextMode(UnitTableWindowBase.HintTextMode.Fusion_Base);
		else
			_window.setHintTextMode(UnitTableWindowBase.HintTextMode.None);
		
		// Feeder mode without a base falls back to base mode with an empty selection and a
		// refiltered table.
		if(_selectMode == Select.FeederUnit && _selection.baseUnit == null) {
			_selectMode = Select.BaseUnit;
			_selection.clear();
			_window._filter(false);
		}

		// The grid is snapped to its place only when no float is running, so a running tween is
		// not overridden.
		switch(getTablePosition()) {
		case UnitTableWindowBase.TablePosition.Normal:
			if(!isFloating) {
				_window._gridParent.transform.localPosition = _window._noBasePosition;
				GoHelper.ui_setActiveRec(_window._baseUnitPanel, false);
			}
			break;
		case UnitTableWindowBase.TablePosition.FusionFeeders:
			if(!isFloating) {
				_window._gridParent.transform.localPosition = _window._topGridPosition;		
				GoHelper.ui_setActiveRec(_window._baseUnitPanel, true);
			}
			break;
		}
		UpdateCardStates();

		// The counter reads feeders over a fixed 4, the same limit the feeder hint uses.
		if(_selectMode == Select.FeederUnit) {
			GoHelper.ui_setActiveRec(_window._feedersLabel, true);
			GoHelper.ui_setActiveRec(_window._feedersCountLabel, true);
			_window._feedersCountLabel.text = _selection.addUnits.Count + "/" + 4;
		}
		else
		{
			GoHelper.ui_setActiveRec(_window._feedersCountLabel, false);
			GoHelper.ui_setActiveRec(_window._feedersLabel, false);
		}
	}

	/// <summary>
	/// A feeder card is marked SELECTED and shows race icons with the experience that
	/// GetEnhanceOutput gives for it; the highlighted card becomes HIGHLIGHTED; any other card is
	/// set NORMAL with its icons cleared.
	/// </summary>
	void UpdateCardStates() {
		foreach (FusionCreatureSlot card in _window._grid.GetComponentsInChildren<FusionCreatureSlot>()) {
			if (_isInSelectionAsFeeder(card.unitInstance.CollectionId)) {
				card.state = FusionCreatureSlot.State.SELECTED;
				var result = UnitProcessor.GetEnhanceOutput(_selection.baseUnit, _selection.addUnits).getByCollectionId(card.unitInstance.CollectionId);
				// The last argument tells whether the feeder has the same UnitId as the base.
				if(card.enabled)
					card.ActivateRaceIcon(
						_selection.baseUnit.UnitData.Race,
						card.unitInstance.UnitData.Race,
						result.baseExp,
						result.exp,
						_selection.baseUnit.UnitId == card.unitInstance.UnitId
					);
			}
			else if (card == highlightedSlot) {
				card.state = FusionCreatureSlot.State.HIGHLIGHTED;
			}
			else {
				card.state = FusionCreatureSlot.State.NORMAL;
				card.DeactivateAllRaceIcons();
			}
		}
	}

	/// <summary>
	/// The table layout depends only on whether a base unit is set.
	/// </summary>
	public override UnitTableWindowBase.TablePosition getTablePosition() {
		return _selection.baseUnit == null ? UnitTableWindowBase.TablePosition.Normal : UnitTableWindowBase.TablePosition.FusionFeeders;
	}

	/// <summary>
	/// Hides the base unit's own card by CollectionId; with no base, every unit passes.
	/// </summary>
	public override bool	defaultFilter(UnitInstance unit) {
		return _selection.baseUnit == null || _selection.baseUnit.CollectionId != unit.CollectionId;
	}

	/// <summary>
	/// Gives -1, 0 or 1: a unit in the deck sorts first. For ui1 in the deck and ui2 not, 0 - 1 =
	/// -1; units both in or both out compare equal.
	/// </summary>
	int	_sortForBaseUnit(UnitInstance ui1, UnitInstance ui2) {
		int result = 0;
		result = (ui1.IsInDeck ? 0 : 1) - (ui2.IsInDeck ? 0 : 1);
		return result;
	}

	int _sortForFeeders(UnitInstance ui1, UnitInstance ui2) {
		return _sortForBaseUnit(ui1, ui2);
	}

	bool _isInSelectionAsBase(int collectionId) {
		return _selection.baseUnit != null && _selection.baseUnit.CollectionId == collectionId;
	}

	/// <summary>
	/// getUnitIndex returns -1 for a unit that is not a feeder.
	/// </summary>
	bool _isInSelectionAsFeeder(int collectionId) {
		return _selection.getUnitIndex(collectionId) != -1;
	}

	void _activateSlotControls() {
		foreach(Transform tr in _window._grid.transform) {
			FusionCreatureSlot slot = tr.gameObject.GetComponent<FusionCreatureSlot>();
			slot.collider.enabled = true;
		}
	}

	void _deactivateSlotControls() {
		foreach(Transform tr in _window._grid.transform) {
			FusionCreatureSlot slot = tr.gameObject.GetComponent<FusionCreatureSlot>();
			slot.collider.enabled = false;
		}
	}


	/// <summary>
	/// Acts only when the panel holds a base unit, because _onResetBaseUnit reads that unit's
	/// CollectionId.
	/// </summary>
	public void ResetBaseUnit()
	{
		if( _window._baseUnitPanel.baseUnit != null)
			_onResetBaseUnit();
	}

	/// <summary>
	/// Undoes base selection: a clone of the base card is put back at its sorted grid position, the
	/// cards from there on slide one cell right, the grid floats back down and the selection is
	/// cleared.
	/// </summary>
	void _onResetBaseUnit() {
		if (_selection.addUnits.Count > 0)
		{
			EoUIRoot.get<FusionRoundBottomPanel>().DisableApplyButton();
		}
		// Input is locked, and the saved order is narrowed to active cards, just as when a base is
		// chosen.
		_window.SetFiltersInteractiveMode(false);
		isFloating = true;
		_window._grid.SaveOrder();

		var filteredList = new List<GameObject>( _window._grid.orderedPositionsList.Count );
		foreach(GameObject go in _window._grid.orderedPositionsList) {
				if (GoHelper.ui_isActive(go.GetComponent<FusionCreatureSlot>())) {
					filteredList.Add(go);
				}
		}

		_window._grid.orderedPositionsList = filteredList;

		// All cards go back to NORMAL with no clicks allowed until the delayed callback near the
		// end turns them on again.
		_window._baseUnitPanel.collider.enabled = false;
		foreach(Transform tr in _window._grid.transform) {
			FusionCreatureSlot slot = tr.GetComponent<FusionCreatureSlot>();
			slot.state = FusionCreatureSlot.State.NORMAL;
			slot.DeactivateAllRaceIcons();
			tr.collider.enabled = false;
		}
		EoUIRoot.fireEvent( UnitTableWindowBase.EVT_BASE_CREATURE_RESETED);
		_window.traverseTree();
		_window._baseUnitPanel.SetMetagameAbility();

		var toMoveElems = new List<GameObject>();
		var rightTailElems = new List<GameObject>();
		var addToOrderList = new Dictionary<GameObject,int>();

		GameObject newBaseCard = null;
		FusionCreatureSlot baseCardPrefab = _window.creatureSlotPrefab;
		// The grid's first child serves as the template that is cloned into the new base card.
		Transform settedBaseTransform = _window._grid.transform.GetChild(0);

		var unitCollectionId = _window._baseUnitPanel.baseUnit.CollectionId;
		UnitInstance baseUnit = null;
		// Finds the panel's base unit in units by CollectionId; if several match, the last one
		// wins.
		foreach (UnitInstance u in units) {
			if (u.CollectionId == unitCollectionId) {
				baseUnit = u;
			}
		}

		// The clone is placed at the template's world position, gets the usual click handling, and
		// stays invisible and unclickable while it is set up.
		newBaseCard = Object.Instantiate(settedBaseTransform.gameObject) as GameObject;
		FusionCreatureSlot newBaseCardFCS = newBaseCard.GetComponent<FusionCreatureSlot>();
		newBaseCardFCS.setContent(baseUnit);
		newBaseCard.transform.parent = settedBaseTransform.parent;
		newBaseCard.transform.localScale = settedBaseTransform.localScale;
		newBaseCard.transform.position = settedBaseTransform.transform.position;

		newBaseCardFCS.onSlotClick = delegate(FusionCreatureSlot slot) {
			onSlotClick(slot);
			updateWidgetStates();
		};
		newBaseCardFCS.state = FusionCreatureSlot.State.NORMAL;
		newBaseCardFCS.updateState();

		currentBaseSlot = newBaseCardFCS;
		GoHelper.ui_setActiveRec(newBaseCardFCS, true);
		newBaseCardFCS.collider.enabled = false;
		newBaseCardFCS.alpha = 0f;

		int orderCount = 0;
		_window.traverseTree();
		_window._baseUnitPanel.SetMetagameAbility();
		// The card returns to the grid only when its race matches the current filter or no race
		// filter is set; otherwise it is left inactive below.
		if (currentBaseSlot.unitInstance.UnitData.Race == _window.filterMode || _window.filterMode == UnitRace.NoRace) {
			if(_window._grid.GetActiveCount() > 0) {
				List<GameObject> rightElemsList = new List<GameObject>();
				// Finds the slot the card belongs in and its order index, places the card there,
				// then hides it until completion fades it in.
				Position potPos = _window._grid.GetPotentialPositionForChild(newBaseCard.gameObject);
				int newBaseOrder = _window._grid.GetOrder(potPos);
				_window._grid.SetObjInPosition(newBaseCard.gameObject, potPos);
							
				GoHelper.ui_setActiveRec(newBaseCardFCS, false);

				// Runs after the slides: destroys the tail originals, fades in the base card,
				// inserts it into the order at newBaseOrder and saves that order.
				System.Action onComplete = delegate() {
					_window._grid.DestroyElementFromTable(rightTailElems);
					rightTailElems.Clear();
					_activateSlot(newBaseCardFCS, new System.Action(() => {
						GoHelper.ui_setActiveRec(newBaseCardFCS, true);
						newBaseCardFCS.collider.enabled = false;
						newBaseCardFCS.alpha = 0.01f;
						newBaseCardFCS.updateState();
						newBaseCardFCS.SetMetagameAbility();
						_window.traverseTree();
						_window._baseUnitPanel.SetMetagameAbility();
					}), null);
					_window._grid.InsertOrderedElement(currentBaseSlot.gameObject, newBaseOrder);
					_window._grid.SaveOrder();
					isFloating = false;
					_window.UpdateLabels(newBaseCardFCS);
				};
							
				// An order past the end of the list means the card goes after every active card,
				// so nothing moves. With 7 active cards, order 7 exceeds the last index 6.
				if (newBaseOrder > _window._grid.orderedPositionsList.Count - 1) {
					onComplete();
				}
				else {
					// Cards from the occupied slot onward move one cell right. A card, other than
					// the first, that ends its row is renamed and listed as a tail, and a clone of
					// it is placed at column -1 of the next row, so the clone slides into column 0
					// while the original slides off the row end and is destroyed on completion.
					GameObject overlap = _window._grid.GetObjectAtPos(potPos.x, potPos.y);
					rightElemsList.Add(overlap);
					rightElemsList.AddRange(_window._grid.getRightRelativeTo(overlap));
					for (int i = 0; i < rightElemsList.Count; i++) {
						if (GoHelper.ui_isActive(rightElemsList[i].GetComponent<FusionCreatureSlot>())) {
							toMoveElems.Add(rightElemsList[i]);

							if (_window._grid.IsLastInRow(rightElemsList[i]) && i > 0) {
								rightElemsList[i].name = "rightTails";
								rightTailElems.Add(rightElemsList[i]);
								GameObject additionalElem = Object.Instantiate(rightElemsList[i]) as GameObject;
								additionalElem.transform.parent = rightElemsList[i].transform.parent;
								additionalElem.transform.localScale = rightElemsList[i].transform.localScale;
								additionalElem.transform.position = rightElemsList[i].transform.position;
								Position curPos = _window._grid.GetPosition(rightElemsList[i]);
								_window._grid.SetObjInPosition(additionalElem, new Position(-1, curPos.y + 1));

								FusionCreatureSlot fcsAdditional = additionalElem.GetComponent<FusionCreatureSlot>();
								FusionCreatureSlot fcsBase = rightElemsList[i].GetComponent<FusionCreatureSlot>();

								fcsAdditional.onSlotClick = delegate(FusionCreatureSlot slot) {
									onSlotClick(slot);
									updateWidgetStates();
								};
								fcsAdditional.setContent(fcsBase.unitInstance);
								_window.UpdateLabels(fcsAdditional);

								toMoveElems.Add(additionalElem);
								
								int elemOrder = _window._grid.GetElemOrder(rightElemsList[i]);
								addToOrderList.Add(additionalElem, elemOrder);

							}
						}
					}
					// Each clone joins the order at the index of the card it copies.
					foreach(KeyValuePair<GameObject, int> kvp in addToOrderList) {
						_window._grid.InsertOrderedElement(kvp.Key, kvp.Value);
					}
					// The right-hand list is rebuilt after the inserts and reversed, so the
					// farthest card starts first; its count also sets the slide time used for
					// cleanup.
					rightElemsList = _window._grid.getRightRelativeTo(_window._grid.GetObjectAtPos(potPos.x, potPos.y));
					rightElemsList.Reverse();
						orderCount = rightElemsList.Count;
					foreach (Transform unitCard in _window._grid.transform) {
						unitCard.collider.enabled = false;
					}
					for(int i = 0; i < rightElemsList.Count; i++) {
						Transform moveElementTransform = rightElemsList[i].transform;
						Vector3 fromPos = moveElementTransform.localPosition;
						Vector3 moveTo = new Vector3(fromPos.x + _window._grid.cellWidth, moveElementTransform.localPosition.y, moveElementTransform.localPosition.z);
						int localIndex = i;
						
						// A tail original reuses the delay of the element before it in this list.
						int indexDelay = !rightTailElems.Contains(rightElemsList[i]) ? i : i - 1;
							TgTween.MoveTo(
								moveElementTransform,
								moveTo,
								GameParamStorage.uiParam.slotsFloatingDuration,
								GameParamStorage.uiParam.slotsFloatingBetweenDelay * indexDelay + GameParamStorage.uiParam.slotsFloatingGlobalDelay,
								false,
								Space.Self,
								GameParamStorage.uiParam.slotsFloatingCurve,
								null,
								null,
								null,
								null,
								delegate() {
									// Completion runs once, from the tween at the last index.
									if (localIndex == rightElemsList.Count - 1) {
										onComplete();
									}
								});
						
					}
				}
			}
			else {
				// An empty grid needs no shifting: the card is added to the order, placed at (0,
				// 0) and faded in at once.
				_window._grid.AddOrderedElement(currentBaseSlot.gameObject);
				_window._grid.SetObjInPosition(currentBaseSlot.gameObject, new Position(0, 0));
				_activateSlot(newBaseCardFCS, new System.Action(() => {
					GoHelper.ui_setActiveRec(newBaseCardFCS, true);
					newBaseCardFCS.collider.enabled = false;
					newBaseCardFCS.alpha = 0.01f;
					newBaseCardFCS.SetMetagameAbility();
					_window.traverseTree();
					_window._baseUnitPanel.SetMetagameAbility();
				}), null);
			}
		} else {
			// A card hidden by the race filter is kept fully opaque but inactive.
			newBaseCardFCS.alpha = 1f;
			GoHelper.ui_setActiveRec(newBaseCardFCS, false);
		}

		float appTime = GameParamStorage.uiParam.baseAppearanceAlphaDuration + GameParamStorage.uiParam.baseAppearanceAlphaDelay;
		float disappTime = GameParamStorage.uiParam.baseDisappearanceAlphaDuration + GameParamStorage.uiParam.baseDisappearanceAlphaDelay;
		// No slide means no slide time. With 4 shifted cards, a between-delay of 0.05, a global
		// delay of 0.1 and a duration of 0.3, the slide takes 0.2 + 0.1 + 0.3 = 0.6 s.
		float cardFloatingTime = orderCount <= 0 ? 0 : GameParamStorage.uiParam.slotsFloatingBetweenDelay * orderCount + GameParamStorage.uiParam.slotsFloatingGlobalDelay + GameParamStorage.uiParam.slotsFloatingDuration;
		float maxTime = Mathf.Max(new float[]{ appTime, disappTime,cardFloatingTime});

		// After the longest animation, every grid card becomes clickable again with its race icons
		// cleared, the filters are turned back on and the new base card takes clicks.
		_window.StartCoroutine(_WaitForSeconds(null,
			() => {
				
				foreach (Transform tr in _window._grid.transform)
				{
					tr.collider.enabled = true;
					tr.GetComponent<FusionCreatureSlot>().DeactivateAllRaceIcons();
					_window.SetFiltersInteractiveMode(true);
				}
				newBaseCardFCS.collider.enabled = true;
			}, maxTime + 0.01f));
			
		
		// Floats the grid back to the no-base position, with isFloating tracking the tween.
		TgTween.MoveTo(
			_window._gridParent,
			_window._noBasePosition,
			GameParamStorage.uiParam.gridFloatingDuration,
			GameParamStorage.uiParam.gridFloatingDelay,
			false,
			Space.Self,
			GameParamStorage.uiParam.gridFloatingCurve,
			null,
			null,
			delegate {
				isFloating = true;
			},
			null,
			delegate {
				isFloating = false;
			});

		_window._baseUnitPanel.BeginDissapearance();


		// Returns to base mode with an empty selection; updateWidgetStates then rebuilds hints,
		// states and labels, though it leaves the grid where it is while isFloating is set.
		_selectMode = Select.BaseUnit;
		_selection.clear();
		_window.stretchZone.sizeOffset = _window.baseStretchOffset;
		updateWidgetStates();
	}
}
