/*
 * Shows a briefing about a PvP portal at one world-grid cell. show stores the cell coordinates and
 * opens the window animated; onWindowShow later looks the portal up at that cell. It then starts
 * an asynchronous load of the portal army's avatar and fills the text with a scaled reward amount.
 * The OK button, wired in onAwake, closes the window.
 */
using UnityEngine;

using Logic;
using Veltelix.Common;
using WorldGridLogic;

public class PortalBriefingWindow : UIWindow
{
    [SerializeField]
    private UILabelSymbolDrawer _textLabel;

    [SerializeField]
    private UIButton2 _okButton;

    [SerializeField]
    private UIWidget _defaultAvatar;

    [SerializeField]
    private UITexture _playerAvatar;

    [SerializeField]
    private float _avatarRadius;

    private int _gridPosX;
    private int _gridPosY;

    /// <summary>
    /// Coordinates are kept in fields because onWindowShow runs later and takes no arguments.
    /// </summary>
    public void show(int x, int y, ShowWindowTask task)
    {
        _gridPosX = x;
        _gridPosY = y;
        var showTask = task;
        show(WindowMode.Animated, showTask);
    }

    /// <summary>
    /// Callback for the avatar load: a non-null texture shows the player avatar and hides the
    /// default one, while a null texture does the reverse.
    /// </summary>
    private void _onAvatarImageLoaded(UITexture widget, UIWidget defaultWidget, Texture2D textureData)
    {
        if (textureData != null)
        {
            ui_setActiveRec(widget, true);
            ui_setActiveRec(defaultWidget, false);

            widget.mainTexture = textureData;
            // The cast applies before the multiply, so a radius of 40.5 gives a width and height
            // of 80, and the centre values below are then 40 by integer division.
            widget.width = (int)_avatarRadius * 2;
            widget.height = (int)_avatarRadius * 2;

            widget.material.SetFloat("_radius", _avatarRadius);
            widget.material.SetFloat("_scaleX", _avatarRadius * 2);
            widget.material.SetFloat("_scaleY", _avatarRadius * 2);
            widget.material.SetFloat("_centerX", widget.width / 2);
            widget.material.SetFloat("_centerY", widget.height / 2);

            return;
        }

        ui_setActiveRec(widget, false);
        ui_setActiveRec(defaultWidget, true);
    }

    protected override void onWindowShow()
    {
        var portal = MetagameLocation.WorldGrid.GetAt(_gridPosX, _gridPosY) as PvpPortal;

        if (_playerAvatar != null && _defaultAvatar != null && portal.Army != null)
        {
            // The avatar stays hidden until the load callback decides whether it or the default
            // widget is shown.
            ui_setActiveRec(_playerAvatar, false);
            GameCore.Instance.GetComponent<Social.SocialNetworkApi>().LoadAvatar(portal.Army.armyIcon, 0, (p,data)=>_onAvatarImageLoaded(_playerAvatar, _defaultAvatar, data));
        }

        // The number passed to the text format is the current mission's aggressor portal reward
        // multiplied by the aggressor resource coefficient.
        _textLabel.label.text = TextStorage.ParseAndFormat("invasion_text_key", UserData.CurrentMission.agressorPortalReward * SharedTypes.GameCoefficients.Instance.AgressorPortalResource);
        _textLabel.calculateNow = true;
    }

    protected override void onAwake()
    {
        _okButton.onAction += () => hide(WindowMode.Animated);
    }
}
