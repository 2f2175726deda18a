/*
 * Restarts authentication in the background after a session is lost. Restore invalidates the
 * session, disables data sync and starts an AUTH_RESTORE flow, and OnComplete re-enables both. The
 * static flag stops a second restore from starting until OnComplete runs.
 */
using System;
using Logic;
using UnityEngine;

public class SessionSilentRestore
{
    private static bool _inProgress = false;

    public static bool InProgress
    {
        get { return _inProgress; }
    }

    public static void Restore()
    {
        if (_inProgress  || GameCore.Session.AuthManager.UserAuthData.client_id == uint.MaxValue)
            return;

        _inProgress = true;

        GameCore.Session.Invalidate();
        DataSync.Enabled = false;
        Debug.Log("[SSR] _inProgress = true");
        GameCore.Session.AuthManager.StartAuth(AuthManager.Type.AUTH_RESTORE);
    }

    public static void OnComplete()
    {
        _inProgress = false;
        DataSync.Enabled = true;
        GameCore.Session.IsValid = true;
    }
}
