using System.Collections.Generic;
using Audio;
using ChatProtocol;
using UnityEngine;

/// <summary>
/// The chat of the metagame: a button opens the chat panel (state Enabled) and its close button
/// closes it again (state Disabled). The panel holds a row (ChatEntry) for each of the last
/// messages that the chat client (GameCore.ChatClient) got from the chat server; the player types a
/// message in its input and sends it with the send button (or by submitting the input), unless the
/// login answer muted the player. updateEntryStates shows each entry's sender afresh as player,
/// friend, pending request or other player, as it is now.
/// </summary>
public class ChatWindow : UIWindow
{
	public enum State
	{
		Disabled,
		Enabled
	}

	/// <summary>How many messages the panel keeps; the oldest row goes when another comes.</summary>
	public const int MAX_ENTRIES = 30;

	[SerializeField]
	private UIButton2 _openButton;

	[SerializeField]
	private UIButton2 _closeButton;

	[SerializeField]
	private UIForm _chatPanel;

	[SerializeField]
	private UITable _entryTable;

	[SerializeField]
	private ChatEntry _entryPrefab;

	[SerializeField]
	private UIInput _input;

	[SerializeField]
	private UIButton2 _sendButton;

	private readonly List<ChatEntry> _entries = new List<ChatEntry>();

	public State state { get; private set; }

	public void SimulateCloseClick()
	{
		if (_closeButton.onAction != null)
			_closeButton.onAction();
	}

	public void updateEntryStates()
	{
		foreach (ChatEntry entry in _entries)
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

	private void _send()
	{
		string text = _input.value.Trim();
		if (text.Length == 0 || GameCore.ChatClient == null || GameCore.Session.ChatMuted)
			return;
		if (GameCore.ChatClient.Send(UserData.Stats.PlayerName, text))
		{
			_input.value = string.Empty;
			SoundManager.Singleton.PlaySoundOneShot(MgSound.CHAT_MESSAGE_SEND);
		}
	}

	private void _addEntry(ChatPacket message)
	{
		if (_entries.Count >= MAX_ENTRIES)
		{
			Destroy(_entries[0].gameObject);
			_entries.RemoveAt(0);
		}
		ChatEntry entry = Instantiate(_entryPrefab) as ChatEntry;
		entry.transform.parent = _entryTable.transform;
		entry.transform.localScale = Vector3.one;
		entry.transform.localPosition = Vector3.zero;
		entry.setContent(message.ClientId, message.ClientName, message.Text);
		_entries.Add(entry);
	}

	protected override void onWindowShow()
	{
		_setState(State.Disabled);
	}

	protected override void onWindowUpdate()
	{
		if (GameCore.ChatClient == null)
			return;
		int added = 0;
		bool fromOthers = false;
		ChatPacket message;
		while (GameCore.ChatClient.TryReceive(out message))
		{
			_addEntry(message);
			added++;
			fromOthers |= message.ClientId != GameCore.clientId;
		}
		if (added > 0)
			_entryTable.Reposition();
		// The player's own messages come back from the server too; they had the send sound.
		if (fromOthers)
			SoundManager.Singleton.PlaySoundOneShot(MgSound.CHAT_MESSAGE_RECEIVE);
	}

	protected override void onAwake()
	{
		_openButton.onAction += () => _setState(State.Enabled);
		_closeButton.onAction += () => _setState(State.Disabled);
		_sendButton.onAction += _send;
		EventDelegate.Add(_input.onSubmit, _send);
	}
}
