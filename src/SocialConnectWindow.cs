/*
 * Connects an additional social network. show starts a login task of type Add for the given prefix
 * and puts up a cancellable loading message box, and onWindowUpdate polls the task. Success
 * removes the loading box, calls onSuccess and hides the window. A UsedSocial response hands the
 * task to a merge task whose callbacks do the same, with the second skipping onSuccess. A cancel
 * just hides the window, and any other failure shows a dialog offering retry or cancel.
 */
using Common.Logger;
using SharedTypes;
using System;
using UnityEngine;

public class SocialConnectWindow : UIWindow
{
    private Logic.SocialNetworkTask _task;
    private Logic.ShowWindowTask connectionInProggressTask;
    private string prefix;

    private Action _onSuccess;

    public void show(string socPrefix, Action onSuccess)
    {
        base.show(UIWindow.WindowMode.Animated, null);
        prefix = socPrefix;
        _onSuccess = onSuccess;
        startSocialNtworkLoginTask(prefix);
    }

    protected override void onWindowShow()
    { }

    private void startSocialNtworkLoginTask(string prefix)
    {
        _task = new Logic.SocialNetworkLoginTask(prefix, Logic.SocialNetworkLoginTask.TaskType.Add, null);
        GameCore.Session.TaskManager.addTask(_task);
        StartConnectionInProgressWindowTask();
    }

    private void StartConnectionInProgressWindowTask()
    {
        var connectionInProggress = EoUIRoot.get<UIMessageBox>();
        connectionInProggress.setContent(Veltelix.Common.TextStorage.GetText("loading_message"),
            Veltelix.Common.TextStorage.GetText("cancel_button_key"), string.Empty,
            ()=> 
            {
                // Cancel stops the login task; onWindowUpdate then sees it as cancelled and hides
                // this window.
                if (_task != null)
                    _task.Cancel();
                connectionInProggress.hide(WindowMode.Animated);
            });

        connectionInProggressTask = new Logic.ShowWindowTask(connectionInProggress);
        GameCore.Session.TaskManager.addTask(connectionInProggressTask);
    }

    private void _showError()
    {
        var errorWindow = EoUIRoot.get<UIDialogBox>();
        // The prefix is copied now because onWindowUpdate sets _task to null right after calling
        // this, before the retry button can be pressed.
        var sn_prefix = _task.sn_prefix;

        errorWindow.setContent(Veltelix.Common.TextStorage.GetText(_task.error),
            () => 
            {
                errorWindow.hide(WindowMode.Animated);
                startSocialNtworkLoginTask(sn_prefix);
            },
            ()=> 
            {
                errorWindow.hide(WindowMode.Animated);
                // Cancel closes both the error dialog and this window.
                this.hide(WindowMode.Animated);
            },
            Veltelix.Common.TextStorage.GetText("try_again_button_key"), Veltelix.Common.TextStorage.GetText("cancel_button_key"));
        GameCore.Session.TaskManager.addTask(new Logic.ShowWindowTask(errorWindow));
    }

    protected override void onWindowUpdate()
    {
        if (_task == null || !_task.finished)
            return;

        if (_task.succeeded)
        {
            connectionInProggressTask.removeTask();
            Debug.Log(prefix + " connect sucessful!");
            _onSuccess();
            hide(UIWindow.WindowMode.Animated);
        }
        else if (!_task.cancelled)
        {
            if (_task.Response == SharedConsts.ServerResponseCodes.UsedSocial)
            {
                var mergeBundleTask = new Logic.SocialRequestMergeBundleLogicTask(
                   _task,
                   () =>
                   {
                       connectionInProggressTask.removeTask();
                       _onSuccess();
                       hide(WindowMode.Animated);
                   },
                   () =>
                   {
                       connectionInProggressTask.removeTask();
                       hide(WindowMode.Animated);
                   },
                   false);
                GameCore.Session.TaskManager.addTask(mergeBundleTask);
            }
            else
            {
                connectionInProggressTask.removeTask();
                _showError();
            }
        }
        else
        {
            hide(UIWindow.WindowMode.Animated);
        }
        // Clearing _task means each finished task is handled only once; a retry assigns a new one.
        _task = null;
    }
}
