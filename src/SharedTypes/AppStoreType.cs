/*
 * Lists six store types, with NONE as the zero default.
 */
namespace SharedTypes
{
    public enum AppStoreType
    {
        NONE,
        IOS,
        GOOGLE,
        EOSTORE,
        ADMIN,
        PVP_REWARD
    }
}
