/*
 * Handles an invalid session: pauses a running battle, waits for bundles and UI, prepares a
 * restart and shows a restart message. The button hides the box, restarts the game and clears the
 * flag. If the box closes another way, the loop shows it again.
 */
using UnityEngine;
using System.Collections;
using Veltelix.Common;

public class SessionErrorHandler : MonoBehaviour
{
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

		GameCore.PreRestart(false);

		UIMessageBox restart = EoUIRoot.get<UIMessageBox>();
		while (restart.windowState != UIWindow.WindowState.Idle)
			yield return null;

		while (_inProgress)
		{
			restart.setContent(Veltelix.Common.TextStorage.GetText("restart_window_key"), string.Empty, string.Empty,
				() => 
				{
					restart.hide();
					GameCore.Instance.Restart(GameCore.RestartCause.SessionError);
					_inProgress = false; 
				});
			restart.show();

			while (!restart.isIdle())
			{ yield return 0; }
		}
	}
}
