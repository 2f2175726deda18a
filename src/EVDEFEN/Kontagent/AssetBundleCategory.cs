/*
 * Reports the steps of an asset bundle download flow as AssetBundleLog events: window shown, size
 * calculated, OK clicked and download finished. Each event starts from a fresh dictionary with the
 * mission code and mission total number, and some events add one field.
 */
using System.Collections.Generic;

namespace EVDEFEN.Kontagent
{
    public class AssetBundleCategory : LogCategoryBase
    {
		protected override string Category
		{
			get { return "AssetBundleLog"; }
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
		
		public void OnSizeCalculated(int size)
		{
			Dictionary<string, string> data = GetCommonData().Get();
			// The size is sent as decimal text, in whatever unit the caller passes.
			data["size"] = size.ToString();
			
			SendEvent("SizeCalculated", data, 1);
		}

		public void OnOkClicked()
		{
			Dictionary<string, string> data = GetCommonData().Get();
			
			SendEvent("OkClicked", data, 1);
		}

		public void OnDownloadCompleted(bool success)
		{
			Dictionary<string, string> data = GetCommonData().Get();
			data["success"] = success.ToString();
			
			SendEvent("DownloadComplete", data, 1);
		}
	}
}
