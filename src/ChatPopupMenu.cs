/*
 * Runs the popup menu shown for a chat entry. show stores the client id and entry mode, sets the
 * text of the shared add-friend/send-gift item and opens the window unless the mode is Player.
 * When the window opens it moves to the last touch position and resets every item, disabling the
 * shared item for a pending friend request. Press and drag events from all items share _lastTouch,
 * so the highlight follows the finger between items. Releasing over an enabled item runs its
 * action, resets its look and hides the window.
 */
using UnityEngine;
using Veltelix.Common; /* TextStorage */

/// <summary>
/// Unity adds a BoxCollider to any object this component is placed on.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class ChatPopupMenuItem : UIForm
{
    public enum State
    {
        Normal,
        Selected,
        Disabled
    }

    [SerializeField]
    private UILabel _textLabel;
    [SerializeField]
    private UISprite _selectedSprite;

    [SerializeField]
    UnityEngine.Color _normalGradientB;
    [SerializeField]
    UnityEngine.Color _normalGradientT;
    [SerializeField]
    UnityEngine.Color _selectedGradientB;
    [SerializeField]
    UnityEngine.Color _selectedGradientT;
    [SerializeField]
    UnityEngine.Color _disabledGradiendB;
    [SerializeField]
    UnityEngine.Color _disabledGradientT;

    /// <summary>
    /// Setting state changes nothing on screen until updateState is called.
    /// </summary>
    public State state { get; set; }

    /// <summary>
    /// Applies the gradient colour pair for the current state to the label; only Selected shows the
    /// selected sprite.
    /// </summary>
    public void updateState()
    {
        switch ( state )
        {
            case State.Normal:
                {
                    _textLabel.gradientBottom = _normalGradientB;
                    _textLabel.gradientTop = _normalGradientT;
                    ui_setActiveRec(_selectedSprite, false);
                }
                break;
            case State.Selected:
                {
                    _textLabel.gradientBottom = _selectedGradientB;
                    _textLabel.gradientTop = _selectedGradientT;
                    ui_setActiveRec(_selectedSprite, true);
                }
                break;
            case State.Disabled:
                {
                    _textLabel.gradientBottom = _disabledGradiendB;
                    _textLabel.gradientTop = _disabledGradientT;
                    ui_setActiveRec(_selectedSprite, false);
                }
                break;
        }
    }

    public void setContent(string text)
    {
        _textLabel.text = text;
    }

    protected override void onAwake()
    {
    }
}

/// <summary>
/// UI window which is shown when user clicks on the nickname tab / menu button in Chat Entry 
/// </summary>
public class ChatPopupMenu : UIWindow
{
    [SerializeField]
    private Transform _popupParent;
    [SerializeField]
    private ChatPopupMenuItem _addToFriendsOrSendGiftItem;

    private ChatPopupMenuItem[] _items;
    private GameObject _lastTouch;
    private ChatPopupMenuItem _activeButton;

    private ChatEntry.Mode _entryMode;
    private uint _clientId;

    /// <summary>
    /// Localization keys passed to TextStorage.GetText for the shared item's text.
    /// </summary>
    private static string LOC_ADD_FRIEND = "chat_popup_add_friend";
    private static string LOC_ADD_FRIEND_PENDING = "chat_popup_add_friend_pending";
    private static string LOC_SEND_GIFT = "chat_popup_send_gift";
    private static string LOC_IGNORE = "chat_popup_ignore";

    /// <summary>
    /// For Player mode the id and mode are still overwritten, but the method returns before the
    /// window is shown.
    /// </summary>
    public void show(uint clientId, ChatEntry.Mode entryMode)
    {
        _clientId = clientId;
        _entryMode = entryMode;
        switch(_entryMode)
        {
            case ChatEntry.Mode.Friend:
                _addToFriendsOrSendGiftItem.setContent(TextStorage.GetText(LOC_SEND_GIFT));
                break;
            case ChatEntry.Mode.Normal:
                _addToFriendsOrSendGiftItem.setContent(TextStorage.GetText(LOC_ADD_FRIEND));
                break;
            case ChatEntry.Mode.FriendRequest:
                _addToFriendsOrSendGiftItem.setContent(TextStorage.GetText(LOC_ADD_FRIEND_PENDING));
                break;
            case ChatEntry.Mode.Player:
                return;
        }

        show(WindowMode.Animated);
    }

    /// <summary>
    /// Only the shared item has an action; releasing on any other enabled item just resets it and
    /// hides the menu. FriendRequest and Player modes do nothing here.
    /// </summary>
    private void _onItemAction(ChatPopupMenuItem item)
    {
        if (item == _addToFriendsOrSendGiftItem)
        {
            switch (_entryMode)
            {
                case ChatEntry.Mode.Friend:
                    // send gift
                    if (GameCore.Session.IsValid)
                    {
                        GameCore.Session.SocialManager.SendGift(_clientId);
                    }
                    break;
                case ChatEntry.Mode.Normal:
                    // send add friend request
                    GameCore.Session.SocialManager.SendFriendRequest(_clientId);
                    // immediately update state of all entries
                    EoUIRoot.get<ChatWindow>().updateEntryStates();
                    break;
            }
        }
    }

    private void _onItemPress(ChatPopupMenuItem item, bool isPressed)
    {
        if ( isPressed )
        {
            _lastTouch = item.gameObject;
            // Disabled items are recorded as touched but keep their disabled look.
            if(item.state != ChatPopupMenuItem.State.Disabled)
            {
                item.state = ChatPopupMenuItem.State.Selected;
                item.updateState();
            }
        }
        else
        {
            // Acts on the item under the last recorded touch, which after a drag can differ from
            // the item the press started on.
            var touchedObject = _lastTouch != null ? _lastTouch.GetComponent<ChatPopupMenuItem>() : null;

            if (touchedObject != null && touchedObject.state != ChatPopupMenuItem.State.Disabled)
            {
                _onItemAction( touchedObject );

                touchedObject.state = ChatPopupMenuItem.State.Normal;
                touchedObject.updateState();
                hide(WindowMode.Animated);
            }

            // Clearing the touch leaves nothing stale for the next press or drag.
            _lastTouch = null;
        }
    }

    private void _onItemDrag( ChatPopupMenuItem item, UnityEngine.Vector2 delta )
    {
        // The object under the finger now; it may be null or an object without a
        // ChatPopupMenuItem.
        GameObject newTouched = UICamera.currentTouch.current;

        if(_lastTouch != newTouched)
        {
            var old = _lastTouch != null ? _lastTouch.GetComponent<ChatPopupMenuItem>() : null;
            var add = newTouched != null ? newTouched.GetComponent<ChatPopupMenuItem>() : null;

            if(old != null)
            {
                // A disabled item is left as it is so it keeps its disabled colours.
                if( old.state == ChatPopupMenuItem.State.Disabled)
                {
                    old = null;
                }
                else
                {
                    old.state = ChatPopupMenuItem.State.Normal;
                    old.updateState();
                }
            }

            if( add != null )
            {
                if( add.state == ChatPopupMenuItem.State.Disabled )
                {
                    add = null;
                }
                else
                {
                    add.state = ChatPopupMenuItem.State.Selected;
                    add.updateState();
                }
            }

            // Recorded even when the object is not an item, so a later release there runs no
            // action.
            _lastTouch = newTouched;
        }
    }

    /// <summary>
    /// The closures capture item, so each handler knows its item whatever object the event reports.
    /// </summary>
    private void _assignHandlers(ChatPopupMenuItem item)
    {
        getEventListener(item).onPress += delegate(GameObject go, bool pressed)
        {
            _onItemPress( item, pressed );
        };

        getEventListener(item).onDrag += delegate(GameObject go, UnityEngine.Vector2 delta)
        {
            _onItemDrag( item, delta );
        };
    }

    protected override void onWindowShow()
    {
        // Converts the last touch from screen space to world space, then into the local space of
        // _popupParent's parent so it can be used as localPosition; zeroing z keeps the popup on
        // the UI plane.
        UnityEngine.Vector3 wPos = EoUIRoot.uiCamera.ScreenToWorldPoint( UICamera.lastTouchPosition );
        wPos = _popupParent.transform.parent.InverseTransformPoint(wPos);
        wPos.z = 0.0f;
        _popupParent.transform.localPosition = wPos;

        foreach(var i in _items)
        {
            if(i == _addToFriendsOrSendGiftItem && _entryMode == ChatEntry.Mode.FriendRequest)
            {
                i.state = ChatPopupMenuItem.State.Disabled;
            }
            else
            {
                i.state = ChatPopupMenuItem.State.Normal;
            }
            i.updateState();
        }
    }

    protected override void onAwake()
    {
        // Passing true also returns inactive children, so hidden items get their handlers once
        // here.
        _items = GetComponentsInChildren<ChatPopupMenuItem>(true);
        foreach ( var i in _items )
        {
            _assignHandlers(i);
        }

        // A click on the background outside the items closes the menu.
        getEventListener(backgroundCollider).onClick += delegate(GameObject go)
        {
            hide(WindowMode.Animated);
        };
    }
}
