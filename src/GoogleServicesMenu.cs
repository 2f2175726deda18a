using UnityEngine;
using Extensions;
using Facebook;

public class GoogleServicesMenu : UIWindow
{
    #region SERIALIZE FIELD

    [SerializeField]
    UIForm _menu;

    [SerializeField]
    UIButton2 _button;

    [SerializeField]
    GameObject _achievementButton;

    [SerializeField]
    GameObject _leaderboardsButton;

    [SerializeField]
    GameObject _questsButton;

    [SerializeField]
    Transform _panel;

    [SerializeField]
    Transform _metagameParent;

    [SerializeField]
    Transform _bossParent;

    [SerializeField]
    Transform _missionMapParent;

    [SerializeField]
    UIPanel _newQuestPanel;

    #endregion

    #region PRIVATE FIELDS

    bool _menuEnabled;
    TweenColor _tween;

    #endregion

    #region PUBLIC METHODS

    public bool IsMenuVisible()
    {
        return _menuEnabled;
    }

    public void HideMenu()
    {
        _enableMenu(false);
    }

    #endregion

    #region PRIVATE METHODS

    void _enableMenu(bool enabled, bool immediate = true)
    {
        if (immediate)
        {
            if (_tween != null && _tween.enabled)
            {
                _tween.enabled = false;
            }

            _menu.alpha = (enabled ? 1 : 0);
            ui_setActiveRec(_menu, enabled);
            backgroundCollider.gameObject.SetActive(enabled);
            _menuEnabled = enabled;
        }
        else
        {
            if (_tween != null && _tween.enabled)
            {
                return;
            }

            if (enabled)
            {
                ui_setActiveRec(_menu, true);
                _menu.alpha = 0.0f;
                _tween = TweenColor.Begin(_menu.gameObject, 0.15f,
                    new Color(1.0f, 1.0f, 1.0f, 1.0f));
            }
            else
            {
                _menu.alpha = 1.0f;
                _tween = TweenColor.Begin(_menu.gameObject, 0.15f,
                    Color.clear);

                EventDelegate.Add(_tween.onFinished, 
                    (()=> {ui_setActiveRec(_menu, false); }), true);
            }

            backgroundCollider.gameObject.SetActive(enabled);
            _menuEnabled = enabled;
        }
    }

    #endregion

    #region EVENT CALLBACK
    public void onGoogleQuestNews(Ether.Events.GoogleQuestsUpdated data)
    {
        _newQuestPanel.gameObject.SetActive(data.News);
    }

    #endregion

    public void showForMetagameOrBoss(bool animated = false)
    {
        if (EoUIRoot.get<CornerMenuWindow>().bossMode)
        {
            _panel.parent = _bossParent;
        }
        else
        {
            _panel.parent = _metagameParent;
        }

        _panel.localPosition = Vector3.zero;

        float oldZValue = zLayer;
        zLayer =  EoUIRoot.get<ChatWindow>().zLayer + 0.01f;

        if (isActive())
        {
            if (oldZValue != zLayer)
            {
                EoUIRoot.repositionWindows();
            }

            _enableMenu(false);
        }
        else
        {
            show(animated ? WindowMode.Animated : WindowMode.NotAnimated);
        }
    }

    public void showForMissionMap()
    {
        _panel.parent = _missionMapParent;
        _panel.localPosition = Vector3.zero;

        float oldZValue = zLayer;
        zLayer = EoUIRoot.get<MissionMapBottomPanel>().zLayer + 0.01f;

        if (isActive())
        {
            if (oldZValue != zLayer)
            {
                EoUIRoot.repositionWindows();
            }

            _enableMenu(false);
        }
        else
        {
            show(WindowMode.NotAnimated);
        }
    }

    protected override void onWindowShow()
    {
        _enableMenu(false);
    }

    protected override void onAwake()
    {
        GameCore.Session.globalEventSystem.addListener<Ether.Events.GoogleQuestsUpdated>(onGoogleQuestNews);

        _button.onAction += (()=> {
            _enableMenu(!_menuEnabled, false);

            #if UNITY_ANDROID
            AndroidUtils.AndroidBridge.Instance().ConnectGoogleApiClient();
            #endif
        });

        getEventListener(_leaderboardsButton).onClick += ((go) => {
            Social.GooglePlaySocialPlugin.ShowGooglePlayWindow(Social.GooglePlaySocialPlugin.GooglePlayWindow.LEADERBOARDS_WINDOW);
            _enableMenu(false, false);
        });

        getEventListener(_achievementButton).onClick += ((go) => {
            Social.GooglePlaySocialPlugin.ShowGooglePlayWindow(Social.GooglePlaySocialPlugin.GooglePlayWindow.ACHIEVEMENTS_WINDOW);
            _enableMenu(false, false);
        });

        getEventListener(_questsButton).onClick += ((go) => {
            Social.GooglePlaySocialPlugin.ShowGooglePlayWindow(Social.GooglePlaySocialPlugin.GooglePlayWindow.QUESTS_WINDOW);
            _enableMenu(false, false);
        });

        getEventListener(backgroundCollider).onClick += ((go) => {
            _enableMenu(false, false);
         });
    }
}
