/*
 * Says how a shared value changes. INVALID is 3, so the default value is INCR.
 */
namespace SharedTypes
{
    public enum PlayerSharedParameterOperation
    {
        INCR,
        SET,
        HANDLE_BY_DELEGATE,
        INVALID
    }
}
