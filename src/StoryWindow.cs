/*
 * Story dialog window that puts the text in a left or right StoryWindowPanel, under an anchor
 * picked from the screen that is active. param, name and text must be set before show. A
 * background click hides the window or passes the click to an active FocusWidget. The close
 * callback runs either in onWindowUpdate after the focus widget closes, or in onWindowHidden, and
 * m_closeCallbackDone keeps it from running in both.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoryWindow : UIWindow
{
  [SerializeField]
  private Transform _panelParent;

  [SerializeField]
  private StoryWindowPanel _leftPanel;

  [SerializeField]
  private StoryWindowPanel _rightPanel;

  [SerializeField]
  private UISprite _blackout;

  /// <summary>
  /// Each anchor array is indexed by _getCurrentAnchor with 0 for bottom and 1 for top, so it needs
  /// at least two entries.
  /// </summary>
  [SerializeField]
  private Transform[] _metagameAnchors;

  [SerializeField]
  private Transform[] _briefingAnchors;

  [SerializeField]
  private Transform[] _battleAnchors;

  [SerializeField]
  private Transform[] _fusionAnchors;

  [SerializeField]
  private Transform[] _fusionSelectAnchors;

  [SerializeField]
  private Transform[] _shopAnchors;

  [SerializeField]
  private Transform[] _defaultAnchors;

  /// <summary>
  /// Frame values are copied into both panels in onAwake, so later changes do not reach them.
  /// </summary>
  [SerializeField]
  private int _frameMinHeight = 126;

  [SerializeField]
  private int _framePadding = 64;

  [SerializeField]
  private int _frameBackgroundHorzPadding = 58;

  [SerializeField]
  private int _frameBackgroundMinWidth = 582;

  [SerializeField]
  private int _textBackgroundHorzPadding = 82;

  [SerializeField]
  private int _textMinScreenHorzPadding = 50;

  private FocusWidget m_focusWidget;
  private bool m_waitForFocusWidgetClosed;
  private bool m_closeCallbackDone;
  private FadeWidget _fadeWidget;

  public string text {get;set;}
  public DialogDataEntry param {get;set;}
  public string name {get;set;}

  public System.Action onCloseCallback;

  public UIFormEventListener getOnClickListener ()
  {
    if (backgroundCollider != null) {
      return getEventListener (backgroundCollider);
    }

    return null;
  }

  /// <summary>
  /// An active shop takes priority, then world state. In BattleArena, WaitForStart selects the
  /// briefing anchors. In Fusion, an active unit table selects the fusion-select anchors. Any other
  /// state uses the defaults.
  /// </summary>
  private Transform _getCurrentAnchor (bool isTop)
  {
    Transform[] anchors = _defaultAnchors;
    
    if (EoUIRoot.get<ShopWindow>().isActive()) {
      anchors = _shopAnchors;
    }
    else {
      switch (EtherWorldCore.worldState) {
        case EtherWorldCore.EtherWorldState.Building:
          anchors = _metagameAnchors;
          break;
        case EtherWorldCore.EtherWorldState.BattleArena:
          anchors = Battle.State != Battle.StateType.WaitForStart ? _battleAnchors : _briefingAnchors;
          break;
        case EtherWorldCore.EtherWorldState.Fusion:
          anchors = !EoUIRoot.get<UnitTableWindowDefault>().isActive() ? _fusionAnchors : _fusionSelectAnchors;
          break;
      }
    }

    return anchors[isTop ? 1 : 0];
  }

  public bool blackout {
    get {return false;}
    // Gets FadeWidget on first use; true fades in over 0.2 s to the configured dialog blackout.
    set {
      if (_fadeWidget == null) {
        _fadeWidget = EoUIRoot.get<FadeWidget>();
      }

      if (value) {
        _fadeWidget.FadeIn (0.2f, GameParamStorage.uiParam.dialogBlackout, null, true);
      } else {
        _fadeWidget.FadeOut (null);
      }
      
      if (_blackout != null) {
        _blackout.enabled = false;
      }
    }
  }

  /// <summary>
  /// With no active focus widget the click hides the window. Otherwise the background collider is
  /// switched off, the focus widget gets the click, and onWindowUpdate finishes closing.
  /// </summary>
  private void _onButtonClick (GameObject go)
  {
    if (m_focusWidget == null || !m_focusWidget.isActive()) {
      hide (WindowMode.Animated);
    } else {
      m_waitForFocusWidgetClosed = true;
      backgroundCollider.SetActive (false);
      EoUIRoot.get<FocusWidget>().EmulateButtonClick ();
    }
  }

  /// <summary>
  /// If the focus widget takes the press, the window waits for it to close.
  /// </summary>
  private void _onPress (GameObject go, bool isPress)
  {
    if (EoUIRoot.get<FocusWidget>().EmulatePress (isPress)) {
      m_waitForFocusWidgetClosed = true;
    }
  }

  protected override void onWindowHidden ()
  {
    blackout = false; 

    if (onCloseCallback != null && !m_closeCallbackDone) {
      onCloseCallback ();
    }
  }

  protected override void onWindowUpdate ()
  {
    // When the focus widget closes, onCloseCallback runs here before hide, and onWindowHidden
    // does not run it again.
    if (m_waitForFocusWidgetClosed && !m_focusWidget.isActive()) {
      // Turns back on the background collider that _onButtonClick switched off.
      m_waitForFocusWidgetClosed = false;
      backgroundCollider.SetActive (true);

      if (onCloseCallback != null) {
        onCloseCallback ();
      }
      m_closeCallbackDone = true;

      hide (WindowMode.Animated);
    }
  }

  /// <summary>
  /// Clears the wait and callback flags on every show, so a reused window can run its callback
  /// again.
  /// </summary>
  protected override void onWindowShow ()
  {
    m_focusWidget = EoUIRoot.get<FocusWidget>();
    m_waitForFocusWidgetClosed = false;
    m_closeCallbackDone = false;
    backgroundCollider.SetActive (true);

    bool    isTopPosition = param.IsTopPosition;

    // Moves the panel under the chosen anchor and snaps it onto the anchor.
    _panelParent.parent         = _getCurrentAnchor (isTopPosition);
    _panelParent.localPosition  = Vector3.zero;

    if (param.IsRightPosition) {
      _rightPanel.gameObject.SetActive (true);
      _leftPanel.gameObject.SetActive (false);
      _rightPanel.setContent (name, text, param);
    } else {
      _leftPanel.gameObject.SetActive (true);
      _rightPanel.gameObject.SetActive (false);
      _leftPanel.setContent (name, text, param);
    }
  }

  /// <summary>
  /// Copies the shared frame layout into both panels and routes clicks, presses and the Back button
  /// through the background collider.
  /// </summary>
  protected override void onAwake ()
  {
    List<StoryWindowPanel>      panels;

    panels = new List<StoryWindowPanel>();

    panels.Add (_leftPanel);
    panels.Add (_rightPanel);

    foreach (var panel in panels) {
      panel.frameMinHeight                = _frameMinHeight;
      panel.framePadding                  = _framePadding;
      panel.frameBackgroundHorzPadding    = _frameBackgroundHorzPadding;
      panel.frameBackgroundMinWidth       = _frameBackgroundMinWidth;
      panel.textBackgroundHorzPadding     = _textBackgroundHorzPadding;
      panel.textMinScreenHorzPadding      = _textMinScreenHorzPadding;
    }

    getEventListener (backgroundCollider).onClick += _onButtonClick;
    getEventListener (backgroundCollider).onPress += _onPress;

    bindInputEvent (InputEvent.ButtonBack, backgroundCollider);
  }

  /// <summary>
  /// Triggers the same click handler a player tap would, passing the listener's own game object.
  /// </summary>
  public override void executeBotAction ()
  {
    if (backgroundCollider != null) {
      UIFormEventListener     listener;

      listener = getEventListener (backgroundCollider);

      if (listener != null) {
        listener.onClick (listener.gameObject);
      }
    }
  }
}
