/*
 * Describes one mailbox message: its kind, sender, Id and a serialized payload, each tagged for
 * Spark.
 */
using System;
using SharedTypes;

// сообщения
// приглашение в ордена
// подарки

public class MailboxEntry
{
    public enum Type
    {
        Gift,
        Invite,
        Goods,
    }

    [Spark.Member(1)]
    public Type MessageType { get; set; }

    [Spark.Member(2)]
    public FriendInfoShort Sender { get; set; }

    [Spark.Member(3)]
    public Int32 Id { get; set; }

    [Spark.Member(4)]
    public Byte[] serializedData { get; set; }

    public MailboxEntry(Type msgType, FriendInfoShort senderInfo)
    {
        Sender = senderInfo;
        MessageType = msgType;
        // -1 means unassigned; Mailbox.Add replaces it with a generated Id.
        Id = -1;
    }

    public MailboxEntry()
    {
        Id = -1;
    }
}
