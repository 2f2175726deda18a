using System.Collections.Generic;

namespace EVDEFEN.Kontagent
{
    /// <summary>
    /// Error reports; most carry the current mission so failures can be tied to player progress.
    /// </summary>
    public class ErrorLogCategory : LogCategoryBase
    {
        protected override string Category { get { return "ErrorLog"; } }

        private JsonData GetCommonData()
        {
            JsonData jdata = new JsonData();

            return jdata.AddMissionCode().AddMissionTotalNumber();
        }

        public void OnException(string message)
        {
            var param = GetCommonData().AddExceptionMsg(message).Get();

            SendEvent("Exception", param);
        }

        public void OnMemoryWarning(int curMemory, int Total)
        {
            // Built without the common mission fields, so memory warnings carry only the two
            // counters.
            var param = new Dictionary<string, string>();

            param["mem"] = curMemory.ToString();
            param["total"] = Total.ToString();

            SendEvent("MemWarning", param);
        }

        public void OnOpenGraphError(string appNamespace, string error, string text)
        {
            var param = GetCommonData().Get();

            // Keys are set after the common fields, so any matching key from them would be
            // overwritten.
            param["appNamespace"] = appNamespace;
            // Quotes are stripped because the analytics server fails to parse this value when it
            // contains them; error must not be null here.
            param["error"] = error.Replace("\"", string.Empty); // due to specifics of parsing, KG server fails to parse this value if it contains quotes;
            param["text"] = text;
            
            SendEvent("OpenGraphError", param);
        }

		// an event about some corruption in current state; e.g. not found mission with current MissionCode
		public void OnCurrentMissionIsInvalid()
		{
			var param = GetCommonData().Get();

			SendEvent("CurrentMissionInvalid", param);
		}
    }
}
