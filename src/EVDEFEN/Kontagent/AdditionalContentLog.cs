/*
 * Sends analytics events for an additional-content download window under the AdditionalContent
 * category, each carrying the current mission code and mission total number built by
 * GetCommonData.
 */
using System.Collections.Generic;

namespace EVDEFEN.Kontagent
{
    public class AdditionalContentLog : LogCategoryBase
    {
		protected override string Category
		{
			get { return "AdditionalContent"; }
		}
		
		private JsonData GetCommonData()
		{
			JsonData data = new JsonData();
			
			return data
				.AddMissionCode()
				.AddMissionTotalNumber();
		}

		public void OnWindowShow()
		{
			Dictionary<string, string> data = GetCommonData().Get();
			
			SendEvent("WindowShow", data, 1);
		}

		public void OnOkClicked()
		{
			Dictionary<string, string> data = GetCommonData().Get();
			
			SendEvent("OkClicked", data, 1);
		}

		public void OnDownloadCompleted(bool success)
		{
			Dictionary<string, string> data = GetCommonData().Get();
			// Stored as the bool's text, "True" or "False", under the success key beside the
			// shared fields.
			data["success"] = success.ToString();
			
			SendEvent("DownloadComplete", data, 1);
		}
	}
}
