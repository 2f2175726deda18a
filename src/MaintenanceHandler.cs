/*
 * Shows the maintenance message once the message box is idle, pausing a running battle; the box's
 * button hides it and unpauses the battle if one is still running.
 */
using Veltelix.Common;
using UnityEngine;
using System.Collections;

class MaintenanceHandler : MonoBehaviour
{
	public static IEnumerator Handle()
	{
		if (Battle.State == Battle.StateType.Run &&
			Battle.arenaMain != null)
		{
			Battle.arenaMain.SetPaused(true);
		}

		UIMessageBox maintenanceInfo = EoUIRoot.get<UIMessageBox>();
		while (maintenanceInfo.windowState != UIWindow.WindowState.Idle)
			yield return null;

		maintenanceInfo.setContent(Veltelix.Common.TextStorage.GetText("maintenance_key"), string.Empty, string.Empty,
			() =>
			{
				maintenanceInfo.hide();

				if (Battle.State == Battle.StateType.Run &&
					Battle.arenaMain != null)
				{
					Battle.arenaMain.SetPaused(false);
				}
			});

		maintenanceInfo.show();

		yield return null;
	}
}
