/*
 * Lets the player link and unlink Facebook and the current game platform account, edit the shown
 * name, and log out. setContent reads both network statuses into fields and fills the labels,
 * version and avatar. The button handlers branch on those cached statuses and either ask for
 * confirmation or call startTask. startTask queues one logic task plus a cancellable loading box.
 * CheckLoginTask, polled each frame from onWindowUpdate, removes the box when the task finishes,
 * then refreshes the window, starts a merge request, offers a forced removal or shows a retry
 * dialog; _task holds the current task and _type its kind for retries.
 */
using System;
using UnityEngine;
using Veltelix.Common;
using Social;
using AndroidUtils;


public class SocialNetworksWindow : UIWindow
{
    /// <summary>
    /// Which kind of logic task startTask builds; kept in _type so a retry from _showError starts
    /// the same kind again.
    /// </summary>
    private enum TaskType
    {
        Add,
        Check,
        Remove
    }

    /// <summary>
    /// These statics are filled by TextStorage.CreateLinks in the static constructor from each
    /// attribute's key, before any instance uses them.
    /// </summary>
    [TextStorage.Link("yes_button")]
    private static string s_yesButtonText;
    [TextStorage.Link("no_button")]
    private static string s_noButtonText;
    [TextStorage.Link("Social_DeleteGuestAccount")]
    private static string s_deleteGuestAccount;
    [TextStorage.Link("Social_LogoutFb")]
    private static string s_logoutFb;

    [SerializeField]
    private UIButton2 _fbButton;

    [SerializeField]
    private UILabel _fbTextLabel;

    [SerializeField]
    private UIButton2 _gcButton;

    [SerializeField]
    private UILabel _gcTextLabel;

    [SerializeField]
    private UIButton2 _closeButton;

    [SerializeField]
    private UIButton2 _okButton;

    [SerializeField]
    private UIInput _nameInput;

    [SerializeField]
    private UIWidget _defaultAvatar;

    [SerializeField]
    private UITexture _playerAvatar;

    [SerializeField]
    private int _avatarRadius;

    [SerializeField]
    private UILabel _versionNumber;

    [SerializeField]
    private UIButton2 _logoutButton;

    [SerializeField]
    private UISprite _gc_Icon;

    [SerializeField]
    private UISprite _gp_Icon;

    /// <summary>
    /// The network task this window polls; startTask replaces it, and CheckLoginTask clears it once
    /// a result is handled. Null means there is nothing to poll.
    /// </summary>
    private Logic.SocialNetworkTask _task;
    /// <summary>
    /// Loading box shown while _task runs; CheckLoginTask removes it when the task finishes.
    /// </summary>
    private Logic.ShowWindowTask connectionInProggressTask;

    /// <summary>
    /// When set, setContent shows a red warning text in the name field instead of the player name.
    /// </summary>
    private bool swearFlag;

    private TaskType _type;

    /// <summary>
    /// Statuses read by setContent; the button handlers branch on these cached values, so they
    /// reflect the last refresh rather than the live state.
    /// </summary>
    private Social.NetworkStatus _fbNetworkState, _gcNetworkState;

    /// <summary>
    /// Avatar URL whose texture is already applied, so loading the same URL again skips resetting
    /// the texture and material.
    /// </summary>
    private string _lastAvatarUrl = string.Empty;

    private static readonly string NAME_SHORT_TEMPLATE = "{0}...";

    static SocialNetworksWindow()
    {
        TextStorage.CreateLinks(typeof(SocialNetworksWindow));
    }

    /// <summary>
    /// The logout flow depends on which networks are linked. With neither, the account is a guest
    /// one: after confirmation the guest entry is removed on the server, and the game logs out and
    /// restarts on OK, HostUnreachable or InternalError, while any other code leaves the player in.
    /// With one or both linked, a yes/no dialog names the linked ones and only yes restarts.
    /// </summary>
    private void _onLogoutButtonClicked ()
    {
        string gooleGameName = TextStorage.GetText ("Login_GooglePlay");
        if (_fbNetworkState != Social.NetworkStatus.OK && _gcNetworkState != Social.NetworkStatus.OK)
        {
            AccountMergeConfirmationWindow.ShowAndConfirmDeleteGuestAccount (() =>
                SocialServiceProxy.remoteInstance.RemoveSocialNetwork ("guest", (SharedConsts.ServerResponseCodes status) => {
                    Debug.Log ("RemoveSocialNetwork status " + status);
                    switch (status)
                    {
                        case SharedConsts.ServerResponseCodes.HostUnreachable:
                        case SharedConsts.ServerResponseCodes.OK:
                        case SharedConsts.ServerResponseCodes.InternalError:
                            StartCoroutine (GameCore.Instance.LogoutAndRestart ());
                            break;
                    }
                }));
        }
        else if (_fbNetworkState == Social.NetworkStatus.OK && _gcNetworkState == Social.NetworkStatus.OK)
        {
            EtherGUI.LogicTasksWrap.queueDialogMessageTask(
                TextStorage.ParseAndFormat ("Social_LogoutFbGc", gooleGameName),
                s_yesButtonText,
                s_noButtonText,
                () => StartCoroutine (GameCore.Instance.LogoutAndRestart ()), null);
        }
        else if (_fbNetworkState == Social.NetworkStatus.OK)
        {
            EtherGUI.LogicTasksWrap.queueDialogMessageTask (
                s_logoutFb,
                s_yesButtonText,
                s_noButtonText,
                () => StartCoroutine (GameCore.Instance.LogoutAndRestart ()), null);
        }
        else if (_gcNetworkState == Social.NetworkStatus.OK)
        {
            EtherGUI.LogicTasksWrap.queueDialogMessageTask (
                TextStorage.ParseAndFormat ("Social_LogoutGc", gooleGameName),
                s_yesButtonText,
                s_noButtonText,
                () => StartCoroutine (GameCore.Instance.LogoutAndRestart ()), null);
        }
    }
    
    /// <summary>
    /// Acts on the cached Facebook status: link when disconnected, ask and then unlink when linked,
    /// and recheck when the link is missed or conflicted. Other statuses do nothing.
    /// </summary>
    private void _onFBButtonClicked()
    {
        switch (_fbNetworkState)
        {
            //create fb task
            case Social.NetworkStatus.Disconnected:
                startTask ("fb", TaskType.Add);
                break;
            case Social.NetworkStatus.OK:
                EtherGUI.LogicTasksWrap.queueDialogMessageTask(TextStorage.GetText("social_remove_confirm"),
                    TextStorage.GetText("yes_button"), TextStorage.GetText("no_button"),
                    delegate() {
                        // Uses the default ConfirmationRequired mode, so if the removal ends with
                        // LogicError, CheckLoginTask asks again before forcing it.
                        startTask("fb", TaskType.Remove);
                    }, delegate() {});
                break;

            case Social.NetworkStatus.MissedConnection:
            case Social.NetworkStatus.Conflicted:
                startTask("fb", TaskType.Check);
                break;
        }		
    }

    /// <summary>
    /// Same flow as the Facebook button, for the current game platform. Linking and rechecking only
    /// start when GooglePlaySocialPlugin.CheckVersion returns true; removal has no such check.
    /// </summary>
    public void GCLogin()
    {
        switch (_gcNetworkState)
        {
            //really remove?
            case Social.NetworkStatus.OK:
                EtherGUI.LogicTasksWrap.queueDialogMessageTask(TextStorage.GetText("social_remove_confirm"),
                    TextStorage.GetText("yes_button"), TextStorage.GetText("no_button"),
                    delegate() {
                        startTask(SharedTypes.SocialType.SOC_PREFIX_CUR_GAME_PLATFORM, TaskType.Remove);
                    }, delegate() {});
                break;
            case Social.NetworkStatus.Disconnected:
                Debug.Log("[GoogleApi] NetworkStatus.Disconnected");
                if ( Social.GooglePlaySocialPlugin.CheckVersion () )
                    startTask(SharedTypes.SocialType.SOC_PREFIX_CUR_GAME_PLATFORM, TaskType.Add);
                break;

            case Social.NetworkStatus.MissedConnection:
            case Social.NetworkStatus.Conflicted:
                 if ( Social.GooglePlaySocialPlugin.CheckVersion () )
                    startTask(SharedTypes.SocialType.SOC_PREFIX_CUR_GAME_PLATFORM, TaskType.Check);
                break;
        }		
    }

    private void _onGCButtonClicked()
    {
        GCLogin();
    }

    /// <summary>
    /// Cuts a name to briefingNameMaxLength characters plus the template's dots; with a limit of 5,
    /// "Alexander" becomes "Alexa...". Null or empty input is replaced by a fixed placeholder,
    /// which is cut the same way.
    /// </summary>
    private string _getNameShortcut(string longName)
    {
        if (string.IsNullOrEmpty(longName)) longName = "Null or empty";
        int maxLenght = GameParamStorage.uiParam.briefingNameMaxLength;

        if (longName.Length > maxLenght)
        {
            return string.Format(NAME_SHORT_TEMPLATE, longName.Substring(0, maxLenght));
        }
        return longName;
    }

    /// <summary>
    /// Refreshes the whole window from current data; it runs on show and after a task succeeds, and
    /// it also caches both network statuses for the button handlers.
    /// </summary>
    public void setContent()
    {
        _gc_Icon.gameObject.SetActive(false);
        _gp_Icon.gameObject.SetActive(true);

        // The red colours stay until the field is selected, when the onSelect handler from onAwake
        // sets them back to white.
        if (swearFlag)
        {
            _nameInput.defaultColor = Color.red;
            _nameInput.activeTextColor = Color.red;

            _nameInput.value = TextStorage.GetText("Social_UserNickNameIncorrrect");

        }
        else
        {
            _nameInput.value = UserData.Stats.PlayerName;
        }

        _fbNetworkState = GameCore.Session.SocialManager.GetNetworkStatus("fb");
        _gcNetworkState = GameCore.Session.SocialManager.GetNetworkStatus(SharedTypes.SocialType.SOC_PREFIX_CUR_GAME_PLATFORM);

        // Statuses outside these four leave the label text as it was.
        switch (_fbNetworkState)
        {
            case Social.NetworkStatus.OK:
                _fbTextLabel.text = GameCore.Session.SocialManager.socialNetworks.fb.name;
                break;
            case Social.NetworkStatus.Conflicted:
                _fbTextLabel.text = TextStorage.GetText("conflict_status");
                break;
            case Social.NetworkStatus.MissedConnection:
                _fbTextLabel.text = TextStorage.GetText("missed_status");
                break;
            case Social.NetworkStatus.Disconnected:
                _fbTextLabel.text = TextStorage.GetText("disconected_status");
                break;
        }

        switch (_gcNetworkState)
        {
            case Social.NetworkStatus.OK:
                _gcTextLabel.text = GameCore.Session.SocialManager.socialNetworks.CurGamePlatformData.name;
                break;
            case Social.NetworkStatus.Conflicted:
                _gcTextLabel.text = TextStorage.GetText("conflict_status");
                break;
            case Social.NetworkStatus.MissedConnection:
                _gcTextLabel.text = TextStorage.GetText("missed_status");
                break;
            case Social.NetworkStatus.Disconnected:
                _gcTextLabel.text = TextStorage.GetText("disconected_status");
                break;
        }

        _logoutButton.isEnabled = true;
    
        string sv = VersionNumber.ServerVersionString;
        // The version label stays hidden until a server version string is known.
        if (string.IsNullOrEmpty(sv))
        {
            UIForm.ui_setActiveRec(_versionNumber, false);
        }
        else
        {
            UIForm.ui_setActiveRec(_versionNumber, true);
            _versionNumber.text = sv;
        }

        // Loads asynchronously; the callback swaps between the real and the default avatar, so a
        // null texture shows the default one.
        GameCore.Instance.GetComponent<Social.SocialNetworkApi>().LoadAvatar(UserData.Stats.Avatar, 0, (object obj, Texture2D textureData) =>
        {
            if (textureData != null)
            {
                UIForm.ui_setActiveRec(_playerAvatar, true);
                UIForm.ui_setActiveRec(_defaultAvatar, false);

                // load image
                if (UserData.Stats.Avatar != _lastAvatarUrl)
                {
                    _playerAvatar.mainTexture = textureData;

                    // For a radius of 40 the widget becomes 80 by 80, and the shader gets scale 80
                    // and centre (40, 40), so the circle fills the widget.
                    _playerAvatar.width = _avatarRadius * 2;
                    _playerAvatar.height = _avatarRadius * 2;

                    _playerAvatar.material.SetFloat("_radius", _avatarRadius);
                    _playerAvatar.material.SetFloat("_scaleX", _avatarRadius * 2);
                    _playerAvatar.material.SetFloat("_scaleY", _avatarRadius * 2);
                    _playerAvatar.material.SetFloat("_centerX", _playerAvatar.width / 2);
                    _playerAvatar.material.SetFloat("_centerY", _playerAvatar.height / 2);

                    _lastAvatarUrl = UserData.Stats.Avatar;
                }
            }
            else
            {
                UIForm.ui_setActiveRec(_playerAvatar, false);
                UIForm.ui_setActiveRec(_defaultAvatar, true);
            }
        }, null);
    }

    /// <summary>
    /// Removal that skips the confirmation step, because the RemoveSocialNetworkTask runs in
    /// ForceRemove mode.
    /// </summary>
    public void Disconnect(string prefix)
    {
        startTask(prefix, TaskType.Remove, Logic.RemoveSocialNetworkTask.HandlingMode.ForceRemove);
    }

    public void Connect(string prefix)
    {
        startTask(prefix, TaskType.Check);
    }

    /// <summary>
    /// Builds one task for prefix, queues it, then shows a loading box whose cancel button cancels
    /// the task. handlingMode only matters for Remove. The previous _task reference is replaced, so
    /// CheckLoginTask only polls the newest task.
    /// </summary>
    private void startTask(string prefix, TaskType type, Logic.RemoveSocialNetworkTask.HandlingMode handlingMode = Logic.RemoveSocialNetworkTask.HandlingMode.ConfirmationRequired)
    {
        _type = type;
        Debug.Log("[SocialNetworkWindow] start task " + type.ToString() + " " + handlingMode.ToString());
        switch (_type)
        {
            case TaskType.Add:
                _task = new Logic.SocialNetworkLoginTask(prefix, Logic.SocialNetworkLoginTask.TaskType.Add);
                break;
            case TaskType.Remove:
                _task = new Logic.RemoveSocialNetworkTask(prefix, handlingMode); 
                break;
            case TaskType.Check:
                _task = new Logic.CheckNetworkTask(prefix);
                break;
        }

        // add task
        GameCore.Session.TaskManager.addTask(_task);

        // show connection in progress
        UIMessageBox connectionInProggress = EoUIRoot.get<UIMessageBox>();
        connectionInProggress.setContent(TextStorage.GetText("loading_message"),
                                         TextStorage.GetText("cancel_button_key"), string.Empty,
                                         delegate() {
            // Reads _task when pressed, so it cancels whichever task is current at that moment.
            if (_task != null)
            {
                _task.Cancel();
            }
            connectionInProggress.hide();
        });
        // Kept so CheckLoginTask can take the loading box down when the task ends.
        connectionInProggressTask = new Logic.ShowWindowTask(connectionInProggress);
        GameCore.Session.TaskManager.addTask(connectionInProggressTask);
    }

    /// <summary>
    /// Shows the task's error text with retry and cancel buttons, and needs _task to be non-null.
    /// Prefix and kind are copied first because callers clear _task right after this call, and
    /// _type can change before retry is pressed.
    /// </summary>
    private void _showError()
    {
        UIDialogBox errorWindow = EoUIRoot.get<UIDialogBox>();
        string prefix = _task.sn_prefix;
        TaskType type = _type;

        errorWindow.setContent(
            TextStorage.GetText(_task.error),
            delegate()
            {
                errorWindow.hide();
                startTask(prefix, type);
            },
            delegate()
            {
                errorWindow.hide();
            },
            TextStorage.GetText("try_again_button_key"),
            TextStorage.GetText("cancel_button_key"));
        GameCore.Session.TaskManager.addTask(new Logic.ShowWindowTask(errorWindow));
    }

    /// <summary>
    /// Nothing happens until the current task reports finished; then the loading box is removed and
    /// the result is handled.
    /// </summary>
    public void CheckLoginTask()
    {
        if (_task == null)
            return;

        if (!_task.finished)
        {
            return;
        }

        connectionInProggressTask.removeTask();

        // On success the window reloads, so the labels and cached statuses show the new link.
        if (_task.succeeded)
        {
            setContent();
            _task = null;
        }
        else
        {
            try
            {
                // A cancelled task only loses its loading box; no error is shown.
                if (!_task.cancelled)
                {
                    // On UsedSocial a merge request task takes over. Its second callback briefly
                    // restores the old task so _showError can read its prefix and error text, then
                    // clears it again.
                    if (_task.Response == SharedConsts.ServerResponseCodes.UsedSocial)
                    {
                        Logic.SocialNetworkTask usedSocialTask = _task;
                        Logic.SocialRequestMergeBundleLogicTask fb2fbRequestMergeTask = new Logic.SocialRequestMergeBundleLogicTask(_task, delegate()
                        {
                            connectionInProggressTask.removeTask();
                        },  delegate()
                        {
                            connectionInProggressTask.removeTask();
                            _task = usedSocialTask;
                            _showError();
                            _task = null;
                        }, false);
                        GameCore.Session.TaskManager.addTask(fb2fbRequestMergeTask);
                        _task = null;
                    }
                    else if (_task is Logic.RemoveSocialNetworkTask && _task.Response == SharedConsts.ServerResponseCodes.LogicError)
                    {
                        EoUIRoot.get<AccountMergeConfirmationWindow>().messageKey = AccountMergeConfirmationWindow.MessageKey.Social_LastNetworkRemove_ConfirmMessage;
                        EoUIRoot.get<AccountMergeConfirmationWindow>().messagePar = string.Empty;
                        EoUIRoot.get<AccountMergeConfirmationWindow>().onAction = delegate {
                            // _task is read when the user confirms, not now, so this branch leaves
                            // it set until a callback runs.
                            startTask(_task.sn_prefix, TaskType.Remove, Logic.RemoveSocialNetworkTask.HandlingMode.ForceRemove);
                        };

                        EoUIRoot.get<AccountMergeConfirmationWindow>().onCancelButton = delegate {
                            _task = null;                            
                        };

                        EoUIRoot.get<AccountMergeConfirmationWindow>().show( UIWindow.WindowMode.Animated );
                    }
                    else
                    {
                        _showError();
                        _task = null;
                    }
                }
            } catch ( Exception e)
            {
                // Any exception while handling the result is logged by its message only and not
                // rethrown.
                Debug.LogError(e.Message);
            }
        }
    }


    /// <summary>
    /// Wires the buttons once. The logout handler is assigned and replaces any earlier one, while
    /// the other handlers are added to existing ones.
    /// </summary>
    protected override void onAwake()
    {
        swearFlag = false;
        _task = null;

        _logoutButton.onAction = _onLogoutButtonClicked;

        _fbButton.onAction += _onFBButtonClicked;
        _gcButton.onAction += _onGCButtonClicked;
        
        _closeButton.onAction += () =>
        {
            hide();
        };

        _okButton.onAction += () =>
        {
            // An empty name, or one that fails the dirty-word check, is ignored, but the window
            // still closes.
            if (!string.IsNullOrEmpty(_nameInput.value) && !StringUtils.isContainsDirtyWord(_nameInput.value))
            {
                swearFlag = false;
                // A name counts as user defined only when it differs from the current player name
                // and from both network labels, so keeping a network's own name is not recorded as
                // a custom choice.
                if(UserData.Stats.PlayerName != _nameInput.value && _nameInput.value != _fbTextLabel.text && _nameInput.value != _gcTextLabel.text)
                {
                    Debug.Log("[Login] name changed by user");
                    UserData.Stats.UserDefinedName = _nameInput.value;
                }
                UserData.Stats.SetPlayerName(_nameInput.value);
            }
            hide();
        };        
        
        bindInputEvent(InputEvent.ButtonBack, _closeButton);
        
        // Selecting the field clears the red warning look from setContent and puts the current
        // player name back.
        EventDelegate.Add(_nameInput.onSelect, () =>
        {
            _nameInput.defaultColor = Color.white;
            _nameInput.activeTextColor = Color.white;
            _nameInput.value = UserData.Stats.PlayerName;
        });
        // Submitting the name asks the Android bridge to return to full screen.
        EventDelegate.Add(_nameInput.onSubmit, () => {
            AndroidBridge.Instance().setFullscreen();
        });
    }

    protected override void onWindowShow()
    {
        setContent();
    }
   
    protected override void onWindowUpdate()
    {
        CheckLoginTask();
    }
}
