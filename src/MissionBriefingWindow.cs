/*
 * Shows a mission's details before it starts and then launches it. show stores the mission and
 * opens the window, and onWindowShow reads that mission to fill the labels. It also toggles the
 * boss, glyph and ether-wind widgets and rewinds the effect animations. Pressing start may first
 * ask for confirmation when a mission is already in progress. It may then play a flying ether-wind
 * icon animation, and it ends in startNewMission, which either goes through a per-mission offer or
 * starts the mission directly. The mission property has to be set through show before the window
 * appears.
 */
using System;
using Ether.Events;
using Veltelix.Common;
using Logic;
using UnityEngine;
using Extensions;

public class MissionBriefingWindow : UIWindow {
    [SerializeField]
    private UILabel _nameLabel;

    [SerializeField]
    private UILabel _descLabel;

    [SerializeField]
    private UILabel _sizeLabel;

    [SerializeField]
    private GameObject _bossParent;

    [SerializeField]
    private UITexture _bossIcon;

    [SerializeField]
    private UIButton2 _startButton;

    [SerializeField]
    private UIButton2 _closeButton;

    [SerializeField]
    private GameObject _chaotGlyph;

    [SerializeField]
    private GameObject _kinetGlyph;

    [SerializeField]
    private GameObject _vitalGlyph;

    [SerializeField]
    private BitmapMeshText _livesCountLabel;



    [SerializeField]
    private GameObject _etherWindPanel;

    [SerializeField]
    [GameTag(Tag_UIWidget.MissionBriefing_EtherWind)]
    private UISprite _activeEtherWindIcon;

    [SerializeField]
    private UISprite _notActiveEtherWindIcon;

    [SerializeField]
    [GameTag(Tag_UIWidget.MissionBriefing_GlyphPanel)]
    private UIWidget _glyphPanel;

    [SerializeField]
    private GameObject _particlesParent;

    [SerializeField]
    private UISprite _etherWindFlyingIcon;

    [SerializeField]
    private Animation _frameOutlineAnimation;

    [SerializeField]
    private Animation _etherWindIconFlash;

    [SerializeField]
    private Animation _etherWindIconScale;

    /// <summary>
    /// Seconds the flying ether icon takes to move from the map panel to its slot here. The fade
    /// and the post-fade delay run after it, so with the defaults the whole sequence lasts 0.20 +
    /// 0.20 + 0.40 = 0.80 seconds before onComplete.
    /// </summary>
    [SerializeField]
    private float _etherIconFlyTime = 0.20f;

    [SerializeField]
    private float _etherIconFadeTime = 0.20f;

    [SerializeField]
    private float _etherIconDelayAfterFade = 0.40f;



    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(MissionBriefingWindow));

    /// <summary>
    /// Returns the listener that getEventListener provides for the start button, so other code can
    /// react to start clicks.
    /// </summary>
    public UIFormEventListener getStartButtonListener() {
        return getEventListener(_startButton);
    }

    public GameMission mission { get; private set; }

    /// <summary>
    /// The mission is stored before showing because onWindowShow reads it to fill every widget;
    /// task is passed on to the base show.
    /// </summary>
    public void show(GameMission mission, LogicTask task) {
        this.mission = mission;
        show(UIWindow.WindowMode.Animated, task);
    }

    protected override void onWindowShow() {
        // Both colliders are re-enabled here because the start handler disables them while the
        // ether icon animation runs; without this a reopened window would ignore clicks.
        _startButton.collider.enabled = true;
        _closeButton.collider.enabled = true;

        _nameLabel.text = mission.Name;
        _descLabel.text = mission.Desc;
        _sizeLabel.applyLocalizeDefault(mission.maxSize);

        _livesCountLabel.Text = String.Format("x {0}", mission.NumberOfLives);

        // The boss section appears only when the boss id exists and the boss is not disabled. If
        // the boss has no unit, the section stays visible but its icon is hidden.
        if (BossData.Exist(mission.bossId) && (BossData.Get(mission.bossId).BossDisabled == false)) {
            BossData boss = BossData.Get(mission.bossId);

            UIForm.ui_setActiveRec(_bossParent, true);

            if (boss != null && boss.GetBossUnit() != null) {
                _bossIcon.textureName = boss.GetBossUnit().Data.Icon;
            } else {
                UIForm.ui_setActiveRec(_bossIcon, false);
            }
        } else {
            UIForm.ui_setActiveRec(_bossParent, false);
        }

        // Each glyph indicator is shown only when the mission's glyph generator gives that glyph a
        // chance above zero; a chance of 0 hides it.
        UIForm.ui_setActiveRec(_vitalGlyph, mission.glyphGenerator.VitalChance > 0);
        UIForm.ui_setActiveRec(_kinetGlyph, mission.glyphGenerator.KinetChance > 0);
        UIForm.ui_setActiveRec(_chaotGlyph, mission.glyphGenerator.ChaotChance > 0);

        // Resets the ether-wind effect state so a previous start animation is not visible on
        // reopen. Particles and the flying icon are hidden, and the three animations are rewound
        // to their first frame.
        UIForm.ui_setActiveRec(_particlesParent, false);
        UIForm.ui_setActiveRec(_etherWindFlyingIcon, false);

        StopAndSampleAnimation(_frameOutlineAnimation);
        StopAndSampleAnimation(_etherWindIconFlash);
        StopAndSampleAnimation(_etherWindIconScale);

        // With ether wind enabled, the panel starts in its not-active look; StartFlyingEtherIcon
        // switches it to the active icon when the flying icon lands.
        if (UserData.Stats.EtherWindEnabled) {
            UIForm.ui_setActiveRec(_etherWindPanel, true);
            UIForm.ui_setActiveRec(_activeEtherWindIcon, false);
            UIForm.ui_setActiveRec(_notActiveEtherWindIcon, true);
        } else {
            UIForm.ui_setActiveRec(_etherWindPanel, false);
        }
    }

    /// <summary>
    /// Flies the ether-wind icon from the map bottom panel into this window, then calls onComplete.
    /// The icon is zeroed in local space to capture its resting world position, placed at the
    /// panel's icon position and tweened back. On landing it swaps to the active icon, fades the
    /// flying copy, shows particles and waits _etherIconDelayAfterFade. When the map panel is
    /// disabled, onComplete runs at once if it is not null.
    /// </summary>
    private void StartFlyingEtherIcon(Action onComplete) {
        var mapBottomPanel = EoUIRoot.get<MissionMapBottomPanel>();
        if (mapBottomPanel.enabled) {
            UIForm.ui_setActiveRec(_etherWindFlyingIcon, true);
            _etherWindFlyingIcon.transform.localPosition = Vector3.zero;
            // Read after zeroing localPosition, so this is the world position the flying icon
            // returns to.
            var defaultIconPosition = _etherWindFlyingIcon.transform.position;
            _etherWindFlyingIcon.transform.position = mapBottomPanel.etherWindIconPosition;
            _etherWindFlyingIcon.alpha = 1;

            if (_frameOutlineAnimation) {
                _frameOutlineAnimation.Play();
            }

            if (_etherWindIconFlash) {
                _etherWindIconFlash.Play();
            }

            if (_etherWindIconScale) {
                _etherWindIconScale.Play();
            }

            Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.MISSION_BRIEFING_GLOW);
            TgTween.MoveTo(_etherWindFlyingIcon.transform, defaultIconPosition, _etherIconFlyTime, onComplete: () => {
                UIForm.ui_setActiveRec(_activeEtherWindIcon, true);
                UIForm.ui_setActiveRec(_notActiveEtherWindIcon, false);
                TgTween.ValueTo(_etherWindFlyingIcon, "alpha", 0f, _etherIconFadeTime, onComplete: () => {
                    UIForm.ui_setActiveRec(_particlesParent, true);
                    TgTween.Custom(TgTween.GetRandomId(), _etherIconDelayAfterFade, 0f, false, null, null,  onComplete);
                });
            });
        }
        else if (onComplete != null) {
            onComplete();
        }
    }

    protected override void onAwake() {
        _startButton.onAction += () => {
            Action start = () => {
                // The animation plays only when all of these hold: ether wind is enabled for the
                // user, the mission has the EtherWind feature flag, the double drop chance is
                // above zero and the user holds more than zero ether wind.
                var needToAnimateEther = UserData.Stats.EtherWindEnabled && (mission.enabledFeatures & SharedTypes.GameFeature.EtherWind) == SharedTypes.GameFeature.EtherWind
                                         && mission.doubleDropChance > 0 && UserData.Stats.EtherWind > 0;
                if (needToAnimateEther) {
                    // Blocks a second start or a close while the animation runs; onWindowShow
                    // enables the colliders again.
                    _startButton.collider.enabled = false;
                    _closeButton.collider.enabled = false;
                    StartFlyingEtherIcon(() => {
                        startNewMission();
                    });
                }
                else {
                    startNewMission();
                }
            };

            // Starting while another mission is in progress asks for confirmation first.
            // Confirming runs start and hides the dialog without animation; cancelling only hides
            // the dialog, animated.
            if (UserData.CurrentMission != null) {
                var dialogBox = EoUIRoot.get<UIDialogBox>();
                dialogBox.setContent(
                    TextStorage.GetText("current_mission_progress_will_be_lost"),
                    () => {
                        start.Invoke();
                        dialogBox.hide(WindowMode.NotAnimated);
                    },
                    () => {
                        dialogBox.hide(WindowMode.Animated);
                    },
                    String.Empty,
                    String.Empty
                );
                dialogBox.show();
            }
            else {
                start.Invoke();
            }
        };

        _closeButton.onAction += () => {
            hide(UIWindow.WindowMode.Animated);
        };

        bindInputEvent(UIWindow.InputEvent.ButtonBack, _closeButton);
    }

    /// <summary>
    /// Triggers the per-mission offer instead of starting directly when all of these hold: the
    /// session is valid, the service is online, OffersLogic.LastSessionId is null or differs from
    /// the current session id, episodeIndex is at least 1 and mainMissionIndex is at least 0. In
    /// that path the mission starts from GoodsUnpackTask.onAborted, which clears itself after
    /// running, and this window hides.
    /// </summary>
    private void startNewMission() {
        if (GameCore.Session.IsValid && RemoteWebService.IsOnline && (OffersLogic.LastSessionId == null || !OffersLogic.LastSessionId.Equals(GameCore.Session.sessionData.IdString)) &&
            mission.episodeIndex >= 1 && mission.mainMissionIndex >= 0) {
                GoodsUnpackTask.onAborted = () => {
                    UserData.StartNewMission(mission.Id);
                    GoodsUnpackTask.onAborted = null;
                };
                OffersLogic.triggerPerMissionSessionOffer(mission.Id, false);
                hide(UIWindow.WindowMode.Animated);
        } else {
            UserData.StartNewMission(mission.Id);
        }
    }

    /// <summary>
    /// Stops and rewinds the animation, then samples its clip at time 0 so the object shows the
    /// clip's first frame. Does nothing when the animation or its clip is missing.
    /// </summary>
    private void StopAndSampleAnimation(Animation anim) {
        if (anim && anim.clip) {
            anim.Stop();
            anim.Rewind();
            anim.gameObject.SampleAnimation(anim.clip, 0);
        }
    }
}
