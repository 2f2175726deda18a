/*
 * Tracks a message as NotAvailable (0), NotViewed (1) or Done (2).
 */
namespace SharedTypes
{
    public enum MessageState
    {
        NotAvailable,
        NotViewed,
        Done,
    }
}
