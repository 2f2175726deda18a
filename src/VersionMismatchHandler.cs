/*
 * A coroutine that blocks play when the server reports a version or data bundle mismatch. It
 * pauses a running battle, waits until bundles and UI are loaded and the message box is idle, then
 * shows the mismatch message again each time the box returns to idle. The OK button opens the
 * update URL. Once Handle has started, later calls return at once.
 */
using System.Collections;
using UnityEngine;

public class VersionMismatchHandler : MonoBehaviour
{
    private static bool _inProgress;

    public static bool InProgress
    {
        get { return _inProgress; }
    }

    public static IEnumerator Handle(SharedConsts.ServerResponseCodes reason)
    {
        if (_inProgress)
            yield break;

        _inProgress = true;
        Debug.Log("VersionMismatchHandler inProgress = true;");
        if (Battle.State == Battle.StateType.Run && Battle.arenaMain != null)
            Battle.arenaMain.SetPaused(true);

        // In a Unity coroutine, yield return 0 and yield return null both wait one frame, so these
        // loops poll once per frame.
        while (!GameCore.BundlesAndUILoaded)
            yield return 0;

        var versionError = EoUIRoot.get<UIMessageBox>();

        while (versionError.windowState != UIWindow.WindowState.Idle)
            yield return null;

        string messageContent;

        if (reason == SharedConsts.ServerResponseCodes.DataBundleVersionMistmatch)
            messageContent = Veltelix.Common.TextStorage.GetText("bundles_mismatch_key");
        else
            messageContent = Veltelix.Common.TextStorage.GetText("version_mismatch_key");

        do
        {
            versionError.setContent(messageContent, string.Empty, string.Empty, OnOkButton);
            versionError.show(UIWindow.WindowMode.Animated);
            Kontagent.InterfaceLog.OnVersionMismatchWindowShow();

            while (!versionError.isIdle())
                yield return 0;
        } while (true); // We must prevent Gameplay till response
    }

    private static void OnOkButton()
    {
        // Both handlers are static, so the coroutine is started on the GameCore instance rather
        // than on this class.
        GameCore.Instance.StartCoroutine(OnOkButtonC());
    }

    private static IEnumerator OnOkButtonC()
    {
        Kontagent.InterfaceLog.OnVersionMismatchWindowOK();
        yield return null;
        Application.OpenURL(VersionNumber.getUpdateUrl());
    }
}
