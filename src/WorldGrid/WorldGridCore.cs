/*
 * Keeps a logical tile grid and its GameObject mirror in step for one world, along with zone
 * tracking, pattern blocks, buildings, ground, outline and ambient effects. Items enter through
 * Add, whose per-type methods check the item, run AddOnGrid and then save it. AddOnGrid puts the
 * item on the logic grid, instantiates its GameObject, tells the zone or pattern manager and
 * raises GRID_ITEM_ADDED. Zone events subscribed in the constructor feed OnZoneComplete and
 * UpdateZones, which rebuild block visuals and spawn effects, buildings and one sound. Create runs
 * Init, which restores saved items on the logic grid only while initStage is set;
 * InstantiateAllGridItems builds their GameObjects, and Update redraws the outline lazily after
 * InvalidateOutline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using Ether;

// Logic and Mono world grid data (world grid general part)
namespace WorldGrid {
    using WorldGridLogic;
    using WorldGridMono;
    using WorldGridSharedTypes;

    /// <summary>
    /// Instances come only from Create, because the constructor is private. The field initializers
    /// below build every sub-manager before the constructor body runs, so the zone listeners it
    /// registers always have a zone manager to attach to.
    /// </summary>
    public class WorldGridCore {
        /// <summary>
        /// Both stay null until Init succeeds, so PatternManager and BlockGenerator return null on
        /// an instance whose Init has not run.
        /// </summary>
        private WorldGridLogic.GridPatternManager m_patternManager;
        private WorldGridLogic.WorldBlockGenerator m_generator;

        /// <summary>
        /// Latest end time, in Time.time seconds, among animations found playing on a freshly
        /// rebuilt block; UpdateMonoGridItem only ever raises it through Mathf.Max.
        /// </summary>
        private float blockAnimationEndTimeStamp;

        public WorldGridLogic.GridZoneManager ZoneManager {
            get {
                return m_zoneManager;
            }
        }
        public WorldBlockGenerator BlockGenerator {
            get { 
                return m_generator;
            }
        }
        public GridPatternManager PatternManager {
            get {
                return m_patternManager;
            }
        }
        public BuildingCore BuildingManager {
            get { return m_buildings; }
        }

        /// <summary>
        /// m_grid decides what occupies each cell; m_monoGrid holds the matching GameObjects and is
        /// filled only through AddOnGrid and UpdateMonoGridItem.
        /// </summary>
        private WorldGridLogic.GridManager m_grid = new WorldGridLogic.GridManager();
        private WorldGridMono.GridManagerMono m_monoGrid = new WorldGridMono.GridManagerMono();
        /// <summary>
        /// Created here rather than in Init because the constructor subscribes to its event system.
        /// </summary>
        private WorldGridLogic.GridZoneManager m_zoneManager = new WorldGridLogic.GridZoneManager();
        private GroundCore m_ground = new GroundCore();
        private BuildingCore m_buildings = new BuildingCore();
        private GridOutlineCore m_gridOutline = new GridOutlineCore();
        private MetagameEffectManager m_effectManager = new MetagameEffectManager();

        /// <summary>
        /// Set from outside. The outline glow in UpdateOutline and AnimateOutline plays only while
        /// this has a value, and uses it as the glow origin.
        /// </summary>
        public GridItemPos? LastPlacedBlockPos { get; set; }
        /// <summary>
        /// Number of distinct zone ids completed by the most recent OnZoneComplete call, since
        /// UpdateZones empties the pending set each time.
        /// </summary>
        public int LastStepZonesCompleteNum { get; set; }
        /// <summary>
        /// Dirty flag read by Update: InvalidateOutline sets it and Update clears it after at most
        /// one redraw.
        /// </summary>
        private bool m_outlineInvalid = false;
        /// <summary>
        /// Gate set by SetOutlineUpdated. While false, Update still clears the dirty flag, so
        /// invalidations raised meanwhile are dropped rather than replayed when the gate reopens.
        /// </summary>
        private bool m_outlineUpdated = true;

        /// <summary>
        /// Glow requests consumed by UpdateOutline; the zone-complete one wins when both are set.
        /// </summary>
        private bool m_toAnimateOutlineOnBlockPlaced = false;
        private bool m_toAnimateOutlineOnZoneComplete = false;
        /// <summary>
        /// Zone size handed to the glow. UpdateZones resets it for each zone and then adds that
        /// zone's size, so it ends equal to the size of the last zone processed.
        /// </summary>
        private int m_lastZoneSize = 0;

        private WorldGridSharedTypes.EventSystem m_events = new WorldGridSharedTypes.EventSystem();
        /// <summary>
        /// Stays MAX_VAL until Init assigns the real setting, which happens after InitGrid, so code
        /// run during the grid restore sees MAX_VAL.
        /// </summary>
        private SharedTypes.SettingType m_settingType = SharedTypes.SettingType.MAX_VAL;

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(WorldGridCore), false);

        private static HashSet<GridItemPos> local_positionSet = new HashSet<GridItemPos>();

        /// <summary>
        /// One-shot request: after the next successful world block add, AddWorldBlock runs
        /// DataSync.LocalSaveAll and resets this to false.
        /// </summary>
        public bool SaveAfterBlockAdded { get; set; }

        /// <summary>
        /// The event system on which GRID_ITEM_ADDED, ZONING_COMPLETE and both click events are
        /// raised.
        /// </summary>
        public IEventSystem EventSystem { get { return m_events; } }

        public bool IsEmpty { get { return m_grid.IsEmpty; } }
        public int AvailablePosCount { get { return m_grid.AvailablePositions.Count; } }
        public HashSet<GridItemPos> AvailablePos { get { return m_grid.AvailablePositions; } }
        public Dictionary<GridItemPos, PosAround> NotAvailableNearWorld { get { return m_grid.NotAvailableNearWorld; } }

        /// <summary>
        /// Positions whose completion effects are suppressed; UpdateZones subtracts them from each
        /// zone's effect positions. Init replaces this set with the caller's when one is given.
        /// </summary>
        private HashSet<GridItemPos> m_blockedForEffects = new HashSet<GridItemPos>();

        /// <summary>
        /// The GameObject grid always receives the new value. The logic flag and the outline
        /// invalidation change only when the logic value actually differs, so repeated sets cause
        /// no redundant redraws.
        /// </summary>
        public bool AvailablePosVisible {
            get { return m_monoGrid.AvailablePosVisible; }
            set {
                m_monoGrid.AvailablePosVisible = value;
                if (m_grid.ActivePositionsVisible != value) {
                    m_grid.ActivePositionsVisible = value;
                    InvalidateOutline();
                }
            }
        }

        /// <summary>
        /// Creates the ground parent on first use, then reparents it under parent and moves it to
        /// localPosition on every call, so calling again with another parent moves the existing
        /// object.
        /// </summary>
        public GameObject CreateOrGetGroundParent(GameObject parent, Vector3 localPosition) {
            if (m_ground.GetParent() == null) {
                m_ground.CreateParent();
            }

            m_ground.GetParent().transform.parent = parent.transform;
            m_ground.GetParent().transform.localPosition = localPosition;

            return m_ground.GetParent();
        }

        public GameObject GetParentOfAllTiles() {
            return m_monoGrid.GetParent();
        }
        public GameObject GetParentOfOutline() {
            return m_gridOutline.getOutlineParent();
        }

        /// <summary>
        /// Measures the island's footprint: takes the world positions of all world block
        /// GameObjects, builds an axis-aligned box in the X-Z plane and returns its longer side.
        /// Blocks at x 0 and 6 and z 2 and 4 give px 6 and py 2, so 6. Only block origins are
        /// measured, not their extents. Every world block must have a GameObject in the mono grid.
        /// With no world blocks the extremes keep their start values and the result is negative.
        /// </summary>
        public float GetMaxSize() {
            ReadOnlyCollection<GridItemPos> worldPositions = m_grid.GetGridItemPositions(GridItemType.WORLD_BLOCK);

            float x1 = float.MaxValue;
            float x2 = float.MinValue;
            float y1 = float.MaxValue;
            float y2 = float.MinValue;

            foreach (GridItemPos pos in worldPositions) {
                Vector3 worldPos = m_monoGrid.GetAt(pos.X, pos.Y).transform.position;
                x1 = x1 < worldPos.x ? x1 : worldPos.x;
                x2 = x2 > worldPos.x ? x2 : worldPos.x;
                y1 = y1 < worldPos.z ? y1 : worldPos.z;
                y2 = y2 > worldPos.z ? y2 : worldPos.z;
            }

            float px = x2 - x1;
            float py = y2 - y1;

            return px < py ? py : px;
        }

        /// <summary>
        /// Returns the midpoint of the same X-Z bounding box as GetMaxSize, with Y fixed at 0;
        /// blocks at x 0 and 6 and z 2 and 4 give (3, 0, 3). It also needs every world block to
        /// have a GameObject.
        /// </summary>
        public Vector3 GetCenterOfIslandUpd() {
            ReadOnlyCollection<GridItemPos> worldPositions = m_grid.GetGridItemPositions(GridItemType.WORLD_BLOCK);

            float x1 = float.MaxValue;
            float x2 = float.MinValue;
            float y1 = float.MaxValue;
            float y2 = float.MinValue;

            foreach (GridItemPos pos in worldPositions) {
                Vector3 worldPos = m_monoGrid.GetAt(pos.X, pos.Y).transform.position;
                x1 = x1 < worldPos.x ? x1 : worldPos.x;
                x2 = x2 > worldPos.x ? x2 : worldPos.x;
                y1 = y1 < worldPos.z ? y1 : worldPos.z;
                y2 = y2 > worldPos.z ? y2 : worldPos.z;
            }

            Vector3 center = new Vector3((x2 + x1) / 2f, 0, (y2 + y1) / 2);
            return center;
        }

        /// <summary>
        /// The only way to get an instance. Returns null when Init rejects the setting, the item
        /// list or the terrains, so callers must check the result.
        /// </summary>
        public static WorldGridCore Create(
            SharedTypes.SettingType settingType,
            List<KeyValuePair<GridItemPos, IGridItem>> gridItems,
            HashSet<GridItemPos> blockedForEffects) {

            var core = new WorldGridCore();
            if (!core.Init(settingType, gridItems, blockedForEffects)) {
                return null;
            }

            return core;
        }

        public GameObject GetParentOfIsland() {
            return m_monoGrid.GetParent();
        }

        public GameObject GetParentOfGround() {
            return m_ground.GetParent();
        }

        public GameObject GetParentOfAmbients() {
            return m_effectManager.GetParent();
        }

        public GameObject GetParentOfBuildings() {
            return m_buildings.GetParent();
        }

        /// <summary>
        /// Tears down visuals and zone state; the logic grid contents stay in place.
        /// </summary>
        public void OnShutdown() {
            WorldBlockMono.Shutdown();

            m_monoGrid.Clear();
            m_gridOutline.ClearGameObjects();
            m_zoneManager.Shutdown();
        }

        /// <summary>
        /// Routes an item to the add method for its type. World blocks go through AddWorldBlock
        /// with force set; a null item or any other type yields false.
        /// </summary>
        public bool Add(int x, int y, IGridItem item, AddGridItemCause cause) {
            if (item == null) {
                return false;
            }

            switch (item.ItemType) {
                case GridItemType.WORLD_BLOCK: 
                    return AddWorldBlock(x, y, (WorldBlock)item, cause, true);
                case GridItemType.PATTERN_BLOCK:
                    return AddPatternBlock(x, y, (PatternBlock)item);
                case GridItemType.JOKER_BLOCK:
                    return AddJokerBlock(x, y, (JokerBlock)item, cause);
                case GridItemType.ENCOUNTER:
                    return AddEncounter(x, y, (Encounter)item, cause);
                case GridItemType.BUILDING:
                    return AddBuilding(x, y, (Building)item);
            }
            return false;
        }

        /// <summary>
        /// Passed to the outline as its occupancy callback, so it reports an item of any type, not
        /// only world blocks.
        /// </summary>
        public bool HasAt(int x, int y) {
            return m_grid.GetAt(x, y) != null;
        }

        public IGridItem GetAt(int x, int y) {
            return m_grid.GetAt(x, y);
        }

        /// <summary>
        /// Removes the item at (x, y) from both grids. It must only be called on an occupied
        /// position, because the item is read before removal and dereferenced without a null check.
        /// A world block also leaves the zone manager. Removing an encounter restores the pattern
        /// block held for that position in UserData.CurrentPatternInfo, through AddPatternBlock, so
        /// the pattern is placed, instantiated and saved again.
        /// </summary>
        public void RemoveAt(int x, int y) {
            IGridItem item = m_grid.GetAt(x, y);

            m_grid.RemoveAt(x, y);
            m_monoGrid.RemoveAt(x, y);
               
            if (item.ItemType == GridItemType.WORLD_BLOCK) {
                m_zoneManager.Remove(x, y);
            }
            else if (item.ItemType == GridItemType.ENCOUNTER) {
                var index = UserData.CurrentPatternInfo.FindIndex((i) => { return i.X == x && i.Y == y; });
                if (index != -1) {
                    var info = UserData.CurrentPatternInfo[index];
                    AddPatternBlock(x, y, WorldGridFactory.CreatePatternBlock(info.PatternId, info.p00, info.p01, info.p10, info.p11));
                }
            }

            // GRID_ITEM_ADDED is raised here too, carrying the removed item's type.
            m_events.Invoke(GameEventType.GRID_ITEM_ADDED, 
                new Hashtable { { "type", item.ItemType } }
            );
        }

        public ReadOnlyCollection<GridItemPos> GetDetachedPositions() {
            return m_grid.DetachedPositions;
        }

        public bool IsDetachedPosition(int x, int y) {
            return m_grid.IsDetachedPosition(x, y);
        }

        public bool IsDetachedPosition(GridItemPos pos) {
            return IsDetachedPosition(pos.X, pos.Y);
        }

        public int GetDetachedPositionsCount() {
            return m_grid.GetDetachedPositionsCount();
        }

        public List<int> GetZoneIds(SearchZoneIdParam parameter, int matchValue) {
            return m_zoneManager.GetZoneIds(parameter, matchValue);
        }

        /// <summary>
        /// Returns null for an unknown zone id; otherwise assembles a snapshot from separate zone
        /// manager queries.
        /// </summary>
        public ZoneInfo GetZoneInfo(int zoneId) {
            if (!m_zoneManager.DoesZoneExist(zoneId)) {
                return null;
            }

            int size = m_zoneManager.GetZoneSize(zoneId);
            int openPositions = m_zoneManager.GetZoneOpenPosCount(zoneId);
            SharedTypes.TerrainType terrain = m_zoneManager.GetZoneTerrain(zoneId);
            bool isCompleted = m_zoneManager.IsZoneCompleted(zoneId);

            return new ZoneInfo(zoneId, terrain, size, openPositions, isCompleted);
        }

        public HashSet<GridItemPos> GetZonePositions(int zoneId) {
            return m_zoneManager.GetZonePositions(zoneId);
        }

        /// <summary>
        /// Every id is validated before any work, and the first unknown id throws
        /// ArgumentException. zoneIds is enumerated here and then handed on again, so a lazily
        /// computed sequence is evaluated more than once.
        /// </summary>
        public Vector3 GetAreaWorldCenter(IEnumerable<int> zoneIds) {
            foreach (int i in zoneIds) {
                if (!m_zoneManager.DoesZoneExist(i)) {
                    throw new ArgumentException();
                }
            }

            return m_zoneManager.GetAreaCenter(zoneIds);
        }

        /// <summary>
        /// Validates ids the same way as GetAreaWorldCenter before asking the zone manager for the
        /// radius.
        /// </summary>
        public float GetAreaRadius(IEnumerable<int> zoneIds) {
            foreach (int i in zoneIds) {
                if (!m_zoneManager.DoesZoneExist(i)) {
                    throw new ArgumentException();
                }
            }

            return m_zoneManager.GetAreaRadius(zoneIds);
        }
        
        public UnityEngine.Material GetZoneSharedMaterial( int zoneId ) {
        	return m_zoneManager.GetZoneSharedMaterial( zoneId );       
        }
        
        /// <summary>
        /// Builds the placement candidates for an item; a null item gives an empty result. Each
        /// branch walks m_grid.AvailablePositions. The world block and joker branches also tag
        /// positions with the zones they would close and whether an ether quest would progress
        /// there.
        /// </summary>
        public AvailablePosInfo GetAvailablePositionsFor(IGridItem gridItem) {
            var data = new AvailablePosInfo();
            if (gridItem == null) {
                return data;
            }
            switch (gridItem.ItemType) {
                case GridItemType.WORLD_BLOCK:
                    WorldBlock block = (WorldBlock)gridItem;

                    // Positions that would close one or more zones in one step, mapped to those
                    // zones; each candidate looks itself up here and gets an empty list when
                    // absent.
                    Dictionary<GridItemPos, List<ZoneInfoShort>> oneStepPos =
                        m_zoneManager.GetOneStepToCloseZonePos();

                    // Each position is tried once per rotation value and the block is turned 90
                    // degrees after every try. The passed block is therefore mutated and ends
                    // rotated by 90 degrees times positions times rotation values.
                    var rotationTypes = Enum.GetValues(typeof(BlockRotationType));

                    foreach (GridItemPos pos in m_grid.AvailablePositions) {
                        foreach (BlockRotationType rotation in rotationTypes) {
                            // Zone compatibility is checked against the block in its current
                            // orientation. A clashing orientation is skipped, but the block is
                            // still rotated afterwards.
                            if (m_zoneManager.CanAddToPos(pos.X, pos.Y, block)) {
                                List<ZoneInfoShort> objectList =
                                    oneStepPos.ContainsKey(pos) ? oneStepPos[pos] : new List<ZoneInfoShort>();
                                // True when a saved pattern entry exists at this position; fed to
                                // the quest check together with the zones closed here.
                                bool metagameApplied =
                                    UserData.CurrentPatternInfo.Find(i => { return i.X == pos.X && i.Y == pos.Y; }) !=
                                    null;
                                // pattern is true when CheckAgainstPattern rejects the block, so
                                // only pattern-matching orientations are recorded, and the flag
                                // stored with every recorded rotation is false.
                                bool pattern = !m_patternManager.CheckAgainstPattern(pos.X, pos.Y, block);
                                bool etherCanProgress = Ether.EtherWorldQuestManager.CheckIfQuestWillProgress(objectList, metagameApplied);

                                if (!pattern) {
                                    data.AddPosition(pos, objectList, etherCanProgress);
                                    data.AddRotationType(pos, rotation, pattern);
                                }
                            }

                            block.Rotate(BlockRotationType.DEGREES_90);
                        }
                    }
                    break;
                case GridItemType.ENCOUNTER:
                    // An encounter spans Width by Height cells, extending right in X and down in Y
                    // from its anchor, so every anchor whose footprint covers the available cell
                    // is tried. A 2 by 2 encounter and available cell (5, 3) try the anchors
                    // (4,4), (4,3), (5,4) and (5,3).
                    foreach (var pos in m_grid.AvailablePositions) {
                        for (int x = pos.X - gridItem.Width + 1; x <= pos.X; x++) {
                            for (int y = pos.Y + gridItem.Height - 1; y >= pos.Y; y--) {
                                if (m_grid.CanPlaceItem(x, y, gridItem)) {
                                    data.Positions.Add(new GridItemPos(x, y));
                                }
                            }
                        }
                    }
                    break;
                // A joker has no terrain yet, so every available position is offered without a
                // zone compatibility check; AddJokerBlock produces the actual block at placement.
                case GridItemType.JOKER_BLOCK:
                    Dictionary<GridItemPos, List<ZoneInfoShort>> oneStepPos2 =
                        m_zoneManager.GetOneStepToCloseZonePos();

                    foreach (var pos in m_grid.AvailablePositions) {
                        var objectList = oneStepPos2.ContainsKey(pos) ? oneStepPos2[pos] : new List<ZoneInfoShort>();
                        var metagameApplied =
                            UserData.CurrentPatternInfo.Find(i => { return i.X == pos.X && i.Y == pos.Y; }) !=
                            null;
                        var etherCanProgress = Ether.EtherWorldQuestManager.CheckIfQuestWillProgress(objectList, metagameApplied);
                        data.AddPosition(pos, objectList, etherCanProgress);
                    }
                    break;
                default:
                    // Other item types leave the result empty.
                    Debug.LogWarning(String.Format("Case for {0} not implemented", gridItem.ItemType));
                    break;
            }

            return data;
        }

        /// <summary>
        /// Hands only the chosen positions to the logic grid; the outline reads them back through
        /// ActiveAvailablePositions on its next redraw.
        /// </summary>
        public void UpdateActiveAvailablePositions(AvailablePosInfo data) {
            m_grid.SetActiveAvailablePositions(data.Positions);
        }

        public int GetWorldGridCount(GridItemType gridItemType) {
            return m_grid.GetCount(gridItemType);
        }

        public int GetZoneCount() {
            return m_zoneManager.GetCount();
        }

        public void SetAvailablePosActive(bool isVisible, WorldGridSharedTypes.GridItemPos pos) {
            m_monoGrid.SetActive(isVisible, pos);
        }

        /// <summary>
        /// Places a full world block that fits its neighbours' terrain. An incompatible position
        /// logs the four terrains and calls Debug.Break, which pauses the editor. A pattern block
        /// at the target is first removed from both grids and from saved data. After a successful
        /// AddOnGrid the block is written to UserData and, if requested, everything is saved once.
        /// </summary>
        private bool AddWorldBlock(int x, int y, WorldGridLogic.WorldBlock worldBlock, WorldGridSharedTypes.AddGridItemCause cause, bool force = false) {
            if (worldBlock == null) {
                return false;
            }

            if (!worldBlock.IsFull) {
                return false;
            }

            if (!m_zoneManager.CanAddToPos(x, y, worldBlock)) {
                Debug.LogError(String.Format(
                    "Place on grid (logic) failed. Pos[{0}, {1}] not available for this block [{2}, {3}, {4}, {5}]",
                    x, y, worldBlock.p00.Terrain, worldBlock.p01.Terrain, worldBlock.p10.Terrain, worldBlock.p11.Terrain));
				Debug.Break();
            	return false;
            }

            // RemoveAt leaves the pattern manager untouched, so the check below still sees the
            // pattern just removed from the grid and can report a match.
            if (m_grid.HasValue(x, y) && m_grid.GetAt(x, y).ItemType == WorldGridSharedTypes.GridItemType.PATTERN_BLOCK) {
                RemoveAt(x, y);
                UserData.RemoveGridItem(x, y, WorldGridSharedTypes.GridItemType.PATTERN_BLOCK);
                if (m_patternManager.CheckAgainstPattern(x, y, worldBlock)) {
                    GameCore.Session.globalEventSystem.dispatch(new Ether.Events.PatternBlockMatched(), false);
                }
            }

            // AddOnGrid runs with the caller's force flag; Add always passes true.
            if (AddOnGrid(x, y, worldBlock, cause, force)) {
                UserData.AddGridItem(x, y, worldBlock);
                if (SaveAfterBlockAdded) {
                    DataSync.LocalSaveAll();
                    SaveAfterBlockAdded = false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pattern blocks are always placed with force and Auto cause and are written to saved data
        /// on success; a null or not full block is rejected.
        /// </summary>
        private bool AddPatternBlock(int x, int y, WorldGridLogic.PatternBlock patternBlock) {
            if (patternBlock == null) {
                return false;
            }

            if (!patternBlock.IsFull) {
                return false;
            }

            if (AddOnGrid(x, y, patternBlock, WorldGridSharedTypes.AddGridItemCause.Auto, true)) {
                UserData.AddGridItem(x, y, patternBlock);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Generates a concrete world block for the joker around the given centre and places it
        /// through AddWorldBlock with force, so it gets the same zone check, pattern handling and
        /// saving. The joker itself is not null-checked.
        /// </summary>
        private bool AddJokerBlock(int centerX, int centerY, WorldGridLogic.JokerBlock joker, WorldGridSharedTypes.AddGridItemCause cause) {
            var result = true;

            if (!joker.Generate(centerX, centerY)) {
                UnityEngine.Debug.LogError("Couldn't generate a block for a joker");
                return false;
            }

            result &= AddWorldBlock(centerX, centerY, joker.WorldBlock, cause, true);
            return result;
        }

        /// <summary>
        /// Places an encounter at its anchor, replacing a pattern block found there. Unlike
        /// AddWorldBlock, this does not remove the pattern's saved entry. A PvP portal gets a
        /// callback that copies any received army into saved portal data.
        /// </summary>
        private bool AddEncounter(int x, int y, WorldGridLogic.Encounter encounter, WorldGridSharedTypes.AddGridItemCause cause) {
            if (encounter == null) {
                return false;
            }

            if (m_grid.HasValue(x, y) && m_grid.GetAt(x, y).ItemType == WorldGridSharedTypes.GridItemType.PATTERN_BLOCK) {
                RemoveAt(x, y);
            }
            var result = AddOnGrid(x, y, encounter, cause, true);

            if (!result) {
                return false;
            }

            if (encounter.EncounterType == EncounterType.PVP_PORTAL) {
                // PVP_PORTAL encounters are treated as PvpPortal instances; the cast result is
                // used without a null check.
                var portal = encounter as PvpPortal;
                portal.OnArmyReceived = () => {
                    UpdatePortalUserData(x, y, portal);
                };
            }
            return true;
        }

        /// <summary>
        /// Copies the portal's army into the saved portal entry anchored at (x, y); does nothing
        /// when no saved entry matches.
        /// </summary>
        private void UpdatePortalUserData(int x, int y, WorldGridLogic.PvpPortal portal) {
            var portalInfo = UserData.CurrentPortals.Find((i) => { return i.X == x && i.Y == y; });
            if (portalInfo != null) {
                portalInfo.Army = portal.Army;
            }
        }

        /// <summary>
        /// Shared placement path. The item goes on the logic grid first, with AddForce when force
        /// is set; only then is a GameObject created and put on the mono grid. If the mono grid
        /// refuses it, the logic entry is removed again so the two grids stay in step. World blocks
        /// register with the zone manager before HandleGridItemMonoPrePlace reads zone materials,
        /// notify the wave controller only for Player placements and tick the ambient effect
        /// manager. Pattern blocks register with the pattern manager. Every successful placement
        /// raises GRID_ITEM_ADDED.
        /// </summary>
        private bool AddOnGrid(int x, int y, IGridItem item, AddGridItemCause cause, bool force = false) {
            bool addedOnLogicalGrid = force ? m_grid.AddForce(x, y, item) : m_grid.Add(x, y, item);
            if (addedOnLogicalGrid) {
                GameObject instance = WorldGridFactory.Instantiate(item);
                bool addedOnMonoGrid = m_monoGrid.Add(x, y, item, instance);

                if (addedOnMonoGrid) {
                    if (item.ItemType == GridItemType.WORLD_BLOCK) {
						m_zoneManager.Add(x, y, item as WorldGridLogic.WorldBlock, cause);
                        HandleGridItemMonoPrePlace(x, y, item, instance);

                        if (cause == AddGridItemCause.Player) {
                            WorldBlockWaveController.instance.onBlockPlaced(x, y);
                        }
                        
                        m_effectManager.onBlockPlaced();
                    }
                    else if (item.ItemType == GridItemType.PATTERN_BLOCK) {
                        m_patternManager.Add(x, y, item as WorldGridLogic.PatternBlock);
                    }
                    m_events.Invoke(WorldGridSharedTypes.GameEventType.GRID_ITEM_ADDED,
                        new Hashtable { { "type", item.ItemType } }
                    );
                    return true;
                }
                else {
                    UnityEngine.Debug.LogError("Place on grid (game object) failed");
                    m_grid.RemoveAt(x, y);
                }
            }
            else {
                UnityEngine.Debug.LogError(String.Format(
                "Place on grid (logic) failed. Pos[{0}, {1}][Type: {2}] already contains value or not available.", x, y, item.ItemType));
            }
            return false;
        }

        /// <summary>
        /// Restores an item on the logic grid and its managers without creating GameObjects.
        /// InitGrid uses it for saved items, and a false result puts the item on its retry list.
        /// World blocks must pass the zone check and replace any pattern block; their AddForce
        /// result is not checked, so success is reported once the zone check passes. item must not
        /// be null.
        /// </summary>
        public bool AddOnLogicGridOnly(int x, int y, IGridItem item) {
            switch (item.ItemType) {
                case GridItemType.WORLD_BLOCK:
                    if (!m_zoneManager.CanAddToPos(x, y, item as WorldGridLogic.WorldBlock)) {
                        return false;
                    }
                    
                    if (m_grid.HasValue(x, y) && m_grid.GetAt(x, y) as WorldGridLogic.PatternBlock != null) {
                        m_grid.RemoveAt(x, y);
                    }

                    m_grid.AddForce(x, y, item);
                    m_zoneManager.Add(x, y, item as WorldGridLogic.WorldBlock, WorldGridSharedTypes.AddGridItemCause.Auto);

                    return true;

                case GridItemType.PATTERN_BLOCK:
                    // The pattern manager learns about the block even when the grid add that
                    // follows fails.
                    m_patternManager.Add(x, y, item as WorldGridLogic.PatternBlock);
                    return m_grid.AddForce(x, y, item);
                case GridItemType.ENCOUNTER:
                    if (m_grid.HasValue(x, y) && m_grid.GetAt(x, y) as WorldGridLogic.PatternBlock != null) {
                        m_grid.RemoveAt(x, y);
                    }
                    return m_grid.AddForce(x, y, item);
                case GridItemType.BUILDING:
                    // Buildings live only in the building manager, not on m_grid.
                    return m_buildings.Add(x, y, item as WorldGridLogic.Building);
                default:
                    UnityEngine.Debug.LogWarning(String.Format("Case for {0} not implemented", item.ItemType));
                    break;
            }
            return false;
        }

        /// <summary>
        /// Final touches on a block's fresh GameObject before it is shown, called from AddOnGrid
        /// and UpdateMonoGridItem. In the KINET setting, a block whose four parts are all active
        /// mountains is turned about Y so that it shares no orientation with an orthogonal
        /// neighbour that is also four active mountains. World blocks then receive their zone
        /// materials.
        /// </summary>
        public void HandleGridItemMonoPrePlace(int x, int y, IGridItem gridItem, GameObject mono) {
            // Captured before gridItem is reused for the neighbour lookups below, so the material
            // step still sees the placed item's type.
            var placedItemType = gridItem.ItemType;
            if (m_settingType == SharedTypes.SettingType.KINET && gridItem.ItemType == GridItemType.WORLD_BLOCK) {
                // 4 mountains around a block
                if (_check4mountains == null) {
                    _check4mountains = new Predicate<WorldGridLogic.WorldBlock>((WorldGridLogic.WorldBlock b) => {
                        return b.IsActive
                        && b.p00.Terrain == SharedTypes.TerrainType.MOUNTAINS
                        && b.p01.Terrain == SharedTypes.TerrainType.MOUNTAINS
                        && b.p10.Terrain == SharedTypes.TerrainType.MOUNTAINS
                        && b.p11.Terrain == SharedTypes.TerrainType.MOUNTAINS;
                    });
                }

                var isMountainCondition = _check4mountains;

                if (isMountainCondition(gridItem as WorldGridLogic.WorldBlock)) {
                    // have to make sure there's no existing canyon tiles around of correct orientation
                    var possibleDirections = new List<Vector3> { Vector3.zero, 90f * Vector3.up, 180f * Vector3.up, 270f * Vector3.up};

                    // left
                    gridItem = GetAt(x - 1, y);
                    if (gridItem is WorldGridLogic.WorldBlock && isMountainCondition(gridItem as WorldGridLogic.WorldBlock)) {
                        var existing = m_monoGrid.GetAt(x - 1, y);
                        if (existing)
                            possibleDirections.RemoveAll(i => Mathf.Abs(existing.transform.eulerAngles.y - i.y) < 1f);
                    }
                    // right
                    gridItem = GetAt(x + 1, y);
                    if (gridItem is WorldGridLogic.WorldBlock && isMountainCondition(gridItem as WorldGridLogic.WorldBlock)) {
                        var existing = m_monoGrid.GetAt(x + 1, y);
                        if (existing)
                            possibleDirections.RemoveAll(i => Mathf.Abs(existing.transform.eulerAngles.y - i.y) < 1f);
                    }
                    // top
                    gridItem = GetAt(x, y - 1);
                    if (gridItem is WorldGridLogic.WorldBlock && isMountainCondition(gridItem as WorldGridLogic.WorldBlock)) {
                        var existing = m_monoGrid.GetAt(x, y - 1);
                        if (existing)
                            possibleDirections.RemoveAll(i => Mathf.Abs(existing.transform.eulerAngles.y - i.y) < 1f);
                    }
                    // bottom
                    gridItem = GetAt(x, y + 1);
                    if (gridItem is WorldGridLogic.WorldBlock && isMountainCondition(gridItem as WorldGridLogic.WorldBlock)) {
                        var existing = m_monoGrid.GetAt(x, y + 1);
                        if (existing)
                            possibleDirections.RemoveAll(i => Mathf.Abs(existing.transform.eulerAngles.y - i.y) < 1f);
                    }

                    if (possibleDirections.Count > 0) {
                        mono.transform.eulerAngles = possibleDirections[0];
                    }
                }
            }

            if (placedItemType == GridItemType.WORLD_BLOCK) {
                AssignMaterialToBlock(mono);
            }
        }

        /// <summary>
        /// Static and built on first use, so every instance shares one predicate.
        /// </summary>
        private static Predicate<WorldGridLogic.WorldBlock> _check4mountains = null;

        /// <summary>
        /// For each direct child part that has model info, replaces the material of the first
        /// MeshRenderer under it with its zone's shared material. Active parts and parts whose
        /// UpdateMaterial is off are skipped, as are parts with no renderer or no zone material.
        /// </summary>
        private void AssignMaterialToBlock(GameObject mono) {
            foreach (Transform t in mono.transform) {
                var part = t.gameObject;
                BlockPartModelInfo info = WorldBlockMono.GetModelInfo(part);

                if (info == null || info.IsActive || !info.UpdateMaterial) {
                    continue;
                }

                MeshRenderer renderer = part.GetComponentInChildren<MeshRenderer>();
                Material newShared = m_zoneManager.GetZoneSharedMaterial( info.ZoneId );
                if (renderer && newShared) {
                    renderer.material = newShared;
                }
            }
        }

        /// <summary>
        /// Rebuilds the GameObject for the logic item at (x, y): the old one is removed first, then
        /// a new one is instantiated, finished by HandleGridItemMonoPrePlace and added to the mono
        /// grid. Returns false when there is no logic item, or when instantiation yields null,
        /// which leaves the cell with no GameObject.
        /// </summary>
        public bool UpdateMonoGridItem(int x, int y) {
            var item = m_grid.GetAt(x, y);
            if (item == null) {            
                return false;
            }

            m_monoGrid.RemoveAt(x, y);

            GameObject instance = WorldGridFactory.Instantiate(item);
            if (instance == null) {
                return false;
            }

            HandleGridItemMonoPrePlace(x, y, item, instance);

            // Any animation already playing on the new instance pushes blockAnimationEndTimeStamp
            // out to its clip's end; a 1.5 s clip at Time.time 10 makes it at least 11.5.
            var anims = instance.GetComponentsInChildren<Animation>();
            foreach (var anim in anims) {
                if (anim.isPlaying && anim.clip != null) {
                    blockAnimationEndTimeStamp = Mathf.Max(Time.time + anim.clip.length, blockAnimationEndTimeStamp);
                }
            }

            return m_monoGrid.Add(x, y, item, instance);
        }

        /// <summary>
        /// Expands each encounter anchor into every cell its footprint covers, rightward in X and
        /// downward in Y; a 2 by 2 encounter at (3, 5) yields (3,5), (3,4), (4,5) and (4,4). A new
        /// list is built on each read.
        /// </summary>
        private List<GridItemPos> EncounterPositions
        {
            get{
                List<GridItemPos> list = new List<GridItemPos>();
                foreach( GridItemPos pos in m_grid.GetGridItemPositions(GridItemType.ENCOUNTER)){
                    IGridItem item = m_grid.GetAt(pos.X, pos.Y);
                    for( int i = pos.X; i < pos.X + item.Width; i++ )
                        for( int j = pos.Y; j > pos.Y - item.Height; j-- )
                            list.Add( new GridItemPos(i,j) );
                }
                return list;
            }
        }
        
        /// <summary>
        /// Redraws the outline from the grid state when the metagame outline is on, then plays at
        /// most one glow at the last placed block. Both glow requests are cleared whenever a last
        /// placed position exists, even with the glow animation off, so they never carry over;
        /// without a position they stay pending.
        /// </summary>
        private void UpdateOutline() {
            if (EtherWorldCore.IsMetagameOutlineOn) {
                m_gridOutline.Update(
                    m_grid.PositionsNearWorld,
                    m_grid.ActiveAvailablePositions,
                    EncounterPositions,
                    m_settingType,
                    false,
                    HasAt
                );

                if (LastPlacedBlockPos != null) {
                    if (EtherWorldCore.IsMetagameOutlineAnimationOn) {
                        if (m_toAnimateOutlineOnZoneComplete) {
                            m_gridOutline.PlayOutlineGlow(LastPlacedBlockPos.Value, true, m_lastZoneSize);
                        }
                        else if (m_toAnimateOutlineOnBlockPlaced) {
                            m_gridOutline.PlayOutlineGlow(LastPlacedBlockPos.Value, false, m_lastZoneSize);
                        }
                    }

                    m_toAnimateOutlineOnBlockPlaced = false;
                    m_toAnimateOutlineOnZoneComplete = false;
                }
            }
        }

        /// <summary>
        /// Starts the red vortex at (x, y) after delay seconds when that cell has a GameObject with
        /// a VortexRedController; otherwise nothing happens.
        /// </summary>
        public void PlayDefenderPortalWithDelay(int x, int y, float delay) {
            GameObject mono = m_monoGrid.GetAt(x, y);
            if(mono!=null){
                VortexRedController controller = mono.GetComponent<VortexRedController>();
                if(controller!=null){
                    controller.playWithDelay(delay);
                }
            }
        }
        
        /// <summary>
        /// Gives the auto builder a clone of the zone manager rather than the live one, plus the
        /// cells covered by encounters as blocked positions.
        /// </summary>
        public AutoBuilding GetAutoBuilder()
        {
            AutoBuilding ab = new AutoBuilding( m_settingType, m_zoneManager.Clone() );
            ab.SetBlockedPositions( m_grid.GetBlockedPositions(GridItemType.ENCOUNTER) );
            return ab;
        }

        /// <summary>
        /// Animates a block appearing at (x, y), which must already have a GameObject. A pooled
        /// effect is made to play once. If an auto-complete material is configured, each child
        /// part's update-material setting is turned off through WorldBlockMono.SetUpdateMaterial,
        /// and every renderer takes that material and plays an auto_build clip, added on first use.
        /// </summary>
        public void PlayAutoBuildingEffect(int x, int y) {
            GameObject effect = GameObjectPooler.instance.getInstance(Data.MetagameData.data.getAutoCompleteEffect().getRandom());
            if( effect.GetComponent<EffectPlayOnce>() == null ){
                effect.AddComponent<EffectPlayOnce>();
            }

            GameObject go = m_monoGrid.GetAt(x, y);
            var posAfter = GridManagerMono.GridPosToWorldPos(new GridItemPos(x, y));
            var newMaterial = Data.MetagameData.data.getAutoCompleteMaterial();
            if (newMaterial) {
                foreach (Transform child in go.transform) {
                    WorldBlockMono.SetUpdateMaterial(child.gameObject, false);
                    var renderers = child.GetComponentsInChildren<MeshRenderer>();
                    foreach(var renderer in renderers) {
                        renderer.sharedMaterial = newMaterial;
                        var anim = renderer.GetComponent<Animation>();
                        if (!anim) {
                            anim = renderer.gameObject.AddComponent<Animation>();
                        }

                        if (!anim.GetClip("auto_build")) {
                            anim.AddClip(GameParamStorage.mgEffectsParam.autoBuildModuleAnimation, "auto_build");
                        }

                        anim.Play("auto_build");
                    }
                }
            }

            // The block is first put at an offset from its grid position with zero scale, then
            // tweened to the grid position and unit scale; the effect starts at the block's offset
            // world position and follows the same curves.
            go.transform.localPosition = posAfter + GameParamStorage.mgEffectsParam.autoBuildStartingPosOffset;
            go.transform.localScale = Vector3.zero;
            effect.transform.position = go.transform.position;
            float duration = GameParamStorage.mgEffectsParam.autoBuildBlockDuration;
            TgTween.MoveTo(go.transform, posAfter, duration, 0f, false, Space.Self,
                GameParamStorage.mgEffectsParam.autoBuildMoveEaseCurve, null, null);
            TgTween.ScaleTo(go.transform, Vector3.one, duration, 0f, false,
                GameParamStorage.mgEffectsParam.autoBuildScaleEaseCurve);

            TgTween.MoveTo(effect.transform, posAfter, duration, 0f, false, Space.Self,
                GameParamStorage.mgEffectsParam.autoBuildMoveEaseCurve, null, null);
            TgTween.ScaleTo(effect.transform, Vector3.one, duration, 0f, false,
                GameParamStorage.mgEffectsParam.autoBuildScaleEaseCurve);
        }

        public void SetZonesClosable(bool isClosable) {
            m_zoneManager.SetClosable(isClosable);
        }

        public void SetZoneClosable(int zoneId, bool isClosable) {
            m_zoneManager.SetClosable(zoneId, isClosable);
        }

        public Building GetBuilding(int x, int y) {
            return m_buildings.GetBuildingObject(x, y);
        }

        /// <summary>
        /// The saved entry is removed before the building manager's entry.
        /// </summary>
        public void RemoveBuilding(int x, int y) {
            UserData.RemoveGridItem(x, y, WorldGridSharedTypes.GridItemType.BUILDING);
            m_buildings.RemoveAt(x, y);
        }

        /// <summary>
        /// Buildings persist through building.SaveData rather than UserData.AddGridItem, and only
        /// after the building manager accepts them.
        /// </summary>
        private bool AddBuilding(int x, int y, WorldGridLogic.Building building) {
            if (building == null) {
                return false;
            }

            bool result = m_buildings.Add(x, y, building);

            if (result) {
                building.SaveData();
            }

            return result;
        }

        /// <summary>
        /// Handles ZONE_CHANGED_TERRAIN. Ambient effects of the listed zones are dropped and each
        /// listed position gets a rebuilt GameObject. A rebuilt block that is not attached and not
        /// yet recorded as detached is added to the detached positions. Failures are logged and the
        /// loop continues.
        /// </summary>
        private void OnZoneChangedTerrain(EventBase evt) {

            List<GridItemPos> xyCollection = evt.Get<List<GridItemPos>>("collection_xy");
            List<int> idCollection = evt.Get<List<int>>("collection_id");
            foreach (int id in idCollection) {
                m_effectManager.removeZone(id);
            }

            foreach (GridItemPos pair in xyCollection) {
                if (UpdateMonoGridItem(pair.X, pair.Y)) {
                    var worldBlock = m_grid.GetAt(pair.X, pair.Y) as WorldGridLogic.WorldBlock;
                    if (worldBlock == null) {
                        UnityEngine.Debug.LogError("Wrong block type");
                        continue;
                    }

                    if (!worldBlock.IsAttached && !IsDetachedPosition(pair)) {
                        m_grid.AddDetachedPos(pair, GridItemType.WORLD_BLOCK);
                    }
                }
                else {
                    UnityEngine.Debug.LogError("Can't update mono grid object!");
                }
            }
        }

        /// <summary>
        /// Handles ZONE_COMPLETE: the completed positions are marked attached on the grid, the zone
        /// ids and positions join the pending sets, the count is published, and UpdateZones
        /// processes and empties the sets. Using union keeps a zone or position reported twice from
        /// being handled twice.
        /// </summary>
        private void OnZoneComplete(EventBase evt) {
            var xyCollection = evt.Get<HashSet<GridItemPos>>("collection_xy");
            var idCollection = evt.Get<HashSet<int>>("collection_id");
            var cause = evt.Get<AddGridItemCause>("reason");
            foreach (var pair in xyCollection) {
                m_grid.OnPositionAttachedOrRemoved(pair, GridItemType.WORLD_BLOCK);
            }

            m_completedZonesAfterLastAdd.UnionWith(idCollection);
            m_completedZonesWorldPositionsToUpdate.UnionWith(xyCollection);
            LastStepZonesCompleteNum = m_completedZonesAfterLastAdd.Count;
            UpdateZones(cause);
        }

        /// <summary>
        /// Handles ZONE_UPDATE_MATERIAL by reapplying zone materials to each listed position that
        /// has a GameObject; the positions arrive under the key collection_id. Ignored while Init
        /// restores the grid.
        /// </summary>
        private void OnZoneUpdateMaterial(EventBase evt) {
            if (initStage)
                return;

            var positions = evt.Get<HashSet<GridItemPos>>("collection_id");
            foreach (var pos in positions) {
                var go = m_monoGrid.GetAt(pos.X, pos.Y);
                if (go) {
                    AssignMaterialToBlock(go);
                }
            }
        }

        /// <summary>
        /// True only while Init restores the saved grid. UpdateZones then skips wave events,
        /// building spawns, the outline glow request and sounds, and OnZoneUpdateMaterial returns
        /// early.
        /// </summary>
        private bool initStage = false;

        /// <summary>
        /// Pending zone completion results, filled by OnZoneComplete and cleared at the end of
        /// UpdateZones and after Init.
        /// </summary>
        private HashSet<GridItemPos> m_completedZonesWorldPositionsToUpdate = new HashSet<GridItemPos>();
        private HashSet<int> m_completedZonesAfterLastAdd = new HashSet<int>();

        /// <summary>
        /// Processes the pending completed zones: tells the wave controller, rebuilds and animates
        /// the affected blocks and raises ZONING_COMPLETE. For each zone it spawns corner effects,
        /// may place a building and registers ambient effects. It ends by playing at most one sound
        /// and clearing the pending sets.
        /// </summary>
        private void UpdateZones(AddGridItemCause cause) {
            
            #region InvokingEvent
            if (initStage == false) {
                foreach (int id in m_completedZonesAfterLastAdd) {
                    WorldBlockWaveController.instance.onZoneComplete(id);
                }
            }
            #endregion

            #region UpdateWorldblocks
            foreach (GridItemPos zetroBlockPos in m_completedZonesWorldPositionsToUpdate) {
                // Each position must have a GameObject after the rebuild, because the result is
                // used without a null check; all of its animations are restarted.
                UpdateMonoGridItem(zetroBlockPos.X, zetroBlockPos.Y);
                var newlyCreated = m_monoGrid.GetAt(zetroBlockPos.X, zetroBlockPos.Y);
                foreach (var anim in newlyCreated.GetComponentsInChildren<Animation>()) {
                    anim.Play();
                }
            }
            #endregion
            
            #region Sounds
            SharedTypes.TerrainType firstZoneSoundType = SharedTypes.TerrainType.NONE;
            int maxZoneSound = 0;
            int totalNewZones = 0;
            Audio.Sound zoneSound = null;

            // The hashtable carries the pending set itself, which is cleared at the end of this
            // method, so a listener that keeps it must copy it.
            m_events.Invoke(WorldGridSharedTypes.GameEventType.ZONING_COMPLETE,
                new Hashtable {{"collection_id", m_completedZonesAfterLastAdd}, {"reason", cause}});

            foreach (int zone in m_completedZonesAfterLastAdd) {
                SharedTypes.TerrainType type = m_zoneManager.GetZoneTerrain(zone);
                int size = m_zoneManager.GetZoneSize(zone);
                m_lastZoneSize = 0;

                totalNewZones += size;
                // The largest zone picks the terrain for the fallback sound; on equal sizes the
                // first one seen keeps it.
                if (size > maxZoneSound) {
                    maxZoneSound = size;
                    firstZoneSoundType = type;
                }

                HashSet<GridItemPos> posForEffects = new HashSet<GridItemPos>();
                List<GridItemPos> cleanBlocks = new List<GridItemPos>();

                // Looks for blocks meeting diagonally at (X+1, Y-1) inside the zone whose touching
                // corners, this block's p11 and the other's p00, both carry the zone terrain. For
                // zone terrain T, pos (2, 3) and a zone block at (3, 2) with p11 and p00 equal to
                // T, an effect spawns at (5, 0, 5) and (3, 2) is kept for the ambient effects.
                foreach (GridItemPos pos in m_zoneManager.GetZonePositions(zone)) {
                    if (!m_zoneManager.GetZonePositions(zone).Contains(new GridItemPos(pos.X + 1, pos.Y - 1))) {
                        continue;
                    }

                    var dlrBlock = m_grid.GetAt(pos.X, pos.Y) as WorldGridLogic.WorldBlock;
                    if (dlrBlock.p11.Terrain != type) {
                        continue;
                    }
                    var dlrLeftBlock = m_grid.GetAt(pos.X + 1, pos.Y - 1) as WorldGridLogic.WorldBlock;

                    if (dlrBlock.p11.Terrain != dlrLeftBlock.p00.Terrain) {
                        continue;
                    }

                    Vector3 effectCreatePos = new Vector3((pos.X * 2) + 1, 0, (pos.Y * 2) - 1);
                    posForEffects.Add(new GridItemPos(pos.X + 1, pos.Y - 1));

                    // A block whose four parts all carry the zone terrain is a candidate spot for
                    // a building.
                    if (dlrBlock.p00.Terrain == type && dlrBlock.p01.Terrain == type && dlrBlock.p10.Terrain == type) {
                        cleanBlocks.Add(new GridItemPos(pos.X, pos.Y));
                    }

                    GameObject effect = Data.MetagameData.data.getZoneCompletionEffect(type);
                    if (effect != null) {
                        var go = GameObjectPooler.instance.getInstance(effect, effectCreatePos);
                        if (go == null) {
                            UnityEngine.Debug.LogWarning(string.Format("Create effect [{0}] failed", effect.name));
                            // A failed pooled instance skips only its own effect; its position was
                            // already recorded above.
                            continue;
                        }
                        if (go.GetComponent<EffectPlayOnce>() == null) {
                            go.AddComponent<EffectPlayOnce>();
                        }
                    }
                }

                // Mission building settings, falling back to the episode's when the mission
                // defines none.
                var buildingData = UserData.CurrentMission.buildings;
                if (!buildingData.hasAny) {
                    buildingData = UserData.CurrentMission.episode.buildings;
                }

                if (initStage == false) {
                    // Buildings spawn only outside Init, while the main quest is incomplete or the
                    // settings enable a building for the last zone, and only on a clean block.
                    if (!UserData.IsMainQuestComplete || buildingData.enabledForLastZone) {
                        if (cleanBlocks.Count > 0) {
                            var ld = UserData.CurrentMissionData;

                            // The randomizer receives the zone terrain and size plus callbacks for
                            // per-building counts and cooldowns; a null result means no building
                            // this time. A chosen building's cooldown is set to its
                            // cooldownInBlocks.
                            var buildingInfo = buildingData.randomizeBuilding( type, size, ld.GetBuildingCount, ld.GetBuildingCooldown );
                            if (buildingInfo != null) {
                                ld.SetBuildingCooldown(buildingInfo.BuildingData.Id, buildingInfo.BuildingData.cooldownInBlocks);
                                // UnityEngine.Random.Range with int arguments excludes the upper
                                // bound, so any index of cleanBlocks can be picked.
                                var buildingCreatePos = cleanBlocks[UnityEngine.Random.Range(0, cleanBlocks.Count)];
                                cleanBlocks.Remove(buildingCreatePos);

                                var building = Building.createBuilding(buildingCreatePos, buildingInfo, type);
                                // Placed through Add with Auto cause, so AddBuilding saves it; its
                                // spawn sound then replaces the default zone sound.
                                Add(buildingCreatePos.X, buildingCreatePos.Y, building, AddGridItemCause.Auto);

                                if (building.controller != null) {
                                    zoneSound = building.controller.spawnSound;
                                }

                                if (buildingInfo.IsBuildingAssigned && buildingInfo.BuildingData.BuildingType == SharedTypes.BuildingType.Buff &&
                                    building != null) {
                                    EoUIRoot.get<BuffEffectWidget>().showEffect(Veltelix.Battle.BattleHero.GetPlayerDamageMultipliers(new[] {building as WorldGridLogic.BuffBuilding}));
                                }

                                Kontagent.MetagameLog.OnBuildingCreated(building);
                            }
                        }
                    }
                }

                // Positions blocked for effects are removed before the zone goes to the ambient
                // effect manager.
                posForEffects.ExceptWith(m_blockedForEffects);
                m_effectManager.addCompleteZone(zone, size, type, posForEffects);
                m_lastZoneSize += size;
            }
            
            if (!initStage) {
                m_toAnimateOutlineOnZoneComplete = true;
            }
            
            // Without a building sound, the completion sound for the largest zone's terrain is
            // used; during Init none is chosen.
            if (!initStage && zoneSound == null) {
                zoneSound = Data.MetagameData.data.getZoneCompletionSound(firstZoneSoundType);
            }


            // here we play no more than one sound for all zones

            if (zoneSound != null) {
                Audio.SoundManager.Singleton.PlaySoundOneShot(zoneSound);
            }
            // Clearing here means each call starts from only the newly reported zones.
            m_completedZonesAfterLastAdd.Clear();
            m_completedZonesWorldPositionsToUpdate.Clear();

            #endregion
        }

        /// <summary>
        /// Halves a zone-grid position into the world-grid block that contains it. C# integer
        /// division truncates toward zero, so X is corrected to round down for negatives and Y to
        /// round up for positives: X -3 gives -2, X 3 gives 1, Y 3 gives 2 and Y -3 gives -1. Block
        /// (bx, by) thus covers zone X 2bx and 2bx+1 and zone Y 2by and 2by-1, the points
        /// GeneratePattern checks for its parts.
        /// </summary>
        public static GridItemPos ZoneGridPosToWorldGridPos(GridItemPos zoneGridPos) {
            int px = zoneGridPos.X / 2;
            int py = zoneGridPos.Y / 2;

            if (zoneGridPos.X < 0) {
                px += zoneGridPos.X % 2;
            }

            if (zoneGridPos.Y > 0) {
                py += zoneGridPos.Y % 2;
            }

            return new GridItemPos(px, py);
        }

        /// <summary>
        /// Grows a random connected set of cells from (0, 0) until its measure reaches size. Each
        /// cell has four corners: left-up, right-up, left-down and right-down. A corner counts only
        /// if none of the three other cells sharing it is closed, so a cell's delta is the number
        /// of corners it adds and currSize counts distinct corners of the closed set. The first
        /// cell adds 4; a cell then closed to its right adds 2, giving 6.
        /// </summary>
        private List<GridItemPos> _generateGrid(int size) {
            // Frontier cells mapped to their current delta; closedPositions is the set being
            // grown.
            Dictionary<GridItemPos, int> openPositions = new Dictionary<GridItemPos, int>();
            List<GridItemPos> closedPositions = new List<GridItemPos>();

            int currSize = 0;

            Func<GridItemPos, int> getSizeDeltaByPos = (pos) => {
                bool A = true;
                bool B = true;
                bool C = true;
                bool D = true;

                if (closedPositions.Contains(pos + GridItemPos.Left + GridItemPos.Up)) {
                    A = false;
                }

                if (closedPositions.Contains(pos + GridItemPos.Left + GridItemPos.Down)) {
                    C = false;
                }

                if (closedPositions.Contains(pos + GridItemPos.Left)) {
                    A = false;
                    C = false;
                }

                if (closedPositions.Contains(pos + GridItemPos.Down)) {
                    C = false;
                    D = false;
                }

                if (closedPositions.Contains(pos + GridItemPos.Down + GridItemPos.Right)) {
                    D = false;
                }

                if (closedPositions.Contains(pos + GridItemPos.Right)) {
                    B = false;
                    D = false;
                }

                if (closedPositions.Contains(pos + GridItemPos.Right + GridItemPos.Up)) {
                    B = false;
                }

                if (closedPositions.Contains(pos + GridItemPos.Up)) {
                    A = false;
                    B = false;
                }

                return (A ? 1 : 0) + (B ? 1 : 0) + (C ? 1 : 0) + (D ? 1 : 0);
            };

            // add true puts a cell on the frontier; add false only refreshes a cell already there,
            // so diagonal neighbours never join the frontier by themselves. Closed cells are never
            // touched.
            Action<GridItemPos, bool> addAndUpdateOpenPosition = (pos, add) => {
                if (closedPositions.Contains(pos)) {
                    return;
                }

                if (!add && !openPositions.ContainsKey(pos)) {
                    return;
                }

                openPositions[pos] = getSizeDeltaByPos(pos);
            };

            // Used when a cell is reopened: a frontier cell keeps its place, with a recomputed
            // delta, only while it still has a closed orthogonal neighbour.
            Action<GridItemPos> updateAndRemoveOpenPosition = (pos) => {
                if (!openPositions.ContainsKey(pos)) {
                    return;
                }

                if (closedPositions.Contains(pos + GridItemPos.Right) || 
                    closedPositions.Contains(pos + GridItemPos.Left) ||
                    closedPositions.Contains(pos + GridItemPos.Up) ||
                    closedPositions.Contains(pos + GridItemPos.Down)) {
                    
                    var delta = getSizeDeltaByPos(pos);
                    openPositions[pos] = delta;
                }
                else {
                    openPositions.Remove(pos);
                }
            };
            
            // Adds the cell's stored delta to currSize and closes it. Its four orthogonal
            // neighbours join the frontier, and diagonal neighbours already there get fresh
            // deltas. The cell must be on the frontier, because its delta is read by key.
            Action<GridItemPos> closePosition = (pos) => {
                currSize += openPositions[pos];
                closedPositions.Add(pos);
                openPositions.Remove(pos);

                    addAndUpdateOpenPosition(pos + GridItemPos.Right, true);
                    addAndUpdateOpenPosition(pos + GridItemPos.Left, true);
                    addAndUpdateOpenPosition(pos + GridItemPos.Up, true);
                    addAndUpdateOpenPosition(pos + GridItemPos.Down, true);

                    addAndUpdateOpenPosition(pos + GridItemPos.Right + GridItemPos.Up, false);
                    addAndUpdateOpenPosition(pos + GridItemPos.Left + GridItemPos.Up, false);
                    addAndUpdateOpenPosition(pos + GridItemPos.Right + GridItemPos.Down, false);
                    addAndUpdateOpenPosition(pos + GridItemPos.Left + GridItemPos.Down, false);

            };

            // Undoes closePosition: the delta is recomputed from the neighbours, neighbours are
            // refreshed or dropped, and the cell returns to the frontier. In its only use no cell
            // was closed in between, so the recomputed delta equals the one added.
            Action<GridItemPos> openPosition = (pos) => {
                currSize -= getSizeDeltaByPos(pos);
                closedPositions.Remove(pos);

                updateAndRemoveOpenPosition(pos + GridItemPos.Right);
                updateAndRemoveOpenPosition(pos + GridItemPos.Left);
                updateAndRemoveOpenPosition(pos + GridItemPos.Up);
                updateAndRemoveOpenPosition(pos + GridItemPos.Down);
             
                updateAndRemoveOpenPosition(pos + GridItemPos.Right + GridItemPos.Up);
                updateAndRemoveOpenPosition(pos + GridItemPos.Left + GridItemPos.Up);
                updateAndRemoveOpenPosition(pos + GridItemPos.Right + GridItemPos.Down);
                updateAndRemoveOpenPosition(pos + GridItemPos.Left + GridItemPos.Down);

                addAndUpdateOpenPosition(pos, true);
            };

            // Draws a uniform index and walks the dictionary to it; (0, 0) is returned only when
            // the frontier is empty.
            Func<GridItemPos> getRandomOpenPosition = () => {
                int p = SharedTypes.RandomStatic.Next(openPositions.Count);
                foreach (KeyValuePair<GridItemPos, int> pos in openPositions) {
                    if (p-- == 0) {
                        return pos.Key;
                    }
                }
                return new GridItemPos(0, 0);
            };

            // Closes the first frontier cell, in dictionary order, whose delta equals s. It
            // returns right after closing because closePosition changes the dictionary being
            // enumerated.
            Func<int, bool> tryToCloseFirstPositionWithTargetSizeBy = (s) => {
                foreach (KeyValuePair<GridItemPos, int> pos in openPositions) {
                    if (pos.Value == s) {
                        closePosition(pos.Key);
                        return true;
                    }
                }
                return false;
            };

            addAndUpdateOpenPosition(new GridItemPos(0, 0), true);

            // Deltas never exceed 4, so when size is at least 3 the loop stops with currSize
            // between size - 3 and size.
            while(currSize < size - 3) {
                GridItemPos pos = getRandomOpenPosition();
                closePosition(pos);
            }

            // The remainder is topped up with small closes. At size - 3 it tries a delta-1 cell
            // followed by a delta-2 cell; if no delta-1 cell exists, it tentatively closes each
            // frontier cell in turn, keeping the first one that exposes a delta-1 cell and undoing
            // the others. In the other cases it tries one delta-2 cell.
            if (currSize != size) {
                if (currSize == size - 3) {
                    if (!tryToCloseFirstPositionWithTargetSizeBy(1)) {
                        // Iterates a copy because closePosition and openPosition both change
                        // openPositions.
                        var openPositionsCopy = new Dictionary<GridItemPos, int>( openPositions );
                        foreach (KeyValuePair<GridItemPos, int> pos in openPositionsCopy) {
                            closePosition(pos.Key);
                            if (tryToCloseFirstPositionWithTargetSizeBy(1)) {
                                break;
                            }
                            openPosition(pos.Key);
                        }
                    }
                    else {
                        tryToCloseFirstPositionWithTargetSizeBy(2);
                    }
                }
                else {
                    tryToCloseFirstPositionWithTargetSizeBy(2);
                }
            }

            return closedPositions;
        }

        /// <summary>
        /// Turns a generated cell set into pattern blocks. Each cell becomes four zone-grid points,
        /// each point maps once to its world-grid block, and a block part takes terrain when its
        /// zone point is in the set and PATTERN_ANY otherwise. Cell (0, 0) gives points (1,-1),
        /// (2,-1), (1,-2) and (2,-2), which land in blocks (0,0), (1,0), (0,-1) and (1,-1) with
        /// terrain only in p11, p10, p01 and p00 respectively, four corners meeting at one point.
        /// </summary>
        public Dictionary<GridItemPos, PatternBlock> GeneratePattern(int id, SharedTypes.TerrainType terrain, int size) {
            Dictionary<GridItemPos, PatternBlock> result = new Dictionary<GridItemPos, PatternBlock>();

            var generatedClosedGrid = _generateGrid(size);

            var gridWorldPositions = new HashSet<GridItemPos>();

            foreach (GridItemPos pos in generatedClosedGrid) {
                gridWorldPositions.Add(new GridItemPos(pos.X*2 + 1, pos.Y*2 - 1));
                gridWorldPositions.Add(new GridItemPos(pos.X*2 + 2, pos.Y*2 - 1));
                gridWorldPositions.Add(new GridItemPos(pos.X*2 + 1, pos.Y*2 - 2));
                gridWorldPositions.Add(new GridItemPos(pos.X*2 + 2, pos.Y*2 - 2));
            }

            HashSet<GridItemPos> map = new HashSet<GridItemPos>();

            foreach (GridItemPos pos in gridWorldPositions) {
                GridItemPos p = ZoneGridPosToWorldGridPos(pos);
                if (map.Contains(p)) {
                    continue;
                }

                SharedTypes.TerrainType p00 = gridWorldPositions.Contains(new GridItemPos(p.X * 2, p.Y * 2)) ? terrain : SharedTypes.TerrainType.PATTERN_ANY;
                SharedTypes.TerrainType p01 = gridWorldPositions.Contains(new GridItemPos(p.X * 2 + 1, p.Y * 2)) ? terrain : SharedTypes.TerrainType.PATTERN_ANY;
                SharedTypes.TerrainType p10 = gridWorldPositions.Contains(new GridItemPos(p.X * 2, p.Y * 2 - 1)) ? terrain : SharedTypes.TerrainType.PATTERN_ANY;
                SharedTypes.TerrainType p11 = gridWorldPositions.Contains(new GridItemPos(p.X * 2 + 1, p.Y * 2 - 1)) ? terrain : SharedTypes.TerrainType.PATTERN_ANY;

                result.Add(p, new PatternBlock(id, p00, p01, p10, p11));
                map.Add(p);
            }

            return result;
        }

        /// <summary>
        /// Slides a GameObject by collapseVector after collapseDelayBeforeStarting plus
        /// collapseDelay times order, then destroys or pools it when the tween finishes; higher
        /// order values fall later.
        /// </summary>
        private void CollapseObject(GameObject go, int order) {
            Action onCollapseEnd = () => {
                MonoGridItem.DestroyOrPool(go);
            };

			TgTween.MoveTo (go.transform, 
			                go.transform.localPosition + GameParamStorage.mgEffectsParam.collapseVector, 
			                GameParamStorage.mgEffectsParam.collapseDuration, 
			                GameParamStorage.mgEffectsParam.collapseDelayBeforeStarting + GameParamStorage.mgEffectsParam.collapseDelay * order, 
			                false, 
			                Space.Self, 
			                GameParamStorage.mgEffectsParam.collapseEaseCurve, null, null,
			                onComplete: onCollapseEnd);
        }

        /// <summary>
        /// Collapse duration from the entry at the last index of the outline collapse data: its key
        /// times collapseDelay, plus collapseDuration. A last key of 5 with delay 0.1 and duration
        /// 0.5 gives 1.0 seconds. The collapse data must not be empty.
        /// </summary>
        public float GetCollapseTime() {
            var outlineCollapseData = m_gridOutline.GetCollapseData();
            
            return outlineCollapseData.Keys[outlineCollapseData.Count - 1] * GameParamStorage.mgEffectsParam.collapseDelay + GameParamStorage.mgEffectsParam.collapseDuration;
        }

        /// <summary>
        /// Runs the world collapse layer by layer over the outline collapse data. A layer's
        /// positions are shuffled, and its distribution, clamped to the last configured one, names
        /// the indices at which the delay counter steps up before use, so several cells share one
        /// delay. A layer of 4 with numbers {1, 3}, starting at counter 0, gives orders 0, 1, 1, 2,
        /// and the next layer starts at 3.
        /// </summary>
        public float CollapseWorld() {
            var outlineCollapseData = m_gridOutline.GetCollapseData();
            int globalCounter = 0;

            foreach (KeyValuePair<int, List<GridItemPos>> pair in outlineCollapseData) {
                ShuffleInPlace(pair.Value);

                int layerID = Mathf.Min(pair.Key, GameParamStorage.mgEffectsParam.collapseDist.Count - 1);
                var dist = GameParamStorage.mgEffectsParam.collapseDist[layerID];
                var availableNumbers = dist.getNumbers(pair.Value.Count);

                for (int i = 0; i < pair.Value.Count; i++) {
                    if (availableNumbers.Contains(i)) {
                        globalCounter++;
                    }
                    GridItemPos pos = pair.Value[i];
                    WorldBlock block = m_grid.GetAt(pos.X, pos.Y) as WorldBlock;
                    // Cells without a world block collapse their outline object, if they have one.
                    if (block == null) {
                        GameObject outlineBlock = m_gridOutline.GetGameObject(pos);
                        if (outlineBlock) {
                            CollapseObject(outlineBlock, globalCounter);
                        }
                        continue;
                    }

                    {
                        // Inactive parts of a world block fall away while active ones stay, and
                        // the block is recorded on the ground. Each world block cell must have a
                        // GameObject.
                        GameObject go = m_monoGrid.GetAt(pos.X, pos.Y);
                        foreach (Transform t in go.transform) {
                            BlockPartModelInfo info = WorldBlockMono.GetModelInfo(t.gameObject);

                            if (info == null) {
                                continue;
                            }

                            if (!info.IsActive) {
                                CollapseObject(t.gameObject, globalCounter);
                            }
                        }

                        m_ground.Add(pos.X, pos.Y, block);
                    }
                }

                globalCounter++;
            }

            // Returns the same duration as GetCollapseTime, computed from the layer key rather
            // than the counter.
            return outlineCollapseData.Keys[outlineCollapseData.Count - 1] * GameParamStorage.mgEffectsParam.collapseDelay + GameParamStorage.mgEffectsParam.collapseDuration;
        }

        public void OnDrawGizmos() {
            m_grid.OnDrawGizmos();
        }

        public List<GameObject> GetAllBuildingObjects() {
            return m_buildings.GetAllBuildingObjects();
        }

        /// <summary>
        /// Swaps each index i with an index drawn from the whole list; a list of 0 or 1 elements
        /// comes out unchanged.
        /// </summary>
        private static void ShuffleInPlace<T>(List<T> list) {
            for (int i = 0; i < list.Count; i++) {
                int k = SharedTypes.RandomStatic.Next(list.Count);
                T v = list[k];
                list[k] = list[i];
                list[i] = v;
            }
        }

        /// <summary>
        /// Per-frame step: updates ambient effects, then redraws the outline at most once if it was
        /// invalidated. The redraw is skipped when updates are gated off or the world has
        /// collapsed, and the dirty flag is cleared either way.
        /// </summary>
        public void Update() {
            m_effectManager.update();

            if (m_outlineInvalid) {
                if (m_outlineUpdated && !MetagameLocation.WorldCollapsed) {
                    UpdateOutline();
                }
                m_outlineInvalid = false;
            }
        }

        /// <summary>
        /// Redraws the outline at once without any glow, provided the outline is on and the world
        /// has not collapsed.
        /// </summary>
        public void InitOutline() {
            if (EtherWorldCore.IsMetagameOutlineOn && !MetagameLocation.WorldCollapsed) {
                m_gridOutline.Update(
                    m_grid.PositionsNearWorld,
                    m_grid.ActiveAvailablePositions,
                    EncounterPositions,
                    m_settingType,
                    false,
                    HasAt
                );
            }
        }

        /// <summary>
        /// Requests a glow that UpdateOutline plays on its next redraw.
        /// </summary>
        public void AnimateOutlineOnBlockPlaced() {
            m_toAnimateOutlineOnBlockPlaced = true;
        }
      
        public void InvalidateOutline() {
            m_outlineInvalid = true;
        }

        public void SetOutlineUpdated(bool enabled) {
            m_outlineUpdated = enabled;
        }

        /// <summary>
        /// Plays a glow right away, bypassing the pending flags, and only when a last placed
        /// position exists.
        /// </summary>
        public void AnimateOutline(bool onZoneComplete, int zoneSize) {
            if (LastPlacedBlockPos != null) {
                m_gridOutline.PlayOutlineGlow(LastPlacedBlockPos.Value, onZoneComplete, zoneSize);
            }
        }

        #region InstantiateAllItems
        /// <summary>
        /// Builds GameObjects for every logic item, going through each GridItemType value.
        /// Positions whose rebuild fails are removed from the logic grid only after that type's
        /// loop ends, so the position collection is not changed while it is enumerated. Saved data
        /// is not touched. Ground and ambient objects are rebuilt afterwards.
        /// </summary>
        public void InstantiateAllGridItems() {
            foreach ( GridItemType itemType in Enum.GetValues(typeof(GridItemType)) ) {
                ReadOnlyCollection<GridItemPos> coll = m_grid.GetGridItemPositions(itemType);

                List<GridItemPos> failedPositions = null;
                foreach (GridItemPos pos in coll) {
                    if (!UpdateMonoGridItem(pos.X, pos.Y)) {
                        if (failedPositions == null) {
                            failedPositions = new List<GridItemPos>();
                        }
                        failedPositions.Add(pos);
                    }
                }

                if (failedPositions != null) {
                    foreach (GridItemPos pos in failedPositions) {
                        m_grid.RemoveAt(pos.X, pos.Y);
                    }
                }
            }

            m_ground.ReinstantiateAllObjects();
            
            m_effectManager.reinstantiateAllObjects();
        }

        /// <summary>
        /// Stores the chosen positions on the logic grid before the mono grid builds their markers.
        /// </summary>
        public void InstantiateAvailablePositions(AvailablePosInfo availablePosInfo) {
            UpdateActiveAvailablePositions(availablePosInfo);
            m_monoGrid.UpdateAvailablePositions(m_settingType, availablePosInfo);
        }
        #endregion

        public IGridItem GenerateBlockNext() {
            return GenerateWorldBlock(WorldBlockGenerator.GenerationCause.NextBlock);
        }

        public IGridItem GenerateBlockRecycle() {
            return GenerateWorldBlock(WorldBlockGenerator.GenerationCause.Recycle);
        }

        /// <summary>
        /// Feeds the generator the neighbours of available positions, the positions that close a
        /// zone in one step, the cause and the zone manager's block lookup.
        /// </summary>
        private IGridItem GenerateWorldBlock( WorldBlockGenerator.GenerationCause cause ) {
            var positions = m_grid.AvailablePosNeighbours;

            var oneStepPos = m_zoneManager.GetOneStepToCloseZonePos();

            return m_generator.GenerateWorldBlock( positions, oneStepPos, cause, m_zoneManager.GetBlockAt );
        }

        public void AddBlockToGeneratorAsUsed(WorldBlock worldBlock) {
            m_generator.AddBlockAsUsed(worldBlock);
        }

        /// <summary>
        /// Prepares a new instance: terrains for the setting, block generator, pattern manager and
        /// effect blocking set, then the restore of saved items under initStage, which also gates
        /// the wave controller. The wave controller's static lookups are then pointed at this
        /// instance, so the most recently initialised core is the one it reads. A null terrain set
        /// or item list, or an empty terrain set, fails before any grid work.
        /// </summary>
        private bool Init(SharedTypes.SettingType settingType, List<KeyValuePair<GridItemPos, IGridItem>> gridItems, HashSet<GridItemPos> blockedForEffects) {
            HashSet<SharedTypes.TerrainType> terrains = Ether.LevelGenerator.getTerrains(settingType);
            if (terrains == null || gridItems == null) {
                return false;
            }

            if (!InitBlockGenerator(terrains)) {
                return false;
            }

            m_patternManager = new GridPatternManager(terrains);

            // A null set keeps the empty one created with the field.
            if (blockedForEffects != null) {
                m_blockedForEffects = blockedForEffects;
            }
            
            initStage = true;
            WorldBlockWaveController.instance.initStage = true;
            bool initialized = InitGrid(gridItems);
            
            WorldBlockWaveController.instance.initStage = false;
            WorldBlockWaveController.gridGetAt = m_grid.GetAt;
            WorldBlockWaveController.zoneManagerGetAt = m_zoneManager.GetBlockAt;
            WorldBlockWaveController.monoGetAt = m_monoGrid.GetAt;
            WorldBlockWaveController.monoGetAvailablePosAt = m_monoGrid.GetAvailablePosAt;
            WorldBlockWaveController.oneStepToClosePos = m_zoneManager.GetOneStepToCloseZonePos;
            WorldBlockWaveController.getAvailablePoisions = () => AvailablePos;
            
            // Assigned after InitGrid, so the restore runs with the MAX_VAL setting.
            m_settingType = settingType;
            
            // Drops any zone results gathered during the restore so the first real placement
            // starts clean.
            m_completedZonesAfterLastAdd.Clear();
            m_completedZonesWorldPositionsToUpdate.Clear();

            initStage = false;

            return initialized;
        }

        private bool InitBlockGenerator(HashSet<SharedTypes.TerrainType> terrainsToUse) {
            if (terrainsToUse.Count == 0) {
                return false;
            }

            m_generator = new WorldBlockGenerator(terrainsToUse);
            return true;
        }

        /// <summary>
        /// Restores saved items onto the logic grid; an empty list fails. Outside a collapsed
        /// world, world blocks are marked to be created inactive. In a collapsed world they also go
        /// to the ground, and PvP portals and pattern blocks are skipped. Portals in a live world
        /// sync any saved army and get the army callback. Items the first pass cannot place are
        /// retried.
        /// </summary>
        private bool InitGrid(List<KeyValuePair<GridItemPos, IGridItem>> gridItems) {
            if (gridItems.Count == 0) {
                return false;
            }

            var currInsertedBlocks = new List<GridItemPos>();
            var notInsertedBlocks = new List<KeyValuePair<GridItemPos, IGridItem>>();

            bool worldCollapsed = MetagameLocation.WorldCollapsed;

            foreach (var i in gridItems) {
                var itemPos = i.Key;
                var item = i.Value;

                var worldBlock = item as WorldBlock;
                if (worldBlock != null) {
                    worldBlock.createInactive = !worldCollapsed;
                    if (worldCollapsed) {
                        m_ground.Add(itemPos.X, itemPos.Y, worldBlock);
                    }
                }

                var encounter = item as Encounter;
                if (encounter != null && encounter.EncounterType == EncounterType.PVP_PORTAL) {
                    if (worldCollapsed) {
                        continue;
                    }
                    var portal = encounter as PvpPortal;
                    if (portal.Army != null) {
                        UpdatePortalUserData(itemPos.X, itemPos.Y, portal);
                    }
                    portal.OnArmyReceived = () => {
                        UpdatePortalUserData(itemPos.X, itemPos.Y, portal);
                    };
                }

                if (worldCollapsed && item as PatternBlock != null) {
                    continue;
                }

                if (!AddOnLogicGridOnly(itemPos.X, itemPos.Y, item)) {
                    notInsertedBlocks.Add(i);
                }
                else {
                    currInsertedBlocks.Add(i.Key);
                }
            }

            int count;
            // Repeats passes over the leftovers until a pass inserts nothing, so an item rejected
            // earlier is tried again after others are in place. count holds the inserted total
            // from before each pass; if the first pass inserted nothing, the loop never runs.
            // Items that never fit are dropped, with only the final count logged, and the method
            // returns true whatever was placed.
            for (count = 0; count != currInsertedBlocks.Count; count = currInsertedBlocks.Count) {
                for (var i = 0; i < notInsertedBlocks.Count; i++) {
                    var pair = notInsertedBlocks[i];
                    var pos = pair.Key;
                    var item = notInsertedBlocks[i].Value;
                    if (!AddOnLogicGridOnly(pos.X, pos.Y, item)) {
                        continue;
                    }
                    currInsertedBlocks.Add(pos);
                    // i-- keeps the index on the element that shifted into the removed slot.
                    notInsertedBlocks.RemoveAt(i--);
                }
            }
            Debug.Log(string.Format("[InitGrid]: Blocks placed {0}/{1}", currInsertedBlocks.Count, gridItems.Count));

            return true;
        }

        /// <summary>
        /// Small-grid cell where a press over a blocked cell began; null when no press is pending.
        /// </summary>
        private GridItemPos? m_mouseDownPos;
        public enum InputMode {
            OFF,
            ON
        }

        private InputMode m_inputMode = InputMode.ON;
        /// <summary>
        /// Changing the mode drops any pending press, so a press begun before the change cannot
        /// complete a click.
        /// </summary>
        public InputMode CurrInputMode {
            get { return m_inputMode; }
            set {
                m_inputMode = value;
                m_mouseDownPos = null;
            }
        }

        /// <summary>
        /// Subscribes to zone completion, terrain change and material update events; the field
        /// initializers have already created the zone manager.
        /// </summary>
        private WorldGridCore() {
            m_zoneManager.EventSystem.SetListener(WorldGridSharedTypes.GameEventType.ZONE_COMPLETE, OnZoneComplete);
            m_zoneManager.EventSystem.SetListener(WorldGridSharedTypes.GameEventType.ZONE_CHANGED_TERRAIN, OnZoneChangedTerrain);
            m_zoneManager.EventSystem.SetListener(WorldGridSharedTypes.GameEventType.ZONE_UPDATE_MATERIAL, OnZoneUpdateMaterial);
        }

        /// <summary>
        /// Turns a mouse press and release into a click. A press counts only over a cell the logic
        /// grid reports as blocked, and its small-grid cell is remembered; the click fires only if
        /// the release lands in that same small-grid cell.
        /// </summary>
        public void UpdateInput() {
            if (m_mouseDownPos == null &&  Input.GetMouseButtonDown(0)) {
                var mousePos = GridManagerMono.GetPosUnderCursor();
                var gridMousePos = GridManagerMono.WorldPosToGridPos(mousePos);
                if (!m_grid.IsBlocked(gridMousePos.X, gridMousePos.Y)) {
                    return;
                }
                m_mouseDownPos = GridManagerMono.WorldPosToSmallGridPos(mousePos);
            }

            if (m_mouseDownPos != null && Input.GetMouseButtonUp(0)) {
                var mousePos = GridManagerMono.GetPosUnderCursor();
                if (m_mouseDownPos.Value == GridManagerMono.WorldPosToSmallGridPos(mousePos)) {
                    ClickAt(m_mouseDownPos.Value);
                }

                m_mouseDownPos = null;
            }
        }

        /// <summary>
        /// Handles a click in small-grid coordinates. It halves them to a block position, ignores
        /// unblocked cells, finds the blocking item and its anchor, then drops the click when input
        /// is off or the main camera is moving. World blocks receive the small-grid position, so
        /// the clicked quarter can be chosen; encounters receive their anchor.
        /// </summary>
        public void ClickAt(GridItemPos gridClickPos) {
            GridItemPos gridPos = GridPosX1toGridPosX2(gridClickPos);

            if (!m_grid.IsBlocked(gridPos.X, gridPos.Y)) {
                return;
            }

            IGridItem item = m_grid.GetBlockingItem(gridPos.X, gridPos.Y);
            gridPos = m_grid.GetItemPosForBlockedPos(gridPos);

            if (CurrInputMode == InputMode.OFF) {
                return;
            }

            if (MetagameGui.MainCamera.IsMoving()) {
                return;
            }

            switch (item.ItemType) {
                case GridItemType.WORLD_BLOCK:
                    ClickOnWorldBlock(gridClickPos.X, gridClickPos.Y, item as WorldGridLogic.WorldBlock);
                    break;
                case GridItemType.ENCOUNTER:
                    ClickOnEncounter(gridPos, item as WorldGridLogic.Encounter);
                    break;
            }
        }

        /// <summary>
        /// Picks the clicked quarter of the block. An even small-grid Y selects p00 or p01, an odd
        /// one p10 or p11, and an even X selects the first of each pair; click (4, 7) gives p10.
        /// Negative odd values also count as odd, since their remainder is -1. The event carries
        /// the part's zone id and active flag.
        /// </summary>
        private void ClickOnWorldBlock(int gridClickPosX, int gridClickPosY, WorldGridLogic.WorldBlock worldBlock) {
            if (worldBlock == null) {
                return;
            }

            bool isXOdd = gridClickPosX % 2 == 0;
            bool isYOdd = gridClickPosY % 2 == 0;
            WorldBlockPart part = null;

            if (isYOdd) {
                part = isXOdd ? worldBlock.p00 : worldBlock.p01;
            }
            else {
                part = isXOdd ? worldBlock.p10 : worldBlock.p11;
            }

            m_events.Invoke(WorldGridSharedTypes.GameEventType.CLICK_ON_WORLD_BLOCK,
                new Hashtable {
                    {"id", part.ZoneId},
                    {"flag", part.IsActive}
                });
        }

        /// <summary>
        /// Raises CLICK_ON_ENCOUNTER with the encounter's anchor and type.
        /// </summary>
        private void ClickOnEncounter(GridItemPos gridPos, Encounter encounter) {
            if (encounter == null) {
                return;
            }

            m_events.Invoke(WorldGridSharedTypes.GameEventType.CLICK_ON_ENCOUNTER,
                new Hashtable {
                    {"x", gridPos.X},
                    {"y", gridPos.Y},
                    {"type", encounter.EncounterType}
                });
        }

        /// <summary>
        /// Same halving as ZoneGridPosToWorldGridPos, with X rounding down and Y rounding up: (-1,
        /// 1) stays (-1, 1) and (3, -3) becomes (1, -1).
        /// </summary>
        private GridItemPos GridPosX1toGridPosX2(GridItemPos gridPosX1) {
            var x = gridPosX1.X;
            var y = gridPosX1.Y;
            var gridPosX2X = gridPosX1.X / 2;
            var gridPosX2Y = gridPosX1.Y / 2;
            if (x < 0) {
                gridPosX2X = gridPosX2X + (x % 2);
            }
            if (y > 0) {
                gridPosX2Y = gridPosX2Y + (y % 2);
            }
            return new GridItemPos(gridPosX2X, gridPosX2Y);
        }
    }
}
