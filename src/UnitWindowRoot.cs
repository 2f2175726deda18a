/*
 * Drives a sliding card viewer that shows one unit in detail, with its neighbours on either side,
 * in battle, in the collection and shop, in fusion, and as a booster reveal. Three UnitWindow
 * instances, the scene card plus two clones, sit in a ring of slots 0 to 2. _centralIdx names the
 * slot at the panel centre, and the two side slots are derived from it with modular arithmetic.
 * Each show method fills the slots, places the side cards one _windowWidth to the left and right,
 * and chains their backgrounds with anchors. During a drag, onWindowUpdate makes the card nearest
 * the panel centre central, and _setAsCentral refills whichever card wrapped round; on release,
 * _recenter springs the panel onto a card. Units seen while the window is open are reported as
 * discovered when it hides.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Veltelix.BattleLogic;
using Veltelix.Battle;

public class UnitWindowRoot : UIWindow
{
	/// <summary>
	/// Called by the background click and the back button. onAwake sets it to
	/// _onButtonCloseDefault, and InitFlashAppear swaps in a one-shot handler that puts the default
	/// back when it runs.
	/// </summary>
	public Action onButtonClose;

	private UIForm.Event EVT_NEW_UNIT = new UIForm.Event("EVT_NEW_UNIT");

	#region Component attributes
	[SerializeField] private Collider _backgroundCollider;
	[SerializeField] private UIDragScrollView _scrollView;

	[SerializeField] private UIWidget _fullBackground;
	[SerializeField] private UIWidget _bottomBackground;
	[SerializeField] private UIWidget _topBackground;

	[SerializeField] private Transform _leftAnchor;
	[SerializeField] private Transform _rightAnchor;

	/// <summary>
	/// Horizontal spacing in local units between neighbouring cards; every show method and
	/// _setAsCentral place side cards exactly this far from the central one.
	/// </summary>
	[SerializeField] private int _windowWidth;

	/// <summary>
	/// Booster reveal objects. InitFlashAppear switches them on and plays the six animations, and
	/// _areAnimsPlaying checks the same animations to block background clicks while they run.
	/// </summary>
	[SerializeField] private GameObject boosterLight;
	[SerializeField] private GameObject booserFlash;
	[SerializeField] private Animation cardAppear;
	[SerializeField] private Animation cardSaturate;
	[SerializeField] private Animation cardScale;
	[SerializeField] private Animation backgroundScale;
	[SerializeField] private Animation contentScale;
	[SerializeField] private Animation yellowFlash;
	#endregion

	/// <summary>
	/// The card placed in the scene. _createWindowInstances clones it to fill the ring, so it
	/// becomes slot 0.
	/// </summary>
	[SerializeField] private UnitWindow _commonUnitWindow;

	/// <summary>
	/// The child scroll view. Its enabled flag decides whether cards can be slid and whether
	/// onWindowUpdate tracks the centre card.
	/// </summary>
	private UIScrollView _dragPanel;

	private Logic.ShowUnitWindowTask _task;

	/// <summary>
	/// logicTask must be a ShowUnitWindowTask. Otherwise the as cast yields null and calling
	/// getCopy throws NullReferenceException.
	/// </summary>
	public Logic.ShowUnitWindowTask getTaskCopy(UnitInstance ui)
	{
		return (logicTask as Logic.ShowUnitWindowTask).getCopy(ui);
	}

	private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(UnitWindowRoot), false);

	/// <summary>
	/// _allWindows holds the three cards in creation order. Because _setWindowAtIndex copies the
	/// same index across, slot i of _activeWindows always holds _allWindows[i] once it is filled.
	/// </summary>
	private List<UnitWindow> _allWindows = new List<UnitWindow>();
	/// <summary>
	/// Static fields are initialized before instance fields, so MAX_INDEX is already 2 here and the
	/// array has length 3.
	/// </summary>
	private UnitWindow[] _activeWindows = new UnitWindow[MAX_INDEX + 1];

	/// <summary>
	/// Ids of units that became central while the window was open. A set is used, so swiping back
	/// and forth records each id only once.
	/// </summary>
	private HashSet<int> _viewedUnits = new HashSet<int>();

	/// <summary>
	/// The ring helpers use a literal 3, which equals MAX_INDEX + 1.
	/// </summary>
	private static readonly int MAX_INDEX = 2;

	/// <summary>
	/// Set only by showInBattle. When it is non-null, onWindowHidden restores the battle camera and
	/// arena controls, then clears it.
	/// </summary>
	private ArenaMain _arenaMain;

	/// <summary>
	/// Armed in onWindowShow and cleared in onWindowUpdate once the card-appear animation has
	/// stopped, so the show sound follows the reveal.
	/// </summary>
	private bool _playShowSound = false;

	#region Private methods

	/// <summary>
	/// Binds a slot to its fixed card and reskins that card for the rarity. Out-of-range indexes
	/// are logged and leave the slot untouched.
	/// </summary>
	private void _setWindowAtIndex(UnitRarity rarity, int index)
	{
		if (index < 0 || index > MAX_INDEX)
		{
			_log.Error("Wrong index '{0}' for rarity '{1}'", index, rarity);
			return;
		}

		_activeWindows[index] = _allWindows[index];

		_activeWindows[index].skin.SetSkin(rarity);
	}
	
	/// <summary>
	/// Clones the scene card until there are three, placing the clones under the same parent at the
	/// same world pose. It must run before any show method indexes _allWindows.
	/// </summary>
	private void _createWindowInstances()
	{
		List<UnitWindow> windows = new List<UnitWindow>();
		windows.Add(_commonUnitWindow);

		while (windows.Count < MAX_INDEX + 1)
		{
			UnitWindow newWindow = (UnitWindow)Instantiate(windows[0], windows[0].transform.position, windows[0].transform.rotation);
			newWindow.transform.parent = windows[0].transform.parent;
			// Assigning transform.parent keeps the world transform, so the local scale is set back
			// to one to match the original card.
			newWindow.transform.localScale = Vector3.one;
							
			windows.Add(newWindow);
		}

		_allWindows.AddRange(windows);
	}

	/// <summary>
	/// inFusion is assigned false in every shown show method, so the fusion restart here depends on
	/// state set outside these methods.
	/// </summary>
	private void _onButtonCloseDefault()
	{
		hide();
		
		if (inFusion)
		{
			FusionSceneController.instance.onStart();
		}
	}

	#endregion

	#region Properties

	public bool inFusion { get; private set; }

	/// <summary>
	/// The slot that _recenter last snapped to; the show methods reset it to 0 together with
	/// _centralIdx.
	/// </summary>
	private int _lastAutoCenterIdx { set; get; }
	
	/// <summary>
	/// Changing this relabels both side slots without moving any card.
	/// </summary>
	private int _centralIdx { set; get; }
	private int _leftIdx { get { return _getPrevIdx(_centralIdx); } }
	private int _rightIdx { get { return _getNextIdx(_centralIdx); } }
	
	private int _getPrevIdx(int idx)
	{
		// Adding 2 instead of subtracting 1 keeps the result non-negative: 0 gives 2 and 1 gives
		// 0.
		return (idx + 2) % 3;
	}

	private int _getNextIdx(int idx)
	{
		// Wraps 2 round to 0.
		return (idx + 1) % 3;
	}

	/// <summary>
	/// Selects how _setAsCentral behaves. Collection-like locations reload neighbours, while Battle
	/// only moves the camera.
	/// </summary>
	private UnitWindow.ShowLocation _currentLocation { set; get; }

	#endregion

#region UI Window

	protected override void onInitEvents()
	{
		registerEvent(EVT_NEW_UNIT);
	}

	protected override void onAwake()
	{
		onButtonClose = _onButtonCloseDefault;
		
		// Background clicks are ignored while any reveal or window animation plays, and while
		// _handleColliderClick is false.
		getEventListener(_backgroundCollider).onClick += delegate(GameObject go)
		{
			if (!_areAnimsPlaying() && _handleColliderClick)
			{
				onButtonClose();
			}
		};

		bindInputEvent(InputEvent.ButtonBack, delegate()
		{
			onButtonClose();
		});

		_dragPanel = GetComponentInChildren<UIScrollView>();

		// Snaps to a card when the user releases the drag, but only while this component is
		// enabled.
		_dragPanel.onDragFinished = delegate()
		{
			if (enabled)
			{
				_recenter();
			}
		};

		_centralIdx = 0;

		_createWindowInstances();
	}

	/// <summary>
	/// Joins the three card backgrounds into one strip. The left card starts at _leftAnchor, each
	/// following card's left background hangs off the previous card's right frame, and only the
	/// right card keeps its right background, pinned to _rightAnchor. It expects all three slots to
	/// be filled and shown.
	/// </summary>
	private void UpdateAnchors()
	{
		UnitWindow leftWindow = _activeWindows[_leftIdx];
		UnitWindow currWindow = _activeWindows[_centralIdx];
		UnitWindow rightWindow = _activeWindows[_rightIdx];

		leftWindow.leftBackground.leftAnchor.target = _leftAnchor;
		leftWindow.leftBackground.leftAnchor.relative = 1;
		leftWindow.leftBackground.ResetAnchors();
		leftWindow.leftBackground.UpdateAnchors();
		
		ui_setActiveRec(leftWindow.rightBackground, false);

		currWindow.leftBackground.leftAnchor.target = leftWindow.rightFrame.transform;
		currWindow.leftBackground.leftAnchor.relative = 1;
		currWindow.leftBackground.ResetAnchors();
		currWindow.leftBackground.UpdateAnchors();
		
		ui_setActiveRec(currWindow.rightBackground, false);

		rightWindow.leftBackground.leftAnchor.target = currWindow.rightFrame.transform;
		rightWindow.leftBackground.leftAnchor.relative = 1;
		rightWindow.leftBackground.ResetAnchors();
		rightWindow.leftBackground.UpdateAnchors();
		
		ui_setActiveRec(rightWindow.rightBackground, true);
		rightWindow.rightBackground.rightAnchor.target = _rightAnchor;
		rightWindow.rightBackground.rightAnchor.relative = 1;
		rightWindow.rightBackground.ResetAnchors();
		rightWindow.rightBackground.UpdateAnchors();
	}

	private void _init()
	{
		_setAsCentral(_centralIdx);
	}

	/// <summary>
	/// When a side card becomes central, the cards are not shuffled. Instead the card on the far
	/// side turns into the new neighbour, is reloaded with the adjacent collection unit, and moves
	/// one width beyond the new centre.
	/// </summary>
	private void _setAsCentral(int idx)
	{
		switch (_currentLocation)
		{
			case UnitWindow.ShowLocation.Metagame:
			case UnitWindow.ShowLocation.LayoutScene:
			case UnitWindow.ShowLocation.BattleBriefing:
			case UnitWindow.ShowLocation.FusionSelection:
			case UnitWindow.ShowLocation.Fusion:
			case UnitWindow.ShowLocation.BetweenWavesShop:
				// Example with central 0, left 2 and right 1. If slot 2 becomes central, the new
				// left is (2 + 2) % 3 = 1, the card that was on the right. It gets the unit before
				// slot 2's unit and moves to slot 2's x minus _windowWidth.
				if (idx == _leftIdx) // left
				{
					_centralIdx = _leftIdx;
					
					int prevId = UserData.UnitCollection.GetPreviousUnitCollectionId(_activeWindows[_centralIdx].unitInstance.CollectionId);
					UnitInstance prevInfo = UserData.UnitCollection.GetUnitCopy(prevId);
					_setWindowAtIndex(prevInfo.Rarity, _leftIdx);
					_activeWindows[_leftIdx].unitInstance = prevInfo;
					ui_setActiveRec(_activeWindows[_leftIdx], true);
					_activeWindows[_leftIdx].setContent();
					
					_activeWindows[_leftIdx].transform.localPosition = _activeWindows[_centralIdx].transform.localPosition - _windowWidth * Vector3.right;

					// The left-to-right order of the cards changed, so the background chain is
					// rebuilt.
					UpdateAnchors();
				}
				else if (idx == _rightIdx)
				{
					_centralIdx = _rightIdx;
					
					int nextId = UserData.UnitCollection.GetNextUnitCollectionId(_activeWindows[_centralIdx].unitInstance.CollectionId);
					UnitInstance nextInfo = UserData.UnitCollection.GetUnitCopy(nextId);
					_setWindowAtIndex(nextInfo.Rarity, _rightIdx);
					_activeWindows[_rightIdx].unitInstance = nextInfo;
					ui_setActiveRec(_activeWindows[_rightIdx], true);
					_activeWindows[_rightIdx].setContent();
					
					_activeWindows[_rightIdx].transform.localPosition = _activeWindows[_centralIdx].transform.localPosition + _windowWidth * Vector3.right;

					UpdateAnchors();
				}

				// This also runs when idx is already central, which is how _init records the first
				// card as viewed.
				_viewedUnits.Add(_activeWindows[_centralIdx].unitInstance.UnitId);
			break;
			
			// In battle the three cells are fixed, so cards are never reloaded. Only the central
			// slot changes, and the camera moves to that unit's cell.
			case UnitWindow.ShowLocation.Battle:
				if (idx != _centralIdx)
				{
					_centralIdx = idx;
					
					Veltelix.Battle.Unit unit = _activeWindows[idx].unitInBattle;
					if (unit != null)
					{
						if (unit.Side == UnitSide.Agressor)
						{
							// The task name is built from side and cell: an aggressor on
							// UnitPos.Left gives "Battle Unit Card.Ally.Left".
							_arenaMain.TweenCamController.ExecuteTask("Battle Unit Card.Ally." + unit.Position);
						}
						else
						{
							_arenaMain.TweenCamController.ExecuteTask("Battle Unit Card.Enemy." + unit.Position);
						}
					}
				}
			break;
		}
	}
	
	/// <summary>
	/// Shows the three cells on the tapped unit's side. Empty or dead cells get hidden cards, and
	/// backgrounds are chained only across the shown cards.
	/// </summary>
	public void showInBattle(Logic.ShowUnitWindowTask task, ArenaMain arenaMain, Veltelix.Battle.Unit unit)
	{
		if (arenaMain == null || unit == null)
		{
			// Can't show window
			return;
		}
		
		_currentLocation = UnitWindow.ShowLocation.Battle;

		_arenaMain = arenaMain;
		// Arena input stays off until onWindowHidden turns it back on.
		_arenaMain.SetControllsActive(false);
		
		show(WindowMode.Animated, task);
		
		inFusion = false;
		
		_dragPanel.enabled = true;

		IBattlefield battlefield = _arenaMain.Battlefield;

		_centralIdx = _lastAutoCenterIdx = 0;

		_currentLocation = UnitWindow.ShowLocation.Battle;

		Veltelix.Battle.Unit leftUnit = battlefield.GetCell(unit.Side, UnitPos.Left).Unit as Veltelix.Battle.Unit;
		Veltelix.Battle.Unit centerUnit = battlefield.GetCell(unit.Side, UnitPos.Center).Unit as Veltelix.Battle.Unit;
		Veltelix.Battle.Unit rightUnit = battlefield.GetCell(unit.Side, UnitPos.Right).Unit as Veltelix.Battle.Unit;
		
		// A dead unit is handled exactly like an empty cell.
		if (leftUnit != null && leftUnit.IsDead)
		{
			leftUnit = null;
		}

		if (centerUnit != null && centerUnit.IsDead)
		{
			centerUnit = null;
		}

		if (rightUnit != null && rightUnit.IsDead)
		{
			rightUnit = null;
		}
		
		// Empty cells still bind their slot, using rarity value 0, so no _activeWindows entry
		// stays unset.
		_setWindowAtIndex(leftUnit != null ? leftUnit.UnitData.Rarity : 0, _leftIdx);
		_setWindowAtIndex(centerUnit != null ? centerUnit.UnitData.Rarity : 0, _centralIdx);
		_setWindowAtIndex(rightUnit != null ? rightUnit.UnitData.Rarity : 0, _rightIdx);
		
		UnitWindow leftWindow = _activeWindows[_leftIdx];
		UnitWindow centerWindow = _activeWindows[_centralIdx];
		UnitWindow rightWindow = _activeWindows[_rightIdx];
		
		centerWindow.unitInBattle = centerUnit;
		centerWindow.currentLocation = UnitWindow.ShowLocation.Battle;
		
		if (centerUnit != null)
		{
			ui_setActiveRec(_activeWindows[_centralIdx], true);
			centerWindow.setContent();
			
			// This places the tapped unit's card at local 0. With width W and a Left tap, the
			// centre card goes to W, the left card to 0 and the right card to 2W.
			centerWindow.transform.localPosition = Vector3.zero;
			if (unit.Position == UnitPos.Left)
			{
				centerWindow.transform.localPosition += _windowWidth * Vector3.right;
			}
			else if (unit.Position == UnitPos.Right)
			{
				centerWindow.transform.localPosition -= _windowWidth * Vector3.right;
			}
			
			// The left edge hangs off the left card only when that card is shown; otherwise the
			// strip starts at _leftAnchor.
			centerWindow.leftBackground.leftAnchor.target = leftUnit == null ? _leftAnchor : leftWindow.rightFrame.transform;
			centerWindow.leftBackground.leftAnchor.relative = 1;
			centerWindow.leftBackground.ResetAnchors();
			centerWindow.leftBackground.UpdateAnchors();
			
			// Only the rightmost shown card keeps a right background.
			if (rightUnit != null)
			{
				ui_setActiveRec(centerWindow.rightBackground, false);
			}
			else
			{
				ui_setActiveRec(centerWindow.rightBackground, true);
				centerWindow.rightBackground.rightAnchor.target = _rightAnchor;
				centerWindow.rightBackground.ResetAnchors();
				centerWindow.rightBackground.UpdateAnchors();
			}
		}
		else
		{
			ui_setActiveRec(centerWindow, false);
		}
		
		leftWindow.unitInBattle = leftUnit;
		leftWindow.currentLocation = UnitWindow.ShowLocation.Battle;
		
		if (leftUnit != null)
		{
			ui_setActiveRec(leftWindow, true);
			leftWindow.setContent();
			
			// If the centre cell is empty and the tapped unit is the left one, that card takes the
			// centre card's place instead of sitting a width to its left.
			leftWindow.transform.localPosition = unit == leftUnit && centerUnit == null ?
				centerWindow.transform.localPosition :
				centerWindow.transform.localPosition - _windowWidth * Vector3.right;

			leftWindow.leftBackground.leftAnchor.target = _leftAnchor;
			leftWindow.leftBackground.leftAnchor.relative = 1;
			leftWindow.leftBackground.ResetAnchors();
			leftWindow.leftBackground.UpdateAnchors();
			
			// The left card ends the strip only when both other cells are empty.
			if (centerUnit != null || rightUnit != null)
			{
				ui_setActiveRec(leftWindow.rightBackground, false);
			}
			else
			{
				ui_setActiveRec(leftWindow.rightBackground, true);
				leftWindow.rightBackground.rightAnchor.target = _rightAnchor;
				leftWindow.rightBackground.ResetAnchors();
				leftWindow.rightBackground.UpdateAnchors();
			}
		}
		else
		{
			ui_setActiveRec(leftWindow, false);
		}
		
		rightWindow.unitInBattle = rightUnit;
		rightWindow.currentLocation = UnitWindow.ShowLocation.Battle;
		
		if (rightUnit != null)
		{
			ui_setActiveRec(_activeWindows[_rightIdx], true);
			_activeWindows[_rightIdx].setContent();
			
			_activeWindows[_rightIdx].transform.localPosition = unit == rightUnit && centerUnit == null ?
				centerWindow.transform.localPosition :
				centerWindow.transform.localPosition + _windowWidth * Vector3.right;
			
			rightWindow.rightBackground.rightAnchor.target = _rightAnchor;
			
			// The right card's left background hangs off the nearest shown card to its left, or
			// off _leftAnchor when it is the only card shown.
			if (centerUnit != null)
			{
				rightWindow.leftBackground.leftAnchor.target = centerWindow.rightFrame.transform;
			}
			else if (leftUnit != null)
			{
				rightWindow.leftBackground.leftAnchor.target = leftWindow.rightFrame.transform;
			}
			else
			{
				rightWindow.leftBackground.leftAnchor.target = _leftAnchor;
			}
			rightWindow.leftBackground.leftAnchor.relative = 1;
			rightWindow.leftBackground.ResetAnchors();
			rightWindow.leftBackground.UpdateAnchors();
			
			rightWindow.rightBackground.ResetAnchors();
			rightWindow.rightBackground.UpdateAnchors();
		}
		else
		{
			ui_setActiveRec(rightWindow, false);
		}
		
		// _centralIdx stays 0 here even after a side tap. While the panel is enabled,
		// onWindowUpdate works out the centre card again from the card positions.
		if (unit.Side == UnitSide.Agressor)
		{
			_arenaMain.TweenCamController.ExecuteTask("Battle Unit Card.Ally." + unit.Position);
		}
		else
		{
			_arenaMain.TweenCamController.ExecuteTask("Battle Unit Card.Enemy." + unit.Position);
		}
	}
	
	/// <summary>
	/// Turns the current central card into a booster reveal. It plays the flash animations,
	/// disables sliding and selling, and replaces the close and share handlers with one-shot
	/// versions that also tidy up the booster state.
	/// </summary>
	public void InitFlashAppear(System.Action onClose = null)
	{
		gameObject.SetActive(true);

		boosterLight.SetActive(true);
		booserFlash.SetActive(true);
		
		cardAppear.Play();
		cardSaturate.Play();
		cardScale.Play();
		backgroundScale.Play();
		contentScale.Play();
		yellowFlash.Play();
		
		// Uses whichever card the last show call made central, so that slot must already be
		// filled.
		UnitWindow window = _activeWindows[_centralIdx].GetComponent<UnitWindow>();
		window.playDesaturationEffect();

		// Turns background clicks back on after a deactivated metagame show turned them off.
		_handleColliderClick = true;

		window.deactivateback();

		// The default handler is restored first, so any later close goes through
		// _onButtonCloseDefault; onClose runs last.
		onButtonClose = delegate()
		{
			onButtonClose = _onButtonCloseDefault;
			hide();

			BoosterController.Instance.clear();
			EoUIRoot.get<ColliderWindow>().hide();
			EoUIRoot.get<ColliderWindow>().ignoreSpecialInputEvents = false;
			EoUIRoot.get<GoodsUnpackWindow>().ignoreSpecialInputEvents = false;
			EoUIRoot.repositionWindows();

			if (onClose != null)
			{ onClose(); }
		};

		// Runs the share once with the booster cleanup, then rebinds the button to the plain share
		// action.
		window.shareButton.onAction = delegate()
		{
			EoUIRoot.get<ColliderWindow>().ignoreSpecialInputEvents = false;
			EoUIRoot.get<GoodsUnpackWindow>().ignoreSpecialInputEvents = false;
			EoUIRoot.repositionWindows();
			window.onShareClick();
			BoosterController.Instance.clear();
			EoUIRoot.get<ColliderWindow>().hide();

			window.shareButton.onAction = window.onShareClick;
		};

		// During the tutorial sharing is off. Otherwise an undiscovered unit gets the bottom share
		// button and a known unit gets the left one.
		if (MetagameGui.tutorialShop || !UserData.Stats.TutorialCompleted)
		{
			window.SetShareButton(UnitWindow.ShareButtonMode.Off);
		}
		else
		{
			bool isNew = UserData.Stats.TutorialCompleted && !(UserData.Stats.DiscoveredUnits.Contains(window.unitInstance.UnitId));
			window.SetShareButton(isNew ? UnitWindow.ShareButtonMode.Bottom : UnitWindow.ShareButtonMode.Left);
		}
		window.SetSellButtonEnabled(false);

		// Disabling the panel also stops onWindowUpdate from changing the central card.
		_dragPanel.enabled = false;
	}

	/// <summary>
	/// Shows a collection unit with its previous and next collection neighbours. Passing a sell
	/// callback turns this into the between-waves shop view.
	/// </summary>
	public void showInMetagame(Logic.ShowUnitWindowTask task, UnitInstance unit, bool animated = false, Action<int> onUnitSold = null, bool showDeactivated = false, bool canSlide = true)
	{
		// Sliding is disabled once the arena has reached its end state.
		if (Battle.arenaMain != null && Battle.arenaMain.ArenaState == ArenaMain.StateType.End)
		{
			canSlide = false;
		}

		_currentLocation = UnitWindow.ShowLocation.Metagame;

		show(WindowMode.Animated, task);

		_centralIdx = _lastAutoCenterIdx = 0;
		
		_setWindowAtIndex(unit.Rarity, _centralIdx);
		_activeWindows[_centralIdx].unitInstance = unit;
		_activeWindows[_centralIdx].currentLocation = onUnitSold == null ? UnitWindow.ShowLocation.Metagame : UnitWindow.ShowLocation.BetweenWavesShop;
		// _currentLocation follows the card, so _setAsCentral treats the shop view as a collection
		// view.
		_currentLocation = _activeWindows[_centralIdx].currentLocation;
		_activeWindows[_centralIdx]._onUnitSold = onUnitSold;
		ui_setActiveRec(_activeWindows[_centralIdx], true);
		if (!canSlide)
		{
			_activeWindows[_centralIdx].deactivateback();
		}
		_activeWindows[_centralIdx].setContent();
		
		inFusion = false;
		
		// Neighbours appear only when showDeactivated is false and the collection id is valid; if
		// either test fails, showSideWindows is false.
		bool showSideWindows = !(showDeactivated || !UserData.UnitCollection.IsCollectionIdValid(unit.CollectionId));
		
		if (showSideWindows)
		{
			int prevId = UserData.UnitCollection.GetPreviousUnitCollectionId(_activeWindows[_centralIdx].unitInstance.CollectionId);
			int nextId = UserData.UnitCollection.GetNextUnitCollectionId(_activeWindows[_centralIdx].unitInstance.CollectionId);
			
			UnitInstance info = UserData.UnitCollection.GetUnitCopy(prevId);
			_setWindowAtIndex(info.Rarity, _leftIdx);
			_activeWindows[_leftIdx].unitInstance = info;
			_activeWindows[_leftIdx].currentLocation = onUnitSold == null ? UnitWindow.ShowLocation.Metagame : UnitWindow.ShowLocation.BetweenWavesShop;
			_currentLocation = _activeWindows[_leftIdx].currentLocation;
			_activeWindows[_leftIdx]._onUnitSold = onUnitSold;
			ui_setActiveRec(_activeWindows[_leftIdx], true);
			_activeWindows[_leftIdx].setContent();

			info = UserData.UnitCollection.GetUnitCopy(nextId);
			_setWindowAtIndex(info.Rarity, _rightIdx);
			_activeWindows[_rightIdx].unitInstance = info;
			_activeWindows[_rightIdx].currentLocation = onUnitSold == null ? UnitWindow.ShowLocation.Metagame : UnitWindow.ShowLocation.BetweenWavesShop;
			_currentLocation = _activeWindows[_rightIdx].currentLocation;
			_activeWindows[_rightIdx]._onUnitSold = onUnitSold;
			ui_setActiveRec(_activeWindows[_rightIdx], true);
			_activeWindows[_rightIdx].setContent();
			
			_activeWindows[_leftIdx].transform.localPosition = _activeWindows[_centralIdx].transform.localPosition - _windowWidth * Vector3.right;
			_activeWindows[_rightIdx].transform.localPosition = _activeWindows[_centralIdx].transform.localPosition + _windowWidth * Vector3.right;
		}
		else
		{
			// Side slots are still bound so no entry stays unset, but their cards are hidden.
			_setWindowAtIndex(unit.Rarity, _leftIdx);
			_setWindowAtIndex(unit.Rarity, _rightIdx);
			
			ui_setActiveRec(_activeWindows[_leftIdx], false);
			ui_setActiveRec(_activeWindows[_rightIdx], false);
		}
		
		if (showSideWindows)
		{
			// With an unchanged centre, _init only records the central unit as viewed. The
			// single-card branch below does not record it.
			_init();
			UpdateAnchors();
		}
		else
		{
			UnitWindow currWindow = _activeWindows[_centralIdx];
			
			ui_setActiveRec(currWindow.rightBackground, false);
			ui_setActiveRec(currWindow.leftBackground, false);
		}

		_dragPanel.enabled = canSlide;

		// A deactivated show jumps the show animation to its last frame, disables background
		// clicks and leaves the GameObject inactive.
		if (showDeactivated)
		{
			sampleAnimation(Event.showEvent, SampleMethod.LastFrame, true);

			_handleColliderClick = false;
		}
		
		gameObject.SetActive(!showDeactivated);
	}
	
	/// <summary>
	/// Like the collection view, but it always shows both neighbours, and selectionScreen chooses
	/// FusionSelection or Fusion as the location.
	/// </summary>
	public void showInFusion(Logic.ShowUnitWindowTask task, UnitInstance unit, bool selectionScreen, bool animated = false, Action<int> onUnitSold = null, bool showDeactivated = false)
	{
		_currentLocation = UnitWindow.ShowLocation.Fusion;
		
		show(WindowMode.Animated, task);
		
		UnitInstance leftUnit = UserData.UnitCollection.GetUnitCopy(UserData.UnitCollection.GetPreviousUnitCollectionId(unit.CollectionId));
		UnitInstance centerUnit = unit;
		UnitInstance rightUnit = UserData.UnitCollection.GetUnitCopy(UserData.UnitCollection.GetNextUnitCollectionId(unit.CollectionId));
		
		_centralIdx = _lastAutoCenterIdx = 0;
		_currentLocation = selectionScreen ? UnitWindow.ShowLocation.FusionSelection : UnitWindow.ShowLocation.Fusion;
		_dragPanel.enabled = true;
		
		for (int i = 0; i <= MAX_INDEX; i++)
		{
			// With _centralIdx at 0, slot 2 gets the previous unit, slot 0 gets the given unit and
			// slot 1 gets the next unit.
			UnitInstance ui = (i == _leftIdx ? leftUnit : (i == _centralIdx ? centerUnit : rightUnit));
			_setWindowAtIndex(ui.Rarity, i);
			_activeWindows[i].unitInstance = ui;

            _activeWindows[i].currentLocation = _currentLocation;
            _activeWindows[i]._onUnitSold = onUnitSold;
            ui_setActiveRec(_activeWindows[i], true);
			_activeWindows[i].setContent();
		}
		
		_activeWindows[_leftIdx].transform.localPosition = _activeWindows[_centralIdx].transform.localPosition - _windowWidth * Vector3.right;
		_activeWindows[_rightIdx].transform.localPosition = _activeWindows[_centralIdx].transform.localPosition + _windowWidth * Vector3.right;

        _init();
        UpdateAnchors();
		
		gameObject.SetActive(!showDeactivated);	
    }
	
	#region Unity Window Overrides
    
	protected override void onWindowShow()
	{
		// Every location, battle or not, reaches the same branch.
		switch (_currentLocation)
		{
			case UnitWindow.ShowLocation.Battle:
			default:
				ui_setActiveRec(_bottomBackground, true);
				ui_setActiveRec(_topBackground, true);
				ui_setActiveRec(_fullBackground, false);
				break;
		}

		_viewedUnits.Clear();

		_playShowSound = true;
	}
	
	/// <summary>
	/// Puts the panel and every card back to their starting state. In battle it also restores the
	/// camera and the arena controls.
	/// </summary>
	protected override void onWindowHidden()
	{
		if (enabled)
		{
			// A running SpringPanel would keep moving the panel after the reset below, so it is
			// removed first.
			SpringPanel panel = _dragPanel.GetComponent<SpringPanel>();
			if (panel != null)
			{
				Destroy(panel);
			}
			
			_dragPanel.transform.localPosition = Vector3.zero;
			// Position and clip offset are reset together, so the next show starts with the view
			// at the origin.
			_dragPanel.panel.clipOffset = new Vector2(0.0f, 0.0f);
			
			foreach (UnitWindow curr in _allWindows)
			{
				ui_setActiveRec(curr, false);
				curr.transform.localPosition = Vector3.zero;
				
				curr.unitInBattle = null;
				curr.unitInstance = null;
				curr.unitPreview.hideUnit();
			}
			
			EoUIRoot.repositionWindows();
			
			if (_arenaMain != null)
			{
				// The camera task depends on whether the battle has started yet.
				if (_arenaMain.ArenaState == ArenaMain.StateType.WaitForStart)
				{
					_arenaMain.TweenCamController.ExecuteTask("Battle Unit Card.OnCloseInBriefing");
				}
				else
				{
					_arenaMain.TweenCamController.ExecuteTask("Battle Unit Card.OnClose");
				}

				_arenaMain.SetControllsActive(true);
				_arenaMain = null;
			}
		}
	}
	
	/// <summary>
	/// Every unit that was central during this showing is reported as discovered, then the set is
	/// emptied.
	/// </summary>
	protected override void onWindowHide()
	{
        _playShowSound = false;
        Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.UNIT_WINDOW_HIDE);

        foreach (var id in _viewedUnits)
		{
			UserData.Stats.OnUnitDiscover(id);
		}

		_viewedUnits.Clear();
	}

	/// <summary>
	/// Controls background clicks. Deactivated metagame shows set it false, and only
	/// InitFlashAppear sets it back to true.
	/// </summary>
	private bool _handleColliderClick = true;

	#endregion

	#endregion

	#region Custom methods

	/// <summary>
	/// Finds the card closest to where the drag is heading and springs the panel so that card lands
	/// at the panel centre.
	/// </summary>
	public void _recenter()
	{
		// Calculate the offset to place the selected object at the center of the scroll view
		Vector4 constraint = _dragPanel.panel.finalClipRegion;
		Transform t = _dragPanel.panel.cachedTransform;
		
		Vector3 panelCenter = t.localPosition;
		panelCenter.x += constraint.x;
		panelCenter.y += constraint.y;
		
		panelCenter = t.parent.TransformPoint(panelCenter);

		// Leftover momentum shifts the target point, so a flick is judged by where it was carrying
		// the content. The momentum is then cleared so the scroll view stops drifting on its own.
		Vector3 endPosition = panelCenter - _dragPanel.currentMomentum * _dragPanel.momentumAmount;
		_dragPanel.currentMomentum = Vector3.zero;

		// Determine which of the following windows is closest to our desired position:
		// leftIdx, centerIdx, rightIdx;
		List<int> possibleIndexes = new List<int>();
		// In a ring of three these candidates cover every slot. On a tie, the first one listed
		// wins.
		possibleIndexes.Add(_lastAutoCenterIdx);
		possibleIndexes.Add(_getNextIdx(_lastAutoCenterIdx));
		possibleIndexes.Add(_getPrevIdx(_lastAutoCenterIdx));

		float minDistance = float.MaxValue;
		for (int i = 0, imax = possibleIndexes.Count; i < imax; i++)
		{
			var neighborTransform = _activeWindows[possibleIndexes[i]].transform;
			float sqrDistance = Vector3.SqrMagnitude(neighborTransform.position - endPosition);
			if (sqrDistance < minDistance)
			{
				minDistance = sqrDistance;
				_lastAutoCenterIdx = possibleIndexes[i];
			}
		}
		
		// Calculate the position value in the local coordinates relatively to the shift that will be made soon
		Vector3 localPlayerPos = t.InverseTransformPoint(_activeWindows[_lastAutoCenterIdx].transform.position);
		Vector3 localPanelCenter = t.InverseTransformPoint(panelCenter);
		
		// Only the horizontal offset is kept, so the spring slides the panel sideways at strength
		// 8.
		Vector3 delta = localPlayerPos - localPanelCenter;
		delta.y = 0;
		delta.z = 0;
		
		// Spring the panel to this calculated position
		SpringPanel.Begin(_dragPanel.gameObject, t.localPosition - delta, 8);
	}

	/// <summary>
	/// True while the window's own animation or any of the six reveal animations is playing.
	/// </summary>
	private bool _areAnimsPlaying()
	{
		return isAnimationPlaying() ||
			cardAppear.isPlaying ||
			cardSaturate.isPlaying ||
			cardScale.isPlaying ||
			backgroundScale.isPlaying ||
			contentScale.isPlaying ||
			yellowFlash.isPlaying;
	}

	protected override void onWindowUpdate()
	{
		if (_playShowSound)
		{
			// If cardAppear is null, the show sound plays at once.
			if (cardAppear == null || !cardAppear.isPlaying)
			{
				Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.UNIT_WINDOW_SHOW);
				_playShowSound = false;
			}
		}

		if (_dragPanel.enabled)
		{
			int centerIdx = -1;
			float minSqrDist = float.MaxValue;
			
			Vector4 constraint = _dragPanel.panel.finalClipRegion;
			Transform t = _dragPanel.panel.cachedTransform;

			Vector3 panelCenter = t.localPosition;
			panelCenter.x += constraint.x;
			panelCenter.y += constraint.y;
			
			panelCenter = t.parent.TransformPoint(panelCenter);
			
			// Each frame the enabled card nearest the panel centre is found. As soon as a drag
			// brings a side card closer than the central one, that slot becomes central, before
			// the drag is released.
			for (int i = 0; i < _activeWindows.Length; i++)
			{
				if (_activeWindows[i] == null || !_activeWindows[i].enabled) continue;

				float widgetSqrDistanceToCenter = Vector3.SqrMagnitude(_activeWindows[i].transform.position - panelCenter);
				if (widgetSqrDistanceToCenter < minSqrDist)
				{
					minSqrDist = widgetSqrDistanceToCenter;
					centerIdx = i;
				}
			}
			
			if (centerIdx != _centralIdx)
			{
				_setAsCentral(centerIdx);
				Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.UNIT_WINDOW_SLIDE);
			}
		}
	}
	#endregion
}
