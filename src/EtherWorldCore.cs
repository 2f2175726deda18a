/*
 * Keeps the metagame world's shared state in static fields and moves the world between building,
 * fusion, deckbuilding, boss, debriefing, arena battle and model viewer. setWorldState hands the
 * change to a coroutine. The coroutine tears down the current state, may unload unused assets,
 * stores the new state and then sets it up. Hide and Show switch every object tagged "metagame"
 * off and back on by remembering which ones they turned off. addLoadTask stores the grid data and
 * queues the arena and metagame scene loads. Start then loads the pooled resources, picks the
 * first state from the mission's boss state and builds the location, and for boss missions it also
 * builds the boss intro scene. Many static properties read instance, so they need Awake to have
 * run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using DebugUtils;
using UnityEngine;
using SharedTypes;
using Data;
using Render;
using Logic;
using Ether;
using Ether.Events;
using Veltelix.Battle;
using WorldGridSharedTypes;

/// <summary>
/// Lives in the metagame scene. Its per-instance serialized fields are read through static
/// properties, and all other state is static and shared across the program.
/// </summary>
public class EtherWorldCore : MonoBehaviour
{


    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(EtherWorldCore));
	/// <summary>
	/// Starts as NotInit, the first enum member, because a static enum field defaults to 0. It is
	/// assigned only by setWorldStateCT, Start and shutdown.
	/// </summary>
	public static EtherWorldState worldState { get; private set; }
    /// <summary>
    /// Set in Awake. The static accessors below dereference it without a check, except
    /// IsMetagameEffectsOn.
    /// </summary>
    public static EtherWorldCore instance { get; private set; }

    /// <summary>
    /// Together with _gridItems and _activeBlocks, it is stored by addLoadTask and later passed to
    /// MetagameLocation.Load in Start.
    /// </summary>
    private static SettingType _settingType;
    /// <summary>
    /// Kept so that Start can remove the metagame scene load task once the world has finished
    /// starting.
    /// </summary>
    private static LoadSceneTask _loadMgTask = null;
    private static Ether.SoundEvents _soundEventHandlers = new Ether.SoundEvents();

    private static List<KeyValuePair<GridItemPos, IGridItem>> _gridItems;
    private static List<IGridItem> _activeBlocks;

    private static UnityEngine.Object[] _shadersReference;

    public static readonly string METAGAME_TAG = "metagame";
    public static readonly int GRID_LAYER = 16;


    public static string ANIM_PRELOAD_PREFAB_NAME = "animationsPreloader";

	public enum EtherWorldState
	{
		NotInit,
		Building,
        Fusion,
        Deckbuilding,
		Boss,
        MGDebriefing,
        BattleArena,
        ModelViewer,
	}

	#region BOSS

    /// <summary>
    /// These boss-section objects are created in Start or passed in through the setters. They are
    /// switched off or destroyed when leaving Boss in setWorldStateCT, and destroyed by shutdown.
    /// </summary>
    private static GameObject m_bossObj;
    private static MgSphereController m_sphereObj;
    private static GameObject m_gObjHolder;
    private static GameObject m_rootObject;
    private static IntroAnimator m_iAnim;
    private static AnimQueue m_animQ;
    private static GameObject m_bgr;
    private static GameObject m_groundFx;
    private static GameObject m_bossText;
    private static GameObject m_bossAbilities;

    public static MgSphereController sphereController { get { return m_sphereObj; } }
    [SerializeField]
    public Vector3 _bossUnitScale = Vector3.one * 0.4f;
    public static Vector3 bossUnitScale { get { return instance._bossUnitScale; } }
    [SerializeField]
    public Vector3 _bossUnitRotation = Vector3.up * 180f;
    public static Vector3 bossUnitRotation { get { return instance._bossUnitRotation; } }


    /// <summary>
    /// Holds the temporary root created by TranslateWorldToIntroSpace; GetIsland returns the same
    /// object.
    /// </summary>
    public static GameObject rootObject { get { return m_rootObject; } set { m_rootObject = value; } }
    public static GameObject gObjHolder { get { return m_gObjHolder; } set { m_gObjHolder = value; } }


    public static void SetBossObj(GameObject bossObj)
    {
        m_bossObj = bossObj;
    }

    public static void SetAnimQ(AnimQueue animQue)
    {
        m_animQ = animQue;
    }

    public static GameObject GetIsland()
    {
        return m_rootObject;
    }

    public static void setBgr(GameObject bgrr)
    {
        m_bgr = bgrr;
    }

    public static void setSphereObj(MgSphereController sphere)
    {
        m_sphereObj = sphere;
    }

    public static void setGroundFx (GameObject groundFx)
    {
        m_groundFx = groundFx;
    }

    public static MgSphereController getSphereObj()
    {
        return m_sphereObj;
    }

    public static void setIntroAnimator(IntroAnimator animator)
    {
        m_iAnim = animator;
    }

    public static GameObject GetBossObj()
    {
        return m_bossObj;
    }
    #endregion



    

    [SerializeField]
    bool _metagameAmbientEffectsOn = true;
    /// <summary>
    /// Unlike the other flag accessors, this one returns true when no instance exists yet instead
    /// of dereferencing null.
    /// </summary>
    public static bool IsMetagameEffectsOn { get { return (instance == null) ? true : instance._metagameAmbientEffectsOn; } }

    [SerializeField]
    bool _metagameOutlineOn = true;
    public static bool IsMetagameOutlineOn { get { return instance._metagameOutlineOn; } }

    [SerializeField]
    bool _metagameOutlineAnimationOn = true;
    public static bool IsMetagameOutlineAnimationOn { get { return instance._metagameOutlineAnimationOn; } }


    [SerializeField]
    bool _blockPlacedOnDoubleClick = true;
    public static bool BlockPlacedOnDoubleClick { get { return instance._blockPlacedOnDoubleClick; } }

    [SerializeField]
    public float _inactiveBlockSaturate = 0.2f;
    public static float inactiveBlockSaturate { get { return instance._inactiveBlockSaturate; } }

    [SerializeField]
    public Color _inactiveBlockColor = new Color32(162, 162, 162, 255);
    public static Color inactiveBlockColor { get { return instance._inactiveBlockColor; } }


    /// <summary>
    /// The early return only compares against the stored state. The stored state changes only
    /// inside the coroutine, after teardown and any asset unload have yielded.
    /// </summary>
    public static void setWorldState(EtherWorldState worldState)
    {
        if (EtherWorldCore.worldState == worldState)
        {
            return;
        }
 
        GameCore.Instance.StartCoroutine(setWorldStateCT(worldState));
    }

    /// <summary>
    /// Runs in two phases: a switch on the old state tears it down, then a switch on the new state
    /// sets it up. The parameter shadows the static property, so EtherWorldCore.worldState means
    /// the old state until the assignment below.
    /// </summary>
    private static IEnumerator setWorldStateCT(EtherWorldState worldState)
    {
        switch (EtherWorldCore.worldState)
        {
            case EtherWorldState.Boss:
                // Leaving Boss deactivates the battle scene objects and hides the world. It
                // switches off the boss and the sphere but keeps them, because MGDebriefing
                // reactivates the sphere. It then destroys the text, intro animator and queue,
                // nulling their fields.
                LoadSceneTask.ManageBattleSceneObjects(LoadSceneTask.BATTLE_SCENE_ACTION.BSC_DEACTIVATE);
                Hide();
                if (m_bossObj != null)
                {
                    m_bossObj.SetActive(false);
                }

                if (m_sphereObj != null)
                {
                    // Only the sphere's Animation component is destroyed; the sphere object is
                    // kept inactive for reuse.
                    Destroy((Animation)m_sphereObj.GetComponent<Animation>());
                    m_sphereObj.gameObject.SetActive(false);
                }

                if(m_bossText!=null)
                {
                    Destroy(m_bossText);
                    m_bossText = null;
                }

                if (m_iAnim != null)
                {
                    Destroy(m_iAnim);
                    m_iAnim = null;
                }

                if(m_animQ!= null)
                {
                    Destroy(m_animQ);
                    m_animQ = null;
                }

                break;
            case EtherWorldState.BattleArena:
            case EtherWorldState.ModelViewer:
                LoadSceneTask.ManageBattleSceneObjects(LoadSceneTask.BATTLE_SCENE_ACTION.BSC_DEACTIVATE);
                break;
            case EtherWorldState.Building:
                Hide();
                break;
            case EtherWorldState.Deckbuilding:
                // If the scene is not active, the mismatch is logged and the transition goes on
                // anyway.
                if (!EtherlordSceneController.isActive())
                {
                    _log.Error("World is in state {0} but deckbuilding scene is not active", EtherWorldCore.worldState);
                }
                else
                {
                    EtherlordSceneController.instance.hide();
                }
                break;
            case EtherWorldState.Fusion:
                if (!FusionSceneController.isActive())
                {
                    _log.Error("World is in state {0} but fusion scene is not active", EtherWorldCore.worldState);
                }
                else
                {
                    FusionSceneController.instance.hide();
                }
                break;
        }

        // it's better not to unload after hide mag
        if (EtherWorldCore.worldState != EtherWorldState.Building || worldState != EtherWorldState.Boss)
        {
			// Assets are unloaded only between two initialized states, and not when going from
			// Building to Boss. For example, Boss to Building unloads, Building to Boss does not,
			// and NotInit to Building does not. The first yield waits one frame before
			// Resources.UnloadUnusedAssets.
			if(worldState != EtherWorldState.NotInit && EtherWorldCore.worldState != EtherWorldState.NotInit)
			{
				yield return 0;
				//to make sure that resources which called unloadUnusedAssets during last frame had enough time to unload bundle resources
				yield return Resources.UnloadUnusedAssets();
			}
        }

        // The old state is kept because the boss branch needs it to decide whether to show the
        // boss title.
        EtherWorldState oldState = EtherWorldCore.worldState;

        // The state is stored before setup so that Show, called below, sees Boss and picks arena
        // music.
        EtherWorldCore.worldState = worldState;
        switch (worldState)
        {
            case EtherWorldState.Boss:
            case EtherWorldState.BattleArena:
            // The three battle-like states share the frame-rate switch and arena preload. Frame
            // rate is left alone when bots are enabled.
            case EtherWorldState.ModelViewer:

                //mobile optimization
                if(!Testing.BotControl.BotEnabled)
                    Application.targetFrameRate = FPSControl.fpsForBattle;


                // VITAL is the default for settings not listed and the fallback when the chosen
                // arena bundle is not loaded.
                ArenaName arenaName = ArenaName.VITAL;
                switch(UserData.CurrentSetting)
                {
                    case SettingType.VITAL:
                        arenaName = ArenaName.VITAL;
                        break;

                    case SettingType.CHAOT:
                        arenaName = ArenaName.CHAOT;
                        break;

                    case SettingType.KINET:
                        arenaName = ArenaName.KINET;
                        break;
                }


                string arenaNameStr = GameConst.GetArena(arenaName);
                if (!GameCore.BundleLoader._assetsLoader.isLoaded(arenaNameStr))
                {
                    arenaNameStr = GameConst.GetArena(ArenaName.VITAL);
                }

                //загружаем арену для боя блоков или для боссовой схватки
                GameCore.Session.TaskManager.addTask(new LoadSceneTask(arenaNameStr, SceneMode.PreloadScene));

                //if its usual battle - run battle logic
                if (worldState == EtherWorldState.BattleArena)
                {
                    if (UserData.CurrentMissionData == null ||
                        UserData.CurrentMissionData.BossState != UserData.BossState.Active ||
                        UserData.CurrentMissionData.BossState != UserData.BossState.NotDefeated)
                    {
                        GameCore.Session.TaskManager.addTask(new StartBattleAfterPreloadTask(arenaNameStr));
                    }
                }

                //if its boss battle - do some boss preparation
                if (worldState == EtherWorldState.Boss)
                {
                    // Show restores the hidden world; the camera-control script is then disabled.
                    // Boss and sphere are dereferenced without checks, so they must already exist
                    // from Start.
                    Show();
                    ((EoCamera)Camera.main.GetComponent<EoCamera>()).enabled = false;
                    
                    // When the boss was already introduced (Active or NotDefeated), the boss,
                    // sphere and battle objects are reactivated and BossWindow opens. Otherwise
                    // the boss is marked Active and the intro runs through AddIntroTask.
                    if (UserData.CurrentMissionData.BossState == UserData.BossState.Active ||
                        UserData.CurrentMissionData.BossState == UserData.BossState.NotDefeated)
                    {

                        m_bossObj.SetActive(true);
                        m_sphereObj.gameObject.SetActive(true);
                        LoadSceneTask.ManageBattleSceneObjects(LoadSceneTask.BATTLE_SCENE_ACTION.BSC_ACTIVATE);

                        EoUIRoot.get<BossWindow>().show();

                       

                    }
                    else
                    {
                        MetagameLocation.SetBossState(UserData.BossState.Active);
                        m_bossObj.SetActive(true);
                        m_bossObj.GetComponent<AnimPlayer>().Play(UnitAnim.Idle, true);
                        AddIntroTask();
                    }

                    // The boss title appears only when coming back from an arena battle or fusion
                    // while the boss is not defeated.
                    if(oldState == EtherWorldState.BattleArena || oldState == EtherWorldState.Fusion)
                    {
                        if(UserData.CurrentMissionData.BossState != UserData.BossState.Defeated)
                        {
                            spawnBossText();
                        }
                    }
                }
                
                if(worldState== EtherWorldState.ModelViewer)
                {
                    GameCore.Session.TaskManager.addTask(new StartModelViewerAfterPreloadTask());
                }




                break;
            case EtherWorldState.MGDebriefing:
                // Debriefing shows the world with the sphere on and without ground effects or
                // boss. It puts camera and island at the intro start pose from IntroBossTable.
                Show();
                ((EoCamera)Camera.main.GetComponent<EoCamera>()).enabled = false;
                m_sphereObj.gameObject.SetActive(true);
                m_groundFx.SetActive(false);

                if (m_bossObj != null)
                {
                    m_bossObj.SetActive(false);
                }

                if(m_bgr!=null)
                {
                    m_bgr.SetActive(true);
                }


                MetagameGui.MainCamera.SecondCamera.enabled = true;
                MetagameGui.MainCamera.transform.position = IntroBossTable.Instance.cameraStartPos;
                MetagameGui.MainCamera.transform.rotation = Quaternion.Euler(IntroBossTable.Instance.cameraStartRot);
                MetagameGui.MainCamera.camera.fieldOfView = IntroBossTable.Instance.cameraStartFov;
                GetIsland().transform.position = IntroBossTable.Instance.islandStartPos;

                // Sampling at time 0 shows the first frame of the background clip without playing
                // it.
                m_bgr.SampleAnimation(m_bgr.animation.clip, 0f);
                
                break;
            case EtherWorldState.Building:

                //mobile optimization
                if(!Testing.BotControl.BotEnabled)
                    Application.targetFrameRate = FPSControl.fpsForMeta;


                // On return to Building, the boss object is destroyed. Completion starts when
                // lives are 0 or less, or when the mission is marked failed.
                if (m_bossObj != null)
                {
                    Destroy(m_bossObj);
                }

                
                if (UserData.Stats.Lives <= 0 || UserData.IsCurrentMissionFailed)
                {
                    CompleteMissionTask.start();
                }


                Show();
                // Back from a battle, the battle ends once the world is shown (Battle.End), so the
                // next one can be entered.
                if (Battle.State == Battle.StateType.WaitForEnd)
                {
                    Battle.End(null);
                }
                break;
            case EtherWorldState.Deckbuilding:
                // Scene setup runs as a coroutine on this component. A second activation is only
                // logged.
                if (EtherlordSceneController.isActive())
                {
                    _log.Error("Deckbuilding is already active");
                } 
                else
                {
                    instance.StartCoroutine(EtherlordSceneController.initScene());
                }
                break;
            case EtherWorldState.Fusion:
                if (FusionSceneController.isActive())
                {
                    _log.Error("Fusion scene is already active");
                }
                else
                {
                    instance.StartCoroutine(FusionSceneController.initScene());
                }
                break;
        }

        // After any switch into Building, block visibility and the UI are refreshed.
        if (worldState == EtherWorldState.Building)
        {
            MetagameLocation.UpdateActiveBlockVisibility();
            EoUIRoot.fireUpdateEvent();
        }

    }

    /// <summary>
    /// Holds only the objects Hide actually switched off, so Show does not switch on objects that
    /// were already inactive.
    /// </summary>
    private static List<GameObject> _hiddenObjects = new List<GameObject>();

    /// <summary>
    /// Спрятать сам мир. Все объекты с тэгом "metagame".
    /// Объекты, которые были спрятаны, можно будет потом ВОЗОбновить.
    /// Менеджер мира командует, чтобы бой на арене мог спрятать весь мир пока не закончится бой.
    /// </summary>
    protected static void Hide()
    {
        // FindGameObjectsWithTag returns only active objects, and the list is cleared first, so
        // Hide and Show have to alternate or the earlier list is lost.
        _hiddenObjects.Clear();
        GameObject[] array = GameObject.FindGameObjectsWithTag(METAGAME_TAG);
        foreach (GameObject obj in array)
        {
            // The core object is skipped because deactivating it would stop its Update and
            // coroutines.
            if (obj == instance.gameObject)
            {
                // it is our core, skip
                continue;
            }
            
            if (obj == Weather.instance.gameObject)
            {
                // we disable its components
                continue;
            }

            if (obj.active)
            {
                _hiddenObjects.Add(obj);
                obj.active = false;
            }
        }

        // Both the camera rig and its camera object are deactivated, and the weather ambient sound
        // is muted.
        if (MetagameGui.MainCamera != null)
        {
            MetagameGui.MainCamera.gameObject.active = false;
            MetagameGui.MainCamera.camera.gameObject.active = false;
        }

        if (Weather.instance != null)
        {
            Weather.instance.setAmbientSoundMute(true);
        }
    }

    /// <summary>
    /// Reactivates what Hide switched off and picks music from the current state. It relies on
    /// setWorldStateCT having stored the new state first.
    /// </summary>
    protected static void Show()
    {
        if (_hiddenObjects == null)
        {
            Debug.LogError("_hiddenObjects is null, Hide() should be called first");
            return;
        }
        // Entries destroyed while hidden compare equal to null in Unity and are skipped.
        foreach (GameObject obj in _hiddenObjects)
        {
            if (obj != null)
            {
                obj.active = true;
            }
        }

        // Arena music with ambient plays only in Boss with a boss that exists and is enabled;
        // every other case gets metagame music.
        BossData bossdata = BossData.Get(UserData.CurrentMission.bossId);
        if (worldState==EtherWorldState.Boss && bossdata!=null && !bossdata.BossDisabled)
        {
            Audio.MusicManager.PlayMusicAndAmbient(Audio.MusicManager.MusicType.Arena, true);
        }
        else
        {
            Audio.MusicManager.PlayMusicAndAmbient(Audio.MusicManager.MusicType.Metagame, false);

        }

        if (MetagameGui.MainCamera != null)
        {
            MetagameGui.MainCamera.gameObject.active = true;
            MetagameGui.MainCamera.camera.gameObject.active = true;
        }

        if (Weather.instance != null)
        {
            Weather.instance.setAmbientSoundMute(false);
        }

        // MetagameGui.Start is rerun each time the world is shown, and also once from Start.
        MetagameGui.Start();
    }

    /// <summary>
    /// Загрузка ресурсов для сохранения на миссии.
    /// Проверяем, что оставленные на миссии ресурсы мы сможем использовать.
    /// Они будут полезны, например, в состоянии Building.
    /// </summary>
    public IEnumerator LoadResourcesForMission(GameMission mission)
    {
        // mission can store useful objects
        DestroyMetagameObjectPooler();

        // check previous data reference
		MetagameData.clearDataReference();

        // now common resources
        CommonResources.loadData();
        // fill fields in all singletons
        MetagameData.loadAllDataForMission(mission);
        // get prefab from data and initialize pooler
        InitMetagameObjectPooler(MetagameData.data.getPoolerPrefab());

        // Adds an asset with the given instance count only when the pooler has no entry for it.
        // The same effect returned for several terrains is therefore pooled once, at the first
        // count, and null assets are ignored.
        System.Action<GameObject, int> addToPooler = delegate(GameObject asset, int count)
        {
            if (asset == null)
            {
                return;
            }
            if (!GameObjectPooler.instance.hasEntryFor(asset))
            {
                GameObjectPooler.instance.instantiate(asset, count);
            }
        };
        // Same as addToPooler but keyed on the component's GameObject.
        System.Action<Component, int> addCompToPooler = delegate(Component asset, int count)
        {
            if (asset == null)
            {
                return;
            }
            if (!GameObjectPooler.instance.hasEntryFor(asset.gameObject))
            {
                GameObjectPooler.instance.instantiate(asset.gameObject, count);
            }
        };
        // create assets for all bonuses
        addCompToPooler(MetagameData.data.getUnitBubble(), 6);
        // Counts are instances made ahead of time: 6 each for common and ether-wind bubbles, 1
        // each for rare and promo.
        addCompToPooler(MetagameData.data.getRareUnitBubble(), 1);
        addCompToPooler(MetagameData.data.getPromoUnitBubble(), 1);
        addCompToPooler(MetagameData.data.getEtherWindUnitBubble(), 6);

        // create assets for all zones
        foreach (TerrainType terrain in Ether.LevelGenerator.getTerrains(UserData.CurrentSetting))
        {
            // bubbles
            addToPooler(MetagameData.data.getUnitBubbleSpawnEffect(terrain), 6);
			// These use the same 6/1/1/6 split as the bubble components, per terrain of the
			// current setting.
			addToPooler(MetagameData.data.getRareUnitBubbleSpawnEffect(terrain), 1);
			addToPooler(MetagameData.data.getPromoUnitBubbleSpawnEffect(terrain), 1);
			addToPooler(MetagameData.data.getEtherWindUnitBubbleSpawnEffect(terrain), 6);

            // other
            addToPooler(MetagameData.data.getZoneCompletionEffect(terrain), 15);
        }

        // autocomplete effect
        MetagameData.MetagameObject completeEffect = MetagameData.data.getAutoCompleteEffect();
        // The autocomplete effect is optional; when present, 32 instances of its first object are
        // pooled.
        if (completeEffect != null)
        {
            addToPooler(completeEffect.getFirst(), 32);
        }
        // The coroutine finishes only after the pooler has warmed up every entry.
        yield return StartCoroutine(GameObjectPooler.instance.warmupAll());
    }

    /// <summary>
    /// Clears the pooled objects before destroying the pool's own object, then nulls the field so
    /// Init can build a new one.
    /// </summary>
    public static void DestroyMetagameObjectPooler()
    {
        if (m_objectsPool != null)
        {
            m_objectsPool.DestroyAllObjects();
            DestroyImmediate(m_objectsPool.gameObject);
            m_objectsPool = null;
        }
    }

    /// <summary>
    /// Destroys any existing pool first, so at most one metagame pool exists. A missing prefab or
    /// failed instantiation leaves ObjectsPool null.
    /// </summary>
    private static void InitMetagameObjectPooler(ObjectPool objectsPoolPrefab)
    {
        DestroyMetagameObjectPooler();
        if (!objectsPoolPrefab)
        {
			_log.Debug("Metagame object pooler is not assigned");
        }
        else
        {
            m_objectsPool = Instantiate(objectsPoolPrefab) as ObjectPool;
            if (m_objectsPool)
            {
                // The pool survives scene loads and is removed only by
                // DestroyMetagameObjectPooler.
                DontDestroyOnLoad(m_objectsPool);
                m_objectsPool.Initialize();
				_log.Debug("Metagame object pooler initialized");
            }
            else
            {
				_log.Error("Couldn't instantiate metagame object pooler");
            }
        }
    }


    private static ObjectPool m_objectsPool = null;
    public static ObjectPool ObjectsPool
    {
        get { return m_objectsPool; }
    }

    private static CharacterPool m_charsPool = null;
    public static CharacterPool CharsPool
    {
        get { return m_charsPool; }
    }

    private static AbilityEffectsPool m_abilityEffectsPool = null;
    public static AbilityEffectsPool AbilityEffectsPool
    {
        get { return m_abilityEffectsPool; }
    }

    /// <summary>
    /// Builds the character and ability-effect pools and the GPU preloader only on the first call,
    /// when the character pool is still null. Sound is muted while they are made.
    /// </summary>
    public static void InitUnitAndEffectPoolers(GameObject charactersPoolPrefab, GameObject abilityEffectsPoolPrefab)
    {
        Audio.SoundManager.Singleton.Mute = true;

        DebugAlerts.LogDebugMark("Poolers");
        if (m_charsPool == null)
        {
            Debug.Log("Shaders warming up");
            m_gpuPreloader = new AssetGPUPreloader();

            GameObject pool = Instantiate(charactersPoolPrefab) as GameObject;
            DontDestroyOnLoad(pool);
            m_charsPool = pool.GetComponent<CharacterPool>();
            m_charsPool.Initialize();

            DebugAlerts.LogDebugMark("chars passed");// << allocates a lot (5-10 MB)

            GameObject effectsPool = Instantiate(abilityEffectsPoolPrefab) as GameObject;
            DontDestroyOnLoad(effectsPool);
            m_abilityEffectsPool = effectsPool.GetComponent<AbilityEffectsPool>();
            DebugAlerts.LogDebugMark("aeff passed");
			DebugUtils.RuntimeResourceStats.DumpRuntimeStatsViaProfiler(true);
        }

        Audio.SoundManager.Singleton.Mute = false;
    }


    private static Render.AssetGPUPreloader m_gpuPreloader = null;
    public static Render.AssetGPUPreloader GPUPreloader
    {
        get { return m_gpuPreloader; }
    }

    /// <summary>
    /// Shuts the world down and stores the grid data for Start. It then queues the arena preload
    /// followed by the metagame scene load. The arena is picked from UserData.CurrentSetting, not
    /// the settingType argument, and the method returns true.
    /// </summary>
    public static bool addLoadTask(SettingType settingType,List<KeyValuePair<GridItemPos,IGridItem>> gridItems, List<IGridItem> activeBlocks)
    {
        shutdown();
        _settingType = settingType;
        _gridItems = gridItems;
        _activeBlocks = activeBlocks;

        string arenaNameStr = string.Empty;
        switch(UserData.CurrentSetting)
        {
            case SharedTypes.SettingType.VITAL:
                arenaNameStr = GameConst.GetArena(ArenaName.VITAL);
                break;

            case SharedTypes.SettingType.CHAOT:
                arenaNameStr = GameConst.GetArena(ArenaName.CHAOT);
                break;

            case SharedTypes.SettingType.KINET:
                arenaNameStr = GameConst.GetArena(ArenaName.KINET);
                break;
        }
        if (!(GameCore.BundleLoader._assetsLoader.isLoaded(arenaNameStr)))
        {
            arenaNameStr = GameConst.GetArena(ArenaName.VITAL);
        }

        GameCore.Session.TaskManager.addTask(new LoadSceneTask(arenaNameStr, SceneMode.PreloadScene, true, true));
        // Kept so Start can remove this task when the world is ready.
        _loadMgTask = new LoadSceneTask("methagame", SceneMode.Adventure, true, true);
        GameCore.Session.TaskManager.addTask(_loadMgTask);
        return true;
    }

	/// <summary>
	/// Метод возвращает префаб для фантома сущности.
	/// </summary>
	/// <returns></returns>
    public static GameObject GetPhantomPrefab()
    {
		return (MetagameData.data.getPrefab(MetagameObjectType.BlockPhantom));
    }


	/// <summary>
	/// Метод возвращает префаб для фантома последней сущности.
	/// </summary>
	/// <returns></returns>
	public static GameObject GetLastBlockPhantomPrefab()
	{
		return (MetagameData.data.getPrefab(MetagameObjectType.BlockLastPhantom));
	}

    /// <summary>
    /// Метод сбрасывает мир.
    /// </summary>
    public static void shutdown()
    {

        // Boss objects are destroyed only when shutting down from Boss, and this runs even before
        // the NotInit check. Each field is nulled so later checks see no object.
        if (worldState == EtherWorldState.Boss)
        {
            LoadSceneTask.ManageBattleSceneObjects(LoadSceneTask.BATTLE_SCENE_ACTION.BSC_DEACTIVATE);
            if (m_bossObj != null)
                Destroy(m_bossObj.gameObject);
            m_bossObj = null;

            if (m_sphereObj != null)
                Destroy(m_sphereObj.gameObject);
            m_sphereObj = null;

            if (m_bossText != null)
                Destroy(m_bossText.gameObject);
            m_bossText = null;

            if (m_bossAbilities != null)
                Destroy(m_bossAbilities.gameObject);
            m_bossAbilities = null;

            if (m_groundFx != null)
                Destroy(m_groundFx.gameObject);
            m_groundFx = null;
        }

		// From NotInit nothing else was started, so there is nothing more to shut down.
		if (worldState == EtherWorldState.NotInit)
        {
            return;
        }
        
		Ether.EtherWorldQuestManager.clearEvents();

		MetagameGui.Shutdown();
		MetagameLocation.Shutdown();

		// clears tasks for battlefield and metagae
		Battle.Shutdown();
		// metagame shutdown
		WorldBlockWaveController.instance.onWorldGridShutDown();
		GameCore.Session.TaskManager.clearTasks();
	    GameTutorial.OnMissionExit();
		worldState = EtherWorldState.NotInit;

        // World::shutdown has been called from TaskManager::clearTasks
        // some tasks can add new world tasks, so we want to remove all of them afterwards
	    GameCore.Session.TaskManager.removeTasks(task => task.GetType() == typeof(WorldAutoCompletionTask));

    }

    /// <summary>
    /// Sets the static instance that the serialized-field accessors and the coroutine calls read.
    /// </summary>
    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Стартовая функция метагейм-логики.
    /// </summary>
    private IEnumerator Start()
    {
        // Pooled resources must be ready before the location is built below.
        yield return StartCoroutine(LoadResourcesForMission(UserData.CurrentMission));

        // The first state is assigned directly, not through setWorldState, so no teardown, unload
        // or Show runs. Active and NotDefeated map to Boss, Defeated to MGDebriefing, and any
        // other value to Building.
        switch (UserData.CurrentMissionData.BossState)
        {
            case UserData.BossState.Active:
            case UserData.BossState.NotDefeated:
                worldState = EtherWorldState.Boss;
                break;
            case UserData.BossState.Defeated:
                worldState = EtherWorldState.MGDebriefing;
                break;
            default:
                worldState = EtherWorldState.Building;
                break;
        }
		
        // events
		Ether.EtherWorldQuestManager.initEvents();
	    // Event handlers are registered before the location is loaded with the data stored by
	    // addLoadTask, so they can receive its events.
	    LogicManager.InitEvents();
        _soundEventHandlers.initEvents();
        MetagameLocation.Load(_settingType, _gridItems, _activeBlocks);
        MetagameLocation.Init();
        WorldBlockWaveController.instance.onWorldGridInit();
        // we should call it it GridItemUI.dataCommonReceived
		Ether.EtherWorldQuestManager.initQuestStates();
	

        LogicManager.ActivateNext();

		// invalidate state after all objects are created
        Weather.instance.invalidate();

        // Camera parameters and start position come from the mission data loaded above, and
        // LocationStartEventData tells listeners the setting that started.
        MetagameGui.Start();
		MetagameGui.tutorialShop = false;

        MetagameGui.MainCamera.CameraParams = MetagameData.data.getCameraParameters();
        MetagameGui.MainCamera.GetCenterObject().transform.position = MetagameData.data.getCameraParameters().centerStartPos;
		// tell all modules that a new location started
		GameCore.Session.globalEventSystem.dispatch(new Ether.Events.LocationStartEventData(UserData.CurrentSetting));

        switch (UserData.CurrentMissionData.BossState)
        {
            case UserData.BossState.Active:
            case UserData.BossState.NotDefeated:

                // Depths -3, -2, -1 make the bubble camera draw first and the main camera last, on
                // top.
                MetagameGui.MainCamera.UnitBubbleCamera.depth = -3;
                MetagameGui.MainCamera.SecondCamera.depth = -2;
                MetagameGui.MainCamera.camera.depth = -1;

                float maxSize = MetagameLocation.GetMaxSizeOfIsland();

                BossData.Unit bossdata = BossData.Get(UserData.CurrentMission.bossId).GetBossUnit();
                string BossPrefabName = bossdata.Data.Prefab;



                //movable script disabled for a while
                ((EoCamera)Camera.main.GetComponent<EoCamera>()).enabled = false;

                // The field first holds the prefab from the creatures bundle, then the instance
                // spawned at BOSS_POS.
                m_bossObj = GameCore.BundleLoader._assetsLoader.GetCreaturesResource(BossPrefabName).GetResourceObjectByName(BossPrefabName) as GameObject;
                m_bossObj = Instantiate(m_bossObj, Logic.BossIntroTask.BOSS_POS, Quaternion.identity) as GameObject;

                m_bossObj.GetComponent<UnitBehaviour>().SetSkin(bossdata.Skin);

                // Turns the boss -90 degrees around its own up axis.
                m_bossObj.transform.Rotate(m_bossObj.transform.up, -90);
                m_bossObj.GetComponent<AnimPlayer>().Play(UnitAnim.Idle, true);

                // Must run before the sphere is made, because GetIsland returns the root created
                // here.
                TranslateWorldToIntroSpace();
                

                m_sphereObj = Instantiate(IntroBossTable.Instance.globe, GetIsland().transform.position, Quaternion.identity) as MgSphereController;
                // The sphere gets scale maxSize in world space. Parenting keeps that, so its local
                // scale under the unscaled root is maxSize.
                m_sphereObj.transform.localScale = maxSize * Vector3.one;
                m_sphereObj.transform.parent = GetIsland().transform;

                {
                    MeshRenderer sphereRend = m_sphereObj.sphereRenderer;
                    {
                        Color col = sphereRend.material.color;
                        // Only the alpha channel changes, to finalSphereAlpha; the colour stays.
                        sphereRend.material.color = new Color(col.r, col.g, col.b, GameParamStorage.mgEffectsParam.finalSphereAlpha);
                    }
                }

                Transform tr = Camera.main.transform;
                {
                    // The background is parented to the camera at BACKGROUND_POS so it moves with
                    // the camera. setBgr stores it for AddIntroTask.
                    GameObject bgr = Instantiate(IntroBossTable.Instance.background, tr.position, tr.rotation) as GameObject;
                    bgr.transform.parent = tr.transform;
                    bgr.transform.localPosition = Logic.BossIntroTask.BACKGROUND_POS;
                    setBgr(bgr);
                }

                // Scaling the island by finalSphereSize / maxSize makes the sphere's world size
                // finalSphereSize. For example, maxSize 50 and finalSphereSize 10 give island
                // scale 0.2 and a sphere of 50 × 0.2 = 10.
                GetIsland().transform.localScale = Vector3.one * GameParamStorage.mgEffectsParam.finalSphereSize / maxSize;


                GetIsland().transform.rotation = Quaternion.Euler(GameParamStorage.mgEffectsParam.islandRotation);

                EoUIRoot.get<MetagameBottomPanel>().sampleAnimation(MetagameBottomPanel.EVT_HIDE_PANEL, UIForm.SampleMethod.LastFrame, true);
                List<CoupledAnimations> animsList = IntroBossTable.Instance.GetBossAnimsByKey(BossData.Get(UserData.CurrentMission.bossId).IntroAnimationName);
                // Ground effects are tagged for the metagame so Hide and Show handle them. They
                // start inactive and are stored for the intro task.
                GameObject groundFx = Instantiate(IntroBossTable.Instance.groundFx, IntroBossTable.Instance.bossPosition, Quaternion.identity) as GameObject;
                Common.GoHelper.tagForMetagame(groundFx);
                groundFx.SetActive(false);
                setGroundFx(groundFx);
                
                List<string> spawnPrefabNames = new List<string>();
                // Collects every non-empty effect prefab name from the boss's intro animations so
                // the effects pool can preload them before the intro plays.
                foreach(var coupled in animsList)
                {
                    if (!string.IsNullOrEmpty(coupled.effectPrefabName))
                    {
                        spawnPrefabNames.Add(coupled.effectPrefabName);
                    }
                    
                    if (!string.IsNullOrEmpty(coupled.addEffectPrefabName))
                    {
                        spawnPrefabNames.Add(coupled.addEffectPrefabName);
                    }
                }

                AbilityEffectsPool.Preload(spawnPrefabNames.ToArray());

                // The intro task takes the boss, holder, sphere, ground effects and background set
                // above, so this call has to come after them.
                AddIntroTask();


                LoadSceneTask.ManageBattleSceneObjects(LoadSceneTask.BATTLE_SCENE_ACTION.BSC_ACTIVATE_FOR_INTRO);
                break;

            case UserData.BossState.Defeated:

                // A defeated boss gets the same sphere and island scene without a boss, placed
                // statically at the intro start pose with no intro task.
                MetagameGui.MainCamera.UnitBubbleCamera.depth = -3;
                MetagameGui.MainCamera.SecondCamera.depth = -2;
                MetagameGui.MainCamera.camera.depth = -1;

                float maxSize2 = MetagameLocation.GetMaxSizeOfIsland();

                //movable script disabled for a while
                ((EoCamera)Camera.main.GetComponent<EoCamera>()).enabled = false;

                TranslateWorldToIntroSpace();

                m_sphereObj = Instantiate(IntroBossTable.Instance.globe, GetIsland().transform.position, Quaternion.identity) as MgSphereController;
                m_sphereObj.transform.localScale = maxSize2 * Vector3.one;
                m_sphereObj.transform.parent = GetIsland().transform;

                {
                    MeshRenderer sphereRend = m_sphereObj.sphereRenderer;
                    {
                        Color col = sphereRend.material.color;
                        sphereRend.material.color = new Color(col.r, col.g, col.b, GameParamStorage.mgEffectsParam.finalSphereAlpha);
                    }
                }



                Transform tr2 = Camera.main.transform;
                {
                    GameObject bgr = Instantiate(IntroBossTable.Instance.background, tr2.position, tr2.rotation) as GameObject;
                    bgr.transform.parent = tr2.transform;
                    bgr.transform.localPosition = Logic.BossIntroTask.BACKGROUND_POS;
                    setBgr(bgr);
                }

                GetIsland().transform.localScale = Vector3.one * GameParamStorage.mgEffectsParam.finalSphereSize / maxSize2;


                GetIsland().transform.rotation = Quaternion.Euler(GameParamStorage.mgEffectsParam.islandRotation);

                EoUIRoot.get<MetagameBottomPanel>().sampleAnimation(MetagameBottomPanel.EVT_HIDE_PANEL, UIForm.SampleMethod.LastFrame, true);

                MetagameGui.MainCamera.transform.position = IntroBossTable.Instance.cameraStartPos;
                MetagameGui.MainCamera.transform.rotation = Quaternion.Euler(IntroBossTable.Instance.cameraStartRot);
                MetagameGui.MainCamera.camera.fieldOfView = IntroBossTable.Instance.cameraStartFov;
                GetIsland().transform.position = IntroBossTable.Instance.islandStartPos;

                break;

            // With no boss, the mission is completed automatically if already won, or completion
            // starts if it was lost.
            case UserData.BossState.None:
                // if after all checks mission is still completed (win without fight), give reward
                if (UserData.IsCurrentMissionCompleted)
                    Logic.WorldAutoCompletionTask.start();
                // lose via energy depletion or timer runout
                else if (UserData.Stats.Lives <= 0 || UserData.IsCurrentMissionFailed)
                {
                    CompleteMissionTask.start();
                }
                break;
        }

        // Defeated, NotDefeated and Skipped start mission completion here, even after the boss
        // setup above.
        switch (UserData.CurrentMissionData.BossState)
        {
            case UserData.BossState.Defeated:
            case UserData.BossState.NotDefeated:
            case UserData.BossState.Skipped:
                CompleteMissionTask.start();
                break;
        }

        OffersLogic.triggerDailyRewardOfferSlot();
        OffersLogic.triggerEnterGameSlot();

        GameCore.Session.TaskManager.addTask(new GoogleRequestCompletedQuestTask());

        // The metagame load task queued by addLoadTask is removed now that the world has started.
        _loadMgTask.removeTask();

		GameTutorial.OnMissionEnter();

        yield return 0;
    }

    /// <summary>
    /// Per-frame GUI, location and update events run only in Building; PostUpdate follows them.
    /// </summary>
    private void Update()
    {
        if (worldState == EtherWorldState.Building)
        {
            MetagameGui.Update();
            MetagameLocation.Update();
            GameCore.Session.globalEventSystem.dispatch(new UpdateEventData(Time.deltaTime));
        }

        if (worldState == EtherWorldState.Building)
        {
            MetagameGui.PostUpdate();
        }
    }

    private void OnDrawGizmos()
    {
        MetagameLocation.OnDrawGizmos();
    }


    /// <summary>
    /// The title is parented to the UI root with its scale reset to 1. Its text is the boss name
    /// with "!" in invariant upper case, so "Name" becomes "NAME!".
    /// </summary>
    private static void spawnBossText()
    {
        m_bossText = Instantiate(IntroBossTable.Instance.bossText, EoUIRoot.uiRoot.transform.position, Quaternion.Euler(Vector3.zero)) as GameObject;
        m_bossText.transform.parent = EoUIRoot.uiRoot.gameObject.transform;
        m_bossText.transform.localScale = Vector3.one;

        var bmt = m_bossText.GetComponentInChildren<BitmapMeshText>();
        if (bmt != null)
        {
            bmt.Text = (BossData.Get(UserData.CurrentMission.bossId).Name + "!").ToUpperInvariant();
            bmt.Format(EoUIRoot.uiCamera);
        }
    }

    /// <summary>
    /// A disabled boss skips the intro and starts mission completion. Otherwise weather is turned
    /// off, the background animation plays and the layer switch waits for its clip length. The
    /// title is shown and the intro task is queued.
    /// </summary>
    private static void AddIntroTask()
    {
        if (!BossData.Get(UserData.CurrentMission.bossId).BossDisabled)
        {
            Weather.instance.gameObject.SetActive(false);
            Animation bgrAnim = m_bgr.GetComponent<Animation>();
            m_bgr.GetComponent<Animation>().Play();

            instance.StartCoroutine(instance.changeLayersAfter(bgrAnim.clip.length));

            spawnBossText();

            GameCore.Session.TaskManager.addTask(new Logic.BossIntroTask(m_bossObj, m_gObjHolder, m_sphereObj.gameObject, m_groundFx, m_bgr));
        }
        else
        {
            CompleteMissionTask.start();
        }
    }


    /// <summary>
    /// Once the wait ends, the boss's hierarchy moves to the Default layer, battle objects switch
    /// to the intro layer and the second camera turns off.
    /// </summary>
    IEnumerator changeLayersAfter(float time)
    {
        yield return new WaitForSeconds(time);
        LoadSceneTask.ChangeLayersRecursively(GetBossObj().transform, "Default");
        LoadSceneTask.ManageBattleSceneObjects(LoadSceneTask.BATTLE_SCENE_ACTION.BSC_CHANGE_LAYER_FOR_INTRO);
        MetagameGui.MainCamera.SecondCamera.enabled = false;
    }

    /// <summary>
    /// Does the same as changeLayersAfter without waiting and without touching the boss's layers.
    /// </summary>
    public static void ChangesLayer()
    {
        LoadSceneTask.ManageBattleSceneObjects(LoadSceneTask.BATTLE_SCENE_ACTION.BSC_CHANGE_LAYER_FOR_INTRO);
        MetagameGui.MainCamera.SecondCamera.enabled = false;

    }

    /// <summary>
    /// Moves island, pool and buildings under a new root at the island centre and hides ambients.
    /// Through a temporary holder, it turns and moves the camera and root together so the camera
    /// ends at the intro pose. It returns the root.
    /// </summary>
    public static GameObject TranslateWorldToIntroSpace()
    {
        GameObject pool = GameObject.Find("ObjectPool");
        GameObject islandParent = MetagameLocation.GetParentOfIsland();
        GameObject buildParent = MetagameLocation.GetParentOfBuildings();
        GameObject groundParent = MetagameLocation.GetParentOfGround();
        GameObject ambientParent = MetagameLocation.GetParentOfAmbients();

        m_rootObject = new GameObject(Logic.BossIntroTask.METAGAME_TEMP_OBJECT);

        Vector3 newCenter = MetagameLocation.GetCenterOfIsland();
        m_rootObject.transform.position += newCenter;

        if (islandParent != null)
            islandParent.transform.parent = m_rootObject.transform;

        // добавили отступ на ноль по икс игрику
        MetagameLocation.CreateOrGetGroundParent(m_rootObject, islandParent.transform.localPosition);

        if (pool != null)
            pool.transform.parent = m_rootObject.transform;

        if (buildParent != null)
            buildParent.transform.parent = m_rootObject.transform;

        if (ambientParent != null)
            ambientParent.SetActive(false);

        m_gObjHolder = new GameObject();
        m_gObjHolder.transform.position = Vector3.zero;
        m_gObjHolder.transform.rotation = Quaternion.identity;

        // While the holder is at identity, reparenting keeps both the root and the camera at their
        // world poses.
        m_rootObject.transform.parent = m_gObjHolder.transform;
        Camera.main.transform.parent = m_gObjHolder.transform;

        // With the holder at identity, this is the inverse of the camera's rotation. The new
        // holder rotation cancels the camera's current rotation and applies the look rotation, so
        // the camera child ends up facing CAMERA_DIR_FWD with CAMERA_DIR_UP. The root turns the
        // same way around the world origin. The holder is then moved by CAMERA_POS minus the
        // camera's position after turning, which puts the camera at CAMERA_POS.
        Quaternion currentRotationToInverseCamera = Quaternion.Inverse(Camera.main.transform.rotation) * m_gObjHolder.transform.rotation;
        m_gObjHolder.transform.rotation = Quaternion.LookRotation(Logic.BossIntroTask.CAMERA_DIR_FWD, Logic.BossIntroTask.CAMERA_DIR_UP) * currentRotationToInverseCamera;

        //получить смещение птичьего глаза от основной камеры
        Vector3 makeCameraGreatAgainIt = Logic.BossIntroTask.CAMERA_POS - Camera.main.transform.position;
        //это здесь пб не нужно исходя по легаси
        m_gObjHolder.transform.position = makeCameraGreatAgainIt;
        //трнафсрмы должны быть отвязаны, опорный объект также завязан на камеру
        m_gObjHolder.transform.DetachChildren();//я так привык делать, без функции detachtranshfrms, при desroy они реконектятся
        //обновить оси опорного объекта
        m_gObjHolder.transform.position = Vector3.zero;
        // DetachChildren keeps the children's world poses. Resetting the holder to identity before
        // reparenting them makes their local poses equal their world poses.
        m_gObjHolder.transform.rotation = Quaternion.identity;

        //опорный объект станонится заедно с камерой
        m_rootObject.transform.parent = m_gObjHolder.transform;
        Camera.main.transform.parent = m_gObjHolder.transform;
        // The camera's rotation is finally overridden with CAMERA_ROT. The holder stays in
        // m_gObjHolder for the intro task.
        Camera.main.transform.rotation = Quaternion.Euler(Logic.BossIntroTask.CAMERA_ROT);

        // The same root is also stored in m_rootObject, which GetIsland returns.
        return m_rootObject;
    }
}
