using UnityEngine;

/// <summary>
/// The menu behind the button in the screen corner. Its open button opens the menu and its exit
/// button (or a tap beside it) closes it again. In the metagame the menu leads back to the mission
/// map; in a battle it quits the battle, which counts as a defeat. showForBoss shows it for the
/// boss and debriefing states, where the menu sits in the boss place.
/// </summary>
public class CornerMenuWindow : UIWindow
{
	[SerializeField]
	private UIButton2 _openButton;

	[SerializeField]
	private UIButton2 _exitButton;

	[SerializeField]
	private UIForm _menu;

	[SerializeField]
	[GameTag(Tag_UIForm.Metagame_ExitToMap)]
	private UIButton2 _exitToMapButton;

	[SerializeField]
	private UIButton2 _quitBattleButton;

	private ArenaMain _arena;

	public bool bossMode { get; private set; }

	public bool isOpen { get; private set; }

	/// <summary>
	/// The menu for the boss and debriefing states; an open window takes the boss place at once.
	/// </summary>
	public void showForBoss()
	{
		bossMode = true;
		if (isActive())
			_applyMode();
		else
			show(WindowMode.Animated);
	}

	/// <summary>
	/// The menu of a battle: it quits that arena's battle.
	/// </summary>
	public void show(ArenaMain arena)
	{
		_arena = arena;
		show(WindowMode.Animated);
	}

	public void SimulateExitClick()
	{
		if (_exitButton.onAction != null)
			_exitButton.onAction();
	}

	private void _setOpen(bool open)
	{
		isOpen = open;
		ui_setActiveRec(_menu, open);
		if (backgroundCollider != null)
			backgroundCollider.SetActive(open);
	}

	private void _applyMode()
	{
		ui_setActiveRec(_exitToMapButton, _arena == null);
		ui_setActiveRec(_quitBattleButton, _arena != null);
		_setOpen(false);
	}

	private void _onExitToMap()
	{
		_setOpen(false);
		MetagameGui.TransitionToMissionMap();
	}

	private void _onQuitBattle()
	{
		_setOpen(false);
		if (_arena != null)
			_arena.QuitBattle();
	}

	protected override void onWindowShow()
	{
		_applyMode();
	}

	/// <summary>
	/// A hidden menu forgets its arena and the boss place, so a plain show gives the metagame menu.
	/// </summary>
	protected override void onWindowHidden()
	{
		_arena = null;
		bossMode = false;
		isOpen = false;
	}

	protected override void onAwake()
	{
		_openButton.onAction += () => _setOpen(true);
		_exitButton.onAction += () => _setOpen(false);
		_exitToMapButton.onAction += _onExitToMap;
		_quitBattleButton.onAction += _onQuitBattle;

		if (backgroundCollider != null)
			getEventListener(backgroundCollider).onClick += go => _setOpen(false);
	}
}
