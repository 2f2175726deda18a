/*
 * Shows the player's gold, ether, crystals, lives and friend points, animates their changes, and
 * shows the battle glyph queue. Each frame onWindowUpdate reads the current stats, minus loot not
 * yet collected, and passes them to the per-resource setters. Those all go through setResources,
 * which compares each value with a cached field and only touches the widgets when it differs.
 * onWindowUpdate and _updateState then choose the crystal or friend-point form and hide gold and
 * ether while the glyph queue is shown in battle. Clicking a resource collider opens
 * ResourcesPanelHint at the touch point, and setLayer can lift the window above ConsumWindow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Veltelix.BattleLogic;
using SharedTypes;
using UnityEngine;
using Extensions;


public class ResourcesPanel : UIWindow
{
  /// <summary>
  /// Decides what the shared slot shows during battle: Crystals shows the crystal form, and any
  /// other value shows the friend points form.
  /// </summary>
  public enum Mode
  {
    Crystals,
    Ether
  }

  /// <summary>
  /// Selects the z-layer that setLayer applies; the window goes back to Default whenever it is
  /// hidden.
  /// </summary>
  public enum Layer
  {
    Default,
    MissionMap
  }

  [SerializeField]
  private UIForm _goldForm;

  [SerializeField]
  private UIForm _fpForm;

  [SerializeField]
  private UIForm _etherForm;

  [SerializeField]
  private UIForm _livesForm;

  [SerializeField]
  private UIForm _crystalForm;

  [SerializeField]
  [GameTag(Tag_UIWidget.Resource_GoldLabel)]
  private UILabel _goldLabel;

  [SerializeField]
  private UILabel _goldDeltaLabel;

  [SerializeField]
  [GameTag(Tag_UIWidget.Resource_EtherLabel)]
  private UILabel _etherLabel;

  [SerializeField]
  private UILabel _etherDeltaLabel;

  [SerializeField]
  [GameTag(Tag_UIWidget.Resource_CrystalsLabel)]
  private UILabel _crystalLabel;

  [SerializeField]
  private UILabel _crystalDeltaLabel;

  [SerializeField]
  private GameObject _livesPanel;

  [GameTag(Tag_UIWidget.Resource_HeartLabel)]
  [SerializeField]
  private UILabel _livesLabel;

  [SerializeField]
  private UILabel _livesDeltaLabel;

  [SerializeField]
  private GameObject _fpPanel;

  [SerializeField]
  [GameTag(Tag_UIWidget.Resource_FriendPointsLabel)]
  private UILabel _fpLabel;

  [SerializeField]
  private UILabel _fpDeltaLabel;

  /// <summary>
  /// World-space waypoints; the ScreenPath properties below turn them into screen points through
  /// getPathScreenPoints.
  /// </summary>
  [SerializeField]
  private Transform[] _etherPath;

  [SerializeField]
  private Transform[] _crystalPath;

  [SerializeField]
  private Transform[] _goldPath;

  [SerializeField]
  private Transform[] _livesPath;

  [SerializeField]
  private Transform[] _friendPointsPath;

  [SerializeField]
  private GlyphQueuePanel _glyphQueuePanel;

  [SerializeField]
  private Collider _goldCollider;

  [SerializeField]
  private Collider _livesCollider;

  [SerializeField]
  private Collider _friendPointsCollider;

  [SerializeField]
  private Collider _etherCollider;

  [SerializeField]
  private Collider _crystalCollider;

  public Mode battleResourceMode;

  /// <summary>
  /// Registered in onInitEvents; setResources plays INCR or DECR on a resource form when an
  /// animated value goes up or down.
  /// </summary>
  public static UIForm.Event EVT_UNIT_ADDED = UIForm.Event.get ("res_panel_unit_added");
  public static UIForm.Event EVT_RES_INCR = UIForm.Event.get ("res_panel_res_incr");
  public static UIForm.Event EVT_RES_DECR = UIForm.Event.get ("res_panel_res_decr");

  /// <summary>
  /// Starts at Int32.MaxValue so the first setter call nearly always differs and writes the label;
  /// for example setGold(500, false) sees 500 != MaxValue and updates.
  /// </summary>
  private int _currGold = Int32.MaxValue;
  private int _currEther = Int32.MaxValue;
  private int _currLives = Int32.MaxValue;
  private int _currFriendPoints = Int32.MaxValue;
  private int _currCrystals = Int32.MaxValue;

  /// <summary>
  /// z-layer captured in onAwake and restored by setLayer(Layer.Default).
  /// </summary>
  private float defaultLayer;
  /// <summary>
  /// Highest round whose spawn effect has played, or -1 for none; m_lastNotGeneratedNumber tracks
  /// the highest round whose change effect has played.
  /// </summary>
  private int m_lastRoundNumber = -1;
  private int m_lastNotGeneratedNumber = -1;
  /// <summary>
  /// Records whether the last visibility pass chose crystals over friend points.
  /// </summary>
  private bool _lastShowCrystals;

  public void setLayer (Layer layer)
  {
    switch (layer) {
      case Layer.Default:
        zLayer        = defaultLayer;
        break;

      case Layer.MissionMap:
        // Placed one unit above ConsumWindow's layer.
        zLayer        = EoUIRoot.get<ConsumWindow>().zLayer + 1.0f;
        break;
    }
  }

  [GameTag(Tag_UIForm.Glyph_Slot01, Tag_UIForm.Glyph_Slot02, Tag_UIForm.Glyph_Slot03, Tag_UIForm.Glyph_Slot04, Tag_UIForm.Glyph_Slot05)]
  public ReadOnlyCollection<GlyphQueueSlot> glyphQueueSlots {
    get {return _glyphQueuePanel.Slots;}
  }

  /// <summary>
  /// Leaves out loot that is still pending; for example Ether 120 with EtherNotCollected 20 shows
  /// 100.
  /// </summary>
  protected int collectedEther
  {
    get {return UserData.Stats.Ether - LootManager.EtherNotCollected;}
  }

  protected int collectedHonorPoints
  {
    get {return UserData.Stats.FriendPoints - LootManager.FriendPointsNotCollected;}
  }

  protected int collectedCrystals
  {
    get {return UserData.Stats.Crystals - LootManager.CrystalsNotCollected;}
  }

  protected int collectedLives
  {
    get {return UserData.Stats.Lives - LootManager.LivesNotCollected;}
  }

  /// <summary>
  /// Does nothing when value equals currValue. Otherwise it counts the label up or down, or writes
  /// the value directly, plays the increase or decrease animation, writes the signed delta, and
  /// stores value into the caller's field through ref.
  /// </summary>
  public void setResources (UILabel label, UILabel deltaLabel, UIForm form, ref int currValue, int value, bool anim = true)
  {
    if (value != currValue) {
      var tweenLabel = label.GetComponent<TweenLabel>();

      // Stops any tween still running on the label before a new one starts or the value is written
      // directly.
      if (tweenLabel) {
        tweenLabel.enabled = false;
      }

      if (anim) {
        // Counts from the old cached value to the new one over one second, with ease-out.
        var tweener        = TweenLabel.Begin (label, 1.0f, currValue, value);
        tweener.method     = UITweener.Method.EaseOut;
      }
      else {
        label.applyLocalizeDefault (value);
      }

      if (anim) {
        if (value > currValue) {
          form.playAnimation (EVT_RES_INCR, true, true);
        }
        else {
          form.playAnimation (EVT_RES_DECR, true, true);
        }
      }

      if (deltaLabel != null) {
        var delta        = value - currValue;
        // Sign comes from the delta and magnitude from Mathf.Abs; going from 100 to 80 gives
        // "-20", from 80 to 100 gives "+20".
        deltaLabel.text  = string.Format ("{0}{1}", delta >= 0 ? "+" : "-", Mathf.Abs (delta));
      }

      // The next call compares against this stored value, so it must be updated for later changes
      // to be detected.
      currValue = value;
    }
  }

  public void setGold (int value, bool anim = true)
  {
    setResources (_goldLabel, _goldDeltaLabel, _goldForm, ref _currGold, value, anim);
  }

  public void setEther (int value, bool anim = true)
  {
    setResources (_etherLabel, _etherDeltaLabel, _etherForm, ref _currEther, value, anim);
  }

  public void setCrystals (int value, bool anim = true)
  {
    setResources (_crystalLabel, _crystalDeltaLabel, _crystalForm, ref _currCrystals, value, anim);
  }

  public void setFriendPoints (int value, bool anim = true)
  {
    setResources (_fpLabel, _fpDeltaLabel, _fpForm, ref _currFriendPoints, value, anim);
  }

  public void setLives (int value, bool anim = true)
  {
    setResources (_livesLabel, _livesDeltaLabel, _livesForm, ref _currLives, value, anim);
  }

  /// <summary>
  /// Toggles the glyph queue only when its active state changes, unless force is set; every
  /// activation also resets the panel.
  /// </summary>
  public void setGlyphQueueActive (bool active, bool force = false)
  {
    if (_glyphQueuePanel != null) {
      if (active != _glyphQueuePanel.gameObject.activeSelf || force) {
        _glyphQueuePanel.gameObject.SetActive (active);

        if (active) {
          _glyphQueuePanel.Reset ();
        }
      }
    }
  }

  /// <summary>
  /// Slot index is RoundNumber - 1, so round 1 is slot 0. Once the arena is past WaitForStart, the
  /// first roundNumber slots are marked Used. Only aggressor entries are applied.
  /// </summary>
  public void setGlyphQueueContent (ReadOnlyCollection<GlyphSpawnInfo> glyphQueue,
                                    int roundNumber)
  {
    if (Battle.arenaMain.ArenaState != ArenaMain.StateType.WaitForStart) {
      for (int i = 0; i < roundNumber; ++i) {
        _glyphQueuePanel.SetState (i, GlyphQueueSlot.State.Used, false);
      }
    }

    if (glyphQueue == null) {
      return;
    }

    bool animate = false;

    for (int i = 0; i < glyphQueue.Count; ++i) {
      GlyphSpawnInfo info = glyphQueue [i];

      if (info.Side == UnitSide.Agressor) {
        // An unspawned entry at or below the last spawned round means the queue has started over,
        // so both trackers reset.
        if (!info.Spawned && m_lastRoundNumber >= info.RoundNumber) {
          m_lastRoundNumber = -1;
          m_lastNotGeneratedNumber = -1;
        }

        bool flash = false;

        // The change effect plays once per round that is not yet generated. animate is never
        // cleared in the loop, so every later entry in this call also animates.
        if (!info.Generated && m_lastNotGeneratedNumber < info.RoundNumber) {
          _glyphQueuePanel.PlayChangeEffect (info.RoundNumber - 1, true);
          m_lastNotGeneratedNumber = info.RoundNumber;
          animate = true;
          flash = true;
        }

        _glyphQueuePanel.SetRace (info.RoundNumber - 1, info.Race, animate);
        _glyphQueuePanel.SetState (info.RoundNumber - 1, info.Spawned ? GlyphQueueSlot.State.Used : GlyphQueueSlot.State.Active, animate);

        if (flash) {
          _glyphQueuePanel.PlayFlashEffect (info.RoundNumber - 1, animate);
        }

        // Plays the spawn effect once per round, 4 units left of the glyph's cell; a spawned entry
        // needs Pos set, because Value is read.
        if (info.Spawned && m_lastRoundNumber < info.RoundNumber) {
          ArenaMain     arenaMain = Battle.arenaMain;
          var           cell      = arenaMain.Battlefield.GetCell(UnitSide.Agressor, info.Pos.Value) as CellLogic;

          m_lastRoundNumber = info.RoundNumber;
          _glyphQueuePanel.ShowEffect (info.Race, info.RoundNumber - 1, cell.View.WorldPosition + Vector3.left * 4.0f);
        }
      }
    }

    // Refreshes the widgets once, after all slots are updated.
    _glyphQueuePanel.invalidateWidgets ();
  }

  /// <summary>
  /// Sets the starting values without animation. Ether uses the collected amount, while crystals,
  /// lives and friend points use raw stats. Before DataSync is initialised, every resource form is
  /// hidden and only the glyph queue stays active.
  /// </summary>
  protected override void onWindowShow ()
  {
    sampleAnimation (EoUIRoot.EVT_START_BATTLE_PRESSED, SampleMethod.FirstFrame, true);

    if (DataSync.IsInit) {
      bool showCrystals = ((Battle.State != Battle.StateType.Idle || !DataSync.IsInit) && (Battle.arenaMain == null || Battle.arenaMain.ChestController == null)) && (battleResourceMode == Mode.Crystals);

      if (showCrystals) {
        ShowCrystals ();
        _lastShowCrystals = true;
      } else {
        ShowFriendPoints ();
        _lastShowCrystals = false;
      }

      setCrystals (UserData.Stats.Crystals, false);
      setEther (collectedEther, false);
      setGold (UserData.Stats.Gold, false);
      setLives (UserData.Stats.Lives, false);
      setFriendPoints (UserData.Stats.FriendPoints, false);

      // Written again as plain text because the setters skip the label when the cached value
      // already matches.
      _livesLabel.text = UserData.Stats.Lives.ToString ();
      _fpLabel.text    = UserData.Stats.FriendPoints.ToString ();

      // Lives and friend points panels only appear while a mission is current.
      ui_setActiveRec (_livesPanel, UserData.CurrentMission != null);
      ui_setActiveRec (_fpPanel, UserData.CurrentMission != null);
    } else {
      ui_setActiveRec (_goldForm, false);
      ui_setActiveRec (_etherForm, false);
      ui_setActiveRec (_livesForm, false);
      ui_setActiveRec (_fpForm, false);
      ui_setActiveRec (_crystalForm, false);
      ui_setActiveRec (_glyphQueuePanel, true);
    }
  }

  protected override void onWindowHidden ()
  {
    setLayer (Layer.Default);
  }

  /// <summary>
  /// In battle means the battle is not idle and an arena exists, or data is not yet synced, and
  /// there is no chest controller. In that state gold and ether are hidden and the glyph queue is
  /// shown.
  /// </summary>
  private void _updateState ()
  {
    var     arenaMain      = Battle.arenaMain;
    bool    isBattleState  = ((Battle.State != Battle.StateType.Idle && arenaMain != null) ||
                              !DataSync.IsInit) && (arenaMain == null || arenaMain.ChestController == null);

    ui_setActiveRec (_goldForm, !isBattleState);
    ui_setActiveRec (_etherForm, !isBattleState);

    setGlyphQueueActive (isBattleState);
  }

  private void ShowFriendPoints ()
  {
    ui_setActiveRec(_fpForm, true);
    ui_setActiveRec(_crystalForm, false);
  }

  /// <summary>
  /// The crystal form also depends on the ShowCrystals feature, so the crystal and friend-point
  /// forms can both end up hidden.
  /// </summary>
  private void ShowCrystals ()
  {
    ui_setActiveRec (_crystalForm, GameCore.isFeatureEnabled (GameFeature.ShowCrystals));
    ui_setActiveRec (_fpForm, false);
  }

  /// <summary>
  /// Called every frame. Outside battle, crystals stay shown while uncollected crystals remain or
  /// the crystal form is still animating, so the slot does not switch back in the middle of an
  /// increase. _updateState runs even before DataSync is initialised.
  /// </summary>
  protected override void onWindowUpdate ()
  {
    if (DataSync.IsInit) {
      bool    shouldShow;

      shouldShow = false;
      setEther (collectedEther);
      setCrystals (collectedCrystals);
      setGold (UserData.Stats.Gold);
      setLives (collectedLives);
      setFriendPoints (collectedHonorPoints);

      if (Battle.State != Battle.StateType.Idle) {
        if (Battle.arenaMain == null || Battle.arenaMain.ChestController == null) {
          if (battleResourceMode == Mode.Crystals) {
            shouldShow = true;
          }
        }
      } else {
        if (LootManager.CrystalsNotCollected > 0 || _crystalForm.isAnimationPlaying ()) {
          shouldShow = true;
        }
      }

      if (shouldShow) {
        ShowCrystals ();
        _lastShowCrystals = true;
      } else {
        ShowFriendPoints ();
        _lastShowCrystals = false;
      }
    }

    _updateState ();
  }

  protected override void onInitEvents ()
  {
    registerEvent (EVT_UNIT_ADDED);
    registerEvent (EoUIRoot.EVT_START_BATTLE_PRESSED);
    registerEvent (EVT_RES_INCR);
    registerEvent (EVT_RES_DECR);
    registerEvent (EoUIRoot.EVT_DECKBUILDING_ENABLED);
    registerEvent (EoUIRoot.EVT_DECKBUILDING_DISABLED);
  }

  /// <summary>
  /// Each resource collider opens the shared hint window for its own resource.
  /// </summary>
  protected override void onAwake ()
  {
    Action<UserResource>     showTooltip;

    showTooltip       = delegate(UserResource res) {
        // Converts the touch's screen position into a UI world point for the hint to anchor on.
        EoUIRoot.get<ResourcesPanelHint>().worldPos        = EoUIRoot.uiCamera.ScreenToWorldPoint (UICamera.currentTouch.pos);
        EoUIRoot.get<ResourcesPanelHint>().userResource    = res;
        EoUIRoot.get<ResourcesPanelHint>().show (UIWindow.WindowMode.Animated);
      };

    getEventListener (_goldCollider).onClick += delegate(GameObject go) {showTooltip (UserResource.GOLD);};
    getEventListener (_friendPointsCollider).onClick += delegate(GameObject go) {showTooltip (UserResource.FRIENDS_POINTS);};
    getEventListener (_etherCollider).onClick += delegate(GameObject go) {showTooltip (UserResource.ETHER);};
    getEventListener (_crystalCollider).onClick += delegate(GameObject go) {showTooltip (UserResource.CRYSTALS);};
    getEventListener (_livesCollider).onClick += delegate(GameObject go) {showTooltip (UserResource.LIVES);};

    defaultLayer = zLayer;
  }

  public List<Vector3> etherScreenPath
  {
    get {return getPathScreenPoints (_etherPath);}
  }

  public List<Vector3> goldScreenPath
  {
    get {return getPathScreenPoints (_goldPath);}
  }

  public List<Vector3> livesScreenPath
  {
    get {return getPathScreenPoints (_livesPath);}
  }

  public List<Vector3> friendPointsScreenPath
  {
    get {return getPathScreenPoints (_friendPointsPath);}
  }

  public GlyphQueuePanel glyphQueuePanel
  {
    get {return _glyphQueuePanel;}
  }
}
