using UnityEngine;

/// <summary>
/// The chat of the metagame: a button opens the chat panel (state Enabled) and its close button
/// closes it again (state Disabled). The panel holds the chat entries; updateEntryStates shows
/// each entry's sender afresh as player, friend, pending request or other player, as it is now.
/// </summary>
public class ChatWindow : UIWindow
{
	public enum State
	{
		Disabled,
		Enabled
	}

	[SerializeField]
	private UIButton2 _openButton;

	[SerializeField]
	private UIButton2 _closeButton;

	[SerializeField]
	private UIForm _chatPanel;

	public State state { get; private set; }

	public void SimulateCloseClick()
	{
		if (_closeButton.onAction != null)
			_closeButton.onAction();
	}

	public void updateEntryStates()
	{
		foreach (ChatEntry entry in _chatPanel.GetComponentsInChildren<ChatEntry>(true))
			entry.setContent(entry.clientId, entry.clientName, entry.text);
	}

	private void _setState(State newState)
	{
		state = newState;
		ui_setActiveRec(_chatPanel, state == State.Enabled);
		ui_setActiveRec(_openButton, state == State.Disabled);
		if (state == State.Enabled)
			updateEntryStates();
	}

	protected override void onWindowShow()
	{
		_setState(State.Disabled);
	}

	protected override void onAwake()
	{
		_openButton.onAction += () => _setState(State.Enabled);
		_closeButton.onAction += () => _setState(State.Disabled);
	}
}
