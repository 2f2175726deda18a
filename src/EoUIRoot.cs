/*
 * Boots and manages the NGUI-based UI as a singleton MonoBehaviour. On Awake it picks SD or HD
 * texture paths from the screen height, clears the window root, creates a loading screen, then
 * registers and hides the child windows; loadData later loads the remaining windows from an
 * additive merged scene or from Resources. Windows live in static dictionaries keyed by their
 * concrete type, so there is one window per type, and get<T> can create a window lazily from a
 * stored prefab. onWindowStateChange, given a window whose state changed, maintains the active
 * list, the queue-block and main-camera counters, and calls repositionWindows to restack z
 * positions and depths. Update handles the debug keys and reapplies anchors after orientation or
 * resolution changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DebugUtils;
using UnityEngine;
using System.Collections;
using Object = UnityEngine.Object;
using Common;
using Logic;

public class EoUIRoot : MonoBehaviour
{
	/// <summary>
	/// Selects which texture path sets setDefMode hands to UITexture, and which container load mode
	/// it uses.
	/// </summary>
	public enum DefMode
	{
		SD,
		SDAndHDFromResources,
		HDFromBundles
	}
	
	public const int UI_LAYER = 8; // same as NGUI's
	/// <summary>
	/// getCameraForLayer maps this layer to uiSecondCamera, and UI_LAYER to uiCamera.
	/// </summary>
	public const int UI_SECOND_LAYER = 11;
	public const int UI_LAYER_PLUS_ONE = 16;
	public const int UI_LAYER_PLUS_TWO = 17;
	/// <summary>The layer of the metagame's menu area (MetagamePanel): drawn by the UI camera.</summary>
	public const int LAYER_MENUAREA = UI_LAYER;
	public const string UI_SCENE_NAME = "UI";
	public const string UI_SCENE_MERGED_NAME = "UI_merged";
	/// <summary>
	/// Set by repositionWindows to the last window in zLayer order that does not ignore special
	/// input events; it keeps its previous value when the active list becomes empty, because
	/// repositionWindows returns early then.
	/// </summary>
	public static UIWindow topWindow;

	/// <summary>
	/// Set by setResolution; Update clears it and starts a coroutine that refreshes anchors one
	/// frame later.
	/// </summary>
	private bool _refreshAnchorsNextFrame = false;

	[SerializeField]
	private UIRoot _uiRoot;
	[SerializeField]
	private Camera _uiCamera;
	[SerializeField]
	private DebugGui _debugGui;
	[SerializeField]
	private Color32 _disabledAbilityTint = Color.white;
	[SerializeField]
	private float _disabledAbilitySaturation;
	[SerializeField]
	private Color32 _disabledUnitTint = Color.white;
	[SerializeField]
	private float _disabledUnitSaturation;
	[SerializeField]
	private Transform _windowRoot;
	[SerializeField]
	private bool _loadWindowPrefabs;

	[SerializeField]
	private Camera m_boosterCamera;

	public static bool USE_ASSETBUNDLES = true;
	/// <summary>
	/// Chooses between loading the merged additive scene and loading prefabs from Resources in
	/// _loadDataCoroutine.
	/// </summary>
	public static bool USE_MERGED_UI = true;
	/// <summary>
	/// When true, _initWindowsFromAssets only stores prefabs in _prefabs, and get&lt;T&gt;
	/// instantiates a window on its first request.
	/// </summary>
	public static bool INSTANTIATE_WHEN_REQUESTED = false;
	public static readonly string UI_SCENE_PATH = "assets/scenes/Adventure/UI.unity";
	public static readonly string UI_SCENE_MERGED_PATH = "assets/scenes/Adventure/UI_merged.unity";
	public static readonly string UI_WINDOWS_PATH = "UI/Windows";
	public static readonly string UI_DEBUG_WINDOWS_PATH = "UI/DebugWindows";
	public static readonly string UI_WINDOWS_LIST_FILENAME = "loadlist";
	public static bool LOAD_MISSION_MAP_ON_START = true;
	public static bool UNLOAD_MISSION_MAP_ON_HIDE = false;
	/// <summary>
	/// After a lazy instantiation, the prefab entry is set to null and unused assets are unloaded;
	/// the type is then found in _instances first, so the null entry is not read again.
	/// </summary>
	public static bool UNLOAD_PREFABS = true;

	private static EoUIRoot _instance;
	public static UIRoot uiRoot;

	private readonly static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(EoUIRoot));

	/// <summary>
	/// Event identifiers broadcast through fireEvent to the currently active windows.
	/// </summary>
	public static readonly UIForm.Event EVT_BRIEFING_BOARD_CHANGE = new UIForm.Event("BRIEFING_BOARD_CHANGE");
	public static readonly UIForm.Event EVT_BLOCK_REPICK = new UIForm.Event("BLOCK_REPICK");
	public static readonly UIForm.Event EVT_BOSS_EMERGES = new UIForm.Event("BOSS_EMERGES");
	public static readonly UIForm.Event EVT_BOSS_DEFEATED = new UIForm.Event("BOSS_DEFEATED");
	public static readonly UIForm.Event EVT_BOSS_NOT_DEFEATED = new UIForm.Event("BOSS_NOT_DEFEATED");
	public static readonly UIForm.Event EVT_START_BATTLE_PRESSED = new UIForm.Event("START_BATTLE_PRESSED");
	public static readonly UIForm.Event EVT_SHOW_BATTLE_DEBRIEFING = new UIForm.Event("SHOW_BATTLE_DEBRIEFING");
	public static readonly UIForm.Event EVT_QUEST_COMPLETED_EVENT = new UIForm.Event("MAIN_QUEST_COMPLETED");
	public static readonly UIForm.Event EVT_BOSS_SPAWNED_EVENT = new UIForm.Event("BOSS_SPAWNED_EVENT");
	public static readonly UIForm.Event EVT_DECKBUILDING_ENABLED = new UIForm.Event("DECKBUILDING_ENABLED");
	public static readonly UIForm.Event EVT_DECKBUILDING_DISABLED = new UIForm.Event("DECKBUILDING_DISABLED");
	public static readonly UIForm.Event EVT_ABILITY_SLOT_CLICKED = new UIForm.Event("ABILITY_SLOT_CLICKED");
	public static readonly UIForm.Event EVT_GAME_IS_ONLINE = new UIForm.Event("GAME_IS_ONLINE");
	public static readonly UIForm.Event EVT_GAME_IS_OFFLINE = new UIForm.Event("GAME_IS_OFFLINE");

	public static readonly UIForm.Event EVT_AUTO_BUILDING_DONE = new UIForm.Event("AUTO_BUILDING_DONE");

	/// <summary>
	/// Both maps are keyed by the window's concrete type, so at most one prefab and one instance
	/// exist per type.
	/// </summary>
	private static Dictionary<Type, UIWindow> _prefabs = new Dictionary<Type, UIWindow>();
	private static Dictionary<Type, UIWindow> _instances = new Dictionary<Type, UIWindow>();

	private static ScreenOrientation _currScreenOrientation = ScreenOrientation.Unknown;

	/// <summary>
	/// Starting z for the window stack in repositionWindows; ADDDELTA is the extra gap left after
	/// each window's depth extent.
	/// </summary>
	private static readonly Vector3 FOREGROUND_WINDOW_POSITION = new Vector3(0, 0, 100);
	private static readonly int ADDDELTA = 50;

	/// <summary>
	/// Kept in the order windows entered ContentInit; repositionWindows sorts a view of it by
	/// zLayer without reordering the list itself.
	/// </summary>
	public static List<UIWindow> _activeWindows = new List<UIWindow>();

	private static bool _isUiRendered = true;

	private static Camera _mainCamera = null;
	/// <summary>
	/// Number of Active windows that asked for the main camera to be off; the camera is enabled
	/// only while this is zero.
	/// </summary>
	private static int _disableMainCameraCount = 0;

	public static bool uiRootIsReady = false;
	public static bool uiIsReady = false;

	/// <summary>
	/// True while at least one window with blockWindowQueue is between ContentInit and
	/// ShutdownComplete.
	/// </summary>
	public static bool windowQueueLocked
	{
		get { return blockQueue > 0; }
	}

	private static int _blockQueue = 0;

	public Camera boosterCamera
	{
		get { return m_boosterCamera; }
	}

	public static EoUIRoot instance
	{
		get { return _instance; }
	}

	public static UIButtonManager uiFormManager
	{
		get; private set;
	}

	public static UIWidgetManager uiWidgetManager
	{
		get; private set;
	}

	public static bool isUiRendered
	{
		get { return _isUiRendered; }
		private set { _isUiRendered = value; }
	}

	private static int _disableMainCamera
	{
		get { return _disableMainCameraCount; }
		set
		{
			// Negative values are rejected with an error and the counter is left unchanged.
			if (value < 0)
			{
				Debug.LogError("Error!");
				return;
			}
			// The camera is captured only while the count is still zero, before it gets disabled.
			// Example: 0→1 caches the camera and disables it, 1→2 keeps it off, 2→1 keeps it off,
			// 1→0 re-enables the cached camera.
			if (_disableMainCameraCount == 0)
			{
				_mainCamera = Camera.main;
			}
			_disableMainCameraCount = value;
			if (_mainCamera)
			{
				_mainCamera.enabled = _disableMainCameraCount == 0;
			}
		}
	}

	public static int blockQueue
	{
		get { return _blockQueue; }
		private set { _blockQueue = value; }
	}

	public static Camera uiCamera
	{
		get
		{
            if (instance != null)
            {
                return instance._uiCamera;
            }
            // Without an instance it falls back to the NGUI camera drawing layer 8 (UI_LAYER), or
            // null if none exists.
            UICamera camera = UICamera.FindCameraForLayer(8);
            return camera==null?null:camera.cachedCamera;
            
		}
	}

    public static Camera uiSecondCamera
    {
        get
        {
            return MetagameGui.MainCamera == null ? null : MetagameGui.MainCamera.SecondCamera;
        }
    }

	public static Camera getCameraForLayer(int layer)
	{
		if (layer == UI_LAYER)
		{
			return uiCamera;
		}
		if (layer == UI_SECOND_LAYER)
		{
			return uiSecondCamera;
		}
		// Any layer other than the two UI layers has no camera.
		return null;
	}

	public bool loadWindowPrefabs
	{
		get { return _loadWindowPrefabs; }
		set { _loadWindowPrefabs = value; }
	}

	/// <summary>
	/// With onlyTexturePath true, only the texture path list is reset and container.loadAll is
	/// skipped. Union keeps first-seen order and drops duplicates, so in HD mode the bundle paths
	/// come before the HD resource paths, which come before the SD paths.
	/// </summary>
	public static void setDefMode(DefMode mode, bool onlyTexturePath = false)
	{
		switch (mode)
		{
			case DefMode.SD:
				{
					var container = UIResourcesContainer.getContainer();
					if (!onlyTexturePath)
					{
						container.loadAll(UIResourcesContainer.Mode.SD);
					}
					UITexture.SetTexturePath(container.textureSDPaths.ToArray());
					break;
				}
			case DefMode.SDAndHDFromResources:
				{
					var container = UIResourcesContainer.getContainer();
					if (!onlyTexturePath)
					{
						container.loadAll(UIResourcesContainer.Mode.SD);
					}
					UITexture.SetTexturePath(container.textureHDInResourcesPaths.Union(container.textureSDPaths).ToArray());
					break;
				}
			case DefMode.HDFromBundles:
				{
					var container = UIResourcesContainer.getContainer();
					if (!onlyTexturePath)
					{
						container.loadAll(UIResourcesContainer.Mode.HD);
					}
					UITexture.SetTexturePath(
						container.textureHDInBundlePaths.Union(container.textureHDInResourcesPaths).Union(container.textureSDPaths).ToArray());
					break;
				}
			default:
				{
					_log.Error("Definition mode {0} is not implemented", mode);
					break;
				}
		}
	}

	public static void fireUpdateEvent()
	{
		fireEvent(UIForm.Event.updateGUIEvent);
	}

	/// <summary>
	/// Only windows in the Active state receive the event; windows in any other state, and prefabs
	/// not yet instantiated, never see it.
	/// </summary>
	public static void fireEvent(UIForm.Event evt, params object[] args)
	{
		foreach (var pair in _instances)
		{
			if (pair.Value.windowState == UIWindow.WindowState.Active)
			{
				pair.Value.fireEvent(evt, args);
			}
		}
	}

	/// <summary>
	/// Hides every registered window that is not Idle, without animation.
	/// </summary>
	public static void hideAllWindows()
	{
		foreach (var pair in _instances)
		{
			if (pair.Value.windowState != UIWindow.WindowState.Idle)
			{
				pair.Value.hide(UIWindow.WindowMode.NotAnimated);
			}
		}
	}

	/// <summary>
	/// Excluded windows are matched by reference; every other non-Idle registered window is hidden
	/// without animation.
	/// </summary>
	public static void hideAllWindowsBut(params UIWindow[] windows)
	{
		foreach (var pair in _instances)
		{
			if (windows.Contains(pair.Value))
			{
				continue;
			}
			if (pair.Value.windowState != UIWindow.WindowState.Idle)
			{
				pair.Value.hide(UIWindow.WindowMode.NotAnimated);
			}
		}
	}

    public static void hideAllWindowsBut(List<UIWindow> windows)
    {
        hideAllWindowsBut(windows.ToArray());
    }

	/// <summary>
	/// Deactivates every UIWindow found under this transform through ui_setActiveRec(false),
	/// whatever its state, without calling hide.
	/// </summary>
	private void _forceHideAllWindows()
	{
        Transform par = transform;

		par.iterateThroughChilds<UIWindow>(null, window =>
		{
			window.ui_setActiveRec(false);
		});
	}

	/// <summary>
	/// Always false, so AwakeCoroutine always force-hides the windows and sets the UI camera to
	/// clear depth only.
	/// </summary>
	private bool _isEditorUiScene()
	{
		return false;
	}

	public static bool isEditorUiScene()
	{
		return instance != null ? instance._isEditorUiScene() : false;
	}

	private static Nullable<int> _lastWidth = null;
	private static Nullable<int> _lastHeight = null;

	public static bool editorResAtHalf = false;

	/// <summary>
	/// Heights of 1824 or more are halved first, and manualHeight is twice the result unless
	/// editorResAtHalf is set. Example: 1080x1920 becomes 540x960, giving manualHeight 1920, or 960
	/// at half size. The halved size is stored only when an instance is found.
	/// </summary>
	public static void setResolution(int width, int height)
	{
		if (height >= 1824) // iphone-resolution
		{
			width /= 2;
			height /= 2;
		}

		if (instance == null)
		{
			_instance = FindObjectOfType(typeof(EoUIRoot)) as EoUIRoot;
		}
		if (instance != null)
		{
			if (uiRoot == null)
				uiRoot = FindObjectOfType(typeof(UIRoot)) as UIRoot;
			if (uiRoot != null)
			{
				uiRoot.scalingStyle = UIRoot.Scaling.FixedSize;
				uiRoot.manualHeight = height*(editorResAtHalf?1:2);
				instance._refreshAnchorsNextFrame = true;
			}

			_lastWidth = width;
			_lastHeight = height;
		}
	}

	/// <summary>
	/// Reapplies the last stored resolution, or 640x960 if none was set. With 960 stored,
	/// manualHeight becomes 960 when active and 1920 when not.
	/// </summary>
	public static void setUiAtHalfSize(bool active)
	{
		editorResAtHalf = active;
		if (_lastHeight == null || _lastWidth == null)
		{
			_lastWidth = 640;
			_lastHeight = 960;
		}

		setResolution(_lastWidth.Value, _lastHeight.Value);	
	}

	/// <summary>
	/// Needs a live instance; only the UI camera is switched off, and the windows keep their state.
	/// </summary>
	public static void stopRenderingUi()
	{
		instance._uiCamera.enabled = false;
		isUiRendered = false;
	}

	public static void resumeRenderingUi()
	{
		instance._uiCamera.enabled = true;
		isUiRendered = true;
	}

	/// <summary>
	/// Also turns off the FPS counter when one exists; showDebugMenu mirrors this.
	/// </summary>
	public static void hideDebugMenu()
	{
		instance._debugGui.enabled = false;
        ArenaMain.debugGuiEnabled = false;
		if (FPSCounter.instance != null)
		{
			FPSCounter.instance.enabled = false;
		}
	}

	public static void showDebugMenu()
	{
		instance._debugGui.enabled = true;
        ArenaMain.debugGuiEnabled = true;
		if (FPSCounter.instance != null)
		{
			FPSCounter.instance.enabled = true;
		}
	}

	public Color32 disabledAbilityTint
	{
		get { return _disabledAbilityTint; }
	}

	public float disabledAbilitySaturation
	{
		get { return _disabledAbilitySaturation; }
	}

	public Color32 disabledUnitTint
	{
		get { return _disabledUnitTint; }
	}

	public float disabledUnitSaturation
	{
		get { return _disabledUnitSaturation; }
	}

	/// <summary>
	/// Registers each child window whose type is not yet in _instances, deactivating its contents
	/// before activating its GameObject hierarchy. The first window found for a type wins, and
	/// later ones stay unregistered. Add throws on a duplicate key, so the key is checked again
	/// after activation.
	/// </summary>
	public void referenceAllWindows()
	{
		Transform par = transform;

		par.iterateThroughChilds<UIWindow>(null, window =>
		{
			Type type = window.GetType();
			if (!_instances.ContainsKey(type))
			{
				window.ui_setActiveRec(false);
				window.gameObject.SetActiveRecursively(true);
				if (!_instances.ContainsKey(type))
				{
					_instances.Add(type, window);
				}
			}
		});
	}

    /// <summary>
    /// Sorts by zLayer; OrderBy is stable, so ties keep their entry order. Only the z part of each
    /// window's bounds is used, so each window's bounds end at pos.z. Example: from z 100, a window
    /// 20 deep with its center at its pivot is placed at z 90, spanning 80 to 100, and the next one
    /// starts at 100-20-50 = 30. Depths become 0, 1, 2… in that order, and propagateDepth runs only
    /// when a depth changes.
    /// </summary>
    public static void repositionWindows()
	{
		int count = _activeWindows.Count;

		if (count == 0)
		{
			return;
		}

		IOrderedEnumerable<UIWindow> list = _activeWindows.OrderBy(item => item.zLayer);

		Vector3 pos = FOREGROUND_WINDOW_POSITION;
		int nextDepth = 0;

		foreach (var it in list)
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(uiRoot.transform, it.transform);
			Vector3 size = b.size;
			size.Scale(Vector3.forward);
			Vector3 relPos = b.center - it.transform.localPosition;
			relPos.Scale(Vector3.forward);

			Vector3 newPos = pos - relPos - size / 2;
			it.transform.localPosition = new Vector3(it.transform.localPosition.x, it.transform.localPosition.y, newPos.z);

			pos = pos - size - ADDDELTA * Vector3.forward;

			if (it.depth != nextDepth)
			{
				it.depth = nextDepth;
				it.propagateDepth();
			}

		    nextDepth++;

			if (!it.ignoreSpecialInputEvents)
			{
				topWindow = it;
			}
		}

		bool bgSpriteFlag = false;
		// Walking from the highest zLayer down, only the first window that creates a background
		// sprite shows it; all lower ones with the flag have it turned off.
		foreach (UIWindow it in list.Reverse())
		{
			if (it.createBackgroundSprite)
			{
				if (!bgSpriteFlag)
				{
					it.backgroundSpriteEnabled = true;
					bgSpriteFlag = true;
				}
				else
				{
					it.backgroundSpriteEnabled = false;
				}
			}
		}
    
        // Re-sorts NGUI's panel list so the new depths take effect in draw order.
        UIPanel.list.Sort(UIPanel.CompareFunc);
	}


	/// <summary>
	/// The counters stay balanced only when each ContentInit is matched by a ShutdownComplete, and
	/// each Active by a PreShutdown, for the same window.
	/// </summary>
	public static void onWindowStateChange(UIWindow window)
	{
		switch (window.windowState)
		{
			case UIWindow.WindowState.ContentInit:
				if (window.blockWindowQueue)
				{
					blockQueue++;
				}
				// Remove before Add moves a re-entering window to the end of the list instead of
				// listing it twice.
				_activeWindows.Remove(window);
				_activeWindows.Add(window);
				repositionWindows();
				break;
			case UIWindow.WindowState.Active:
				if (window.disableMainCamera)
				{
					_disableMainCamera++;
				}
				break;
			case UIWindow.WindowState.PreShutdown:
				if (window.disableMainCamera)
				{
					_disableMainCamera--;
				}
				break;
			case UIWindow.WindowState.ShutdownComplete:
				if (window.blockWindowQueue)
				{
					blockQueue--;
				}
				// Restacks only when the window was actually in the list.
				if (_activeWindows.Remove(window))
				{
					repositionWindows();
				}
				break;
		}
	}

	/// <summary>
	/// Switches to HD bundle paths with a full load only on HD screens once the
	/// "interface_starting_hd" bundle is loaded; it returns whether that switch happened.
	/// </summary>
	public static bool setAtlasesIfLoaded()
	{
		if (isHdSupported() && GameCore.BundleLoader._assetsLoader.isLoaded("interface_starting_hd"))
		{
			setDefMode(DefMode.HDFromBundles, false);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Looks up the exact type T only, first among the instances and then among the stored prefabs.
	/// The lazy path needs a live instance, and registers the new window through _parentWindow.
	/// Returns null when neither map has the type.
	/// </summary>
	public static T get<T>() where T : UIWindow
	{
		Type type = typeof(T);
		UIWindow window;
		if (_instances.TryGetValue(type, out window))
		{
			return window as T;
		}
		if (_prefabs.TryGetValue(type, out window))
		{
			window = _instance._instantiateWindow(window);
			if (UNLOAD_PREFABS)
			{
				_prefabs[type] = null;
				Resources.UnloadUnusedAssets();
			}
			return window as T;
		}
		return null;
	}

	/// <summary>
	/// Divides the window's bounds by pixelSizeAdjustment. Example: bounds of 300x200 with an
	/// adjustment of 0.5 give 600x400 pixels. Returns zero and logs an error when the window is
	/// missing.
	/// </summary>
	public static Vector2 getWindowPixelSize<T>() where T : UIWindow
	{
		T window = get<T>();
		if (!window)
		{
			_log.Error("Couldn't find the window");
			return Vector2.zero;
		}
		Bounds b = window.getBounds();
		Vector3 s = b.size;
		return (new Vector2(s.x, b.size.y)) / uiRoot.pixelSizeAdjustment;
	}

	/// <summary>
	/// Any orientation other than Portrait switches to Portrait; Portrait switches to
	/// LandscapeLeft.
	/// </summary>
	public static void changeScreenOrientation()
	{
		Screen.orientation = (Screen.orientation != ScreenOrientation.Portrait
			? ScreenOrientation.Portrait
			: ScreenOrientation.LandscapeLeft);
	}

	/// <summary>
	/// F9 toggles UI rendering and F10 toggles the debug menu. Because the stored orientation
	/// starts as Unknown, the first frame also refreshes anchors. A pending resolution change is
	/// handed to a coroutine instead of being applied here.
	/// </summary>
	private void Update()
	{
		if (Input.GetKeyUp(KeyCode.F9))
		{
			if (_isUiRendered)
			{
				stopRenderingUi();
			}
			else
			{
				resumeRenderingUi();
			}
		}
		if (Input.GetKeyUp(KeyCode.F10))
		{
			if (_debugGui.enabled)
			{
				hideDebugMenu();
			}
			else
			{
				showDebugMenu();
			}
		}

		if (_currScreenOrientation != Screen.orientation)
		{
			_currScreenOrientation = Screen.orientation;
			_doRefreshAnchors();
		}
		if (_refreshAnchorsNextFrame)
		{
			_refreshAnchorsNextFrame = false;
			StartCoroutine(_doRefreshAnchorsNextFrame());
		}
	}

	/// <summary>
	/// Yielding 0 waits one frame, so anchors are reapplied a frame after the UIRoot height was
	/// changed.
	/// </summary>
	IEnumerator _doRefreshAnchorsNextFrame()
	{
		yield return 0;
		_doRefreshAnchors();
	}

	/// <summary>
	/// Panels and stretches are refreshed for every active window; anchors only for windows with
	/// useAnchors.
	/// </summary>
	private static void _doRefreshAnchors()
	{
		foreach (var window in _activeWindows)
		{
			window.refreshPanels();
			if (window.useAnchors)
			{
				window.applyAnchors();
			}
			window.applyStretches();
		}
	}

	/// <summary>
	/// Asks the current Android activity for its screen height and takes the larger of that and
	/// Screen.height; any exception is logged and Screen.height is returned.
	/// </summary>
	public static int getScreenSize()
	{
		try
		{
			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			int height = activity.Call<int>("getScreenHeight");
			return Mathf.Max(Screen.height, height);
		}
		catch (Exception e)
		{
			Debug.LogError(e);
			return Screen.height;
		}
	}

	/// <summary>
	/// Uses the same 1824 threshold at which setResolution halves the height.
	/// </summary>
	public static bool isHdSupported()
	{
		int screenSize = 0;
		screenSize = getScreenSize();
		return screenSize >= 1824;
	}

	private void _clearRoot()
	{
		// Children are collected first so the transform's child list is not changed while it is
		// being enumerated.
		List<Transform> children = new List<Transform>();
		foreach (Transform child in _windowRoot)
		{
			children.Add(child);
		}
		foreach (Transform child in children)
		{
			_log.Error("Remove object '{0}' in the UI scene", child.name);
			DestroyImmediate(child.gameObject);
		}
	}

	/// <summary>
	/// Uses the indexer rather than Add, so a new window replaces any registered window of the same
	/// type. The local transform is reset under _windowRoot, and contents are deactivated the same
	/// way referenceAllWindows does it.
	/// </summary>
	private void _parentWindow(UIWindow instance)
	{
		_instances[instance.GetType()] = instance;
		instance.transform.parent = _windowRoot;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localScale = Vector3.one;
		instance.transform.localRotation = Quaternion.Euler(Vector3.zero);

		instance.ui_setActiveRec(false);
		instance.gameObject.SetActiveRecursively(true);
	}

	private UIWindow _instantiateWindow(UIWindow asset)
	{
		UIWindow instance = Instantiate(asset) as UIWindow;

		_parentWindow(instance);

		return instance;
	}

	public static readonly string UI_LOADING_SCREEN_PATH = "UI/Windows/LoadingScreen";

	/// <summary>
	/// Runs before referenceAllWindows, so the loading screen is already registered. A missing
	/// resource is logged and skipped.
	/// </summary>
	private void _loadLoadingScreen()
	{
		DebugUtils.Info.LogTaskMemoryUsage("loading screen entering ");
		GameObject loadingScreen = Resources.Load(UI_LOADING_SCREEN_PATH) as GameObject;

        if (loadingScreen == null)
        {

			_log.Error("Couldn't load {0}", UI_LOADING_SCREEN_PATH);
			return;
        }

		DebugUtils.Info.LogTaskMemoryUsage("loading screen passed");
		var window = _instantiateWindow(loadingScreen.GetComponent<UIWindow>());
		DebugUtils.Info.LogTaskMemoryUsage("loading screen instantiated");
	}

	/// <summary>
	/// Non-GameObject assets and prefabs without a UIWindow are skipped with a warning; in both
	/// modes the first asset of each type wins.
	/// </summary>
	private void _initWindowsFromAssets(IEnumerable<Object> assets)
	{
		foreach (Object asset in assets)
		{
			GameObject prefab = asset as GameObject;
			if (!prefab)
			{
				_log.Warn("Skipping asset {0}...", asset.name);
				continue;
			}
			UIWindow instance = prefab.GetComponent<UIWindow>();
			if (instance == null)
			{
				_log.Warn("Skipping asset {0}...", asset.name);
				continue;
			}
			if (INSTANTIATE_WHEN_REQUESTED)
			{
				if (!_prefabs.ContainsKey(instance.GetType()))
				{
					_prefabs[instance.GetType()] = instance;
				}
			}
			else
			{
				if (!_instances.ContainsKey(instance.GetType()))
				{
					_instantiateWindow(instance);
				}
			}
			DebugUtils.Info.LogTaskMemoryUsage("instantiated : " + prefab.name);
		}
	}

	/// <summary>
	/// Loads at most once per component, guarded by _debugWindowsLoaded.
	/// </summary>
	public void loadDebugWindows()
	{
		if (!_debugWindowsLoaded)
		{
			Object[] assets = Resources.LoadAll(UI_DEBUG_WINDOWS_PATH);
			_initWindowsFromAssets(assets);

			_debugWindowsLoaded = true;
		}
	}

	bool _debugWindowsLoaded = false;

	private void _loadWindows()
	{
		Object[] assets = null;
		// If a list file exists, each trimmed line is loaded as a Resources path and lines that
		// load nothing are dropped; otherwise everything under UI_WINDOWS_PATH is loaded.
		Object descriptionListAsset = Resources.Load(UI_WINDOWS_PATH + "/" + UI_WINDOWS_LIST_FILENAME, typeof(TextAsset));
		if (descriptionListAsset != null)
		{
			Debug.LogWarning("Found windows list");
			string[] strAssets = ((TextAsset)descriptionListAsset).text.Split(new[] { '\r', '\n' });
			List<Object> resList = new List<Object>();
			foreach (string item in strAssets)
			{
				string path = item.Trim();
				Debug.Log(path);
				Object current = Resources.Load(path);
				if (current != null)
				{
					resList.Add(current);
				}
				DebugUtils.Info.LogTaskMemoryUsage("After : " + path);
			}
			assets = resList.ToArray();
		}
		else
		{
			assets = Resources.LoadAll(UI_WINDOWS_PATH);
		}
		DebugUtils.Info.LogTaskMemoryUsage("ui.prefabs.loaded");

		_initWindowsFromAssets(assets);
	}

	private void _loadAssetBundle()
	{
	}

	AssetBundle _assetBundleFromMemory = null;

	/// <summary>
	/// Waits for the additive load to finish, then adopts only the root-level UIWindows; windows
	/// nested under other objects keep their parent.
	/// </summary>
	private IEnumerator _loadMergedWindowsScene()
	{
		yield return Application.LoadLevelAdditiveAsync(UI_SCENE_MERGED_NAME);
		foreach (UIWindow window in FindObjectsOfType(typeof(UIWindow)))
		{
			if (window.transform.parent == null)
			{
				_parentWindow(window);
			}
		}
	}

	private void Awake()
	{
		StartCoroutine(AwakeCoroutine());
	}

	/// <summary>
	/// The camera and debug GUI are taken from children, replacing the serialized values. On HD
	/// screens manualHeight is half the screen height (1920 gives 960), and only texture paths are
	/// set here; the full load happens later. One frame passes before uiRootIsReady, and data is
	/// loaded here only when GameCore has no instance.
	/// </summary>
	private IEnumerator AwakeCoroutine()
	{
		uiRoot = _uiRoot;
		_instance = this;
		_uiCamera = GetComponentInChildren<Camera>();
		_debugGui = GetComponentInChildren<DebugGui>();

		Debug.LogError(string.Format("SWidth: {0}, SHeight: {1}, IsHD: {2}", Screen.width, Screen.height, isHdSupported()));

		if (isHdSupported())
		{
			uiRoot.scalingStyle = UIRoot.Scaling.FixedSize;
			uiRoot.manualHeight = getScreenSize()/2;
			setDefMode(DefMode.HDFromBundles, true);
		}
		else
		{
			uiRoot.scalingStyle = UIRoot.Scaling.PixelPerfect;
			setDefMode(DefMode.SD, true);
		}

		_clearRoot();
		_loadLoadingScreen(); // we need a loading screen, don't hide loading screen on _forceHideAllWindows
		referenceAllWindows();
		if (!_isEditorUiScene())
		{
			_forceHideAllWindows();
			_uiCamera.clearFlags = CameraClearFlags.Depth;
		}

		DebugUtils.Info.LogTaskMemoryUsage("GameCore.showLoadingForm entering ");
		GameCore.showLoadingForm("startup", SceneMode.Undefined);
		DebugUtils.Info.LogTaskMemoryUsage("GameCore.showLoadingForm passed ");

		yield return 0;

		DebugUtils.Info.LogTaskMemoryUsage("yield return 0 passed ");

		uiRootIsReady = true;

		if (GameCore.Instance == null)
		{
			loadData();			
		}
	}

	public void loadData()
	{
		StartCoroutine(_loadDataCoroutine());
	}

	private IEnumerator _loadDataCoroutine()
	{
		// HD screens skip this full SD load; their HD load comes through setAtlasesIfLoaded.
		if (!isHdSupported())
		{
			setDefMode(DefMode.SD, false);
		}

		if (USE_MERGED_UI)
		{
			yield return StartCoroutine(_loadMergedWindowsScene());
		}
		else
		{
			_loadWindows();
		}
		// Run again so windows added by the scene or Resources load, but not yet mapped, get
		// registered.
		referenceAllWindows();
		uiFormManager = new UIButtonManager();
		uiWidgetManager = new UIWidgetManager();

		DebugUtils.Info.LogTaskMemoryUsage("WowtextEffect entering");
        // The effect window must exist, since it is used without a null check. It is shown with a
        // blank text at 0.0001 scale so its show path runs without being visible, hidden on the
        // next frame, and its scale is restored a frame after that.
        WowTextEffect wte = get<WowTextEffect>();
		DebugUtils.Info.LogTaskMemoryUsage("WowtextEffect .get passed");
		wte.show(WowTextEffect.Mode.AbilityName, " ", Color.white, 0, 0);
		DebugUtils.Info.LogTaskMemoryUsage("WowtextEffect .show passed");
		wte.transform.localScale = new Vector3(0.0001f, 0.0001f);

		yield return null;

		DebugUtils.Info.LogTaskMemoryUsage("WowtextEffect yield frame passed");
		wte.hide(UIWindow.WindowMode.Animated);
		DebugUtils.Info.LogTaskMemoryUsage("WowtextEffect .hide passed");
		yield return null;
		wte.transform.localScale = new Vector3(1f,1f);

		DebugUtils.Info.LogTaskMemoryUsage("WowtextEffect passed");

		uiIsReady = true;
	}

	/// <summary>
	/// Resets the global shader tone to white every time the component is enabled.
	/// </summary>
	private void OnEnable()
	{
		Shader.SetGlobalColor("_Tone", new Color(1,1,1));
	}

    /// <summary>
    /// Lists every active window with its isActive flag, followed by topWindow.
    /// </summary>
    public string getDebug()
    {
        StringBuilder sb = new StringBuilder();

        Action<UIWindow> addWindowToOutput = window =>
        {
            sb.Append(" ").AppendFormat("name: {0}, isActive: {1}", window.name, window.isActive()).AppendLine();
        };

        sb.AppendLine("currentWindows:");
        _activeWindows.ForEach(iWindow => addWindowToOutput(iWindow));

        sb.AppendLine("topWindow:");
        addWindowToOutput(topWindow);

        return sb.ToString();
    }
}
