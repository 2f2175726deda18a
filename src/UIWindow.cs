/*
 * Drives a UI window through a fixed lifecycle. show() and hide() set the window state, and the
 * windowState setter calls _onWindowStateChanged, which does the work for that state and then sets
 * the next one. Most transitions therefore chain synchronously inside a single call. Only
 * ShowAnimation and HideAnimation last across frames; there onUpdate polls the animation
 * components or advances an alpha tween before moving on. windowLock is raised while the window
 * shows or hides, so isLocked reports a busy window, and while Active and topmost the window
 * matches key releases against the bindings added through bindInputEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Logic;
using Audio;
using Common;
using Common.Logger;

[RequireComponent(typeof(UIPanel))]
public abstract class UIWindow : UIForm
{
    #region Nested types

    /// <summary>
    /// One key binding. Each bindInputEvent overload fills the key code and one of button, collider
    /// or action, and _processInput fires whichever targets are non-null when that key is released.
    /// </summary>
    private class KeyBind
    {
        public KeyCode keyCode;
        public UIButton2 button;
        public Collider collider;
        public Action action;
    }

    /// <summary>
    /// Lifecycle order when showing is Idle, PreInit, ContentInit, ShowAnimation (animated only),
    /// InitComplete, Active. Hiding goes PreShutdown, HideAnimation (animated only),
    /// ShutdownComplete, then back to Idle.
    /// </summary>
    public enum WindowState
    {
        Idle,
        PreInit,
        ContentInit,
        ShowAnimation,
        InitComplete,
        Active,
        PreShutdown,
        HideAnimation,
        ShutdownComplete
    }

    public enum WindowMode
    {
        NotAnimated,
        Animated
    }

    public enum InputEvent
    {
        ButtonBack
    }

    /// <summary>
    /// None makes show and hide turn an Animated request into NotAnimated. AnimationComponents
    /// waits on playAnimation, and AlphaTween fades alpha over ALPHA_TWEEN_D of accumulated
    /// realTimeDelta.
    /// </summary>
    public enum AnimationType
    {
        AnimationComponents,
        AlphaTween,
        None
    }

    /// <summary>
    /// Used only by validateBySampling, when a window is shown without animation.
    /// </summary>
    public enum ValidationMethod
    {
        None,
        SampleShowAnimationFirstFrame,
        SampleShowAnimationLastFrame,
        SampleHideAnimationFirstFrame,
        SampleHideAnimationLastFrame,
    }
    #endregion

    #region Delegates
    /// <summary>
    /// Invoked at the very end of ShutdownComplete, after the state is already Idle, so a handler
    /// may call show again.
    /// </summary>
    public Action onClose;
    #endregion

    // ====== ====== ====== ======
    //       Inspector vars
    // ====== ====== ====== ======
    [SerializeField, HideInInspector] public float zLayer;
    [SerializeField, HideInInspector] public bool blockEventsOnAnimations = true;
    [SerializeField, HideInInspector] public bool blockWindowQueue;
    [SerializeField, HideInInspector] public bool disableMainCamera;
    [SerializeField, HideInInspector] public bool skippableAnimations;
    [SerializeField, HideInInspector] public AnimationType animationType = AnimationType.AlphaTween;
    [SerializeField, HideInInspector] public ValidationMethod validationMethod;
    [SerializeField, HideInInspector] public bool createBackgroundCollider = true;
    [SerializeField, HideInInspector] public bool createBackgroundSprite;
    [HideInInspector, SerializeField] public UISprite backgroundSprite;
    [SerializeField, HideInInspector] public MgSound onShowSound;
    [SerializeField, HideInInspector] public MgSound onHideSound;
    [HideInInspector, SerializeField] public bool ignoreSpecialInputEvents;
    [HideInInspector] public bool useAnchors = true;

    // ====== ====== ====== ======
    //          Variables
    // ====== ====== ====== ======
    private float                   _tweenTimeLeft;
    /// <summary>
    /// A counter rather than a flag. With blockEventsOnAnimations set, PreInit and PreShutdown each
    /// add one and InitComplete subtracts one. ShutdownComplete sets it back to zero.
    /// </summary>
    private int                     _windowLock;
    private WindowState             _state;
    /// <summary>
    /// Optional task passed to show; its removeTask is called when the window reaches
    /// ShutdownComplete.
    /// </summary>
    protected LogicTask             logicTask;
    protected GameObject            backgroundCollider;
    private static readonly Logger  _log = Logger.@get(typeof (UIWindow));
    private bool                    _isInit;

    public Action<WindowState>      onStateChange;

    private readonly List<KeyBind>  _keyBinds = new List<KeyBind>();

    /// <summary>
    /// Length of the alpha fade, in the same units as realTimeDelta; _tweenTimeLeft starts at this
    /// value and counts down.
    /// </summary>
    private static readonly float   ALPHA_TWEEN_D = 0.13f;
    /// <summary>
    /// The negative depth places the generated background collider beneath the window's widgets at
    /// depth zero or more; the sprite depth below does the same for the background sprite.
    /// </summary>
    private static readonly int     BACKGROUND_COLLIDER_DEPTH = -5;
    private static readonly int     BACKGROUND_SPRITE_DEPTH = -5;

    protected WindowMode            mode { get; private set; }
    /// <summary>
    /// Reads and writes the active flag of backgroundSprite's GameObject, so backgroundSprite must
    /// be set, as Awake does when createBackgroundSprite is on.
    /// </summary>
    public bool backgroundSpriteEnabled { get { return backgroundSprite.gameObject.activeSelf; } set { backgroundSprite.gameObject.SetActive(value); } }

    private Color                   _lastGlobalColor = Color.white;
    private Color                   _globalColor = Color.white;
    public Color                    globalColor { get { return _globalColor; } set { _globalColor = value; } }

    /// <summary>
    /// Setting an equal value does nothing. Otherwise, listeners run in a fixed order: EoUIRoot
    /// (outside the editor UI scene), then onStateChange, then _onWindowStateChanged, which may set
    /// the state again. Because of this, external listeners see every intermediate state even when
    /// several transitions happen inside one call.
    /// </summary>
    public WindowState              windowState
    {
        get { return _state; }
        private set  
        { 
            if (_state != value)
            {
                _state = value;

                if (!EoUIRoot.isEditorUiScene())
                {
                    EoUIRoot.onWindowStateChange(this);
                }

                if (onStateChange != null)
                    onStateChange(value);

                _onWindowStateChanged();
            }
        }
    }

    public int windowLock
    {
        get { return _windowLock; }
        set
        {
            _log.Assert(value > -1, "Assert!");
            _windowLock = value;
        }
    }

    public sealed override bool isLocked            { get { return windowLock > 0; } }


    // ====== ====== ====== ======
    //          Publics
    // ====== ====== ====== ======
    public void show(WindowMode mode = WindowMode.Animated, LogicTask logicTask = null)
    {
        // Ignored unless the window is Idle, so a second show while showing or hiding is dropped.
        if (windowState != WindowState.Idle)
            return;
        // With no animation type there is nothing to wait for, so an Animated request becomes
        // NotAnimated and ContentInit goes straight on to InitComplete.
        if (animationType == AnimationType.None)
            if (mode == WindowMode.Animated)
                mode = WindowMode.NotAnimated;
        this.mode = mode;
        this.logicTask = logicTask;
        // Setting PreInit runs the whole not-animated show chain up to Active before show returns;
        // an animated show stops at ShowAnimation.
        windowState = WindowState.PreInit;
    }
    
    public void hide(WindowMode mode = WindowMode.Animated)
    {
        // Accepted only while Active or during either animation; Idle and the transient states are
        // ignored.
        if (windowState != WindowState.Active && windowState != WindowState.ShowAnimation && windowState != WindowState.HideAnimation)
            return;
        if (animationType == AnimationType.None)
            if (mode == WindowMode.Animated)
                mode = WindowMode.NotAnimated;
        this.mode = mode;
        // Interrupting a show first passes through InitComplete. That releases the lock taken at
        // PreInit, calls onWindowShown and enters Active before the shutdown begins.
        if (windowState == WindowState.ShowAnimation)
            windowState = WindowState.InitComplete;
        windowState = WindowState.PreShutdown;
    }

    public virtual bool isActive()              { return windowState == WindowState.Active; }
    public virtual bool isIdle()                { return windowState == WindowState.Idle; }


    // ====== ====== ====== ======
    //       Virtual methods
    // ====== ====== ====== ======
    protected virtual           void onWindowShow()  { }
    protected virtual           void onWindowShown() { }
    protected virtual           void onWindowHide()  { }
    protected virtual           void onWindowHidden(){ }
    protected virtual           void onWindowUpdate(){ }


    // ====== ====== ====== ======
    //       Update methods
    // ====== ====== ====== ======
    public void applyAnchors()
    {
        // Each UIAnchor is enabled just long enough for one Update and then disabled again, so
        // anchors are applied once per call instead of every frame.
        Common.GoHelper.iterateThroughChilds<UIAnchor>(gameObject, null, item =>
        {
            item.enabled = true;
            item.Update();
            item.enabled = false;
        });
    }

    public void applyStretches()
    {
        // UIStretch components keep their enabled state; this only forces an immediate Update.
        Common.GoHelper.iterateThroughChilds<UIStretch>(gameObject, null, item =>
        {
            item.Update();
        });
    }

    /// <summary>
    /// ButtonBack maps to Escape; any other value yields KeyCode.None.
    /// </summary>
    public static KeyCode getKeyCodeForInput(InputEvent evt)
    {
        switch (evt)
        {
            case InputEvent.ButtonBack:
                return KeyCode.Escape;
        }
        return KeyCode.None;
    }

    protected void bindInputEvent(InputEvent evt, UIButton2 button)
    {
        _keyBinds.Add(new KeyBind() { keyCode = getKeyCodeForInput(evt), button = button });
    }

    protected void bindInputEvent(InputEvent evt, Collider collider)
    {
        _keyBinds.Add(new KeyBind() { keyCode = getKeyCodeForInput(evt), collider = collider });
    }

    protected void bindInputEvent(InputEvent evt, GameObject gameObject)
    {
        // Takes the GameObject's own collider. If it has none, the binding holds only a null
        // collider and _processInput fires nothing for it.
        _keyBinds.Add(new KeyBind() { keyCode = getKeyCodeForInput(evt), collider = gameObject.collider });
    }

    protected void bindInputEvent(InputEvent evt, Action action)
    {
        _keyBinds.Add(new KeyBind() { keyCode = getKeyCodeForInput(evt), action = action });
    }

    // ====== ====== ====== ======
    //          Overvrides
    // ====== ====== ====== ======
    public override void applyColor()
    {
        // When parentParamObjReplacement is set, the base class computes the colors. Otherwise,
        // with inheritColor, globalColor multiplies color channel by channel; for example, a
        // globalColor alpha of 0.5 over an opaque color gives a final alpha of 0.5.
        if (parentParamObjReplacement)
        {
            base.applyColor();
            return;
        }
            finalColor_value = inheritColor ? (globalColor * color) : color;
            finalSaturate_value = saturate;
    }

    protected sealed override void onUpdate()
    {
        // Both modes call onWindowUpdate, once per onUpdate in every state, before the animation
        // step runs.
        switch (mode)
        {
            case WindowMode.NotAnimated: onWindowUpdate(); break;
            case WindowMode.Animated: goto case WindowMode.NotAnimated;
        }

        switch (windowState)
        { 
            case WindowState.ShowAnimation: 
                switch (animationType)
            { 
                    case AnimationType.AnimationComponents:
                    // With skippableAnimations set, a mouse-button release calls skipAnimation,
                    // and isAnimationPlaying is checked in the same update.
                    if (skippableAnimations && Input.GetMouseButtonUp(0))
                        skipAnimation();
                    if (!isAnimationPlaying())
                        windowState = WindowState.InitComplete;
                        break;

                    case AnimationType.AlphaTween:
                        if (_tweenTimeLeft > 0)
                        {
                            // Fade in: with _tweenTimeLeft at ALPHA_TWEEN_D alpha is 0, at half of
                            // it alpha is 0.5, and it nears 1 as the time runs out. The time is
                            // decremented after alpha is set.
                            alpha = Mathf.Lerp(1, 0, _tweenTimeLeft / ALPHA_TWEEN_D);
                            _tweenTimeLeft -= realTimeDelta;
                        }
                        else
                        {
                            // Alpha is forced to exactly 1 because the last lerp step can stop
                            // short of it.
                            alpha = 1;
                            windowState = WindowState.InitComplete;
                        }
                        break;
            } 
                break;

            case WindowState.HideAnimation:
                switch (animationType)
                {
                    case AnimationType.AnimationComponents:
                    if (!isAnimationPlaying())
                        windowState = WindowState.ShutdownComplete;
                        break;

                    case AnimationType.AlphaTween:
                        if (_tweenTimeLeft > 0)
                        {
                            // Fade out mirrors the show: alpha starts at 1 and falls toward 0 as
                            // _tweenTimeLeft shrinks, then is forced to 0 below.
                            alpha = Mathf.Lerp(0, 1, _tweenTimeLeft / ALPHA_TWEEN_D);
                            _tweenTimeLeft -= realTimeDelta;
                        }
                        else
                        {
                            alpha = 0;
                            windowState = WindowState.ShutdownComplete;
                        }
                        break;
                }
                break;
        }

        // Called on every update, but _processInput acts only when the window is Active and
        // topmost.
        _processInput();
    }

    protected sealed override void Awake()
    {
        // Created only when no collider is set yet. A child widget gets a BoxCollider and a
        // UIStretch that fits it to the window's GameObject on both axes. Its enabled state copies
        // this component's.
        if (createBackgroundCollider && backgroundCollider == null)
        {
            UIWidget widget = NGUITools.AddWidget<UIWidget>(gameObject);
            backgroundCollider = widget.gameObject;
            BoxCollider collider = NGUITools.AddWidgetCollider(backgroundCollider);
            UIStretch stretch = backgroundCollider.AddComponent<UIStretch>();
            stretch.targetType = UIStretch.Target.GameObject;
            stretch.style = UIStretch.Style.Both;
            widget.name = "Background Collider";
            widget.depth = BACKGROUND_COLLIDER_DEPTH;
            widget.ResizeCollider();
            widget.enabled = enabled;
            collider.enabled = enabled;
        }
        if (createBackgroundSprite && backgroundSprite == null)
        {
            // The atlas, sprite name and color come from GameParamStorage.uiParam, and the stretch
            // makes the sprite fill the window.
            backgroundSprite = NGUITools.AddSprite(gameObject, GameParamStorage.uiParam.windowBackgroundAtlas, GameParamStorage.uiParam.windowBackgroundSpriteName);
            backgroundSprite.color = GameParamStorage.uiParam.windowBackgroundColor;
            UIStretch stretch = backgroundSprite.gameObject.AddComponent<UIStretch>();
            stretch.targetType = UIStretch.Target.GameObject;
            stretch.style = UIStretch.Style.Both;
            backgroundSprite.name = "Background Sprite";
            backgroundSprite.depth = BACKGROUND_SPRITE_DEPTH;
            backgroundSprite.enabled = enabled;
        }
        // base.Awake runs only after the background objects exist.
        base.Awake();
    }

    /// <summary>
    /// Each case does its work and then sets the next state, which re-enters this method. For
    /// example, the PreInit case has already run ContentInit, and on the not-animated path
    /// InitComplete and Active too, by the time it reaches its own break.
    /// </summary>
    private void _onWindowStateChanged()
    {
        switch (windowState)
        {
            case WindowState.PreInit:
                if (!_isInit)
                {
                    _isInit = true;
                }

                if (blockEventsOnAnimations)
                    windowLock++;

                //Start from the beginning (only for NGUI native use).
                alpha = 1;
                //Force all components on/off for once at startup (only for NGUI native use).
                Common.GoHelper.ui_setActiveRec(this, true);

                // Both modes share this body: traverseTree, then onWindowShow, then the show sound
                // unless it is MgSound.UNKNOWN.
                switch (mode)
                {
                    case WindowMode.NotAnimated: 
                        traverseTree();
                        onWindowShow();
                        if (onShowSound != MgSound.UNKNOWN)
                        {
                            SoundManager.Singleton.PlaySoundOneShot(onShowSound);
                        }
                        break;
                    case WindowMode.Animated: goto case WindowMode.NotAnimated;
                }
                windowState = WindowState.ContentInit;
                break;

            case WindowState.ContentInit:
                //All content initializations...
                applyStretches();
                if (useAnchors) applyAnchors();
                applyTables();
                applyAligners();

                if (backgroundCollider)
                    backgroundCollider.GetComponent<UIWidget>().ResizeCollider();
                if (backgroundSprite)
                    backgroundSprite.spriteName = GameParamStorage.uiParam.windowBackgroundSpriteName;

                traverseTree();
                
                switch (mode)
                {
                    case WindowMode.Animated:
                        switch (animationType)
                        {
                            case AnimationType.AnimationComponents: playAnimation(Event.showEvent, true, true); break;
                            case AnimationType.AlphaTween:
                                // The tween starts fully transparent, and onUpdate fades it in.
                                _tweenTimeLeft = ALPHA_TWEEN_D;
                                alpha = 0;
                                break;
                        }
                        windowState = WindowState.ShowAnimation;
                        break;

                    case WindowMode.NotAnimated: 
                        // Not animated: the content is validated by sampling, and setting
                        // InitComplete calls onWindowShown and reaches Active at once.
                        validateBySampling(validationMethod); windowState = WindowState.InitComplete;
                        break;
                }

                // These run after the nested transitions return. On the not-animated path, the
                // window is therefore already Active and onWindowShown has already run.
                propagateColor();
                propagateStatic();
                refreshPanels();
                break;

            case WindowState.InitComplete:
                // Releases the lock taken in PreInit.
                if (blockEventsOnAnimations)
                    windowLock--;
                onWindowShown();
                windowState = WindowState.Active;
                break;

            case WindowState.PreShutdown:
                if (blockEventsOnAnimations)
                    windowLock++;

                // onWindowHide and the hide sound come before any animation starts; the sound is
                // skipped when it is MgSound.UNKNOWN.
                onWindowHide();
                if (onHideSound != MgSound.UNKNOWN)
                {
                    SoundManager.Singleton.PlaySoundOneShot(onHideSound);
                }
                switch (mode)
                {
                    case WindowMode.Animated:
                        switch (animationType)
                        {
                            case AnimationType.AnimationComponents: playAnimation(Event.hideEvent, true, true); break;
                            // Only the timer is set here. Alpha is not reset, and the first
                            // HideAnimation step in onUpdate sets it to 1.
                            case AnimationType.AlphaTween: _tweenTimeLeft = ALPHA_TWEEN_D;break;
                        }
                        windowState = WindowState.HideAnimation;
                        break;
                    case WindowMode.NotAnimated:
                        windowState = WindowState.ShutdownComplete;
                        break;
                }
                break;

            case WindowState.ShutdownComplete:
                switch (mode)
                {
                    case WindowMode.NotAnimated: onWindowHidden(); break;
                    case WindowMode.Animated: goto case WindowMode.NotAnimated;
                }

                // Deactivates the window's UI tree after onWindowHidden has run.
                Common.GoHelper.ui_setActiveRec(this, false);

                // Set to zero rather than decremented, clearing every increment at once.
                if (blockEventsOnAnimations)
                    windowLock = 0;

                if (logicTask != null)
                    logicTask.removeTask();

                // Idle is set before onClose so a close handler can show the window again.
                windowState = WindowState.Idle;

                if (onClose != null)
                    onClose();
                break;
            }       
    }







    // ====== ====== ====== ======
    //             Input
    // ====== ====== ====== ======
    private void                    _processInput()
    {
        // Only the topmost Active window handles keys, so windows stacked beneath it do not react
        // to the same release.
        if (windowState == WindowState.Active && EoUIRoot.topWindow == this)
        {
            foreach (KeyBind kb in _keyBinds)
                if (Input.GetKeyUp(kb.keyCode))
                {
					// This check applies while AndroidBackEnabledMissionId is positive and not
					// among the user's completed missions. In that case, a bound key release
					// minimizes the app and this binding's targets are skipped; later bindings are
					// still checked.
					if (DataSync.IsInit && DataSync.UserStats.HasWorkingCopy && GameParamStorage.mgCommonParam.AndroidBackEnabledMissionId > 0 && !UserData.Stats.CompletedMissions.Contains(GameParamStorage.mgCommonParam.AndroidBackEnabledMissionId))
					{
						GameCore.Instance.minimizeApp();
						continue;
					}

                    // A button fires its onAction only when it is enabled, UI-active and active in
                    // the hierarchy. A collider fires its event listener's onClick with its
                    // GameObject, and a plain action is called directly.
                    if (kb.button != null && kb.button.isEnabled && UIForm.ui_isActive(kb.button) && kb.button.gameObject.activeInHierarchy)
                        if (kb.button.onAction != null)
                            kb.button.onAction();
                    if (kb.collider != null && kb.collider.gameObject.activeInHierarchy)
                        if (getEventListener(kb.collider).onClick != null)
                            getEventListener(kb.collider).onClick(kb.collider.gameObject);
                    if (kb.action != null)
                        kb.action();
                }
        }
    }

	public virtual void executeBotAction()
	{

	}
}
