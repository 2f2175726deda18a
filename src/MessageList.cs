/*
 * Turns the social window's mailbox entries into rows and handles accept and reject. Accepting
 * applies the entry's effect by type and removes the row. Rejecting applies only to invites. Both
 * refresh the social window's message mark. messageData is the caller's list and drives the
 * no-messages label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Logger;

public class MessageList : ScrollableList<MessageListData, MessageboxNode> 
{
    static readonly Logger _log = Logger.get(typeof(MessageList));

    #region SERIALIZE FIELD

    [SerializeField]
    UILabel _noMessagesLabel;

    #endregion

    public List<MailboxEntry> messageData;

    public SocialWindow socialWindow {  get { return NGUITools.FindInParents<SocialWindow>(gameObject); } }

    /// <summary>
    /// Keeps the caller's list itself, so removals below change it too; rows are appended after any
    /// already present.
    /// </summary>
    public void setContent(List<MailboxEntry> messageData)
    {
        this.messageData = messageData;

        foreach(var i in messageData)
        {
            dataList.addLast(new MessageListData() { mailboxEntry = i });
        }

        updateList(0, false);
        updateNoMessagesLabel();
    }

    public void updateNoMessagesLabel()
    {
        _noMessagesLabel.gameObject.SetActive(messageData.Count == 0);
    }

    public void acceptMessage(LinkedListNode<MessageListData> node)
    {
        var data = node.Value.mailboxEntry;

        switch(data.MessageType)
        {
            case MailboxEntry.Type.Gift:
                // A gift grants 5 FRIENDS_POINTS and is removed from the mailbox.
                UserData.Stats.IncrResource(SharedTypes.UserResource.FRIENDS_POINTS, 5);
                UserData.Stats.MailBox.Remove(data);

                break;
            case MailboxEntry.Type.Invite:
                GameCore.Session.SocialManager.AcceptFriendInvite(data.Sender.friend_Id);
                UserData.Stats.MailBox.Remove(data);

                break;
            case MailboxEntry.Type.Goods:

                // Goods unpacking is left to GoodsUnpackTask; the entry is not removed from the
                // mailbox here.
                var package = Spark.Deserialize<SharedTypes.GoodsPackage>(data.serializedData);
                GameCore.Session.TaskManager.addTask(new Logic.GoodsUnpackTask(data, package));
                
                break;
        }

        // Gift and invite entries leave messageData now; goods entries stay in it while their row
        // is removed.
        if (data.MessageType != MailboxEntry.Type.Goods)
        {
            messageData.Remove(node.Value.mailboxEntry);
        }

        dataList.remove(node);

        updateNoMessagesLabel();

        socialWindow.updateMessageMark();
    }

    public void cancelFriendInvite(LinkedListNode<MessageListData> node)
    {
        var data = node.Value.mailboxEntry;

        // Only invites can be rejected; any other type is logged and nothing changes.
        if (data.MessageType != MailboxEntry.Type.Invite)
        {
            _log.Error("Wrong message type {0}", data.MessageType);
            return;
        }

        GameCore.Session.SocialManager.RejectFriendInvite(data.Sender.friend_Id);
        UserData.Stats.MailBox.Remove(data);
        dataList.remove(node);

        socialWindow.updateMessageMark();
    }

    protected override void onActiveNodesChanged()
    {
    }
}
