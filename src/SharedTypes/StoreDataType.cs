namespace SharedTypes
{
    /// <summary>
    /// Keys and values of the receipt a purchase sends the server for checking.
    /// </summary>
    public static class StoreDataType
    {
        /// <summary>
        /// Key of the store the purchase was made in; its values follow.
        /// </summary>
        public const string STORE_TYPE_NAME = "storeType";
        public const string EOSTORE_NAME = "eostore";
        public const string GOOGLEPLAY_NAME = "googleplay";
        public const string APPSTORE_NAME = "appstore";

        public const string CURRENT_GOODS_COST_NAME = "currentGoodsCost";
        public const string CURRENT_RESOURCE_NAME = "currentResource";
        /// <summary>
        /// The store's own receipt and its signature.
        /// </summary>
        public const string CONTENT = "content";
        public const string DIGEST = "digest";
    }
}
