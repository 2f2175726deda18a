namespace EVDEFEN.Kontagent {

    /// <summary>
    /// The gender codes of UserInfo.Gender, as the analytics service reads them.
    /// </summary>
    public static class GenderType {

        /// <summary>
        /// No gender known: no social data, or one that names none.
        /// </summary>
        public const char UNKNOWN = 'u';
    }
}
