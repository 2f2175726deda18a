using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Ether;
using Ether.Events;
using SharedTypes;
using WorldGrid;
using WorldGridLogic;
using WorldGridMono;
using WorldGridSharedTypes;

/// <summary>
/// The metagame island as the rest of the game sees it: the world grid, the queue of blocks the
/// player places and the way between them. A block dropped on an available position is paid
/// for and placed; the queue then moves on, a new block is made when it runs dry, and the
/// positions on offer are worked out again for the next block.
/// </summary>
public static class MetagameLocation
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(MetagameLocation));

    private static WorldGridCore _worldGrid;
    private static ActiveBlockCore _activeBlock;
    private static GridItemPos? _portalFought;

    public static WorldGridCore WorldGrid { get { return _worldGrid; } }

    /// <summary>
    /// The island has fallen apart before the boss fight; a location whose boss has appeared is
    /// loaded that way.
    /// </summary>
    public static bool WorldCollapsed { get; private set; }

    /// <summary>
    /// Set when the mission's state may have changed; the next Update looks at it, before the
    /// frame's input, once the events of the change have reached the quests.
    /// </summary>
    public static bool CheckMissionComplete { get; set; }

    /// <summary>
    /// The middle of the zones completed last, in world units.
    /// </summary>
    public static Vector3? LastZoneCenter { get; set; }

    public static HashSet<GridItemPos> AvailablePos { get { return _worldGrid.AvailablePos; } }

    public static Dictionary<GridItemPos, PosAround> NotAvailableNearWorld { get { return _worldGrid.NotAvailableNearWorld; } }

    public static WorldGridCore.InputMode InputMode
    {
        get { return _worldGrid != null ? _worldGrid.CurrInputMode : WorldGridCore.InputMode.OFF; }
        set
        {
            if (_worldGrid != null && _worldGrid.CurrInputMode != value)
            {
                _worldGrid.CurrInputMode = value;
            }
            if (_activeBlock != null)
            {
                _activeBlock.Enabled = value == WorldGridCore.InputMode.ON;
            }
        }
    }

    /// <summary>
    /// A joker takes other positions than a block, so they are worked out again.
    /// </summary>
    public static ActiveBlockCore.Mode ActiveBlockMode
    {
        get { return _activeBlock != null ? _activeBlock.CurrMode : ActiveBlockCore.Mode.Normal; }
        set
        {
            if (_activeBlock == null)
            {
                return;
            }
            _activeBlock.CurrMode = value;
            UpdateAvailablePositions();
        }
    }

    #region life cycle
    /// <summary>
    /// Builds the logic grid from the saved items and queues the saved blocks; the saved queue
    /// lists the next block last. The cells of buildings get no zone effects.
    /// </summary>
    public static void Load(SettingType settingType, List<KeyValuePair<GridItemPos, IGridItem>> gridItems, List<IGridItem> activeBlocks)
    {
        WorldCollapsed = UserData.CurrentMissionData.BossState != UserData.BossState.None;
        GridZoneManager.ZoneMaterialSource = WorldBlockMono.GetTerrainMaterial;

        var blockedForEffects = new HashSet<GridItemPos>();
        foreach (var pair in gridItems)
        {
            if (pair.Value.ItemType == GridItemType.BUILDING)
            {
                blockedForEffects.Add(pair.Key);
            }
        }

        _worldGrid = WorldGridCore.Create(settingType, gridItems, blockedForEffects);
        if (_worldGrid == null)
        {
            _log.Error("The world grid of setting {0} could not be built from {1} items", settingType, gridItems.Count);
            return;
        }
        _worldGrid.EventSystem.SetListener(GameEventType.CLICK_ON_ENCOUNTER, OnClickOnEncounter);
        _worldGrid.EventSystem.SetListener(GameEventType.ZONING_COMPLETE, OnZoningComplete);

        _activeBlock = new ActiveBlockCore();
        _activeBlock.EventSystem.SetListener(GameEventType.ACTIVE_BLOCK_PLACE_ON_GRID, OnPlaceOnGrid);
        for (int i = activeBlocks.Count - 1; i >= 0; i--)
        {
            _activeBlock.Add(QueueAddType.LAST, activeBlocks[i]);
        }
    }

    /// <summary>
    /// Builds the island's objects and offers the first block its positions.
    /// </summary>
    public static void Init()
    {
        if (_worldGrid == null)
        {
            return;
        }
        _worldGrid.InstantiateAllGridItems();
        if (_activeBlock.Count == 0 && !WorldCollapsed)
        {
            AddGeneratedBlock(_worldGrid.GenerateBlockNext());
        }
        UpdateAvailablePositions();
        _worldGrid.InitOutline();
        UpdateActiveBlockVisibility();
    }

    public static void Update()
    {
        if (_worldGrid == null)
        {
            return;
        }
        if (CheckMissionComplete && !Logic.MetagameAutoBuildingTask.isActive())
        {
            CheckMissionComplete = false;
            if (UserData.IsCurrentMissionCompleted)
            {
                Logic.WorldAutoCompletionTask.start();
            }
            else if (UserData.IsCurrentMissionFailed)
            {
                Logic.CompleteMissionTask.start();
            }
        }

        _worldGrid.UpdateInput();
        if (_activeBlock.Visible)
        {
            _activeBlock.UpdateInput();
        }
        _activeBlock.Update();
        _worldGrid.Update();
    }

    public static void Shutdown()
    {
        if (_activeBlock != null)
        {
            _activeBlock.OnShutdown();
            _activeBlock = null;
        }
        if (_worldGrid != null)
        {
            _worldGrid.OnShutdown();
            _worldGrid = null;
        }
        WorldCollapsed = false;
        CheckMissionComplete = false;
        LastZoneCenter = null;
    }

    public static void OnDrawGizmos()
    {
        if (_worldGrid != null)
        {
            _worldGrid.OnDrawGizmos();
        }
    }
    #endregion

    #region blocks
    /// <summary>
    /// The block is shown while the player builds a mission in progress and can pay for it: in
    /// gold, or with a joker in joker mode.
    /// </summary>
    public static void UpdateActiveBlockVisibility()
    {
        if (_activeBlock == null)
        {
            return;
        }
        bool canPay = ActiveBlockMode == ActiveBlockCore.Mode.Joker ? UserData.Stats.BlockJokerCost.hasEnough() : UserData.Stats.CanPlaceBlock;
        _activeBlock.Visible = EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Building &&
            !WorldCollapsed && UserData.IsCurrentMissionInProgress && canPay && _activeBlock.Count > 0;
    }

    /// <summary>
    /// Places a block the game builds itself.
    /// </summary>
    public static bool AddWorldBlock(int x, int y, WorldBlock block, AddGridItemCause cause)
    {
        if (_worldGrid == null || !_worldGrid.Add(x, y, block, cause))
        {
            return false;
        }
        _worldGrid.AddBlockToGeneratorAsUsed(block);
        UpdateAvailablePositions();
        return true;
    }

    /// <summary>
    /// Swaps the active block for a new one, for the repick price. False when it cannot be paid.
    /// </summary>
    public static bool RecycleActiveBlock()
    {
        if (_worldGrid == null || _activeBlock.Value == null || !UserData.Stats.BlockRepickCost.tryAndPay())
        {
            return false;
        }
        var block = _worldGrid.GenerateBlockRecycle() as WorldBlock;
        if (block == null)
        {
            return false;
        }
        _activeBlock.Add(QueueAddType.NEXT, block);
        _activeBlock.Next(true);
        List<Block> saved = UserData.CurrentActiveBlocks;
        if (saved.Count > 0)
        {
            saved[saved.Count - 1] = new Block(block.p00.Terrain, block.p01.Terrain, block.p10.Terrain, block.p11.Terrain);
        }
        UpdateAvailablePositions();
        GameCore.Session.globalEventSystem.dispatch(new BlockRecycledEventData(), false);
        return true;
    }

    private static void AddGeneratedBlock(IGridItem item)
    {
        var block = item as WorldBlock;
        if (block == null || !_activeBlock.Add(QueueAddType.LAST, block))
        {
            return;
        }
        UserData.CurrentActiveBlocks.Insert(0, new Block(block.p00.Terrain, block.p01.Terrain, block.p10.Terrain, block.p11.Terrain));
    }

    /// <summary>
    /// The active item is paid for once it stands on the grid.
    /// </summary>
    private static void OnPlaceOnGrid(WorldGridSharedTypes.EventBase evt)
    {
        var placeEvent = evt as ActiveBlockPlaceOnGridEvent;
        IGridItem item = _activeBlock.Value;
        if (placeEvent == null || item == null)
        {
            return;
        }
        bool joker = item.ItemType == GridItemType.JOKER_BLOCK;
        if (!(joker ? UserData.Stats.BlockJokerCost.hasEnough() : UserData.Stats.CanPlaceBlock))
        {
            UpdateActiveBlockVisibility();
            return;
        }

        _worldGrid.LastPlacedBlockPos = new GridItemPos(placeEvent.X, placeEvent.Y);
        _worldGrid.AnimateOutlineOnBlockPlaced();
        if (!_worldGrid.Add(placeEvent.X, placeEvent.Y, item, AddGridItemCause.Player))
        {
            UpdateAvailablePositions();
            return;
        }

        if (joker)
        {
            UserData.Stats.BlockJokerCost.tryAndPay();
        }
        else
        {
            UserData.Stats.BlockPlaceCost.tryAndPay();
        }
        var placed = _worldGrid.GetAt(placeEvent.X, placeEvent.Y) as WorldBlock;
        if (placed != null)
        {
            _worldGrid.AddBlockToGeneratorAsUsed(placed);
        }

        _activeBlock.Next(false);
        if (_activeBlock.Count == 0)
        {
            AddGeneratedBlock(_worldGrid.GenerateBlockNext());
        }
        CountDownPortal();
        UpdateAvailablePositions();
        UpdateActiveBlockVisibility();
        CheckMissionComplete = true;
        GameCore.Session.globalEventSystem.dispatch(new BlockPlacedEventData(GridItemType.WORLD_BLOCK, placeEvent.X, placeEvent.Y));
    }

    /// <summary>
    /// Each block the player places brings an invasion nearer: when the count drawn for the
    /// mission runs out, a portal with its army opens on a free place at the island's edge and
    /// the count is drawn again.
    /// </summary>
    private static void CountDownPortal()
    {
        GameMission mission = UserData.CurrentMission;
        if (!mission.portalsEnabled || --UserData.CurrentMissionData.PortalSpawnCountdown > 0)
        {
            return;
        }
        UserData.CurrentMissionData.PortalSpawnCountdown = RandomStatic.Next(mission.portalBlockRangeMin, mission.portalBlockRangeMax);
        PvpPortal portal = WorldGridFactory.CreateDefenderPortal();
        List<GridItemPos> places = _worldGrid.GetAvailablePositionsFor(portal).Positions.ToList();
        if (places.Count == 0)
        {
            return;
        }
        GridItemPos place = places[RandomStatic.Next(places.Count)];
        if (_worldGrid.Add(place.X, place.Y, portal, AddGridItemCause.Auto))
        {
            UserData.AddGridItem(place.X, place.Y, portal);
            _worldGrid.PlayDefenderPortalWithDelay(place.X, place.Y, 0f);
        }
    }

    private static void UpdateAvailablePositions()
    {
        if (_worldGrid == null || _activeBlock == null)
        {
            return;
        }
        AvailablePosInfo info = _worldGrid.GetAvailablePositionsFor(_activeBlock.Value);
        _worldGrid.InstantiateAvailablePositions(info);
        _activeBlock.SetAvailablePositions(info);
        _worldGrid.InvalidateOutline();
    }

    /// <summary>
    /// A click on the active block's cell as the focus effect hands it on.
    /// </summary>
    public static void EmulateClick()
    {
        var focusWidget = EoUIRoot.get<FocusWidget>();
        if (_activeBlock == null || focusWidget.tempBuffer == null)
        {
            return;
        }
        var pos = (GridItemPos)focusWidget.tempBuffer;
        focusWidget.tempBuffer = null;
        OnPlaceOnGrid(new ActiveBlockPlaceOnGridEvent(pos.X, pos.Y, false));
    }
    #endregion

    #region zones and encounters
    /// <summary>
    /// Quests learn of the zones just completed, and the camera of where they are.
    /// </summary>
    private static void OnZoningComplete(WorldGridSharedTypes.EventBase evt)
    {
        var ids = new List<int>(evt.Get<HashSet<int>>("collection_id"));
        if (ids.Count == 0)
        {
            return;
        }
        var zones = ids.Select(id => _worldGrid.GetZoneInfo(id)).Where(z => z != null).ToList();
        LastZoneCenter = _worldGrid.GetAreaWorldCenter(ids);
        GameCore.Session.globalEventSystem.dispatch(new ZoneCompleteEventData { zoneList = zones }, false);
        CheckMissionComplete = true;
    }

    /// <summary>
    /// A portal's briefing announces the invasion; once the player has read it, its army is fought.
    /// </summary>
    private static void OnClickOnEncounter(WorldGridSharedTypes.EventBase evt)
    {
        int x = evt.Get<int>("x"), y = evt.Get<int>("y");
        var portal = _worldGrid.GetAt(x, y) as PvpPortal;
        if (evt.Get<EncounterType>("type") != EncounterType.PVP_PORTAL || portal == null || !portal.IsReady)
        {
            return;
        }
        var briefing = EoUIRoot.get<PortalBriefingWindow>();
        briefing.onClose = () =>
        {
            briefing.onClose = null;
            _portalFought = new GridItemPos(x, y);
            Logic.TransitionTask.addTransitionTask(() => Battle.EnterPortalPvP(portal.Army));
        };
        briefing.show(x, y, null);
    }

    /// <summary>
    /// The portal whose invasion was beaten closes.
    /// </summary>
    public static void ClosePortalFought()
    {
        if (_worldGrid == null || _portalFought == null || !(_worldGrid.GetAt(_portalFought.Value.X, _portalFought.Value.Y) is PvpPortal))
        {
            return;
        }
        _worldGrid.RemoveAt(_portalFought.Value.X, _portalFought.Value.Y);
        UserData.RemoveGridItem(_portalFought.Value.X, _portalFought.Value.Y, GridItemType.ENCOUNTER);
        _portalFought = null;
        UpdateAvailablePositions();
    }

    /// <summary>
    /// Lays a pattern quest's shape of the terrain on free cells. Its middle lies centerOffset
    /// cells from the middle of the island, on the first side where all its cells are free,
    /// farther out when none is.
    /// </summary>
    public static void GeneratePattern(TerrainType terrain, int size, int centerOffset)
    {
        if (_worldGrid == null || _worldGrid.AvailablePos.Count == 0)
        {
            return;
        }
        int patternId = UserData.CurrentPatternInfo.Count == 0 ? 1 : UserData.CurrentPatternInfo.Max(p => p.PatternId) + 1;
        Dictionary<GridItemPos, PatternBlock> pattern = _worldGrid.GeneratePattern(patternId, terrain, size);
        if (pattern.Count == 0)
        {
            return;
        }

        var islandCenter = new GridItemPos(
            Mathf.RoundToInt((float)_worldGrid.AvailablePos.Average(p => p.X)),
            Mathf.RoundToInt((float)_worldGrid.AvailablePos.Average(p => p.Y)));
        var patternCenter = new GridItemPos(
            Mathf.RoundToInt((float)pattern.Keys.Average(p => p.X)),
            Mathf.RoundToInt((float)pattern.Keys.Average(p => p.Y)));

        for (int distance = Mathf.Max(centerOffset, 0); ; distance++)
        {
            foreach (GridItemPos side in new[] { GridItemPos.Right, GridItemPos.Up, GridItemPos.Left, GridItemPos.Down })
            {
                int dx = islandCenter.X + side.X * distance - patternCenter.X;
                int dy = islandCenter.Y + side.Y * distance - patternCenter.Y;
                if (pattern.Keys.Any(p => _worldGrid.HasAt(p.X + dx, p.Y + dy)))
                {
                    continue;
                }
                foreach (var pair in pattern)
                {
                    _worldGrid.Add(pair.Key.X + dx, pair.Key.Y + dy, pair.Value, AddGridItemCause.Auto);
                }
                UpdateAvailablePositions();
                return;
            }
        }
    }
    #endregion

    #region battles
    public static void SetBossState(UserData.BossState state)
    {
        UserData.CurrentMissionData.BossState = state;
    }

    public static void StartPvPRatingBattle(ArmyDescription army)
    {
        Logic.TransitionTask.addTransitionTask(() => Battle.EnterArenaRatingPvP(army));
    }

    /// <summary>
    /// The dungeon at the cell is fought after the frame in which its building was activated.
    /// </summary>
    public static IEnumerator StartDungeonBattle(int x, int y, ArmyDescription army, List<ChestData.RewardResource.Instance> reward)
    {
        yield return null;
        if (_worldGrid == null || !(_worldGrid.GetBuilding(x, y) is DungeonBuilding))
        {
            yield break;
        }
        Logic.TransitionTask.addTransitionTask(() => Battle.EnterDungeon(army, reward));
    }
    #endregion

    #region island
    public static bool GridHasAt(int x, int y)
    {
        return _worldGrid != null && _worldGrid.HasAt(x, y);
    }

    public static void SetOutlineUpdated(bool enabled)
    {
        _worldGrid.SetOutlineUpdated(enabled);
    }

    public static void InvalidateOutline()
    {
        _worldGrid.InvalidateOutline();
    }

    public static void AnimateOutline(bool onZoneComplete, int zoneSize)
    {
        _worldGrid.AnimateOutline(onZoneComplete, zoneSize);
    }

    public static void SetZonesClosable(bool isClosable)
    {
        _worldGrid.SetZonesClosable(isClosable);
    }

    public static AutoBuilding GetAutoBuilder()
    {
        return _worldGrid.GetAutoBuilder();
    }

    public static void PlayAutoBuildingEffect(int x, int y)
    {
        _worldGrid.PlayAutoBuildingEffect(x, y);
    }

    public static List<GameObject> GetAllBuildingObjects()
    {
        return _worldGrid.GetAllBuildingObjects();
    }

    public static float GetMaxSizeOfIsland()
    {
        return _worldGrid.GetMaxSize();
    }

    public static Vector3 GetCenterOfIsland()
    {
        return _worldGrid.GetCenterOfIslandUpd();
    }

    public static float CollapseWorld()
    {
        WorldCollapsed = true;
        UpdateActiveBlockVisibility();
        return _worldGrid.CollapseWorld();
    }

    public static float GetCollapseTime()
    {
        return _worldGrid.GetCollapseTime();
    }

    public static GameObject GetParentOfIsland()
    {
        return _worldGrid.GetParentOfIsland();
    }

    public static GameObject GetParentOfGround()
    {
        return _worldGrid.GetParentOfGround();
    }

    public static GameObject GetParentOfBuildings()
    {
        return _worldGrid.GetParentOfBuildings();
    }

    public static GameObject GetParentOfAmbients()
    {
        return _worldGrid.GetParentOfAmbients();
    }

    public static GameObject CreateOrGetGroundParent(GameObject parent, Vector3 localPosition)
    {
        return _worldGrid.CreateOrGetGroundParent(parent, localPosition);
    }
    #endregion
}
