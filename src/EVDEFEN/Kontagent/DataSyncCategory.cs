namespace EVDEFEN.Kontagent
{
	/// <summary>
	/// Save-data sync events, each tagged with the current mission code and mission total.
	/// </summary>
	public class DataSyncCategory : LogCategoryBase
	{
		protected override string Category { get { return "DataSyncLog"; } }
        
        private JsonData GetCommonData()
        {
            JsonData jdata = new JsonData();

            return jdata.AddMissionCode().AddMissionTotalNumber();
        }

        // sent when the client/server version mismatch (expected)
		public void OnVersionMismatch(string msg)
		{
            var param = GetCommonData().Get();
            // The key is left out on null or empty, so events without a message carry no msg field
            // at all.
            if (!string.IsNullOrEmpty(msg)) param["msg"] = msg;

            SendEvent("VersionMismatch", param);
		}

        // sent when the client/server version mismatch and automatic resync is performed
        public void OnAutoResync(string cause)
        {
            var param = GetCommonData().Get();

            // Unlike msg above, cause is stored even when null or empty.
            param["cause"] = cause;

            SendEvent("AutoResync", param);
        }

		// sent when user explicitly chooses Import or New
        public void OnResync()
		{
            var param = GetCommonData().Get();

            SendEvent("Resync", param);
		}

        // sent after user explicitly chooses Import or New and it is async operation finished
        public void OnResyncEnd(uint oldClientId, uint newClientId)
        {
            var param = GetCommonData().Get();

            // Ids are sent as decimal strings because every event value is a string.
            param["oldClientId"] = oldClientId.ToString();
            param["newClientId"] = newClientId.ToString();

            SendEvent("ResyncEnd", param);
        }

		// sent when performing a merge of two accounts logged with the same email/social
        public void OnAccountMerge(uint oldClientId, uint newClientId)
		{
			var param = GetCommonData().Get();

			param["oldClientId"] = oldClientId.ToString();
			param["newClientId"] = newClientId.ToString();

            SendEvent("AccountMerge", param);
		}

        // sent when triggering the "tutorial version mismatch" paths
        public void OnTutorialVersionMismatch(int oldVersion, int newVersion)
        {
            // Versions are ints, so negative values pass through as signed text.
            var param = GetCommonData().Get();

            param["oldVersion"] = oldVersion.ToString();
            param["newVersion"] = newVersion.ToString();

            SendEvent("TutorialVersionMismatch", param);
        }
    }
}
