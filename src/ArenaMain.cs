/*
 * Runs one arena battle scene in Unity. It loads and shows both armies during the briefing, starts
 * the turn-based round system, and ticks the battle every frame. It resolves unit and hero
 * abilities together with their animations and camera moves, then detects the end of the battle
 * and hands off to the end-of-battle tasks. Progress is tracked by StateType: WaitForStart while
 * the briefing is shown, Starting while WaitAndRun runs its delays, Run while LateUpdate drives
 * the round system, WaitForEnd until PlayVictory has waited out the camera, and End until every
 * living unit is idle and OnBattleFinish reports. InitBoard must build the battlefield and round
 * system before SetUnits, InitUnitsRenderData or InitBattleLogic can do anything, and render data
 * is created only after AsyncLoadUnits has preloaded each unit's assets. The camera, tween
 * controller and background camera are static, so a later arena instance reuses them while their
 * objects still exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using UnityEngine;

using Veltelix.Battle;
using Veltelix.BattleLogic;
using Veltelix.Common;
using Logic;

/// <summary>
/// Start is a coroutine, so other code should check Initialized before relying on the camera, the
/// swap panel or the drag controller being in place.
/// </summary>
public class ArenaMain : MonoBehaviour
{
    /// <summary>
    /// Transitions run WaitForStart, Starting, Run, WaitForEnd, End. Restart, NextBattle,
    /// OnNextBattle and ShowBriefingC all return the state to WaitForStart.
    /// </summary>
    public enum StateType
    {
        /// <summary>
        /// The briefing state. SetUnits accepts armies only in this state, and LateUpdate does
        /// nothing here except advance unit animations.
        /// </summary>
        WaitForStart,
        /// <summary>
        /// Set at the start of WaitAndRun. It holds while the start delays run, so the round system
        /// is not updated yet.
        /// </summary>
        Starting,
        /// <summary>
        /// Set at the end of WaitAndRun. This is the only state in which LateUpdate updates the
        /// round system, processes unit events and calls CheckGameOver.
        /// </summary>
        Run,
        /// <summary>
        /// Set by OnGameOver. It holds while PlayVictory waits for the camera animation to finish,
        /// and m_battleEndType is still null during it.
        /// </summary>
        WaitForEnd,
        /// <summary>
        /// Set by PlayVictory together with m_battleEndType. LateUpdate then keeps polling
        /// IsAllUnitIdle and calls OnBattleFinish once it returns true.
        /// </summary>
        End
    };

    /// <summary>
    /// Entry names looked up in EoCameraParameters.paramList. The briefing entry frames the board
    /// before the fight, and the battle entry gets its locked flag from the camera rotation
    /// setting.
    /// </summary>
    private static readonly String CAMERA_BRIEFING = "briefing";
    private static readonly String CAMERA_BATTLE = "battle";

    /// <summary>
    /// Marked NonSerialized, so Unity neither saves nor restores it from the scene and it always
    /// starts from its initializer. Within this class it is read and written only through
    /// AutoAttack.
    /// </summary>
    [NonSerialized]
    public bool AUTO_ATTACK = true; // CHEET: HERE WE CAN CHANGE AUTO ATTACK

    /// <summary>
    /// Battle clock in scaled seconds. It is reset by InitBoard, grows only in Run while not
    /// paused, and is reported by ExitToMetagame.
    /// </summary>
    private float gameTime = 0;
    /// <summary>
    /// False when Start finds the Battle flow waiting to start, and true otherwise. When true,
    /// debriefing tasks, the OnBattleFinish report, repicks, battle starts, exit and restart calls
    /// into Battle are all skipped.
    /// </summary>
    private bool debugBattle = true;
    /// <summary>
    /// Turned on by Start whenever the scene runs as a debug battle.
    /// </summary>
    public static bool drawDebugGui = false;
    public static bool debugGuiEnabled = true;

    [SerializeField]
    private BossData.Unit[] m_agressorUnits =
    {
        new BossData.Unit(), 
        new BossData.Unit(),
        new BossData.Unit()
    };

    [SerializeField]
    private BossData.Unit[] m_defenderUnits =
    {
        new BossData.Unit(), 
        new BossData.Unit(),
        new BossData.Unit()
    };

    /// <summary>
    /// Static, so the camera survives this component. Start reuses it unless its object has been
    /// destroyed, and OnDestroy only deactivates it.
    /// </summary>
    private static EoCamera m_camera;
    /// <summary>
    /// The parameter component found on the battle camera. It is null when the camera has none, and
    /// every use checks for that.
    /// </summary>
    private static EoCameraParameters m_cameraBlend;
    /// <summary>
    /// Static camera tween driver that runs named tasks such as "Battle Start" and "Battle End".
    /// Start rebinds it to the current camera each time.
    /// </summary>
    private static TweenCam.CameraController m_tweenCamController;
    /// <summary>
    /// Created once by ScreenGrab.LoadMe when the arena uses a 2D shot as its background, and kept
    /// across arena instances.
    /// </summary>
    private static GameObject m_backGroundCamera;
    private StateType m_state = StateType.WaitForStart;

    /// <summary>
    /// Null while the battle is undecided. Only PlayVictory sets it, so IsGameOver turns true only
    /// after the end camera animation, not at the moment OnGameOver runs.
    /// </summary>
    private BattleEndType? m_battleEndType = null;
    /// <summary>
    /// Filled from outside through SetBattleResult. A non-null value makes OnBattleFinish skip its
    /// report, and NextBattle reads it to choose how the next fight starts.
    /// </summary>
    private BattleResult m_battleResult = null;
    private BattleHero m_agressor;
    private BattleHero m_defender;
    /// <summary>
    /// Owned here. It is disposed and replaced by InitBoard and disposed in OnDestroy, and
    /// WaitAndRun starts it only after both heroes have had OnBattleStart.
    /// </summary>
    private IRoundSystem m_roundSystem;
    /// <summary>
    /// Owned here as well: InitBoard disposes the old board before creating a new BattlefieldLogic,
    /// and ModelPreview_Init creates one without a round system.
    /// </summary>
    private IBattlefield m_battlefield;
    /// <summary>
    /// Assigned from the UI root by InitBattleLogic or InitNextBattleLogic. Code that runs only
    /// during a fight, such as LateUpdate in Run, assumes it is set.
    /// </summary>
    private AbilityPanel m_arenaPanel;
    private SwapArrowPanel2 m_swapArrowPanel;
    private bool m_paused;
    /// <summary>
    /// Gates UseHeroAbility to one cast. ShowBriefingC sets it back to true, and WaitAndRun sets it
    /// to true again only to recast in a follow-up battle.
    /// </summary>
    private bool m_canUseHeroAbility = true;
    /// <summary>
    /// Remembers that the hero ability was cast. WaitAndRun casts it again automatically at the
    /// start of the next battle, and ShowBriefingC clears it.
    /// </summary>
    private bool m_heroAbilityUsed = false;

    /// <summary>
    /// The caster of the latest auto or special ability. WaitAndRun clears it at battle start.
    /// </summary>
    private IUnit m_lastAbilityUser = null;
    private ArenaDragController m_dragController;

    /// <summary>
    /// Pairs of special ability id and camera task name. UseAbility_Coroutine removes the first
    /// matching pair when it uses it, so each entry overrides one cast only, and InitBoard clears
    /// the list.
    /// </summary>
    public List<KeyValuePair<int, string>> OverriddenPlayerCameras = new List<KeyValuePair<int, string>>();

    public Veltelix.Battle.BattleHero Agressor { get { return m_agressor; } }
    public Veltelix.Battle.BattleHero Defender { get { return m_defender; } }

    public IBattlefield Battlefield { get { return m_battlefield; } }
    public AbilityPanel AbilityPanel { get { return m_arenaPanel; } }
    public SwapArrowPanel2 SwapArrowPanel { get { return m_swapArrowPanel; } }
    public IRoundSystem RoundSystem { get { return m_roundSystem; } }
    public string ArenaName { get; set; }

    public StateType ArenaState { get { return m_state; } }
    public bool Paused { get { return m_paused; } }
    /// <summary>
    /// Same test as the private IsBattleRun, exposed for other code.
    /// </summary>
    public bool IsRun { get { return m_state == StateType.Run; } }
    public bool CanUseHeroAbility { get { return m_canUseHeroAbility; } }
    public IUnit LastAbilityUser { get { return m_lastAbilityUser; } }

    public EoCamera EoCamera 
    { 
        get 
        {
            return m_camera; 
        } 
    }

    public TweenCam.CameraController TweenCamController
    {
        get
        {
            return m_tweenCamController;
        }
    }

    public ChestBehaviour ChestController 
    { 
        get 
        { 
            return m_chestController; 
        } 
    }    

    public ArenaDragController DragController
    {
        get 
        {
            return m_dragController;
        }
    }

    /// <summary>
    /// False from the first line of Start until its last step, including every frame Start spends
    /// waiting on loads and UI.
    /// </summary>
    public bool Initialized { get; private set; }

    public bool AutoAttack
    {
        get
        {
            return AUTO_ATTACK;
        }
        set
        {
            AUTO_ATTACK = value;
        }
    }

    /// <summary>
    /// True only once PlayVictory has stored an end type. OnNextBattle, ShowBriefingC, Restart and
    /// NextBattle clear it again.
    /// </summary>
    private bool IsGameOver
    {
        get
        {
            return m_battleEndType != null;
        }
    }

    private bool IsBattleRun
    {
        get
        {
            return m_state == StateType.Run;
        }
    }

    /// <summary>
    /// Runs as a coroutine, so asset loading and UI setup are spread over several frames while
    /// Initialized stays false.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        Initialized = false;
        // The model viewer builds its board through ModelPreview_Init and ModelPreview_SetUnit
        // instead, so no camera, panels or armies are set up here.
        if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.ModelViewer)
        {
            Initialized = true;
            yield break;
        }

        // The IsAutoBattle setter also writes the user's stored preference when user stats are
        // synced, so bot control overrides that preference here.
        if (Testing.BotControl.BotEnabled)
            IsAutoBattle = true;
        else
            IsAutoBattle = false;

        // A Battle still waiting to start means a real battle flow. The code after StartBoard
        // reads m_agressor, m_defender and m_battlefield, so InitBoard must have run through the
        // callback by the time StartBoard returns.
        if (Battle.State == Battle.StateType.WaitForStart)
        {
            debugBattle = false;
            Battle.StartBoard(InitBoard);

            // load resources
            m_asyncLoadUnitsCoroutine = this.StartCoroutineExt(AsyncLoadUnits(m_agressor));
            // Aggressor assets load first and defender assets after them. Each AsyncLoadUnits call
            // first unloads unused assets and clears ability callbacks, so the two loads must not
            // overlap.
            yield return m_asyncLoadUnitsCoroutine;

            m_asyncLoadUnitsCoroutine = this.StartCoroutineExt(AsyncLoadUnits(m_defender));
            yield return m_asyncLoadUnitsCoroutine;

            DebugUtils.Info.LogTaskMemoryUsage("Async units loaded");

            // and then instantiate animations, abilities, and other graphics
            InitUnitsRenderData(m_agressor, UnitSide.Agressor);
            InitUnitsRenderData(m_defender, UnitSide.Defender);

            DebugUtils.Info.LogTaskMemoryUsage("InitUnitsRenderData passed");

            // show units
            foreach (Unit unit in m_battlefield.GetAllUnits())
                unit.Show();

            // A PvP defender with no units gets a free repick right away instead of a briefing
            // against an empty side.
            if (Battle.Type == BattleType.PvP && m_defender.Units.Count == 0)
            {
                RepickDefender(true);
            }

            // hack!, for first tutorial, load balance data on start
            // be default data loads on login screen click, after guest account creation
            if (Data.MetagameData.data == null && GameTutorial.IsFirstTutorial)
            {
                // This call loads the game data only when none is present and the first tutorial
                // is running.
                Data.MetagameData.loadAllDataForFirstTutorial();
            }
        }
        else
        {
            // Any other Battle state means the scene was opened without the normal start flow, so
            // it runs as a debug battle with the debug GUI shown.
            debugBattle = true;
            drawDebugGui = true;
            EnumExtensions.Init();
        }

        if (Data.MetagameData.data != null)
        {
            // Arena music starts only when metagame data is loaded, because data-less debug runs
            // have no music setup.
            Audio.MusicManager.PlayMusicAndAmbient(Audio.MusicManager.MusicType.Arena, false);
        }

        // The null test also catches a camera destroyed with an earlier scene, since Unity objects
        // compare equal to null once destroyed. The code prefers the EoCamera on Camera.main and
        // instantiates the BattleSettings prefab only if there is none.
        if (m_camera == null || m_camera.gameObject == null)
        {
            if(Camera.main != null)
            {
                m_camera = Camera.main.GetComponent<EoCamera>();
            }

            if (m_camera == null)
            {
                m_camera = (EoCamera)Instantiate(BattleSettings.Camera);
            }
            m_camera.Enabled = BattleSettings.CameraRotationEnabled;

            if (Logic.LoadSceneTask.Using2dShotForArena)
            {
                // With a 2D shot the battle camera does not clear the frame, so the grabbed
                // background image shows behind the 3D units.
                m_camera.camera.clearFlags = CameraClearFlags.Nothing;

                if (m_backGroundCamera == null)
                {
                    m_backGroundCamera = ScreenGrab.LoadMe();
                }
            }

            CameraController.BattleCamera = m_camera.camera;

            // Debug battles add an AudioListener to the camera when it has none.
            if (debugBattle && m_camera.GetComponent<AudioListener>() == null)
            {
                m_camera.gameObject.AddComponent<AudioListener>();
            }
        }

        // Reactivated on every Start because OnDestroy deactivates the shared camera instead of
        // destroying it.
        m_camera.gameObject.SetActive(true);

        m_cameraBlend = m_camera.GetComponent<EoCameraParameters>();
        if (m_cameraBlend != null)
        {
            // When the camera has no "battle" entry, FindIndex returns -1 and the lock flag is
            // left alone.
            int idx = m_cameraBlend.paramList.FindIndex(item => item.Name == CAMERA_BATTLE);
            if (idx != -1)
            {
                m_cameraBlend.paramList[idx].locked = !BattleSettings.CameraRotationEnabled;
            }
        }

        // A camera set up for another scene is still used; the mismatch is only logged.
        if (m_camera.CameraForScene != EoCamera.Scene.ARENA)
        {
            Debug.LogWarning("Battle camera for " + m_camera.CameraForScene.ToString() + " scene");
        }

        // The swap arrow panel is created from its prefab when missing and told which arena owns
        // it. The briefing arrows are then shown from the current aggressor layout.
        if (m_swapArrowPanel == null || m_swapArrowPanel.gameObject == null)
        {
            m_swapArrowPanel = Instantiate(BattleSettings.Swap.ArrowPanel) as SwapArrowPanel2;
            if (m_swapArrowPanel != null)
            {
                m_swapArrowPanel.SetArenaMainComponent(this);
            }

            ShowSwapArrowsForBriefing();
        }

        // Uses the configured controller prefab when there is one, and otherwise a bare controller
        // object at the world origin with no rotation.
        if (m_tweenCamController == null || m_tweenCamController.gameObject == null)
        {
            if (BattleSettings.CameraController != null)
                m_tweenCamController = Instantiate(BattleSettings.CameraController) as TweenCam.CameraController;
            else
            {
                m_tweenCamController = new GameObject("CameraController").AddComponent<TweenCam.CameraController>();
                m_tweenCamController.transform.position = Vector3.zero;
                m_tweenCamController.transform.rotation = Quaternion.identity;
            }
        }
        // The camera may have been replaced above, so the tween controller is bound to it again on
        // every Start.
        m_tweenCamController.SetCamera(m_camera.camera);

        // In a real battle flow the briefing UI is shown: every window except the transition
        // effect is hidden, the ability panel is prepared, and the briefing and unit tooltip
        // windows are filled with this arena.
        if (Battle.State == Battle.StateType.WaitForStart)
        {
            if (m_cameraBlend != null)
                m_cameraBlend.setCamera(CAMERA_BRIEFING);

            EoUIRoot.hideAllWindowsBut(EoUIRoot.@get<TransitionEffectWindow>());

            EoUIRoot.@get<AbilityPanel>().preparePanel();
            EoUIRoot.@get<BattleBriefing>().setData(this);
            EoUIRoot.@get<BattleBriefing>().show(UIWindow.WindowMode.NotAnimated);
            EoUIRoot.@get<ArenaUnitTooltipWindow>().arena = this;
            EoUIRoot.@get<ArenaUnitTooltipWindow>().show(UIWindow.WindowMode.NotAnimated);

            // Three frames pass before the ability panel is hidden and the transition effect
            // starts hiding, so the windows shown above are active for those frames first.
            for (int i = 0; i < 3; i++)
                yield return 0;

            EoUIRoot.@get<AbilityPanel>().hidePanel();
            EoUIRoot.@get<TransitionEffectWindow>().hideDelayed();

            if (Battle.Type == BattleType.Boss)
            {
                // Only boss battles trigger this offers call.
                OffersLogic.triggerBossFightPredictedSlot();
            }
        }
        else
        {
            // Debug battles skip the briefing and go straight to the battle camera entry.
            if (m_cameraBlend != null)
                m_cameraBlend.setCamera(CAMERA_BATTLE);
        }

        // Unity's bool conversion is false for a missing or destroyed component. An
        // ArenaDragController already on this object is reused, and one is added only when there
        // is none.
        if (!m_dragController)
        {
            m_dragController = gameObject.GetComponent<ArenaDragController>();
            if (!m_dragController)
            {
                m_dragController = gameObject.AddComponent<ArenaDragController>();
            }
        }

        Initialized = true;
    }

    /// <summary>
    /// Shared objects are only stopped or deactivated so a later arena can reuse them, while the
    /// logic objects and the swap panel are disposed or destroyed. The model viewer never created
    /// them, so it returns at once.
    /// </summary>
    private void OnDestroy()
    {
        if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.ModelViewer)
            return;

        if (m_roundSystem != null)
        {
            m_roundSystem.Dispose();
            m_roundSystem = null;
        }

        if (m_battlefield != null)
        {
            m_battlefield.Dispose();
            m_battlefield = null;
        }

        if (m_tweenCamController != null && m_tweenCamController.gameObject != null)
            m_tweenCamController.Stop();

        if (m_camera != null && m_camera.gameObject != null)
        {
            // beat correct effect cleanup
            if (m_camera.UnitBubbleCamera != null)
            {
                // Children of the bubble camera are destroyed one by one, while the bubble camera
                // itself is kept with the shared main camera.
                foreach (Transform child in m_camera.UnitBubbleCamera.transform)
                    Destroy(child.gameObject);
            }

            m_camera.gameObject.SetActive(false);
        }

        if (m_swapArrowPanel != null && m_swapArrowPanel.gameObject != null)
        {
            Destroy(m_swapArrowPanel.gameObject);
            m_swapArrowPanel = null;
        }

        // LateUpdate raises the time scale to 10 under bot control, and earlier steps may leave it
        // at 0, so it is reset to 1 before leaving the arena.
        Time.timeScale = 1.0f;
    }

    /// <summary>
    /// Clears the end-of-battle state and returns to the briefing state without touching units or
    /// UI, then aims every living unit again.
    /// </summary>
    public void OnNextBattle()
    {
        m_battleEndType = null;
        m_battleResult = null;
        m_state = StateType.WaitForStart;

        UpdateLookAtPositions();
    }

    /// <summary>
    /// True while the briefing coroutine started by ShowBriefing has not finished or been stopped.
    /// The other *CoroutinePlaying properties use the same MyCoroutine check.
    /// </summary>
    public bool ShowBriefingCoroutinePlaying { get { return m_showBriefingCoroutine != null && !m_showBriefingCoroutine.isStopped; } }
    private MyCoroutine m_showBriefingCoroutine;
    public void ShowBriefing(bool resetCamera = true)
    {
        m_showBriefingCoroutine = this.StartCoroutineExt(ShowBriefingC(resetCamera));
    }

    /// <summary>
    /// Resets per-battle flags, clears leftover glyphs, moves the camera, removes the chest and
    /// shows the briefing UI again. The state becomes WaitForStart only at the end, after a
    /// one-frame wait, so SetUnits rejects armies during that frame.
    /// </summary>
    private System.Collections.IEnumerator ShowBriefingC(bool resetCamera = true)
    {
        m_battleEndType = null;
        m_battleResult = null;
        m_canUseHeroAbility = true;
        m_heroAbilityUsed = false;

        ReadOnlyCollection<ICell> allCells = m_battlefield.GetAllCells();
        foreach (ICell cell in allCells)
        {
            if (cell.HasGlyph)
                cell.RemoveGlyph();
        }

        // With resetCamera the running tween is stopped and the camera blends back to the briefing
        // framing. Otherwise the "Battle Start" camera task runs.
        if (resetCamera)
        {
            m_tweenCamController.Stop();
            if (m_cameraBlend != null)
                m_cameraBlend.blendCamera(CAMERA_BRIEFING);
        }
        else
        {
            m_tweenCamController.ExecuteTask("Battle Start");
        }

        // deleting prev chest before showing briefing
        if (m_chestController)
        {
            // The chest from the previous fight is destroyed, while m_chestController keeps
            // pointing at it until a new chest is created.
            Destroy(m_chestController.gameObject);
        }

        // update changed units
        yield return null;

        EoUIRoot.@get<BattleBriefing>().setData(this);
        EoUIRoot.@get<BattleBriefing>().show(UIWindow.WindowMode.NotAnimated);

        EoUIRoot.@get<ArenaUnitTooltipWindow>().arena = this;
        EoUIRoot.@get<ArenaUnitTooltipWindow>().show(UIWindow.WindowMode.NotAnimated);

        EoUIRoot.@get<AbilityPanel>().hidePanel();
        ShowSwapArrowsForBriefing();

        UpdateLookAtPositions();
        m_state = StateType.WaitForStart;
    }

    /// <summary>
    /// An arrow is hidden only when both positions it touches are empty, where Left touches Left
    /// and Center, Center touches Left and Right, and Right touches Center and Right. With only a
    /// Right unit, the Left arrow is hidden while Center and Right show Good. Clicks are enabled
    /// but the panel starts deactivated.
    /// </summary>
    private void ShowSwapArrowsForBriefing()
    {
        if (m_agressor != null && m_swapArrowPanel != null)
        {
            SwapArrowMode modeLeft = (m_agressor.GetUnit(UnitPos.Left) == null && m_agressor.GetUnit(UnitPos.Center) == null) ?
                                      SwapArrowMode.Hide : SwapArrowMode.Good;

            SwapArrowMode modeCenter = (m_agressor.GetUnit(UnitPos.Left) == null && m_agressor.GetUnit(UnitPos.Right) == null) ?
                                      SwapArrowMode.Hide : SwapArrowMode.Good;

            SwapArrowMode modeRight = (m_agressor.GetUnit(UnitPos.Center) == null && m_agressor.GetUnit(UnitPos.Right) == null) ?
                                       SwapArrowMode.Hide : SwapArrowMode.Good;

            m_swapArrowPanel.Show(modeLeft, modeCenter, modeRight);
            m_swapArrowPanel.ClickEnabled = true;
            m_swapArrowPanel.Deactivate();
        }
    }

    private ChestBehaviour m_chestController;
    /// <summary>
    /// Hides every living unit and the effects of any glyphs, drops the current chest at the world
    /// origin and runs the "Chest.Move" camera task. Boss battles use FallAndOpen, and every other
    /// battle type uses FallWithLocksAndOpen.
    /// </summary>
    public void ShowChest()
    {
        ReadOnlyCollection<IUnit> unitList = Battlefield.GetAliveUnits();
        ReadOnlyCollection<ICell> cellList = Battlefield.GetAllCells();

        for (int i = 0; i < unitList.Count; i++)
            ((Unit)unitList[i]).Hide(true);

        for (int i = 0; i < cellList.Count; i++)
        {
            if (cellList[i].HasGlyph)
                cellList[i].Glyph.View.HideEffect();
        }

        ChestBehaviour.StartMode mode = (Battle.Type != BattleType.Boss) ? ChestBehaviour.StartMode.FallWithLocksAndOpen :
                                                                           ChestBehaviour.StartMode.FallAndOpen;

        m_chestController = ChestBehaviour.createChest(Vector3.zero, 
                                                       Vector3.zero, 
                                                       this, 
                                                       Battle.CurrentChest,
                                                       mode);
        
        TweenCamController.ExecuteTask("Chest.Move");

        Kontagent.ChestLog.OnChestObtained(Battle.CurrentChest);
    }

    public void ShowChestExplosion(Action onComplete = null)
    {
        StartCoroutine(ShowChestExplosionC(onComplete));
    }

    /// <summary>
    /// Stages a chest destroyed by a defender: the chest falls onto the board, a random living
    /// defender attacks it, and the explosion plays before onComplete runs.
    /// </summary>
    private System.Collections.IEnumerator ShowChestExplosionC(Action onComplete = null)
    {
        ReadOnlyCollection<ICell> cellList = Battlefield.GetAllCells();

        for (int i = 0; i < cellList.Count; i++)
            if (cellList[i].HasGlyph)
                cellList[i].Glyph.View.HideEffect();

        ReadOnlyCollection<IUnit> agressorUnits = Battlefield.GetAliveUnits(UnitSide.Agressor);
        ReadOnlyCollection<IUnit> defenderUnits = Battlefield.GetAliveUnits(UnitSide.Defender);

        // With no living defender there is nobody to break the chest, so onComplete runs at once
        // and no chest is created.
        if (defenderUnits.Count == 0)
        {
            if (onComplete != null)
                onComplete();

            yield break;
        }

        for (int i = 0; i < agressorUnits.Count; i++)
            ((Unit)agressorUnits[i]).Hide(true);

        // The chest is placed at WorldPos[1, 1] with StartMode.Fall, and its local rotation is
        // then reset to identity.
        m_chestController = ChestBehaviour.createChest(BattlefieldView.WorldPos[1, 1],
                                                       Vector3.zero,
                                                       this,
                                                       Battle.CurrentChest,
                                                       ChestBehaviour.StartMode.Fall);

        m_chestController.transform.localRotation = Quaternion.identity;

        // One frame passes before the defenders read the chest's position to turn toward it.
        yield return null;

        for (int i = 0; i < defenderUnits.Count; i++)
            ((Unit)defenderUnits[i]).UpdateLookAtPos(m_chestController.transform.position, BattleSettings.LookAtTargetTime, BattleSettings.LookAtTargetEaseType);

        TweenCamController.ExecuteTask("Battle Start");

        while (m_chestController.isAnimationPlaying)
            yield return null;

        // Random.Range with int arguments excludes the upper bound, so with three living defenders
        // the index is 0, 1 or 2.
        int randomUnitIndex = UnityEngine.Random.Range(0, defenderUnits.Count);
        Unit chestAttacker = (Unit)defenderUnits[randomUnitIndex];

        yield return new WaitForSeconds(1.0f);

        // The attack is started with INVALID_ID, so no ability callback is registered for it and
        // no ability result is processed.
        chestAttacker.UseAutoAbility(AnimationCallbacks.INVALID_ID);

        // The explosion waits until the attacker's animation reports that it can be interrupted.
        while (!chestAttacker.Behaviour.CanInterruptPlayingAnimation)
            yield return null;

        m_chestController.ShowExplosionEffect();

        // The loop also ends if the chest is destroyed meanwhile, for example by ShowBriefingC or
        // Restart, and onComplete still runs then.
        while (m_chestController != null && m_chestController.ExplosionEffectPlaying)
            yield return null;

        if (onComplete != null)
            onComplete();
    }

    public bool ShowDebriefingCoroutinePlaying { get { return m_showDebriefingCoroutine != null && !m_showDebriefingCoroutine.isStopped; } }
    private MyCoroutine m_showDebriefingCoroutine;
    public void ShowDebriefing(BattleResult battleResult)
    {
        m_showDebriefingCoroutine = this.StartCoroutineExt(ShowDebriefingC(battleResult));
    }

    /// <summary>
    /// Waits WaitAfterGameOver seconds, stops the music, hides the battle UI, queues the end task
    /// for the battle type unless this is a debug battle, and plays the result sound.
    /// </summary>
    private System.Collections.IEnumerator ShowDebriefingC(BattleResult battleResult)
    {
        yield return new WaitForSeconds(BattleSettings.WaitAfterGameOver);

        Audio.MusicManager.Singleton.Stop();

        EoUIRoot.@get<BattleTopPanel>().hide(UIWindow.WindowMode.Animated);
        EoUIRoot.@get<CornerMenuWindow>().hide(UIWindow.WindowMode.Animated);
        EoUIRoot.@get<AbilityPanel>().hidePanel();

        if (!debugBattle)
        {
            // RatingPvP, PortalPvP, Draft and CustomBoss all queue a PortalBattleEndTask. Any
            // battle type not listed here queues no task at all.
            switch (battleResult.BattleType)
            {
                case BattleType.Boss:
                    GameCore.Session.TaskManager.addTask(new Logic.BossBattleEndTask(this, battleResult));
                    break;

                case BattleType.PvP:
                    GameCore.Session.TaskManager.addTask(new Logic.PvPBattleEndTask(this, battleResult));
                    break;

                case BattleType.RatingPvP:
                    GameCore.Session.TaskManager.addTask(new Logic.PortalBattleEndTask(this, battleResult));
                    break;
                case BattleType.PortalPvP:
                    GameCore.Session.TaskManager.addTask(new Logic.PortalBattleEndTask(this, battleResult));
                    break;

                case BattleType.Dungeon:
                    GameCore.Session.TaskManager.addTask(new Logic.DungeonBattleEndTask(this, battleResult));
                    break;

                case BattleType.Draft:
                case BattleType.CustomBoss:
                    GameCore.Session.TaskManager.addTask(new Logic.PortalBattleEndTask(this, battleResult));
                    break;
            }
        }

        switch (battleResult.BattleEnd)
        {
            case BattleEndType.Victory:
            // A draw plays the victory sound, and any other end type plays nothing.
            case BattleEndType.Draw:
                Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_VICTORY);
                break;
            case BattleEndType.Defeat:
                Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_DEFEAT);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Starts the first fight after the briefing. A wrong state is logged and forced back to
    /// WaitForStart, but a missing board aborts, since WaitAndRun and the round system need it.
    /// </summary>
    public void InitBattleLogic()
    {
        if (m_state != StateType.WaitForStart)
        {
            Debug.LogWarning("Game already running");
            m_state = StateType.WaitForStart;
        }

        if (m_battlefield == null)
        {
            Debug.LogError("Trying to initialize battle logic but the board is not initialized yet!");
            return;
        }

        // Auto battle is switched off at every battle start, and the setter also stores that in
        // the user stats and on the round system.
        IsAutoBattle = false;

        // Clears callbacks still pending from earlier animations before any new ability registers
        // one.
        AnimationCallbacks.Reset();

        EoUIRoot.@get<ArenaUnitTooltipWindow>().hide(UIWindow.WindowMode.Animated);
        EoUIRoot.@get<BattleBriefing>().hide(UIWindow.WindowMode.Animated);

        m_arenaPanel = EoUIRoot.@get<AbilityPanel>();

        m_battleEndType = null;
        m_battleResult = null;

        m_arenaPanel.show(this);

        m_swapArrowPanel.Hide(true);

        // The first delay of 0.75 s leaves time for the appear effect, and the second delay comes
        // from the battle timers.
        StartCoroutine(WaitAndRun(0.75f, BattleSettings.Timers.StartBattleDelay, false));
    }

    /// <summary>
    /// Same as InitBattleLogic except that WaitAndRun is told this is a follow-up battle. It gets
    /// no first delay, no appear effect and no "Battle Start" camera task, and it recasts the hero
    /// ability if that was used.
    /// </summary>
    public void InitNextBattleLogic()
    {
        if (m_state != StateType.WaitForStart)
        {
            Debug.LogWarning("Game already running");
            m_state = StateType.WaitForStart;
        }

        if (m_battlefield == null)
        {
            Debug.LogError("Trying to initialize battle logic but the board is not initialized yet!");
            return;
        }

        IsAutoBattle = false;

        AnimationCallbacks.Reset();

        EoUIRoot.@get<ArenaUnitTooltipWindow>().hide(UIWindow.WindowMode.Animated);
        EoUIRoot.@get<BattleBriefing>().hide(UIWindow.WindowMode.Animated);

        m_arenaPanel = EoUIRoot.@get<AbilityPanel>();

        m_battleEndType = null;
        m_battleResult = null;

        m_arenaPanel.show(this);

        m_swapArrowPanel.Hide(true);

        StartCoroutine(WaitAndRun(0f, BattleSettings.Timers.StartBattleDelay, true));
    }

    /// <summary>
    /// OnBattleFinish skips its report once a result is stored here, and NextBattle reads the
    /// stored result.
    /// </summary>
    public void SetBattleResult(BattleResult battleResult)
    {
        m_battleResult = battleResult;
    }

    /// <summary>
    /// Rebuilds the board for a new pair of heroes. It forces the state to WaitForStart, disposes
    /// the previous round system and battlefield, creates fresh ones, and assigns both armies
    /// without creating their render data.
    /// </summary>
    public void InitBoard(BattleHero agressor, BattleHero defender)
    {
        if (m_state != StateType.WaitForStart)
        {
            Debug.LogWarning("Game already running");
            m_state = StateType.WaitForStart;
        }

        // on battle start timeScale may be set to 0
        // on battle end timeScale may also be set to 0
        // so, hack:
        if (Time.timeScale == 0f)
            Time.timeScale = 1f;

        gameTime = 0;
        AnimationCallbacks.Reset();

        if (m_roundSystem != null) m_roundSystem.Dispose();
        if (m_battlefield != null) m_battlefield.Dispose();

        m_battlefield = new BattlefieldLogic();

        GlyphGenerator glyphGenerator = Battle.GetGlyphGenerator();
        // The glyph spawn queue is built from the shared generator and depends on the defender's
        // id.
        List<GlyphSpawnInfo> glyphInfoList = Battle.GetGlyphSpawnQueue(glyphGenerator, defender.Id);

        var roundSystem = new RoundSystem(glyphGenerator, glyphInfoList);
        // The change handler is set before the first push below, so the resources panel shows the
        // queue from round one on.
        roundSystem.GlyphSpawnQueueChangedEvent = OnGlyphSpawnQueueChanged;
        m_roundSystem = roundSystem;
        // Copies the current auto battle setting, and WaitAndRun sets it again once the round
        // system starts.
        m_roundSystem.AivsAi = IsAutoBattle;

        OnGlyphSpawnQueueChanged(m_roundSystem.GlyphSpawnQueue, m_roundSystem.RoundNumber);

        OverriddenPlayerCameras.Clear();

        DebugUtils.Info.LogTaskMemoryUsage("Arena Init Board");

        float beginTime = Time.realtimeSinceStartup;

        // Both calls pass the SetUnits state check only because the state was forced to
        // WaitForStart above.
        SetUnits(agressor, UnitSide.Agressor);
        SetUnits(defender, UnitSide.Defender);

        Debug.LogWarning("=== Units load time : " + (Time.realtimeSinceStartup - beginTime));

        DebugUtils.Info.LogTaskMemoryUsage("Arena Units Loaded");
    }

    /// <summary>
    /// The synchronous path used by Restart: it builds the board, creates render data without async
    /// preloading, and starts the battle logic.
    /// </summary>
    public void InitBoardAndBattleLogic(BattleHero agressor, BattleHero defender)
    {
        InitBoard(agressor, defender);

        InitUnitsRenderData(agressor, UnitSide.Agressor);
        InitUnitsRenderData(defender, UnitSide.Defender);

        InitBattleLogic();
    }

    /// <summary>
    /// Compares two armies slot by slot by collection id. Slots holding the same reference, or
    /// where either side is null, are skipped. For example [A, null, B] and [A, C, B] count as the
    /// same army, while different counts or a null hero never do.
    /// </summary>
    private bool IsTheSameArmy(BattleHero hero1, BattleHero hero2)
    {
        if (hero1 == null || hero2 == null || hero1.Units.Count != hero2.Units.Count)
            return false;

        for (int i = 0; i < hero1.Units.Count; i++)
        {
            if (hero1.Units[i] == hero2.Units[i])
            {
                continue;
            }

            if ((hero1.Units[i] != null && hero2.Units[i] != null) &&
                (hero1.Units[i].UnitInstance.CollectionId != hero2.Units[i].UnitInstance.CollectionId))
            {
                return false;
            }
        }

        return true;
    }

    public bool SettingAgressor { get; private set; }
    /// <summary>
    /// The new aggressor's unit positions are reset first. SettingAgressor stays true until the
    /// units are shown, and the repick sound plays only when the army actually changed.
    /// </summary>
    public void SetAndShowAgressor(BattleHero agressor, Action onComplete)
    {
        agressor.ResetUnitsPositions();

        bool playSound = !IsTheSameArmy(agressor, m_agressor);

        SettingAgressor = true;

        SetAndShowUnits(agressor, UnitSide.Agressor, 
            () => 
            {
                SettingAgressor = false;

                if (playSound)
                    Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_BRIEFING_REPICK);

                if (onComplete != null)
                    onComplete();
            });
    }

    public bool SettingDefender { get; private set; }
    /// <summary>
    /// Same as SetAndShowAgressor for the defender, except that unit positions are not reset.
    /// </summary>
    public void SetAndShowDefender(BattleHero defender, Action onComplete)
    {
        bool playSound = !IsTheSameArmy(defender, m_defender);

        SettingDefender = true;

        SetAndShowUnits(defender, UnitSide.Defender,
            () =>
            {
                SettingDefender = false;

                if (playSound)
                    Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_BRIEFING_REPICK);

                if (onComplete != null)
                    onComplete();
            });
    }

    /// <summary>
    /// Assigns the army, then creates and shows its units. Without the async loader this happens at
    /// once; otherwise it happens after AsyncLoadUnits preloads the assets, and onComplete runs
    /// only at that point.
    /// </summary>
    private void SetAndShowUnits(BattleHero hero, UnitSide unitSide, Action onComplete = null)
    {
        SetUnits(hero, unitSide);

        if (!CharacterPool.USE_ASYNC_LOADER)
        {
            InitUnitsRenderData(hero, unitSide);
            ShowUnits(unitSide);

            if (onComplete != null)
                onComplete();

            return;
        }

        // load unit resources
        m_asyncLoadUnitsCoroutine = this.StartCoroutineExt(
                                        AsyncLoadUnits(hero, () =>
                                        {    
                                            // and then instantiate animations, abilities, and other graphics
                                            InitUnitsRenderData(hero, unitSide);
                                            ShowUnits(unitSide);

                                            if (onComplete != null)
                                                onComplete();
                                        }));
    }

    /// <summary>
    /// Shows only the units of the given side, so the other army keeps its current visibility.
    /// </summary>
    private void ShowUnits(UnitSide unitSide)
    {
        foreach (Unit unit in m_battlefield.GetAllUnits())
        {
            if (unit.Side != unitSide)
                continue; // don't touch another part

            unit.Show();
        }
    }

    /// <summary>
    /// Accepts an army only before the battle runs and only once InitBoard has created a
    /// battlefield. It disposes the views on that side and stores the hero, without adding any
    /// units to the battlefield.
    /// </summary>
    private void SetUnits(BattleHero hero, UnitSide side)
    {
        if (m_state != StateType.WaitForStart)
        {
            Debug.LogWarning("Game already running");
            return;
        }

        if (m_battlefield == null)
        {
            Debug.LogError("Trying to initialize an army but the board is not initialized yet!");
            return;
        }

        m_battlefield.View.Dispose(side);

        switch (side)
        {
            case UnitSide.Agressor:
                m_agressor = hero;
                break;

            case UnitSide.Defender:
                m_defender = hero;
                // Only a defender change is reported to Battle.
                Battle.OnDefenderChanged(m_defender);
                break;
        }

        BattleTopPanel currentPanel = EoUIRoot.@get<BattleTopPanel>();
        // The top panel is refreshed only while it is active.
        if (currentPanel && currentPanel.isActive())
        {
            currentPanel.setPlayersInfo();
        }
    }

    /// <summary>
    /// Places each unit of the hero on the battlefield at its own position and creates its game
    /// objects, which needs the unit's prefab loaded. It then announces the board change and forces
    /// idle on that side's living units.
    /// </summary>
    private void InitUnitsRenderData(BattleHero hero, UnitSide side)
    {
        foreach (Unit unit in hero.Units)
        {
            m_battlefield.AddUnit(unit, unit.Position);
            unit.CreateGameObjects();
        }

        EoUIRoot.fireEvent(EoUIRoot.EVT_BRIEFING_BOARD_CHANGE);

        hack_playIdleAll(side);
    }

    public bool AsyncLoadUnitsCoroutinePlaying { get { return m_asyncLoadUnitsCoroutine != null && !m_asyncLoadUnitsCoroutine.isStopped; } }
    private MyCoroutine m_asyncLoadUnitsCoroutine;
    /// <summary>
    /// Preloads everything one army needs over several frames. Unused assets are unloaded first,
    /// then each unit's prefab and animations are loaded, and then the ability effects gathered
    /// from all units are loaded. The callback runs only after the last effect has loaded.
    /// </summary>
    private System.Collections.IEnumerator AsyncLoadUnits(BattleHero hero, Action callback = null)
    {
        // Low priority keeps background loading from stalling frames while the unload and preloads
        // run.
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        AsyncOperation op = Resources.UnloadUnusedAssets();
        AnimPlayer.ClearAbilityCallbacks();

        // this may take some time, so run as background task:
        yield return op;

        List<String> effectList = new List<string>();

        foreach (Unit unit in hero.Units)
        {
            string prefabToPreload = unit.UnitData.Prefab;

            // Each prefab is loaded through a nested coroutine, so units load one after another.
            yield return StartCoroutine(EtherWorldCore.CharsPool.AsyncPreloadCreature(prefabToPreload));
            EtherWorldCore.CharsPool.TouchAnimations(prefabToPreload);

            yield return null; // small delay, only for splash screen to update progress

            // Effect names are collected per unit id without removing duplicates, so an effect
            // shared by two units is requested once for each.
            String[] effectNames = AbilityStorage.GetEffectNames(new int[] { unit.UnitData.Id });
            effectList.AddRange(effectNames);
        }

        // Without an ability effects pool the effect preloads are skipped, and the callback still
        // runs.
        if (EtherWorldCore.AbilityEffectsPool != null)
        {
            foreach (String e in effectList)
            {
                yield return EtherWorldCore.AbilityEffectsPool.AsyncPreloadAbility(e);
            }
        }
        if (callback != null)
            callback();
    }

    /// <summary>
    /// Places a new unit of the given id and level in one slot. The unit is created outside the
    /// collection and replaces the hero's entry, and it is added to the board straight away if the
    /// cell is empty. Otherwise it is added only after the old unit's view has disappeared.
    /// </summary>
    public void SetUnit(int id, int level, UnitSide side, UnitPos pos)
    {
        UnitInstance unitInstance = UnitInstance.CreateNotForCollection(id,
                                                                        level,
                                                                        UnitVariation.Common,
                                                                        true,
                                                                        false);

        BattleHero hero = (side == UnitSide.Agressor) ? m_agressor : m_defender;
        hero.ReplaceUnit(unitInstance, pos);

        Unit unit = hero.GetUnit(pos);
        ICell cell = m_battlefield.GetCell(side, pos);

        // Shared by both branches below so that an occupied cell runs the same placement later, as
        // the callback of DisappearAndDispose.
        Action infraFn = () =>
        {
            m_battlefield.AddUnit(unit, pos);
            unit.CreateGameObjects();
            unit.Show();
            unit.Behaviour.Appear(null);
            EoUIRoot.fireEvent(EoUIRoot.EVT_BRIEFING_BOARD_CHANGE);
        };

        if(cell.IsEmpty == true)
        {
            infraFn();
        }
        else
        {
            m_battlefield.View.DisappearAndDispose(cell, infraFn, null);
        }
    }

    /// <summary>
    /// Brings a battle from briefing to Run. It plays the appear effect unless this is a follow-up
    /// battle, waits time1, hooks events on every living unit, waits time2, clears glyphs, starts
    /// both heroes and the round system, and finally enters Run.
    /// </summary>
    private System.Collections.IEnumerator WaitAndRun(float time1, float time2, bool nextBattle)
    {
        if(m_state != StateType.WaitForStart)
        {
            Debug.LogWarning("WaitAndRun State: actual = " + m_state + ", expected = " + StateType.WaitForStart);
        }

        m_state = StateType.Starting;

        if (!String.IsNullOrEmpty(BattleSettings.AbilityAppearEffect) && !nextBattle)
        {
            BattleEffect.Instantiate(BattleSettings.AbilityAppearEffect,
                                     Vector3.zero,
                                     AbilityProcessor.GlobalEffectRot[(int)UnitSide.Defender], Vector3.one);
        }

        // Dragging stays off from here on. SetControllsActive or NextBattle turn it back on.
        m_dragController.enabled = false;
        yield return new WaitForSeconds(time1);

        m_lastAbilityUser = null;

        foreach (Unit unit in m_battlefield.GetAllUnits())
        {
            if (unit.IsDead)
                continue;

            unit.Show();
            unit.PlayAnim(UnitAnim.Idle);
            unit.OnDeathEvent = OnUnitDeath;
            unit.OnWoundedEvent = OnUnitWounded;

            // Removing before adding leaves exactly one subscription when the same units go
            // through WaitAndRun again in a follow-up battle.
            unit.StatusManager.Added -= OnAddUnitCondition;
            unit.StatusManager.Added += OnAddUnitCondition;

            // The passive hook reports true only when the passive produced a non-empty result, and
            // then it also refreshes the ability panel.
            unit.OnUsePassiveAbility = (Unit unitPar, PassiveAbility ability, IUnitEvent evt) =>
            {
                if(OnUnitUsePassiveAbility(unitPar, ability, evt).IsEmpty == false)
                {
                    m_arenaPanel.updateUnits();
                    return true;
                }

                return false;
            };
        }

        // only ability, created with Spawn trigger check required features
        foreach (Unit unit in m_battlefield.GetAllUnits())
        {
            if (unit.IsDead)
                continue;

            unit.SendEvent(new UnitEvent.Spawn());
        }

        if (!nextBattle)
        {
            m_tweenCamController.SetCamera(m_camera.camera);
            m_tweenCamController.ExecuteTask("Battle Start");
        }

        yield return new WaitForSeconds(time2);

        // Glyphs left from the briefing are removed just before the fight.
        foreach (ICell cell in m_battlefield.GetAllCells())
        {
            if(cell != null && cell.HasGlyph)
            {
                cell.RemoveGlyph();
            }
        }

        m_agressor.OnBattleStart(this, m_battlefield);
        m_defender.OnBattleStart(this, m_battlefield);

        // A hero ability cast in the previous battle is cast again at no cost. The gate is opened
        // for this one call, and UseHeroAbility closes it again before the round system starts.
        if (nextBattle && m_heroAbilityUsed)
        {
            m_canUseHeroAbility = true;

            UseHeroAbility();
            m_tweenCamController.ExecuteTask("Etherlord Hand");

            yield return new WaitForSeconds(BattleSettings.HeroAbility.CastTime);
        }

        m_roundSystem.Start(m_agressor, m_defender, m_battlefield);
        m_roundSystem.AivsAi = IsAutoBattle;

        UpdateLookAtPositions();

        // Run is set only after the round system has started, so LateUpdate never updates a round
        // system that has not been started.
        m_state = StateType.Run;

        if (Time.timeScale != 1.0f)
        {
            Time.timeScale = 1.0f;
            Debug.LogWarning("Reset time scale");
        }

        m_swapArrowPanel.Hide(false);
    }

    /// <summary>
    /// Counts living units per side and ends the battle when a side is empty. No living units on
    /// either side is a Draw, no aggressors with defenders left is a Defeat, and defenders wiped
    /// out is a Victory. While both sides have units nothing happens, and outside Run it only logs.
    /// </summary>
    private void CheckGameOver()
    {
        if (m_state != StateType.Run)
        {
            Debug.LogWarning("CheckGameOver in " + m_state.ToString() + " state");
            return;
        }

        // The two lists are fields cleared on each call, so the per-frame checks from LateUpdate
        // create no new lists.
        m_checkGameOver_agressor.Clear();
        m_checkGameOver_defender.Clear();

        List<Unit> agressToScan = m_checkGameOver_agressor;
        List<Unit> defendToScan = m_checkGameOver_defender;

        ReadOnlyCollection<IUnit> allUnits = m_battlefield.GetAllUnits();

        for (int i = 0; i < allUnits.Count; ++i)
        {
            Unit unit = (Unit)allUnits[i];
            if (unit.IsDead)
                continue;

            if(unit.Side == UnitSide.Agressor)
                agressToScan.Add(unit);

            if (unit.Side == UnitSide.Defender)
                defendToScan.Add(unit);
        }

        BattleEndType? battleResult = null;

        if (agressToScan.Count == 0)
        {
            battleResult = (defendToScan.Count == 0) ? BattleEndType.Draw : BattleEndType.Defeat;
        }
        else if (defendToScan.Count == 0)
        {
            // With bots enabled and the battle not rating PvP, a cleared defender side adds 10
            // gold and counts as Victory only when the tutorial is enabled, and as Defeat
            // otherwise.
            if (Testing.BotControl.BotEnabled && Battle.Type != BattleType.RatingPvP)
            {
                UserData.Stats.IncrResource(SharedTypes.UserResource.GOLD, 10);
                if (GameTutorial.Enabled)
                {
                    battleResult = BattleEndType.Victory;
                }
                else
                {
                    battleResult = BattleEndType.Defeat;
                }
            }
            else
            {
                battleResult = BattleEndType.Victory;
            }
        }

        if (battleResult != null)
        {
            OnGameOver((BattleEndType)battleResult);
        }
    }

    /// <summary>
    /// Initial capacities only: a list grows if more units are alive on a side.
    /// </summary>
    private List<Unit> m_checkGameOver_agressor = new List<Unit>(2);
    private List<Unit> m_checkGameOver_defender = new List<Unit>(3);

    /// <summary>
    /// Leaves Run immediately, so LateUpdate stops ticking the round system and checking game over.
    /// The end type is stored later by PlayVictory, after the "Battle End" camera task has played.
    /// </summary>
    private void OnGameOver(BattleEndType battleResult)
    {
        m_state = StateType.WaitForEnd;

        m_arenaPanel.onBattleFinished();
        m_swapArrowPanel.Hide(false);

        TweenCamController.ExecuteTask("Battle End");

        this.StartCoroutine(PlayVictory(battleResult));
    }

    /// <summary>
    /// Shows the resources panel when it is hidden and puts the new glyph queue and round number
    /// into it. InitBoard also calls it directly once for the starting queue.
    /// </summary>
    private void OnGlyphSpawnQueueChanged(ReadOnlyCollection<GlyphSpawnInfo> glyphSpawnQueue, int roundNumber)
    {
        ResourcesPanel resPanel = EoUIRoot.@get<ResourcesPanel>();

        if (resPanel.isActive() == false)
            resPanel.show(UIWindow.WindowMode.NotAnimated);

        resPanel.setGlyphQueueActive(true, false);
        resPanel.setGlyphQueueContent(glyphSpawnQueue, roundNumber);
    }

    /// <summary>
    /// Only the two sides have a hero; any other value logs and returns null.
    /// </summary>
    private BattleHero GetUnitOwner(UnitSide side)
    {
        switch (side)
        {
            case UnitSide.Agressor:
                return m_agressor;

            case UnitSide.Defender:
                return m_defender;
        }

        Debug.LogWarning(String.Format("Case for {0} not implemented", side));
        return null;
    }

    public void OnRoundSystemStateChanged(RoundState currState)
    {
        m_arenaPanel.onRoundSystemStateChanged(currState);
    }

    /// <summary>
    /// Pauses or resumes every unit. The flag also makes LateUpdate stop the game clock, the
    /// look-at updates and the round system, while unit events are still processed.
    /// </summary>
    public void SetPaused(bool paused)
    {
        foreach (Unit unit in m_battlefield.GetAllUnits())
        {
            if (unit == null)
                continue;

            unit.SetPaused(paused);
        }

        m_paused = paused;
    }

    /// <summary>
    /// StopAllCoroutines also cancels WaitAndRun, PlayVictory and pending ability coroutines
    /// started with StartCoroutine before the state is reset. In a real battle flow the debriefing
    /// window is hidden and Battle rebuilds the fight through InitBoardAndBattleLogic.
    /// </summary>
    public void Restart()
    {
        StopAllCoroutines();

        if (m_state != StateType.End)
        {
            Debug.LogWarning("WaitAndRun State: actual = " + m_state + ", expected = " + StateType.End);
        }

        m_battleEndType = null;
        m_battleResult = null;

        m_state = StateType.WaitForStart;
        
        if (m_chestController != null)
        {
            // The pending chest collection task is removed together with the chest it refers to.
            GameCore.Session.TaskManager.removeTasks(task => (task.GetType() == typeof(ChestCollectedTask)));
            Destroy(m_chestController.gameObject);
            m_chestController = null;
        }

        if (!debugBattle)
        {
            BattleDebriefingWindowBase window = BattleDebriefingWindowBase.getCurrentWindow();
            if (window != null)
            {
                window.hide(UIWindow.WindowMode.Animated);
            }

            Battle.Restart(InitBoardAndBattleLogic);
        }
    }

    private bool m_autoBattleEnabled = false;

    /// <summary>
    /// Runs after all Update calls each frame. Under the bot's custom time scale it forces 10x
    /// speed, and the sound pitch follows the time scale, so 10x time plays at pitch 10.
    /// </summary>
    private void LateUpdate()
    {
        if (Testing.BotControl.customTimeScale)
            Time.timeScale = 10.0f;

        Audio.SoundManager.Singleton.Pitch = Time.timeScale;

        // During the briefing only animations advance. The battlefield can still be null here,
        // unlike in every later state.
        if (m_state == StateType.WaitForStart)
        {
            if (m_battlefield != null)
            {
                foreach (Unit unit in m_battlefield.GetAllUnits())
                {
                    unit.UpdateAnim();
                }
            }
            return;
        }

        ReadOnlyCollection<IUnit> darkList = m_battlefield.GetAllUnits();

        if (m_state == StateType.Run)
        {

            // update view
            if (!ChangeUnitPositionCoroutinePlaying &&
                m_roundSystem.State != RoundState.PlayerTurn &&
                m_roundSystem.State != RoundState.PlayerTurnEnd)
            {
                m_arenaPanel.updateAllSlots(true);
            }

            GetKeyboardInput();

            if (!Paused)
            {
                gameTime += Time.deltaTime;

                UpdateLookAtPositions();

                m_roundSystem.Update();
            }

            for (int i = 0; i < darkList.Count; i++)
            {
                Unit unit = (Unit)darkList[i];

                // The check sits before processing, so once a unit's events end the battle, the
                // remaining units process nothing more this frame.
                if (!IsBattleRun)
                    break;

                unit.ProcessEvents();
                CheckGameOver();
            }
        }
        else if (m_state == StateType.End && IsGameOver)
        {
            // In End, OnBattleFinish runs whenever every living unit is idle.
            if (IsAllUnitIdle())
            {
                OnBattleFinish();
            }
        }

        // Every state except WaitForStart reaches this point, so animations keep advancing during
        // Starting, WaitForEnd and End.
        for (int i = 0; i < darkList.Count; i++)
        {
            ((Unit)darkList[i]).UpdateAnim();
        }
    }

    public void SetUnitsFresnelActive(bool active)
    {
        ReadOnlyCollection<IUnit> aliveUnits = m_battlefield.GetAliveUnits();
        foreach (Unit unit in aliveUnits)
            unit.Behaviour.FresnelActive = active;
    }

    /// <summary>
    /// Waits until the camera animation started by OnGameOver has finished, then stores the end
    /// type and enters End, which lets LateUpdate finish the battle.
    /// </summary>
    System.Collections.IEnumerator PlayVictory(BattleEndType battleResult)
    {
        while (m_camera.IsAnimPlaying)
            yield return null;

        m_battleEndType = battleResult;
        m_state = StateType.End;
    }

    /// <summary>
    /// Aims every living unit at its target cell, except units in the first 90% of an attack or
    /// cast animation, which keep their current aim. An Attack at normalized time 0.5 is left
    /// alone, and at 0.95 it is aimed again.
    /// </summary>
    private void UpdateLookAtPositions()
    {
        ReadOnlyCollection<IUnit> allUnits = m_battlefield.GetAliveUnits();
        for (int i = 0; i < allUnits.Count; ++i)
        {
            Unit unit = (Unit)allUnits[i];
            if (unit.AnimPlayer.PlayingAnim != null)
            {
                UnitAnim anim = (UnitAnim)unit.AnimPlayer.PlayingAnim;
                if ((anim == UnitAnim.Attack ||
                    anim == UnitAnim.Attack2 ||
                    anim == UnitAnim.Attack3 ||
                    anim == UnitAnim.Cast ||
                    anim == UnitAnim.Cast2) &&
                    unit.Behaviour.AnimPlayer.PlayingAnim.normalizedTime < 0.9f)
                    continue;
            }

            unit.UpdateLookAtPos(AbilityProcessor.GetLookAtPos(unit, m_battlefield.GetAllCells()),
                                                              BattleSettings.LookAtTargetTime,
                                                              BattleSettings.LookAtTargetEaseType);
        }
    }

    /// <summary>
    /// Stops the round system first. It reports the end type to Battle and commits the data sync
    /// only when no result was stored through SetBattleResult and this is not a debug battle.
    /// </summary>
    private void OnBattleFinish()
    {
        m_roundSystem.Stop();

        if (m_battleResult != null)
            return;

        if (debugBattle)
            return;

        // The cast requires m_battleEndType to be set, which holds in End because PlayVictory sets
        // both together.
        Battle.OnBattleFinished((BattleEndType)m_battleEndType, this);
        DataSync.CommitAll();
    }

    /// <summary>
    /// Returns true for an empty list as well, so a board with no living units counts as idle.
    /// </summary>
    private bool IsAllUnitIdle()
    {
        ReadOnlyCollection<IUnit> aliveUnits = m_battlefield.GetAliveUnits();
        for (int i = 0; i < aliveUnits.Count; i++)
        {
            Unit unit = (Unit)aliveUnits[i];
            if (!unit.IsIdle)
                return false;
        }

        return true;
    }

    /// <summary>
    /// some didn't work, so hack
    /// </summary>
    /// <param name="side"></param>
    private void hack_playIdleAll(UnitSide side)
    {
        // Only living units already on the battlefield and on the given side are touched, and the
        // other side keeps its current animation.
        ReadOnlyCollection<IUnit> aliveUnits = m_battlefield.GetAliveUnits();
        for (int i = 0; i < aliveUnits.Count; i++)
        {
            Unit unit = (Unit)aliveUnits[i];

            if (unit != null && !unit.IsDead && unit.Side == side)
                unit.AnimPlayer.Play(UnitAnim.Idle, true);
        }
    }

    /// <summary>
    /// Removes the current defender's views, clears the defender, asks Battle for a new one and
    /// shows it with its appear animation. onComplete runs once the new defender is shown, right
    /// away when the arena has been destroyed by the time Battle answers, and at once in debug
    /// battles or without a session.
    /// </summary>
    public void RepickDefender(bool isFree, Action onComplete = null)
    {
        if (!debugBattle && GameCore.Session != null)
        {
            m_battlefield.View.DisappearAndDispose(UnitSide.Defender,
                () =>
                {
                    // This eviction happens only without the async loader.
                    if (CharacterPool.USE_ASYNC_LOADER == false)
                        EtherWorldCore.AbilityEffectsPool.EvictLoadedObjects(false);
                },
                () => 
            {
                BattleHero prevEnemy = m_defender;

                // The side holds an invalid hero until Battle answers, and listeners are told that
                // the board has changed.
                m_defender = BattleHero.CreateInvalid();
                EoUIRoot.fireEvent(EoUIRoot.EVT_BRIEFING_BOARD_CHANGE);

                Battle.RepickDefender(isFree, (defender) =>
            {
                // Unity objects compare equal to null once destroyed, so this notices that the
                // arena is gone by the time the async answer arrives.
                if(this == null)
                {
                    if(onComplete != null)
                        onComplete();
                    return;
                }

                // The previous opponent is logged only in PvP and only when there was one.
                if (Battle.Type == BattleType.PvP && prevEnemy != null)
                {
                    Kontagent.BattleLog.OnOpponentRepicked(prevEnemy);
                }

                SetAndShowDefender(defender, () =>
                {
                    if (defender == null)
                    {
                        Debug.LogError("defender is null");
                    }
                    else
                    {
                        foreach (Unit unit in defender.Units)
                        {
                            // unit can be null when server returns wrong unit index
                            if (unit != null && unit.Behaviour != null)
                            {
                                unit.Behaviour.Appear(null);
                            }
                        }
                    }

                    if (onComplete != null)
                        onComplete();
                });

            });});
        }
        else
        {
            if (onComplete != null)
                onComplete();
        }
    }

    /// <summary>
    /// Same flow as RepickDefender for the aggressor, but with no completion callback. If the arena
    /// is destroyed before Battle answers, nothing else happens.
    /// </summary>
    public void RepickAgressor()
    {
        if (!debugBattle && GameCore.Session != null)
        {
            m_battlefield.View.DisappearAndDispose(UnitSide.Agressor, () => { }, () =>
            {
                m_agressor = BattleHero.CreateInvalid();
                EoUIRoot.fireEvent(EoUIRoot.EVT_BRIEFING_BOARD_CHANGE);

                Battle.RepickAgressor((agressor) =>
                {
                    if(this == null)
                        return;

                    SetAndShowAgressor(agressor, () =>
                    {
                        foreach (Unit unit in agressor.Units)
                        {
                            // unit can be null when server returns wrong unit index
                            if (unit != null)
                                unit.Behaviour.Appear(null);
                        }
                    });
                });
            });
        }
    }

    /// <summary>
    /// Battle calls InitBattleLogic back when it is ready. Debug battles and runs without a session
    /// start nothing.
    /// </summary>
    public void StartBattle()
    {
        if (!debugBattle && GameCore.Session != null)
        {
            Battle.Start(InitBattleLogic);
        }
    }

    /// <summary>
    /// Same as StartBattle, with InitNextBattleLogic as the callback for a follow-up fight.
    /// </summary>
    public void StartNextBattle()
    {
        if (!debugBattle && GameCore.Session != null)
        {
            Battle.Start(InitNextBattleLogic);
        }
    }

    /// <summary>
    /// The cast of the nullable end type throws when no end type is stored, so this must only be
    /// called after PlayVictory has set it.
    /// </summary>
    public void ExitToMetagame()
    {
        if (!debugBattle && GameCore.Session != null)
        {

            // deleting prev chest before exit
            if (m_chestController)
                Destroy(m_chestController.gameObject);

            Battle.ExitToMetagame((BattleEndType)m_battleEndType, gameTime, m_roundSystem.RoundNumber);
        }
    }

    /// <summary>
    /// Continues with another fight after End. PvP clears the defender and asks for a new opponent,
    /// Draft passes the stored result on, and any other type only logs an error. Both supported
    /// paths read m_battleResult, so SetBattleResult must have been called first.
    /// </summary>
    public void NextBattle()
    {
        StopAllCoroutines();

        if (m_state != StateType.End)
        {
            Debug.LogWarning("WaitAndRun State: actual = " + m_state + ", expected = " + StateType.End);
        }

        BattleResult lastResult = null;
        switch (Battle.Type)
        {
            case BattleType.PvP:

                lastResult = m_battleResult;

                m_battleEndType = null;
                m_battleResult = null;
                m_state = StateType.WaitForStart;
                
                // In PvP only the defender side is disposed and replaced, and the aggressor's army
                // stays on the board.
                m_battlefield.View.Dispose(UnitSide.Defender);
                m_defender = BattleHero.CreateInvalid();
                if (Data.MetagameData.data != null)
                {
                    Audio.MusicManager.PlayMusicAndAmbient(Audio.MusicManager.MusicType.Arena, false);
                }

                // The second argument is false after a victory and true after a defeat or draw.
                Battle.StartNextPvPBattle(this, (lastResult.BattleEnd == BattleEndType.Victory) ? false : true);
                break;

            case BattleType.Draft:
                lastResult = m_battleResult;

                m_battleEndType = null;
                m_battleResult = null;
                m_state = StateType.WaitForStart;

                if (Data.MetagameData.data != null)
                {
                    Audio.MusicManager.PlayMusicAndAmbient(Audio.MusicManager.MusicType.Arena, false);
                }

                Battle.StartNextDraftBattle(this, lastResult);
                break;


            default:
                Debug.LogError("Cannot start the next battle for the battle type '"  + Battle.Type + "'");
                break;
        }

        // The drag controller disabled by WaitAndRun is turned back on for every battle type.
        if (m_dragController != null)
        {
            m_dragController.enabled = true;
        }
    }

    /// <summary>
    /// Leaving a running battle counts as a defeat, and any other state only logs an error.
    /// </summary>
    public void QuitBattle()
    {
        if (m_state != StateType.Run)
        {
            Debug.LogError("Wrong battle state, expected " + StateType.Run);
            return;
        }

        OnGameOver(BattleEndType.Defeat);
    }

    public void RetreatFromBriefing()
    {
        if (!debugBattle && GameCore.Session != null)
        {
            Battle.RetreatFromBriefing();
        }
    }

    /// <summary>
    /// Arrows are clickable only when controls are active and the swap arrows feature is enabled.
    /// The Etherlord's hand is shown whenever the hero ability is still available and enabled only
    /// then, and it is not updated before the data sync has started.
    /// </summary>
    public void SetControllsActive(bool active)
    {
        m_swapArrowPanel.ClickEnabled = active && GameCore.isFeatureEnabled(SharedTypes.GameFeature.SwapArrows);

        m_dragController.enabled = active;

        if (this.AbilityPanel != null && DataSync.IsInit)
        {
            this.AbilityPanel.SetEtherlordsHandActive(m_canUseHeroAbility);
            if (m_canUseHeroAbility)
                this.AbilityPanel.SetEtherlordsHandEnabled(active);
        }
    }

    /// <summary>
    /// Deals each living aggressor normal-element damage equal to twice its maximum health, with
    /// the unit as both attacker and target, then ends the battle as a defeat. It does nothing
    /// outside Run.
    /// </summary>
    public void AutoDefeat()
    {
        if (m_state == StateType.Run)
        {
            foreach (Unit unit in m_agressor.Units)
            {
                if (unit != null && !unit.IsDead)
                {
                    Damage unitDamage = new Damage(unit, unit, AbilityType.Auto);
                    unitDamage[UnitElement.Normal] = unit.MaxHealth * 2;
                    unit.Damage(unitDamage);
                }
            }

            OnGameOver(BattleEndType.Defeat);
        }
    }

    /// <summary>
    /// Keys 1, 2 and 3 choose Left, Center and Right, and only the first pressed key in that order
    /// counts in a frame. A click on the ability panel is emulated for the aggressor unit in that
    /// slot.
    /// </summary>
    void GetKeyboardInput()
    {
        UnitPos? pos = null;
        if(Input.GetKeyDown(KeyCode.Alpha1))
        {
            pos = UnitPos.Left;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            pos = UnitPos.Center;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            pos = UnitPos.Right;
        }

        if (pos != null)
        {
            foreach (Unit unit in m_agressor.Units)
            {
                if(unit != null && unit.Position == pos)
                    m_arenaPanel.emulateClick(unit);
            }
        }
    }

    /// <summary>
    /// With user stats synced the value is the stored preference combined with the auto battle
    /// feature flag, and otherwise it is the local field. The setter writes both, so the local
    /// field stays in step, and it passes the value to the round system when there is one.
    /// </summary>
    public bool IsAutoBattle
    {
        get
        {
            if (DataSync.IsInit && DataSync.UserStats.HasWorkingCopy)
                return UserData.Stats.AutoBattleEnabled && GameCore.isFeatureEnabled(SharedTypes.GameFeature.AutoBattle);
            else
                return m_autoBattleEnabled;
        }
        set
        {
            if (DataSync.IsInit && DataSync.UserStats.HasWorkingCopy)
                UserData.Stats.AutoBattleEnabled = value;
            m_autoBattleEnabled = value;

            if (m_roundSystem != null)
            {
                m_roundSystem.AivsAi = value;
            }
        }
    }

    /// <summary>
    /// True when any living unit of the side still holds a reflected effect.
    /// </summary>
    public bool HasReflectedEffects(UnitSide side)
    {
        foreach (IUnit unit in m_battlefield.GetAllUnits(side))
        {
            if (unit.IsDead)
                continue;

            if (unit.ReflectedEffects.Count > 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Rejects dead or stunned units and owners short on mana, logging the reason. The check is
    /// strict less-than, so mana exactly equal to the cost is enough.
    /// </summary>
    public bool CanUseSpecialAbility(Unit unit)
    {
        if (unit.IsDead)
        {
            Debug.LogError("Use ability failed. Unit is dead");
            return false;
        }

        if (unit.HasCondition(UnitCondition.Stun))
        {
            Debug.LogError("Use ability failed. Unit is stunned");
            return false;
        }

        BattleHero hero = GetUnitOwner(unit.Side);
        if (hero.Mana < BattleSettings.Mana.AbilityCost)
        {
            Debug.LogError("Use ability failed. Not enought mana");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Mana is paid as soon as the action is queued. The ability itself runs later, when the round
    /// system takes the action from its queue.
    /// </summary>
    public bool UseSpecialAbility(Unit unit)
    {
        if (!CanUseSpecialAbility(unit))
        {
            return false;
        }

        BattleHero hero = GetUnitOwner(unit.Side);
        hero.Mana -= BattleSettings.Mana.AbilityCost;

        IHeroAction action = HeroActions.GetSpecialAbility(hero, unit.Position);
        m_roundSystem.AddActionToQueue(action);

        return true;
    }

    /// <summary>
    /// Plays the ability message sound and the ability name as wow text after the given delay.
    /// </summary>
    private System.Collections.IEnumerator ShowSpecialAbilityName(Ability ability, float delay, WowTextEffect.Mode mode)
    {
        yield return new WaitForSeconds(delay);

        Audio.Sound sound = GameConst.GetSound(MgSound.BATTLE_ABILITY_MESSAGE);

        Audio.SoundManager.Singleton.PlaySoundOneShot(sound);
        BattleEffect.ShowWowText(ability.Name, mode, Color.white);
    }

    /// <summary>
    /// Plays the swap message sound and the swap caption as wow text after the given delay.
    /// </summary>
    private System.Collections.IEnumerator ShowSwapAbilityName(float delay)
    {
        yield return new WaitForSeconds(delay);

        Audio.Sound sound = GameConst.GetSound(MgSound.BATTLE_SWAP_MESSAGE);

        Audio.SoundManager.Singleton.PlaySoundOneShot(sound);
        BattleEffect.ShowWowText(TextStorage.GetText("combat_text_swap"), 
            WowTextEffect.Mode.AbilityName, 
            Color.white);
    }

    /// <summary>
    /// Queues a swap for a later turn. It needs enough mana, does nothing without charging when the
    /// target is the unit's own cell, and shows the swap caption only for aggressor units.
    /// </summary>
    public void EnqueueSwapAction(Unit unit, ICell newPosition)
    {
        BattleHero hero = GetUnitOwner(unit.Side);
        if (hero.Mana < BattleSettings.Mana.ChangeUnitPosCost)
        {
            Debug.LogError("Change unit position: not enough mana");
            return;
        }

        if (unit.Cell == newPosition) // new cell in unit will be old cell
            return;

        hero.Mana -= BattleSettings.Mana.ChangeUnitPosCost;

        if (unit.Side == UnitSide.Agressor)
            this.StartCoroutine(ShowSwapAbilityName(BattleSettings.Swap.TextDelay));

        IHeroAction action = HeroActions.GetSwap(hero, 
                                                 unit.Position,
                                                 newPosition.Position);

        m_roundSystem.AddActionToQueue(action);
    }

    /// <summary>
    /// Performs a queued swap after the swap delay. It calls onFail for a dead unit, for a target
    /// equal to the current cell, or when the battlefield refuses the move. When the game is
    /// already over, neither callback is invoked.
    /// </summary>
    private System.Collections.IEnumerator ChangeUnitPosition_Coroutine(IUnit unit, UnitPos newPosition, 
                                                                        Action<IUnit> onSuccess, 
                                                                        Action<IUnit> onFail)
    {
        yield return new WaitForSeconds(BattleSettings.Swap.Delay);

        if (IsGameOver == true)
            yield break;

        if (unit.IsDead)
        {
            Debug.LogError("Change unit position failed: unit is dead");
            onFail(unit);
            yield break;
        }

        if (unit.Cell.Position == newPosition)
        {
            onFail(unit);
            yield break;
        }

        UnitPos pos1 = unit.Cell.Position;
        UnitPos pos2 = newPosition;

        Unit unitOnTargetCell = (Unit)m_battlefield.GetCell(unit.Side, newPosition).Unit;
        if (!m_battlefield.ChangeUnitPosition(unit, newPosition))
        {
            onFail(unit);
            yield break;
        }
        Unit aUnit = (Unit)unit;

        // Only the moving unit is aimed here, and the next LateUpdate aims the rest.
        Vector3 lookAtPos = AbilityProcessor.GetLookAtPos(aUnit, m_battlefield.GetAllCells());
        aUnit.UpdateLookAtPos(lookAtPos, BattleSettings.LookAtTargetTime, BattleSettings.LookAtTargetEaseType);

        if (unit.Side == UnitSide.Agressor && this.AbilityPanel)
            this.AbilityPanel.onUnitMove(pos1, pos2);

        // The camera task is chosen from the side and both positions of the swap.
        var cameraTask = BattleCameraDirector.GetSwapTaskName(aUnit.Side, pos1, pos2, m_tweenCamController);
        m_tweenCamController.ExecuteTask(cameraTask);
            
        onSuccess(unit);
    }

    public bool ChangeUnitPositionCoroutinePlaying { get { return m_changeUnitPositionCoroutine != null && !m_changeUnitPositionCoroutine.isStopped; } }
    private MyCoroutine m_changeUnitPositionCoroutine;
    /// <summary>
    /// While this coroutine runs, ChangeUnitPositionCoroutinePlaying holds LateUpdate's ability
    /// panel refresh back.
    /// </summary>
    public void ChangeUnitPosition(IUnit unit, UnitPos newPosition,
                                   Action<IUnit> onSuccess,
                                   Action<IUnit> onFail)
    {
        m_changeUnitPositionCoroutine = this.StartCoroutineExt(ChangeUnitPosition_Coroutine(unit, newPosition, onSuccess, onFail));
    }

    /// <summary>
    /// Immediate swap used outside the queued flow. Unlike the coroutine it reports success when
    /// the unit already stands on the target cell, and it aims both the moving unit and any unit it
    /// swapped with.
    /// </summary>
    public bool ChangeUnitPosition(Unit unit, ICell newPosition)
    {
        UnitPos prevPosition = unit.Position;
        UnitPos currPosition = newPosition.Position;

        // this is allows to make changes while the unit is playing animation
        if (unit.IsDead)
        {
            Debug.LogError("Change unit position failed: unit is dead");
            return false;
        }

        if (unit.Cell == newPosition)
            return true;

        Unit unitOnTargetCell = (Unit)newPosition.Unit;
        if (!m_battlefield.ChangeUnitPosition(unit, newPosition.Position))
        {
            return false;
        }

        ReadOnlyCollection<ICell> cells = Battlefield.GetAllCells();

        Vector3 lookAtPos = AbilityProcessor.GetLookAtPos(unit, cells);
        unit.UpdateLookAtPos(lookAtPos, BattleSettings.LookAtTargetTime, BattleSettings.LookAtTargetEaseType);

        if (unitOnTargetCell != null)
        {
            // second unit get back to last position
            lookAtPos = AbilityProcessor.GetLookAtPos(unitOnTargetCell, cells);
            unitOnTargetCell.UpdateLookAtPos(lookAtPos, BattleSettings.LookAtTargetTime, BattleSettings.LookAtTargetEaseType);
        }

        if (unit.Side == UnitSide.Agressor && this.AbilityPanel)
            this.AbilityPanel.onUnitMove(prevPosition, currPosition);

        return true;
    }

    /// <summary>
    /// Casts the hero ability once per battle at level 1. The caster is a fresh aggressor unit in
    /// its own cell when the configured unit id exists, otherwise the living aggressor at Center,
    /// Left or Right in that order. Without ability data or a living caster it returns false
    /// without spending the use.
    /// </summary>
    public bool UseHeroAbility()
    {
        if (!m_canUseHeroAbility)
            return false;

        int abilityLevel = 1;
        AbilityData abilityData = AbilityData.Get(BattleSettings.HeroAbility.AbilityId);

        if (abilityData == null)
            return false;

        Unit unit = null;

        if (UnitData.Exist(BattleSettings.HeroAbility.UnitId))
        {
            UnitInstance unitInstance = UnitInstance.CreateNotForCollection(BattleSettings.HeroAbility.UnitId,
                                                                            1,
                                                                            UnitVariation.Common,
                                                                            true,
                                                                            false);

            // This unit and its CellLogic are never added to the battlefield and serve only as the
            // caster.
            unit = new Unit(unitInstance, UnitSide.Agressor, UnitPos.Center);
            CellLogic cell = new CellLogic(UnitSide.Agressor, UnitPos.Center, null);
            cell.SetUnit(unit);
        }

        if (unit == null || unit.IsDead)
            unit = m_agressor.GetUnit(UnitPos.Center);
        if (unit == null || unit.IsDead)
            unit = m_agressor.GetUnit(UnitPos.Left);
        if (unit == null || unit.IsDead)
            unit = m_agressor.GetUnit(UnitPos.Right);

        if (unit == null || unit.IsDead)
            return false;

        EoUIRoot.@get<WowTextEffect>().show(WowTextEffect.Mode.AbilityName, abilityData.Name, Color.white, 0.0f, 0.0f);
        m_useHeroAbilityCoroutine = this.StartCoroutineExt(UseHeroAbility_Coroutine(unit, 
                                                                               abilityData, 
                                                                               abilityLevel, 
                                                                               1.0f, 
                                                                               BattleSettings.HeroAbility.Delay));
        // Both flags are set right after the coroutine starts, so a second call in the same battle
        // is refused.
        m_canUseHeroAbility = false;
        m_heroAbilityUsed = true;

        return true;
    }

    public bool UseHeroAbilityCoroutinePlaying { get { return m_useHeroAbilityCoroutine != null && !m_useHeroAbilityCoroutine.isStopped; } }
    private MyCoroutine m_useHeroAbilityCoroutine;
    /// <summary>
    /// Plays the hero ability sound, waits the delay, and picks targets only afterwards, so they
    /// reflect the board at cast time. It then applies the main action at once, starts the
    /// additional actions, and waits the cast time.
    /// </summary>
    private System.Collections.IEnumerator UseHeroAbility_Coroutine(Unit caster, AbilityData abilityData,
                                                                    int abilityLevel, float resultModifier, float delay)
    {
        Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_ETHERLORD_ABILITY);

        yield return new WaitForSeconds(delay);

        Dictionary<AbilityAction, List<ICell>>[] targetsByAction = AbilityTargets.Get(caster, 
                                                                                      abilityData,
                                                                                      m_battlefield.GetAllCells(),
                                                                                      null);

        if (abilityData.GlobalEffectOnAnimStart)
        {
            GameObject effect = BattleEffect.Instantiate(abilityData.GlobalEffect,
                                        AbilityProcessor.GlobalEffectPos[(int)caster.Side],
                                        AbilityProcessor.GlobalEffectRot[(int)caster.Side],
                                        Vector3.one,
                                        BattleSettings.GetEffectSoundVolume(caster.Side));

            if (effect != null)
            {
                EffectPlayOnce effectPlayOnce = effect.GetComponent<EffectPlayOnce>();
            }
        }

        // Same indexing rule as in UseAbility_Coroutine: slot 0 is the main action, then one slot
        // per additional action, in order, as AbilityTargets.Get builds them.
        int targetsIndex = 0;
        AbilityResult abilityResult = AbilityProcessor.Process(caster, abilityData,
                                                               abilityLevel, resultModifier,
                                                               AbilityType.Hero, targetsByAction[targetsIndex++]);
        this.CheckGameOver();
        
        foreach (AdditionAbilityAction additional in abilityData.AdditionalActions)
        {
            // Entries without actions still use up a slot of targetsByAction, so later entries
            // keep their matching index.
            if (additional.Actions.Count == 0)
            { targetsIndex++; continue; }

            this.StartCoroutine(this.ProcessAdditionalActions(AbilityType.Hero, additional.Delay, caster,
                                                              abilityLevel, resultModifier, abilityData.HitEffectId,
                                                              targetsByAction[targetsIndex++], null));
        }

        yield return new WaitForSeconds(BattleSettings.HeroAbility.CastTime);
    }

    /// <summary>
    /// A dead caster fails at once. For special abilities the name text and the action log appear
    /// only when special ability combat text is enabled and not in the model viewer, and the
    /// ability itself always goes through UseAbility_Coroutine.
    /// </summary>
    public void UseAbility(Unit caster, bool special,
                           Action<AbilityResult> onSuccess, Action<IUnit> onFail)
    {
        if (caster.IsDead)
        {
            Debug.LogError("Use ability failed. Unit is dead");
            onFail(caster);
            return;
        }

        if (special)
        {
            if (BattleSettings.CombatText.IsEnabled(CombatTextType.SpecialAbility))
            {
                if (EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.ModelViewer)
                {
                    if (BattleSettings.CombatText.IsWowTextEnabled(caster))
                    {
                        WowTextEffect.Mode mode = BattleSettings.CombatText.GetAbilityTextMode(caster);
                        this.StartCoroutine(ShowSpecialAbilityName(caster.SpecialAbility, 
                                                                   BattleSettings.Timers.AbilityTextDelay, mode));
                    }

                    Kontagent.BattleActionLog.OnAbiltiyUsed(caster);
                }
            }
        }

        this.StartCoroutine(this.UseAbility_Coroutine(caster, special, onSuccess, onFail));
    }

    /// <summary>
    /// Applies every stored reflected effect of each living unit on the side and plays a receiver
    /// effect on each living target. Afterwards the unit's store is emptied, and the result is true
    /// when at least one unit had effects to apply.
    /// </summary>
    public bool ApplyReflectedEffects(UnitSide side)
    {
        bool result = false;
        foreach (IUnit unit in m_battlefield.GetAliveUnits(side))
        {
            if (unit.ReflectedEffects.Count == 0)
                continue;

            foreach(AbilityEffect fx in unit.ReflectedEffects)
            {
                BattleCalculator.ApplyAbilityEffect(fx);

                foreach(AbilityEffectForUnit efx in fx.EffectsForUnits)
                {
                    Unit effectCaster = null;
                    Unit effectTarget = null;

                    // Normal damage takes precedence over true damage as the source of caster and
                    // target, and entries with neither are skipped.
                    if (efx.Damage != null)
                    {
                        effectCaster = (Unit)efx.Damage.Caster;
                        effectTarget = (Unit)efx.Damage.Target;
                    }
                    else if (efx.TrueDamage != null)
                    {
                        effectCaster = (Unit)efx.TrueDamage.Caster;
                        effectTarget = (Unit)efx.TrueDamage.Target;
                    }

                    if (effectCaster == null || effectTarget == null ||
                        effectTarget.IsDead)
                        continue;

                    Vector3 rot;

                    if(effectTarget.Cell == effectCaster.Cell)
                    {
                        rot = effectCaster.WorldRotation.eulerAngles; // same cell, not rotate
                    }
                    else
                    {
                        // LookRotation from caster to target faces along the path, and adding 180
                        // degrees of yaw turns the effect to face from the target back toward the
                        // caster.
                        rot = Quaternion.LookRotation(effectTarget.Cell.View.WorldPosition - effectCaster.WorldPosition).eulerAngles + new Vector3(0, 180, 0);
                    }

                    GameObject effectObject = BattleEffect.Instantiate(BattleSettings.Condition.ReflectionReceiverEffect,
                                               effectTarget.Cell.View.WorldPosition,
                                               Quaternion.Euler(rot),
                                               effectTarget.EffectScale, BattleSettings.GetEffectSoundVolume(effectCaster.Side));

                    if (effectObject != null)
                    {
                        // The effect is attached at the bottom anchor of the target.
                        effectTarget.Behaviour.EffectAnchor.Add(effectObject, EffectAnchorType.Bottom, true);
                    }
                }
            }

            unit.ClearReflectedEffects();
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Picks targets, turns the caster, and for special abilities waits and runs the camera task
    /// before starting the animation. The ability result is applied in a callback that
    /// AnimationCallbacks runs at the animation's hit, or at once when the animation is missing.
    /// </summary>
    private System.Collections.IEnumerator UseAbility_Coroutine(Unit caster, bool special,
                                                                Action<AbilityResult> onSuccess, Action<IUnit> onFail)
    {
        AbilityType type = (special) ? AbilityType.Special : AbilityType.Auto;
        Ability ability = (special) ? caster.SpecialAbility : caster.AutoAbility;
        AbilityData abilityData = ability.AbilityData;

        bool success = true;

        if (success)
        {
            caster.StatusManager.OnAttackBegin();

            Dictionary<AbilityAction, List<ICell>>[] targetsByAction = AbilityTargets.Get(caster,
                                                                                          abilityData,
                                                                                          m_battlefield.GetAllCells(),
                                                                                          null);

            UnitPos lookAtPos = caster.Position;
            UnitSide lookAtSide = caster.Side;

            // Within each action group the first action that needs look-at and has targets sets
            // the caster's aim and ends that group. A later group can aim the caster again.
            foreach (Dictionary<AbilityAction, List<ICell>> toa in targetsByAction)
            {
                foreach (KeyValuePair<AbilityAction, List<ICell>> pair in toa)
                {
                    AbilityAction abilityAction = pair.Key;
                    List<ICell> targets = pair.Value;
                    bool lookAtTarget = abilityAction.LookAtTarget;

                    if (lookAtTarget == false)
                    {
                        // An auto ability whose group holds a single action aimed at anything
                        // other than the caster itself always turns toward its target.
                        if (!special && toa.Count == 1)
                        {
                            if (abilityAction.Side != ActionSide.Self)
                            {
                                lookAtTarget = true;
                            }
                        }
                    }

                    if (lookAtTarget && targets.Count > 0)
                    {
                        Vector3 worldPosition = Vector3.zero;
                        if (abilityAction.Target == ActionTarget.All ||
                            abilityAction.Target == ActionTarget.AllCells ||
                            abilityAction.Target == ActionTarget.AllExceptCaster)
                        {
                            // Area actions aim at a fixed point on the x axis whose sign depends
                            // on the caster's side, and other actions aim at the first target
                            // cell.
                            worldPosition = caster.Side == UnitSide.Agressor ? new Vector3(9, 0, 0) : new Vector3(-9, 0, 0);
                            lookAtPos = UnitPos.Center;
                            lookAtSide = caster.Side == UnitSide.Agressor ? UnitSide.Defender : UnitSide.Agressor;
                        }
                        else
                        {
                            worldPosition = targets[0].View.WorldPosition;
                            lookAtPos = targets[0].Position;
                            lookAtSide = targets[0].Side;
                        }

                        caster.UpdateLookAtPos(worldPosition, BattleSettings.LookAtTargetTime, BattleSettings.LookAtTargetEaseType);
                        break;
                    }
                }
            }

            // Look-at updates are blocked during the pre-ability wait and the camera task, so
            // LateUpdate cannot turn the caster away in that window.
            caster.CanUpdateLookAtPos = false;
            
            if (special && EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.ModelViewer)
            {
                yield return new WaitForSeconds(BattleSettings.Timers.DelayBeforeAbility);

                String overriddePlayerCamera = string.Empty; 
                // Only the first override matching the caster's special ability is used, and it is
                // removed so it applies to this cast only.
                for (int i = 0; i < OverriddenPlayerCameras.Count; i++)
                {
                    if (OverriddenPlayerCameras[i].Key == caster.UnitData.SpecialAbility)
                    {
                        overriddePlayerCamera = OverriddenPlayerCameras[i].Value;
                        OverriddenPlayerCameras.RemoveAt(i);

                        break;
                    }
                }
                
                var cameraTask = BattleCameraDirector.GetSpecialAttackTaskName(caster, TweenCamController, overriddePlayerCamera);
                TweenCamController.ExecuteTask(cameraTask);
            }

            caster.CanUpdateLookAtPos = true;
            
            if (abilityData.GlobalEffectOnAnimStart)
            {
                GameObject effect = BattleEffect.Instantiate(abilityData.GlobalEffect,
                                     AbilityProcessor.GlobalEffectPos[(int)caster.Side],
                                     AbilityProcessor.GlobalEffectRot[(int)caster.Side],
                                     Vector3.one,
                                     BattleSettings.GetEffectSoundVolume(caster.Side));

                if (effect != null)
                {
                    // Captures the same id that is passed to the caster's ability call below, so
                    // the effect is destroyed only when the caster dies while that ability's
                    // callback is still pending.
                    int localCallbackId = AnimationCallbacks.NextAbilityUsingId;

                    effect.GetComponent<EffectPlayOnce>().
                           SetConditionToDestroy(() => { return caster.IsDead && AnimationCallbacks.ContainsId(localCallbackId); });
                }
            }

            if (special)
            {
                caster.UseSpecialAbility(AnimationCallbacks.NextAbilityUsingId);
            }
            else
            {
                caster.UseAutoAbility(AnimationCallbacks.NextAbilityUsingId);
            }

            m_lastAbilityUser = caster;

            // Runs once at the animation's hit. It ends the attack status, stops with onFail if
            // the caster died or the battle ended, applies the main result, notifies hit enemies,
            // reports success, and then starts the additional actions.
            Action callback = () =>
            {
                caster.StatusManager.OnAttackEnd();

                if (caster.IsDead)
                {
                    Debug.LogWarning("Unit is dead");
                    onFail(caster);
                    return;
                }

                this.CheckGameOver();

                if (IsGameOver)
                {
                    Debug.LogWarning("Game is over");
                    onFail(caster);
                    return;
                }

                caster.AbilityPlaying = true;

                // Index 0 of targetsByAction belongs to the main ability. Each additional action
                // takes the next index, so the order must match AbilityData.AdditionalActions.
                int targetsIndex = 0;
                // The target list is taken before the main result is applied, so enemies are
                // notified even when the hit kills them, and the dead ones are skipped by the loop
                // below.
                List<ICell> processedTargets = AbilityProcessor.GetTargetsList(targetsByAction);
                AbilityResult mainResult = AbilityProcessor.Process(caster, ability.AbilityData, ability.Level, ability.ResultModifier, 
                                                                    type, targetsByAction[targetsIndex++]);
                foreach(ICell target in processedTargets)
                {
                    if(target.IsEmpty || target.Unit.IsDead || target.Unit.Side == caster.Side)
                        continue;

                    Unit otherUnit = (Unit)target.Unit;
                    if (special)
                    {
                        otherUnit.SendEvent(new UnitEvent.SpecialAbility(UnitEventSide.Enemy, caster.Cell));
                    }
                    else
                    {
                        otherUnit.SendEvent(new UnitEvent.AutoAbility(UnitEventSide.Enemy, caster.Cell));
                    }
                }

                onSuccess(mainResult);
                // The success callback may end the battle, so game over is checked again. Outside
                // Run the caster is released and no self event or additional action follows,
                // except in the model viewer.
                this.CheckGameOver();

                if (!IsBattleRun && EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.ModelViewer)
                {
                    caster.AbilityPlaying = false;
                    return;
                }

                if (special)
                {
                    caster.SendEvent(new UnitEvent.SpecialAbility(UnitEventSide.Self, processedTargets));
                }
                else
                {
                    caster.SendEvent(new UnitEvent.AutoAbility(UnitEventSide.Self, processedTargets));
                }

                // Only entries with actions are counted. For additional entries with 2, 0 and 1
                // actions this is 2; the entries use target slots 1, 2 and 3, and the empty one
                // only skips slot 2.
                int actionsToPlay = abilityData.AdditionalActions.Count(a => a.Actions.Count != 0);

                if (actionsToPlay == 0)
                    caster.AbilityPlaying = false;

                foreach (AdditionAbilityAction additional in abilityData.AdditionalActions)
                {
                    if (additional.Actions.Count == 0)
                    { targetsIndex++; continue; }

                    // hack, coroutines do not evaluated otherwise :(
                    Action infraCb = () =>
                    {
                        // Counts down the additional actions still pending. AbilityPlaying clears
                        // only when the last one reports back; entries with no actions are not
                        // counted.
                        actionsToPlay--;
                        if (actionsToPlay == 0)
                            caster.AbilityPlaying = false;
                    };

                    this.StartCoroutine(this.ProcessAdditionalActions(type, additional.Delay, caster,
                                                                      ability.Level, ability.ResultModifier, ability.AbilityData.HitEffectId,
                                                                      targetsByAction[targetsIndex++], infraCb));
                }

                if (this.AbilityPanel)
                {
                    this.AbilityPanel.updateUnits();
                }
            };

            if (this.AbilityPanel)
            {
                this.AbilityPanel.onAbilityUsingStarted(caster, special);
            }

            // A unit missing the animation still gets its ability applied right away through the
            // callback instead of waiting for an animation hit.
            UnitAnim animation = !special ? caster.AutoAbility.AbilityData.Animation : caster.SpecialAbility.AbilityData.Animation;
            if (!caster.HasAnim(animation))
            {
                Debug.LogWarning(String.Format("Animation {0} for unit '{1}' is missing", animation, caster.Name));
                callback();
                yield break;
            }
            AnimationCallbacks.AddAbilityUsing(callback);
        }
        else
        {
            Debug.LogWarning("Use " + (!special ? "auto" : "special") + " ability failed. Unit: " + caster.Name);
        }
    }
    
    /// <summary>
    /// Applies one additional action after its delay unless the caster has died or the battle has
    /// ended. onComplete is called once on each path, which the countdown in UseAbility_Coroutine
    /// relies on.
    /// </summary>
    private System.Collections.IEnumerator ProcessAdditionalActions(AbilityType abilityType, float delay, Unit caster,
                                                int abilityLevel, float resultModifier, int hitEffectId,
                                                Dictionary<AbilityAction, List<ICell>> targetsByAction,
                                                Action onComplete)
    {
        if (onComplete == null)
            onComplete = () => { };

        // process startup delay
        while (delay > 0)
        {
            if (caster.IsDead)
            {
                onComplete();
                yield break;
            }

            yield return new WaitForSeconds(0.1f);
            delay -= 0.1f;
        }

        if (caster.IsDead)
        {
            Debug.LogWarning("Unit is dead");
            onComplete();
            yield break;
        }

        this.CheckGameOver();
        if (IsGameOver)
        {
            Debug.LogWarning("Game is over");
            onComplete();
            yield break;
        }

        // Game over is checked before and after applying, so an action that ends the battle is
        // seen at once.
        AbilityProcessor.ProcessActions(caster, targetsByAction,
                                        abilityLevel, resultModifier, hitEffectId, abilityType);

        if (this.AbilityPanel)
        {
            this.AbilityPanel.updateUnits();
        }

        this.CheckGameOver();

        onComplete();
    }

    /// <summary>
    /// Runs one passive ability for a unit event and returns an empty result when nothing applies.
    /// Dead units pass only for the one death event case checked below, and nothing runs once the
    /// battle is over.
    /// </summary>
    private AbilityResult OnUnitUsePassiveAbility(Unit unit, PassiveAbility ability, IUnitEvent unitEvent)
    {
        bool allowedEventForDeadUnit = (unitEvent.Type == UnitEventType.Death) && (int)unitEvent.Param == 3;
        if (unit.IsDead && !allowedEventForDeadUnit)
        {
            Debug.LogWarning("Use PassiveAbility: Unit is dead");
            return AbilityResult.CreateEmpty(unit);
        }

        if (IsGameOver)
        {
            Debug.LogWarning("Use PassiveAbility: Game is over");
            return AbilityResult.CreateEmpty(unit);
        }

        switch (unitEvent.Type)
        {
            case UnitEventType.Spawn:
            case UnitEventType.Wounded:
            case UnitEventType.AddCondition:
                // Spawn, wounded and condition events use the whole board for both target
                // arguments.
                return AbilityProcessor.ProcessPassive(unit, ability, 
                                                       m_battlefield.GetAllCells(), 
                                                       m_battlefield.GetAllCells());

            case UnitEventType.Death:
                UnitEvent.Death deathEvent = (UnitEvent.Death)unitEvent;
                return AbilityProcessor.ProcessPassive(unit, ability,
                                                       m_battlefield.GetAllCells(),
                                                       deathEvent.Targets,
                                                       m_battlefield.GetAllCells());

            case UnitEventType.AutoAbility:
                UnitEvent.AutoAbility autoEvent = (UnitEvent.AutoAbility)unitEvent;
                switch (autoEvent.Side)
                {
                    // A hit by an enemy gets the event's targets as the second argument, and the
                    // unit's own ability gets its target list as the first.
                    case UnitEventSide.Enemy:
                        return AbilityProcessor.ProcessPassive(unit, ability,
                                                               m_battlefield.GetAllCells(),
                                                               autoEvent.Targets,
                                                               m_battlefield.GetAllCells());
                    case UnitEventSide.Self:
                        return AbilityProcessor.ProcessPassive(unit, ability,
                                                               autoEvent.Targets.AsReadOnly(),
                                                               m_battlefield.GetAllCells());
                }
                Debug.LogError(String.Format("Case for {0} not implemented", autoEvent.Side));
                return AbilityResult.CreateEmpty(unit);

            case UnitEventType.SpecialAbility:
                UnitEvent.SpecialAbility specialEvent = (UnitEvent.SpecialAbility)unitEvent;
                switch (specialEvent.Side)
                {
                    case UnitEventSide.Enemy:
                        return AbilityProcessor.ProcessPassive(unit, ability,
                                                               m_battlefield.GetAllCells(),
                                                               specialEvent.Targets,
                                                               m_battlefield.GetAllCells());
                    case UnitEventSide.Self:
                        return AbilityProcessor.ProcessPassive(unit, ability,
                                                               specialEvent.Targets.AsReadOnly(),
                                                               m_battlefield.GetAllCells());
                }
                Debug.LogError(String.Format("Case for {0} not implemented", specialEvent.Side));
                return AbilityResult.CreateEmpty(unit);

            default:
                Debug.LogWarning(String.Format("Case for {0} not implemented", unitEvent.Type));
                break;
        }

        return AbilityResult.CreateEmpty(unit);
    }

    /// <summary>
    /// Sends the dying unit a Self death event only if it is really dead. Every living unit then
    /// gets an Ally or Enemy death event plus an AllyOrEnemy one, and the dead unit is not in the
    /// living list, so it gets only the Self event.
    /// </summary>
    private void OnUnitDeath(Unit unit, Unit attacker)
    {
        ICell attackerCell = attacker != null ? attacker.Cell : null;
        Kontagent.BattleActionLog.OnCreatureKill(attacker, unit);

        if(unit.IsDead)
            unit.SendEvent(new UnitEvent.Death(UnitEventSide.Self, attackerCell));

        ReadOnlyCollection<IUnit> units = m_battlefield.GetAliveUnits();
        foreach (Unit targetUnit in units)
        {
            if (targetUnit.Side == unit.Side)
                targetUnit.SendEvent(new UnitEvent.Death(UnitEventSide.Ally, attackerCell));
            else
                targetUnit.SendEvent(new UnitEvent.Death(UnitEventSide.Enemy, attackerCell));

            targetUnit.SendEvent(new UnitEvent.Death(UnitEventSide.AllyOrEnemy, attackerCell));
        }
    }

    /// <summary>
    /// Each living unit gets exactly one Wounded event: Self for the wounded unit, Ally for its
    /// side and Enemy for the other side.
    /// </summary>
    private void OnUnitWounded(Unit unit)
    {
        foreach (Unit targetUnit in m_battlefield.GetAliveUnits())
        {
            if (targetUnit == unit)
                targetUnit.SendEvent(new UnitEvent.Wounded(UnitEventSide.Self));
            else if (targetUnit.Side == unit.Side)
                targetUnit.SendEvent(new UnitEvent.Wounded(UnitEventSide.Ally));
            else if (targetUnit.Side != unit.Side)
                targetUnit.SendEvent(new UnitEvent.Wounded(UnitEventSide.Enemy));
        }
    }

    /// <summary>
    /// Giving a unit Provocation strips that buff from every other living unit on the same side.
    /// </summary>
    private void OnAddUnitCondition(IUnit unit, UnitCondition condition)
    {
        if (condition == UnitCondition.Provocation)
        {
            ReadOnlyCollection<IUnit> units = m_battlefield.GetAliveUnits(unit.Side);
            for (int i = 0; i < units.Count; i++)
            {
                // NOTE: не защищаем самого себя, инача вызов провокации на себе даёт бесконечный цикл
                if (units[i] != unit)
                {
                    units[i].StatusManager.Remove(BuffType.Provocation);
                }
            }
        }
    }

    // MODEL PREVIEW FUNCTIONS

    /// <summary>
    /// Init unit from unit instance, this function for ModelViewer USE ONLY!!!
    /// </summary>
    private void ModelPreview_InitEnemyUnit()
    {
        // Replaces the defender side with a fixed preview enemy at Center. It has combat text off,
        // its sound muted and a looping idle animation.
        m_battlefield.View.Dispose(UnitSide.Defender);

        Unit unit = new Unit(UnitInstance.CreateNotForCollection(14483, 1000, UnitVariation.Common, true, false), UnitSide.Defender, UnitPos.Center);

        m_battlefield.AddUnit(unit, unit.Position);
        unit.SetCombatTextEnabled(false);

        unit.AnimPlayer.SetVolume(0f);
        unit.AnimPlayer.Play(UnitAnim.Idle, true);
    }

    /// <summary>
    /// The model viewer needs only a board, so no round system or heroes are created.
    /// </summary>
    public void ModelPreview_Init()
    {
        m_battlefield = new BattlefieldLogic();
    }

    /// <summary>
    /// Puts the previewed unit on the aggressor side, sets its animation player to model viewer
    /// mode, and adds the preview enemy.
    /// </summary>
    public void ModelPreview_SetUnit(Unit unit)
    {
        m_battlefield.View.Dispose(UnitSide.Agressor);

        m_battlefield.AddUnit(unit, unit.Position);
        unit.AnimPlayer.Play(UnitAnim.Idle, true);
        unit.SetCombatTextEnabled(false);
        unit.GameObject.GetComponentInChildren<AnimPlayer>().SetModelViewer();

        m_modelPreviewUnit = unit;

        ModelPreview_InitEnemyUnit();
    }

    /// <summary>
    /// Called every frame in the model viewer. Units are aimed and animated, and each one is
    /// revived and healed to full, so a unit at 40 of 100 health is healed by 60.
    /// </summary>
    public void ModelPreview_Update()
    {
        ReadOnlyCollection<IUnit> allUnits = m_battlefield.GetAllUnits();

        UpdateLookAtPositions();
        foreach (Unit unit in allUnits)
        {
            unit.UpdateAnim();
        }
        foreach (Unit unit in allUnits)
        {
            if (unit.IsDead)
                unit.Resurrect();

            HealInfo healInfo = new HealInfo(unit, unit, AbilityType.Auto);
            healInfo.Value = unit.MaxHealth - unit.Health;

            if (unit.Health < unit.MaxHealth)
                unit.Heal(healInfo);
        }
    }

    /// <summary>
    /// Returns an empty list when no unit is previewed or the unit has no auto ability.
    /// </summary>
    public List<String> ModelViewer_AutoGetAnimationNames()
    {
        if (m_modelPreviewUnit != null && m_modelPreviewUnit.AutoAbility != null)
        {
            return m_modelPreviewUnit.GameObject.GetComponentInChildren<AnimPlayer>().GetAnimFileNames(m_modelPreviewUnit.AutoAbility.Animation);
        }
        return new List<string>();
    }

    public List<String> ModelViewer_SpecialGetAnimationNames()
    {
        if (m_modelPreviewUnit != null && m_modelPreviewUnit.SpecialAbility != null)
        {
            return m_modelPreviewUnit.GameObject.GetComponentInChildren<AnimPlayer>().GetAnimFileNames(m_modelPreviewUnit.SpecialAbility.Animation);
        }
        return new List<string>();
    }

    /// <summary>
    /// Requires ModelPreview_SetUnit to have run first, as there is no null check here.
    /// </summary>
    public List<String> ModelViewer_DamageGetAnimationNames()
    {
        return m_modelPreviewUnit.GameObject.GetComponentInChildren<AnimPlayer>().GetAnimFileNames(UnitAnim.Damage);
    }

    /// <summary>
    /// Plays the previewed unit's special ability through the normal ability path, with empty
    /// success and failure callbacks.
    /// </summary>
    public void ModelViewer_SpecialAbility()
    {
        Veltelix.Battle.Unit caster = m_modelPreviewUnit;
        bool type = true;
        UseAbility(caster, type, (AbilityResult result) => { }, (Veltelix.BattleLogic.IUnit unit) => { });
    }

    public void ModelViewer_AutoAbility()
    {
        UseAbility(m_modelPreviewUnit, false, 
                   (AbilityResult result) => { }, 
                   (Veltelix.BattleLogic.IUnit unit) => { });
    }

    /// <summary>
    /// Plays only the damage animation, without applying any damage.
    /// </summary>
    public void ModelViewer_Damage()
    {
        m_modelPreviewUnit.PlayAnim(UnitAnim.Damage);
    }

    /// <summary>
    /// Set by ModelPreview_SetUnit and read by the ModelViewer_* methods.
    /// </summary>
    private Unit m_modelPreviewUnit;
}    
