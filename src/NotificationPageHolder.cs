/*
 * Pairs a notification page with its realIndex, the key under which NotificationWindow counts
 * views of that page in user stats.
 */
using SharedTypes;

public class NotificationPageHolder
{
    public int realIndex { get; set; }
    public NotificationData.Page page { get; set; }
}
