/*
 * Reacts to a data bundle mismatch by checking the server's bundle version and, if it is newer
 * than the cached one, offering a load window in a loop until a load succeeds; a successful update
 * restarts the game. It first pauses a running battle and waits for bundles and UI. A static flag
 * lets only one run be active at a time.
 */
using UnityEngine;
using System.Collections;
using Logic;

public class DataBundleVersionMismatchHandler : MonoBehaviour {

	public static bool InProgress
	{
		get { return _inProgress; }
	}

	private static bool _inProgress = false;

	public static IEnumerator Handle()
	{
		if (_inProgress)
			yield break;
		_inProgress = true;
		Debug.Log("SessionErrorHandler inProgress = true;");

		if (Battle.State == Battle.StateType.Run &&
			Battle.arenaMain != null)
		{
			Battle.arenaMain.SetPaused(true);
		}

		while (!GameCore.BundlesAndUILoaded)
		{ yield return 0; }

		{
			var result = GameDataManager.instance.checkServerVersion();
			// responseCode stays null until the server answers, so this polls once per frame.
			while (result.responseCode == null)
				yield return null;
			var rc = result.responseCode;
			// An OK reply whose version is no newer than the cache needs no load; for example,
			// server 7 against cached 7 ends the run here.
			if (rc.Value == SharedConsts.ServerResponseCodes.OK &&
				rc != null &&
				result.data.version <= LocalData.Instance.CachedGameDataBundleVersion)
			{
				_inProgress = false;
				yield break;
			}
		}

		while (true)
		{
			var window = EoUIRoot.get<GameDataBundleLoadWindow>();
			while (window.windowState != UIWindow.WindowState.Idle)
				yield return null;

			window.started = false;
			window.show();

			Kontagent.AdditionalContentLog.OnWindowShow();

			// If the window closes without the player starting, the load is skipped and the outer
			// loop shows the window again.
			while (!window.isIdle() && !window.started)
			{ yield return null; }

			Kontagent.AdditionalContentLog.OnOkClicked();
			if (!window.isIdle())
			{
				var result = GameDataManager.instance.checkServerVersionAndLoad();
				while (result.result == GameDataManager.UpdateAndLoadResult.ResultType.None)
					yield return 0;
				switch (result.result)
				{
					// Error, NoData and LoadedFromCache hide the window and offer it again.
					case GameDataManager.UpdateAndLoadResult.ResultType.Error:
					case GameDataManager.UpdateAndLoadResult.ResultType.NoData:
					case GameDataManager.UpdateAndLoadResult.ResultType.LoadedFromCache:
						window.hide();
						continue;

					case GameDataManager.UpdateAndLoadResult.ResultType.UpdatedAndLoaded:
						GameCore.PreRestart(true);
						GameCore.Instance.Restart(GameCore.RestartCause.DataBundleVersionMismatch);
						break;
				}
				break;
			}
		}

		_inProgress = false;
	}

	static void OnOkButton()
	{
		GameCore.Instance.StartCoroutine(OnOkButtonC());
	}

	/// <summary>
	/// Logs the press, then waits two frames before opening the update URL.
	/// </summary>
	private static IEnumerator OnOkButtonC()
	{
		Kontagent.InterfaceLog.OnVersionMismatchWindowOK();
		yield return null;
		yield return null; //let it write to server
		Application.OpenURL(VersionNumber.getUpdateUrl());
	}
}
