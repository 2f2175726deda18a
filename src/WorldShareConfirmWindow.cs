/*
 * Confirmation dialog for sharing. Yes checks that the "fb" network is connected, asks the player
 * to sign in first if it is not, and then captures a screenshot through ScreenshotManager. No runs
 * the stored callback and hides the window. setContent must be called before a button is pressed,
 * or no callback runs.
 */
using UnityEngine;
using System.Collections;
using Veltelix.Common;
using System.Collections.Generic;

class WorldShareConfirmWindow : UIWindow
{
    [SerializeField]
    private UIButton2 m_yesButtonObj;
    [SerializeField]
    private UIButton2 m_noButtonObj;
    [SerializeField]
    private UILabel m_titleLabel;
    [SerializeField]
    private UILabel m_textLabel;
    [SerializeField]
    private UILabel m_yesTextLabel;
    [SerializeField]
    private UILabel m_noTextLabel;

    private System.Action _callback;

    public void setContent(System.Action callback)
    {
        _callback = callback;
    }

    private IEnumerator makeScreenShot()
    {
        ScreenshotManager ssm = null;
        // If there is no ScreenshotManager in the scene, the capture is skipped and the window
        // closes at once.
        ssm = MonoBehaviour.FindObjectOfType(typeof(ScreenshotManager)) as ScreenshotManager;
        if (ssm != null)
        {
            Debug.LogWarning("Start Sending report with screenshot");
            StartCoroutine(ssm.MakeSshotAngGetBytes(true));
            while (!ssm.Finished) yield return null;
        }

        // Both the finished-capture path and the No button end in _onReject, so the callback runs
        // for either choice.
        _onReject();
    }

    private void _onConfirm()
    {
        System.Action onShare = () =>
        {
            StartCoroutine(makeScreenShot());
        };
        var status = GameCore.Session.SocialManager.GetNetworkStatus("fb");

        if(status == Social.NetworkStatus.OK)
        {
            onShare();
        }
        else
        {
            EtherGUI.LogicTasksWrap.queueDialogMessageTask(TextStorage.GetText("need_to_log_into_facebook"), 
                TextStorage.GetText("Sign_key"), 
                TextStorage.GetText("Cancel_key"),
                ()=>
                {
                    // onShare is passed to SocialConnectWindow for the "fb" network, and the
                    // dialog box is closed here.
                    EoUIRoot.get<SocialConnectWindow>().show("fb", onShare);
                    EoUIRoot.get<UIDialogBox>().hide(WindowMode.Animated);
                }
                );
        }

    }


    private void _onReject()
    {
        if(_callback != null)
            _callback();

        hide(WindowMode.Animated);
    }

    protected override void onAwake()
    {
        m_yesButtonObj.onAction = _onConfirm;
        m_noButtonObj.onAction = _onReject;
    }

}
