
/// <summary>
/// Row data wrapping one mailbox entry for the message list.
/// </summary>
public class MessageListData : ScrollableItemData
{
    public MailboxEntry mailboxEntry { get; set; }
}
