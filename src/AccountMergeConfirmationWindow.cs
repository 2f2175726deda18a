using System;
using UnityEngine;
using Veltelix.Common;

/// <summary>
/// Asks the player to confirm a change of the accounts bound to the game. The message is the text
/// of messageKey formatted with messagePar; the confirm button runs onAction and the cancel button
/// (or Back) runs onCancelButton, and either closes the window.
/// </summary>
public class AccountMergeConfirmationWindow : UIWindow
{
	/// <summary>
	/// The text keys of the messages the window can show.
	/// </summary>
	public enum MessageKey
	{
		Social_DeleteGuestAccount,
		Social_LastNetworkRemove_ConfirmMessage,
		Social_MergeAccount_ConfirmMessage,
	}

	[SerializeField]
	private UILabel _messageLabel;

	[SerializeField]
	private UIButton2 _confirmButton;

	[SerializeField]
	private UIButton2 _cancelButton;

	public MessageKey messageKey { get; set; }

	public string messagePar { get; set; }

	public Action onAction;

	public Action onCancelButton;

	/// <summary>
	/// Asks to delete the guest account; onConfirm runs if the player confirms.
	/// </summary>
	public static void ShowAndConfirmDeleteGuestAccount(Action onConfirm)
	{
		AccountMergeConfirmationWindow window = EoUIRoot.get<AccountMergeConfirmationWindow>();
		window.messageKey = MessageKey.Social_DeleteGuestAccount;
		window.messagePar = string.Empty;
		window.onAction = onConfirm;
		window.onCancelButton = null;
		window.show(WindowMode.Animated);
	}

	protected override void onWindowShow()
	{
		_messageLabel.text = TextStorage.ParseAndFormat(messageKey.ToString(), messagePar);
	}

	private void _onConfirm()
	{
		hide(WindowMode.Animated);
		if (onAction != null)
			onAction();
	}

	private void _onCancel()
	{
		hide(WindowMode.Animated);
		if (onCancelButton != null)
			onCancelButton();
	}

	protected override void onAwake()
	{
		_confirmButton.onAction = _onConfirm;
		_cancelButton.onAction = _onCancel;
		bindInputEvent(InputEvent.ButtonBack, _cancelButton);
	}
}
