/*
 * Registers the player through a social-network login task, then starts authentication. Showing
 * the window starts a task for the current platform prefix, and onWindowUpdate polls it. On
 * success with target Auth, authentication starts in restore mode if the static backgroundAuth
 * flag is set, and in init mode otherwise. A failure on a non-guest prefix, with an error outside
 * IsServerError, falls back to a guest task. Guest failures and server errors go to HandleError,
 * whose message box retries with the same prefix.
 */
using Common.Logger;
using Veltelix.Common;
using Logic;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RegistrationWindow : UIWindow
{
    public enum TargetFunction
    {
        Auth
    }
    private RegistrationWindow.TargetFunction _target;

    private Social.SocialNetworkUserData _snud;

    private SocialNetworkLoginTask _task;
    /// <summary>
    /// Applies to one successful registration only: it selects AUTH_RESTORE and is then cleared.
    /// </summary>
    public static bool backgroundAuth;

    public TargetFunction targetFunction
    {
        get
        {
            return this._target;
        }
        set
        {
            this._target = value;
        }
    }
    public void show(RegistrationWindow.TargetFunction target)
    {
        this.show(UIWindow.WindowMode.Animated, null);
        this._target = target;
    }

    protected override void onStart()
    {
        if (GameCore.Instance == null)
        {
            Debug.LogError("GameCore instance is null");
        }
    }

    protected override void onWindowShow()
    {
        startTask(SharedTypes.SocialType.SOC_PREFIX_CUR_GAME_PLATFORM);
    }

    public void onWindowShowEx(TargetFunction target)
    {
        this.show(UIWindow.WindowMode.Animated, null);
        this._target = target;
        onWindowShow();
    }

    private void startTask(string prefix)
    {
        // A stored client_id equal to uint.MaxValue selects ForceReg; a missing UserAuthData or
        // any other id selects Reg.
        if (GameCore.Session.AuthManager.UserAuthData != null && GameCore.Session.AuthManager.UserAuthData.client_id == uint.MaxValue)
        {
            _task = new SocialNetworkLoginTask(prefix, SocialNetworkLoginTask.TaskType.ForceReg, null);
        }
        else
        {
            _task = new SocialNetworkLoginTask(prefix, SocialNetworkLoginTask.TaskType.Reg, null);
        }
        GameCore.Session.TaskManager.addTask(this._task, null);
    }

    protected override void onWindowUpdate()
    {
        if (_task != null && _task.finished)
        {
            if (_task.succeeded)
            {
                switch (_target)
                {
                    case TargetFunction.Auth:
                        Debug.Log("[CurrentDebug]Got registration, calling auth");
                        if (RegistrationWindow.backgroundAuth)
                        {
                            GameCore.Session.AuthManager.StartAuth(AuthManager.Type.AUTH_RESTORE);
                            RegistrationWindow.backgroundAuth = false;
                        }
                        else
                        {
                            GameCore.Session.AuthManager.StartAuth(AuthManager.Type.AUTH_WITH_INIT);
                        }
                        break;
                }
                // Clearing _task keeps the same finished task from being handled again.
                _task = null;
            }
            else if (_task.sn_prefix == "guest" || IsServerError(_task.error))
            {
                StartCoroutine(HandleError(_task.error, _task.sn_prefix));
                _task = null;
            }
            else
            {
                // Example: a platform task that fails with a key not listed in IsServerError
                // restarts here as guest. If that guest task fails too, the branch above shows the
                // error rather than retrying guest again.
                startTask("guest");
            }
        }
    }

    private bool IsServerError(string error)
    {
        switch (error)
        {
            case "unknown_social_network_key":
            case "internal_server_error_key":
            case "host_unreachable_error_key":
            case "version_mismatch_key":
                return true;
            default:
                return false;
        }
    }

    private IEnumerator HandleError(string msg_key, string prefix)
    {
        var errorWindow = EoUIRoot.get<UIMessageBox>();
        // The shared message box is filled only once it is Idle, so its content is not replaced
        // while it is in another state.
        while (errorWindow.windowState != UIWindow.WindowState.Idle)
        {
            yield return null;
        }
        errorWindow.setContent(TextStorage.GetText(msg_key), TextStorage.GetText("try_again_button_key"), string.Empty,
            () => {
                errorWindow.hide(WindowMode.Animated);
                // Retry reuses the prefix that failed, so a failed guest attempt retries as guest.
                startTask(prefix);
            });
        errorWindow.show(WindowMode.Animated, null);
        EoUIRoot.get<TransitionEffectWindow>().hide(WindowMode.Animated);
        EoUIRoot.get<LoadingWindow>().show(WindowMode.Animated, null);
        yield return null;
    }
}
