using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Logic
{
  /// <summary>
  /// Loads a scene and holds the session in the Loading state until it is there, then sets the
  /// session to the task's scene mode and the Normal state. A PreloadScene load adds the scene to
  /// the current one, which keeps its mode, and keeps its objects, inactive, as the battle scene
  /// that ManageBattleSceneObjects shows and hides; they stay through the scene loaded next (the
  /// world preloads its arena, then loads itself) until another scene is preloaded. A load starts
  /// once the one before it is there, so that each scene's objects are its own.
  /// </summary>
  public class LoadSceneTask : LogicTask
  {
    public enum BATTLE_SCENE_ACTION
    {
      BSC_ACTIVATE,
      BSC_DEACTIVATE,
      BSC_ACTIVATE_FOR_INTRO,
      BSC_CHANGE_LAYER_FOR_INTRO
    }

    private enum State
    {
      Start,
      Loading,
      Loaded
    }

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(LoadSceneTask));

    /// <summary>
    /// The arena is drawn from a 2D shot instead of its scene; a device setting.
    /// </summary>
    public static bool Using2dShotForArena { get; set; }

    /// <summary>
    /// Root objects of the last preloaded scene, and the layers they had before the intro.
    /// </summary>
    private static readonly List<GameObject> s_battleSceneObjects = new List<GameObject>();
    private static readonly Dictionary<GameObject, int> s_layersBeforeIntro = new Dictionary<GameObject, int>();

    private readonly string _sceneName;
    private readonly SceneMode _mode;
    private readonly bool _showLoading;
    private readonly bool _hideLoading;

    /// <summary>
    /// The load started last.
    /// </summary>
    private static LoadSceneTask s_lastStarted;

    private State _state = State.Start;
    private AsyncOperation _operation;
    private HashSet<GameObject> _rootsBeforeLoad;

    public LoadSceneTask(string sceneName, SceneMode mode, bool showLoading = false, bool hideLoading = false)
    {
      _sceneName = sceneName;
      _mode = mode;
      _showLoading = showLoading;
      _hideLoading = hideLoading;
    }

    public override bool handleTask()
    {
      if (base.handleTask()) return true;

      switch (_state)
      {
        case State.Start:
          if (s_lastStarted != null && s_lastStarted._state == State.Loading && !s_lastStarted._isLoaded()) return false;
          s_lastStarted = this;
          GameCore.Session.setSceneState(SceneState.Loading);
          if (_showLoading) GameCore.showLoadingForm(_sceneName, _mode);
          GameCore.startLoadingLevel(_sceneName);
          if (_mode == SceneMode.PreloadScene)
          {
            _rootsBeforeLoad = new HashSet<GameObject>(_rootObjects());
            _operation = Application.LoadLevelAdditiveAsync(_sceneName);
          }
          else
          {
            Application.LoadLevel(_sceneName);
          }
          _state = State.Loading;
          return false;

        case State.Loading:
          if (!_isLoaded()) return false;
          _onLoaded();
          return true;

        default:
          return true;
      }
    }

    private bool _isLoaded()
    {
      return _operation != null ? _operation.isDone : Application.loadedLevelName == _sceneName;
    }

    private void _onLoaded()
    {
      if (_mode == SceneMode.PreloadScene)
      {
        foreach (var go in s_battleSceneObjects) Object.Destroy(go);
        s_battleSceneObjects.Clear();
        s_layersBeforeIntro.Clear();
        s_battleSceneObjects.AddRange(_rootObjects().Where(go => !_rootsBeforeLoad.Contains(go)));
        foreach (var go in s_battleSceneObjects) Object.DontDestroyOnLoad(go);
        ManageBattleSceneObjects(BATTLE_SCENE_ACTION.BSC_DEACTIVATE);
      }
      _state = State.Loaded;
      _log.Debug("Scene {0} loaded", _sceneName);
      // A preloaded scene joins the current one, whose mode stays.
      if (_mode != SceneMode.PreloadScene) GameCore.Session.setSceneMode(_mode);
      GameCore.Session.setSceneState(SceneState.Normal);
      if (_hideLoading) EoUIRoot.get<LoadingWindow>().hide(UIWindow.WindowMode.NotAnimated);
    }

    /// <summary>
    /// A task removed by its owner once the scene is there still leaves the session in the
    /// scene's mode and state.
    /// </summary>
    public override void removeTask()
    {
      base.removeTask();
      if (_state == State.Loading && _isLoaded()) _onLoaded();
    }

    private static IEnumerable<GameObject> _rootObjects()
    {
      return Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject);
    }

    public static void ManageBattleSceneObjects(BATTLE_SCENE_ACTION action)
    {
      s_battleSceneObjects.RemoveAll(go => go == null);
      foreach (var go in s_battleSceneObjects)
      {
        switch (action)
        {
          case BATTLE_SCENE_ACTION.BSC_ACTIVATE:
            go.SetActive(true);
            break;
          case BATTLE_SCENE_ACTION.BSC_DEACTIVATE:
            go.SetActive(false);
            break;
          case BATTLE_SCENE_ACTION.BSC_ACTIVATE_FOR_INTRO:
            // During the intro the battle scene is drawn by the second camera, on its layer.
            if (!s_layersBeforeIntro.ContainsKey(go)) s_layersBeforeIntro[go] = go.layer;
            Common.GoHelper.setLayerRecursively(go, LootManager.SECOND_LAYER);
            go.SetActive(true);
            break;
          case BATTLE_SCENE_ACTION.BSC_CHANGE_LAYER_FOR_INTRO:
            int layer;
            if (s_layersBeforeIntro.TryGetValue(go, out layer)) Common.GoHelper.setLayerRecursively(go, layer);
            break;
        }
      }
      if (action == BATTLE_SCENE_ACTION.BSC_CHANGE_LAYER_FOR_INTRO) s_layersBeforeIntro.Clear();
    }

    public static void ChangeLayersRecursively(Transform root, string layerName)
    {
      Common.GoHelper.setLayerRecursively(root.gameObject, LayerMask.NameToLayer(layerName));
    }

    public override string getDebug()
    {
      return base.getDebug() + ", scene: " + _sceneName + ", mode: " + _mode + ", state: " + _state;
    }
  }
}
