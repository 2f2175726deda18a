/*
 * Plans and places automatic terrain blocks on a world grid so that an unfinished zone gets
 * closed. Incomplete zones are first joined with adjacent zones of the same terrain into groups,
 * largest first. For each group a ZoneBuilder starts from the group's atom positions mapped to
 * grid positions and grows a set of closed positions until a target size is met, merging
 * same-terrain land it touches. The closed positions become block parts, which are completed by
 * the WorldBlockGenerator, added to the GridZoneManager and returned as a Result ordered so each
 * block borders placed land. Next wraps this with a fallback that first places one random edge
 * block, and both paths avoid the positions given to SetBlockedPositions.
 */
using SharedTypes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using WorldGridLogic;
using WorldGridSharedTypes;
using WorldGridMono;



namespace WorldGrid
{
    /// <summary>
    /// Works on the grid owned by the GridZoneManager it is given: _next and _addRandomBlock add
    /// blocks to it directly, and Next may remove one again, so asking for a result changes the
    /// board as a side effect.
    /// </summary>
    public class AutoBuilding
    {
        /// <summary>
        /// Picks the terrain list from Ether.LevelGenerator.getTerrains, which is used for the
        /// generator, for random edge blocks and for the completion terrains.
        /// </summary>
        private SharedTypes.SettingType m_settingType;
        private GridZoneManager m_zoneManager;
        /// <summary>
        /// Starts as an empty read-only list so every Contains check works before
        /// SetBlockedPositions is ever called.
        /// </summary>
        private ReadOnlyCollection<GridItemPos> m_blockedPositions = new List<GridItemPos>().AsReadOnly();
        /// <summary>
        /// Static scratch set used by _next in BlocksToUse mode; it is shared by all instances and
        /// is emptied after each growth step.
        /// </summary>
        private static HashSet<GridItemPos> local_positionSet = new HashSet<GridItemPos>();

        private WorldGridLogic.WorldBlockGenerator m_generator;

        public AutoBuilding(SharedTypes.SettingType settingType, GridZoneManager zoneManager)
        {
            m_settingType = settingType;
            m_zoneManager = zoneManager;
            m_zoneManager.SetClosable(false);
            m_generator = new WorldBlockGenerator(Ether.LevelGenerator.getTerrains(settingType));
        }


        /// <summary>
        /// The collection is kept by reference, not copied, so later checks see the wrapped list as
        /// it is at that time.
        /// </summary>
        public void SetBlockedPositions(ReadOnlyCollection<GridItemPos> blockedPositions)
        {
            m_blockedPositions = blockedPositions;
        }

        /// <summary>
        /// A position counts as placed when the zone id in the p00 part of its block is neither
        /// -100 nor WorldBlockPart.INVALID_ID; only that first part is checked.
        /// </summary>
        private bool IsBlockPlaced(GridItemPos pos)
        {
            int zoneId = m_zoneManager.GetBlockAt(pos.X, pos.Y).p00.ZoneId;
            return zoneId != -100 && zoneId != WorldBlockPart.INVALID_ID;
        }

        #region autocomplete
        /// <summary>
        /// Each incomplete zone is joined with the zones GetAdjacentZonesOfTheSameTerrain returns,
        /// and the group's open positions, positions and atom positions are merged into one
        /// WorldAutoCompleteItem. A zone already met in an earlier group does not start a new one.
        /// The item's size is the count of distinct merged positions, and groups with no open
        /// position are dropped.
        /// </summary>
        public List<WorldAutoCompleteItem> GetZonesSplitIntoGroups()
        {
            List<int> notCompleteZones = m_zoneManager.GetZoneIds(SearchZoneIdParam.ZONE_INCOMPLETE, 0);
            List<WorldAutoCompleteItem> result = new List<WorldAutoCompleteItem>();
            HashSet<int> foundZones = new HashSet<int>();
            foreach (int zoneId in notCompleteZones)
            {
                if (foundZones.Contains(zoneId))
                {
                    continue;
                }
                List<int> zoneGroup = m_zoneManager.GetAdjacentZonesOfTheSameTerrain(zoneId);
                var groupPositions = new HashSet<GridItemPos>();
                var openPos = new HashSet<GridItemPos>();
                var oppositeAtomSet = new HashSet<GridItemPos>();

                int totalZoneSize = 0;
                // FIELD is only a start value; each zone of the group overwrites it, so the last
                // zone's terrain is kept.
                TerrainType terrain = TerrainType.FIELD;
                foreach (int groupedZoneId in zoneGroup)
                {
                    terrain = m_zoneManager.GetZoneTerrain(groupedZoneId);
                    foundZones.Add(groupedZoneId);
                    IEnumerable<GridItemPos> openWorldPos = m_zoneManager.GetZoneOpenPos(groupedZoneId);
                    openPos.UnionWith(openWorldPos);
                    groupPositions.UnionWith(m_zoneManager.GetZonePositions(groupedZoneId));
                    oppositeAtomSet.UnionWith(m_zoneManager.GetZoneAtomPositions(groupedZoneId));
                    totalZoneSize += m_zoneManager.GetZoneSize(groupedZoneId);
                }

                if (openPos.Count > 0)
                {
                    result.Add(new WorldAutoCompleteItem { openPos = openPos, atomPos = oppositeAtomSet, terrain = terrain, size = groupPositions.Count });
                }
            }
            // Largest group first: sizes 3, 7 and 5 become 7, 5, 3, so _next tries the biggest
            // group before the others.
            result.Sort((i1, i2) => i2.size - i1.size);
            return result;
        }

        /// <summary>
        /// Grows a zone as a set of closed grid positions. Open positions are the candidates beside
        /// closed ones, each mapped to the amount Size would grow by if it were closed; Size is the
        /// sum of those amounts taken at close time. Positions the blocked predicate rejects never
        /// become open.
        /// </summary>
        private class ZoneBuilder
        {
            /// <summary>
            /// Each value is the current result of GetSizeDeltaForPos, from 0 to 4, refreshed
            /// whenever a neighbour closes.
            /// </summary>
            private Dictionary<GridItemPos, int> m_openPositions = new Dictionary<GridItemPos, int>();
            private HashSet<GridItemPos> m_closedPositions = new HashSet<GridItemPos>();
            private int m_size = 0;
            /// <summary>
            /// Consulted only when positions are opened or updated, so it must be set before the
            /// first position is opened to take effect.
            /// </summary>
            private Predicate<GridItemPos> m_isPositionBlocked;

            /// <summary>
            /// Debug cubes made by Visualize; they are destroyed by the next Visualize call or by
            /// Clear.
            /// </summary>
            private List<GameObject> m_gameObjects = new List<GameObject>();

            public ZoneBuilder(TerrainType terrain)
            {
                Terrain = terrain;
                ResetBlockedPositionPredicate();
            }

            public TerrainType Terrain
            {
                get;
                private set;
            }

            public IEnumerable<GridItemPos> ClosedPositions
            {
                get
                {
                    return m_closedPositions;
                }
            }

            public int Size
            {
                get
                {
                    return m_size;
                }
            }

            /// <summary>
            /// Draws an index below the open count and walks the dictionary to that entry, so each
            /// open position is equally likely; the walk takes linear time.
            /// </summary>
            public GridItemPos? GetRandomOpenPosition()
            {
                int idx = RandomStatic.Next(m_openPositions.Count);
                foreach (KeyValuePair<GridItemPos, int> kvp in m_openPositions)
                {
                    if (idx-- == 0)
                    {
                        return kvp.Key;
                    }
                }
                return null;
            }

            /// <summary>
            /// Returns the first open position in dictionary enumeration order whose delta equals
            /// sizeDelta, or null when none matches; no random draw is made here.
            /// </summary>
            public GridItemPos? GetRandomOpenPosition(int sizeDelta)
            {
                foreach (KeyValuePair<GridItemPos, int> kvp in m_openPositions)
                {
                    if (kvp.Value == sizeDelta)
                    {
                        return kvp.Key;
                    }
                }
                return null;
            }

            /// <summary>
            /// A position is free unless the predicate blocks it or it is already closed; open
            /// positions count as free, which lets their delta be recomputed.
            /// </summary>
            private bool IsPosFree(GridItemPos pos)
            {
                return !m_isPositionBlocked(pos) && !m_closedPositions.Contains(pos);
            }

            /// <summary>
            /// Counts the quadrants around pos (left-up, right-up, left-down, right-down) that no
            /// closed position touches yet. A quadrant is lost when an orthogonal neighbour
            /// bordering it or the diagonal neighbour inside it is closed; a diagonal is only
            /// checked when the orthogonal neighbour beside it hasn't already ruled its quadrant
            /// out. No closed neighbour gives 4, only Left closed gives 2, and Left and Up closed
            /// gives 1, the right-down quadrant.
            /// </summary>
            private int GetSizeDeltaForPos(GridItemPos pos)
            {
                bool canAdd_LeftUp = true;
                bool canAdd_RightUp = true;
                bool canAdd_LeftDown = true;
                bool canAdd_RightDown = true;

                if (IsClosedPosition(pos + GridItemPos.Left))
                {
                    canAdd_LeftUp = false;
                    canAdd_LeftDown = false;
                }
                else
                {
                    if (IsClosedPosition(pos + GridItemPos.Left + GridItemPos.Up))
                    {
                        canAdd_LeftUp = false;
                    }
                    if (IsClosedPosition(pos + GridItemPos.Left + GridItemPos.Down))
                    {
                        canAdd_LeftDown = false;
                    }
                }
                if (IsClosedPosition(pos + GridItemPos.Down))
                {
                    canAdd_LeftDown = false;
                    canAdd_RightDown = false;
                }
                else if (IsClosedPosition(pos + GridItemPos.Down + GridItemPos.Right))
                {
                    canAdd_RightDown = false;
                }
                if (IsClosedPosition(pos + GridItemPos.Right))
                {
                    canAdd_RightUp = false;
                    canAdd_RightDown = false;
                }
                else if (IsClosedPosition(pos + GridItemPos.Right + GridItemPos.Up))
                {
                    canAdd_RightUp = false;
                }
                if (IsClosedPosition(pos + GridItemPos.Up))
                {
                    canAdd_LeftUp = false;
                    canAdd_RightUp = false;
                }
                return (canAdd_LeftUp ? 1 : 0) + (canAdd_RightUp ? 1 : 0) + (canAdd_LeftDown ? 1 : 0) + (canAdd_RightDown ? 1 : 0);
            }

            private void ResetBlockedPositionPredicate()
            {
                SetBlockedPositionPredicate(p => false);
            }

            public bool IsOpenPosition(GridItemPos pos)
            {
                return m_openPositions.ContainsKey(pos);
            }

            public bool IsClosedPosition(GridItemPos pos)
            {
                return m_closedPositions.Contains(pos);
            }

            /// <summary>
            /// With onlyUpdate false a free position is added or its delta refreshed; with
            /// onlyUpdate true only a position that is already open gets refreshed. Blocked or
            /// closed positions are ignored in both cases.
            /// </summary>
            public void AddOrUpdateOpenPosition(GridItemPos pos, bool onlyUpdate)
            {
                if (!IsPosFree(pos))
                {
                    return;
                }
                if (onlyUpdate && !m_openPositions.ContainsKey(pos))
                {
                    return;
                }
                m_openPositions[pos] = GetSizeDeltaForPos(pos);
            }

            /// <summary>
            /// Returns false and changes nothing when pos isn't open. Size grows by the delta
            /// stored at pos's last refresh, and pos moves to the closed set before its neighbours
            /// are touched, so their new deltas already see it closed. Orthogonal neighbours become
            /// open; diagonal ones are refreshed only if already open, since pos touches one of
            /// their quadrants.
            /// </summary>
            public bool ClosePosition(GridItemPos pos)
            {
                int sizeDelta;
                if (!m_openPositions.TryGetValue(pos, out sizeDelta))
                {
                    return false;
                }

                m_size += sizeDelta;

                m_closedPositions.Add(pos);
                m_openPositions.Remove(pos);
                AddOrUpdateOpenPosition(pos + GridItemPos.Right, false);
                AddOrUpdateOpenPosition(pos + GridItemPos.Left, false);
                AddOrUpdateOpenPosition(pos + GridItemPos.Up, false);
                AddOrUpdateOpenPosition(pos + GridItemPos.Down, false);
                AddOrUpdateOpenPosition(pos + GridItemPos.Right + GridItemPos.Up, true);
                AddOrUpdateOpenPosition(pos + GridItemPos.Left + GridItemPos.Up, true);
                AddOrUpdateOpenPosition(pos + GridItemPos.Right + GridItemPos.Down, true);
                AddOrUpdateOpenPosition(pos + GridItemPos.Left + GridItemPos.Down, true);
                return true;
            }

            public void SetBlockedPositionPredicate(Predicate<GridItemPos> isPositionBlocked)
            {
                m_isPositionBlocked = isPositionBlocked;
            }

            /// <summary>
            /// The collection is copied into a set at call time, so later changes to it are not
            /// seen; a later SetBlockedPositionPredicate call replaces it.
            /// </summary>
            public void SetBlockedPositions(IEnumerable<GridItemPos> collection)
            {
                HashSet<GridItemPos> set = new HashSet<GridItemPos>(collection);
                SetBlockedPositionPredicate(p => set.Contains(p));
            }

            /// <summary>
            /// Destroys the previous cubes, then makes a blue cube for each open position and a red
            /// one for each closed position at (x*2-1, 0, y*2+1); position (3, 4) lands at (5, 0,
            /// 9). Size is written to the error log.
            /// </summary>
            public void Visualize()
            {
                foreach (var kvp in m_gameObjects)
                {
                    GameObject.Destroy(kvp);
                }
                m_gameObjects.Clear();
                foreach (var kvp in m_openPositions)
                {
                    var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    go.transform.position = new Vector3(kvp.Key.X * 2 - 1, 0, kvp.Key.Y * 2 + 1);
                    go.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                    go.transform.renderer.material.color = Color.blue;
                    go.renderer.material.shader = Shader.Find("Transparent/Diffuse");
                    go.name = string.Format("Open: ({0}, {1})", kvp.Key.X, kvp.Key.Y);
                    m_gameObjects.Add(go);
                }
                foreach (var pos in m_closedPositions)
                {
                    var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    go.transform.position = new Vector3(pos.X * 2 - 1, 0, pos.Y * 2 + 1);
                    go.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                    go.transform.renderer.material.color = Color.red;
                    go.renderer.material.shader = Shader.Find("Transparent/Diffuse");
                    go.name = string.Format("Closed: ({0}, {1})", pos.X, pos.Y);
                    m_gameObjects.Add(go);
                }
                Debug.LogError(string.Format("Size: {0}", this.Size));
            }

            /// <summary>
            /// Returns the builder to its state after construction: nothing blocked, no positions,
            /// size zero and no debug cubes; Terrain is kept.
            /// </summary>
            public void Clear()
            {
                ResetBlockedPositionPredicate();
                m_openPositions.Clear();
                m_closedPositions.Clear();
                m_size = 0;
                foreach (var kvp in m_gameObjects)
                {
                    GameObject.Destroy(kvp);
                }
                m_gameObjects.Clear();
            }
        }
        #endregion



        /// <summary>
        /// ZoneSize aims the zone at a total size; BlocksToUse grows it by the given block count
        /// from its current size.
        /// </summary>
        public enum AutoBuildType { ZoneSize, BlocksToUse }

        /// <summary>
        /// Holds the blocks one call placed, keyed by grid position.
        /// </summary>
        public class Result
        {
            public Result(Dictionary<GridItemPos, WorldBlock> blocks)
            {
                this.blocks = blocks;
            }

            public Dictionary<GridItemPos, WorldBlock> blocks { get; private set; }
            public int count { get { return blocks.Count; } }

            /// <summary>
            /// Average of the world positions GridManagerMono.GridPosToWorldPos gives for all
            /// blocks; blocks at world x 0 and 4 give a center x of 2.
            /// </summary>
            public UnityEngine.Vector3 worldCenter
            {
                get
                {
                    var res = UnityEngine.Vector3.zero;
                    foreach (var kvp in blocks)
                    {
                        res += WorldGridMono.GridManagerMono.GridPosToWorldPos(kvp.Key);
                    }
                    return res / blocks.Count;
                }
            }
        }




        /// <summary>
        /// If no zone can be completed, one random block is placed at an open edge and the search
        /// runs again with one block fewer. If it still fails, that block is removed, so a failed
        /// call leaves the board as it was. On success the extra block comes first in the result,
        /// since the others were built beside it and are placed in the result's order.
        /// </summary>
        public Result Next(AutoBuildType type, int blocks, int size, bool exactSize)
        {
            Result result = _next(type, blocks, size, exactSize);

            if (result == null)
            {
                GridItemPos? randomBlockRes = _addRandomBlock();
                if (randomBlockRes != null)
                {
                    result = _next(type, blocks - 1, size, exactSize);
                    if (result == null)
                    {
                        m_zoneManager.Remove(randomBlockRes.Value);
                    }
                    else
                    {
                        // The extra block's value is read back from the zone manager, where
                        // _addRandomBlock already placed it.
                        result = new Result(new[] { new KeyValuePair<GridItemPos, WorldBlock>(randomBlockRes.Value, m_zoneManager.GetBlockAt(randomBlockRes.Value.X, randomBlockRes.Value.Y)) }.Concat(result.blocks).ToDictionary(p => p.Key, p => p.Value));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Picks uniformly among the terrains left after Except, which also drops duplicates;
        /// Random.Range with int bounds never returns the upper one. With three terrains and one
        /// excluded, each of the other two has a one in two chance; if all are excluded the default
        /// TerrainType is returned.
        /// </summary>
        private TerrainType _getRandomTerrain(List<TerrainType> terrains, params TerrainType[] exclude)
        {
            var terrainsExclude = terrains.Except(exclude).ToList();
            return terrainsExclude.Count != 0 ? terrainsExclude[UnityEngine.Random.Range(0, terrainsExclude.Count)] : default(TerrainType);
        }

        /// <summary>
        /// Scans every zone's open positions for one not on the blocked list whose block has two
        /// parts on one side with terrain and the two opposite parts empty. The empty side is
        /// filled so each new part differs from the filled part beside it, and the second new part
        /// also differs from the first. The first such position is added with AddGridItemCause.Auto
        /// and returned; null means none fits.
        /// </summary>
        private GridItemPos? _addRandomBlock()
        {
            List<TerrainType> terrains = Ether.LevelGenerator.getTerrains(m_settingType).ToList();

            foreach (var zone in m_zoneManager.Zones)
            {
                foreach (var pos in zone.GetOpenWorldPositons())
                {
                    if (m_blockedPositions.Contains(pos))
                    {
                        continue;
                    }
                    var block = m_zoneManager.GetBlockAt(pos.X, pos.Y);
                    // left needs p00 and p01 empty with p10 and p11 set, right is its mirror, and
                    // up and down use the pairs p01/p11 and p00/p10 the same way; only the first
                    // matching pattern is applied.
                    bool left = !block.p00.HasTerrain && !block.p01.HasTerrain && block.p10.HasTerrain && block.p11.HasTerrain;
                    bool right = !block.p10.HasTerrain && !block.p11.HasTerrain && block.p01.HasTerrain && block.p00.HasTerrain;
                    bool up = !block.p01.HasTerrain && !block.p11.HasTerrain && block.p10.HasTerrain && block.p00.HasTerrain;
                    bool down = !block.p00.HasTerrain && !block.p10.HasTerrain && block.p01.HasTerrain && block.p11.HasTerrain;
                    if (left)
                    {
                        block.p00.Terrain = _getRandomTerrain(terrains, block.p10.Terrain);
                        block.p01.Terrain = _getRandomTerrain(terrains, block.p11.Terrain, block.p00.Terrain);
                    }
                    else if (right)
                    {
                        block.p10.Terrain = _getRandomTerrain(terrains, block.p00.Terrain);
                        block.p11.Terrain = _getRandomTerrain(terrains, block.p01.Terrain, block.p10.Terrain);
                    }
                    else if (up)
                    {
                        block.p01.Terrain = _getRandomTerrain(terrains, block.p00.Terrain);
                        block.p11.Terrain = _getRandomTerrain(terrains, block.p01.Terrain, block.p10.Terrain);
                    }
                    else if (down)
                    {
                        block.p00.Terrain = _getRandomTerrain(terrains, block.p01.Terrain);
                        block.p10.Terrain = _getRandomTerrain(terrains, block.p11.Terrain, block.p00.Terrain);
                    }
                    else
                    {
                        // Blocks that are empty, full or have any other mix of parts are passed
                        // over.
                        continue;
                    }

                    m_zoneManager.Add(pos, block, AddGridItemCause.Auto);
                    return pos;

                }
            }
            return null;
        }


        /// <summary>
        /// The blocks in the order the island takes them: each beside a block placed before this
        /// result or earlier in the order, as the island takes a block only beside it.
        /// </summary>
        private Dictionary<GridItemPos, WorldBlock> _besideIslandFirst(Dictionary<GridItemPos, WorldBlock> blocks)
        {
            var ordered = new Dictionary<GridItemPos, WorldBlock>();
            var left = blocks.ToList();
            // A position is taken if it was ordered already, or if it lies outside this result and
            // holds a placed block; blocks of this result not yet ordered don't count, even though
            // they are on the board by now.
            Func<GridItemPos, bool> taken = p => ordered.ContainsKey(p) || (!blocks.ContainsKey(p) && IsBlockPlaced(p));
            while (left.Count > 0)
            {
                // FindIndex gives -1 when no remaining block borders anything taken, and Math.Max
                // then takes the first remaining one, so the loop always ends. With A beside old
                // land and B beside only A, A is picked before B. Each pass scans all that is
                // left, so the cost grows with the square of the block count.
                int next = left.FindIndex(p => taken(p.Key + GridItemPos.Left) || taken(p.Key + GridItemPos.Right) || taken(p.Key + GridItemPos.Up) || taken(p.Key + GridItemPos.Down));
                KeyValuePair<GridItemPos, WorldBlock> pair = left[Math.Max(next, 0)];
                left.Remove(pair);
                ordered.Add(pair.Key, pair.Value);
            }
            return ordered;
        }

        /// <summary>
        /// Tries each group from GetZonesSplitIntoGroups in turn and returns on the first one that
        /// passes its checks, adding blocks to the board along the way.
        /// </summary>
        private Result _next(AutoBuildType type, int blocks, int size, bool exactSize)
        {
            List<WorldAutoCompleteItem> items = GetZonesSplitIntoGroups();

            // Queues the four orthogonal neighbours, used to flood outwards from each newly closed
            // position.
            Action<Queue<GridItemPos>, GridItemPos> zoneEnqueue = (q, pos) =>
            {
                q.Enqueue(pos + GridItemPos.Left);
                q.Enqueue(pos + GridItemPos.Right);
                q.Enqueue(pos + GridItemPos.Up);
                q.Enqueue(pos + GridItemPos.Down);
            };

            foreach (var item in items)
            {
                int builderSize = 0;
                switch (type)
                {
                    case AutoBuildType.BlocksToUse:
                        // Skipped when the group has more open positions than blocks; otherwise
                        // the target is its current size plus the block count, so size 6 and 4
                        // blocks gives 10.
                        if (item.openPos.Count > blocks)
                        {
                            continue;
                        }
                        builderSize = item.size + blocks;
                        break;
                    case AutoBuildType.ZoneSize:
                        // Skipped when open positions plus current size exceed the target, or when
                        // reaching the target needs more than blocks. With size 10, a group of
                        // size 6 with 3 open positions passes the first test (9 is at most 10) and
                        // needs 4, so it fits a budget of 4 or more.
                        if (item.openPos.Count + item.size > size)
                        {
                            continue;
                        }
                        if (size - item.size > blocks)
                        {
                            continue;
                        }
                        builderSize = size;
                        break;
                }


                ZoneBuilder builder = new ZoneBuilder(item.terrain);

                // Captured by the predicate below and added to during the flood fill, so positions
                // joined later are let through too.
                HashSet<GridItemPos> startingClosedPos = new HashSet<GridItemPos>();

                // Blocked when the position or (X-1, Y), (X-1, Y+1) or (X, Y+1) is on the blocked
                // list, or when it isn't a starting position and its block already has terrain in
                // p00. The exemption lets the group's existing land be opened and closed.
                builder.SetBlockedPositionPredicate(pos => m_blockedPositions.Contains(pos) || m_blockedPositions.Contains(new GridItemPos(pos.X - 1, pos.Y)) || m_blockedPositions.Contains(new GridItemPos(pos.X - 1, pos.Y + 1)) || m_blockedPositions.Contains(new GridItemPos(pos.X, pos.Y + 1)) || (!startingClosedPos.Contains(pos) && m_zoneManager.GetBlockAt(pos.X, pos.Y).p00.HasTerrain));

                bool includesBlockedOpenPosition = false;
                // A group with any open position on the blocked list is skipped whole.
                foreach (var groupPosition in item.openPos)
                {

                    if (m_blockedPositions.Contains(groupPosition))
                    {
                        includesBlockedOpenPosition = true;
                        break;
                    }
                }
                if (includesBlockedOpenPosition)
                {
                    continue;
                }


                foreach (var atomPos in item.atomPos)
                {
                    // Atom coordinates are twice the block grid; an odd X belongs to the block to
                    // the right. For example, atom (5, 4) maps to block (3, 2), and atom (-3, 4)
                    // to block (-1, 2), since -3 / 2 already rounds up.
                    GridItemPos wPos = new GridItemPos(atomPos.X / 2, atomPos.Y / 2);
                    if (atomPos.X % 2 == 1)
                    {
                        wPos += GridItemPos.Right;
                    }
                    if (atomPos.Y % 2 == -1)
                    {
                        wPos += GridItemPos.Down;
                    }
                    startingClosedPos.Add(wPos);
                }

                // Each starting position is opened before it is closed, since ClosePosition only
                // accepts open positions; their deltas form the builder's initial Size, which the
                // target is then compared against.
                foreach (var pos in startingClosedPos)
                {
                    builder.AddOrUpdateOpenPosition(pos, false);
                    builder.ClosePosition(pos);
                }

                // Each pass closes one position chosen by how much it adds, then merges touching
                // land. Size can pass the target when a closed position adds more than remains,
                // such as 4 added with 3 to go, which also ends the loop.
                while (builder.Size < builderSize)
                {
                    GridItemPos? closePos = null;
                    if (builder.Size == builderSize - 2) // we want to select atomic blocks
                    {
                        closePos = builder.GetRandomOpenPosition(2);
                        if (closePos == null)
                        {
                            closePos = builder.GetRandomOpenPosition(); // if nothing can fill the zone.. fill it anyway
                        }
                    }
                    else if (builder.Size == builderSize - 1)
                    {
                        closePos = builder.GetRandomOpenPosition(1); // closing atomic block

                        if (closePos == null)
                        {

                            break; // can't cover last position
                        }
                    }
                    else
                    {
                        closePos = builder.GetRandomOpenPosition(); // closing one block
                    }
                    if (closePos == null)
                    {
                        break; // this zone is closed
                    }
                    if (!builder.ClosePosition(closePos.Value))
                    {
                        break; // this zone is closed
                    }

                    GridItemPos pos = closePos.Value;

                    // Flood fill: an orthogonal neighbour whose block has the zone's terrain in
                    // p00 and that isn't closed or a starting position is joined, then its own
                    // neighbours are queued, so same-terrain land the zone now touches adds its
                    // delta to Size.
                    var queue = new Queue<GridItemPos>();
                    zoneEnqueue(queue, pos);
                    while (queue.Count > 0)
                    {
                        pos = queue.Dequeue();
                        if (m_zoneManager.GetBlockAt(pos.X, pos.Y).p00.Terrain == builder.Terrain && !builder.IsClosedPosition(pos) && !startingClosedPos.Contains(pos))
                        {
                            // In BlocksToUse mode the joined position and its Left, Up and Left+Up
                            // neighbours are collected for the target adjustment below.
                            if (type == AutoBuildType.BlocksToUse)
                            {
                                local_positionSet.Add(pos);
                                local_positionSet.Add(pos + GridItemPos.Left);
                                local_positionSet.Add(pos + GridItemPos.Up);
                                local_positionSet.Add(pos + GridItemPos.Left + GridItemPos.Up);
                            }

                            // Added to the starting set first, so the predicate's terrain check
                            // lets it be opened; the blocked-list checks still apply.
                            startingClosedPos.Add(pos);
                            builder.AddOrUpdateOpenPosition(pos, false);
                            builder.ClosePosition(pos);

                            zoneEnqueue(queue, pos);
                        }
                    }
                    // The target grows by one for each collected position that already holds a
                    // placed block; with three of four collected positions placed, it grows by 3.
                    if (local_positionSet.Count > 0)
                    {
                        foreach (var position in local_positionSet)
                        {
                            if (IsBlockPlaced(position))
                            {
                                builderSize++;
                            }
                        }
                        local_positionSet.Clear();
                    }

                }

                // IS zone full?
                if (builder.Size != builderSize && exactSize)
                {
                    continue;
                }


                // Each closed position sets one part in up to four blocks: p00 of the block at the
                // position, p01 at Left, p11 at Left+Up and p10 at Up. Blocks already on the board
                // are skipped, parts set for the same block are merged into one entry, and the
                // rest stay NONE.
                Dictionary<GridItemPos, WorldBlock> resultBlocks = new Dictionary<GridItemPos, WorldBlock>();


                // Save positions from builder to resultBlocks
                foreach (var builderPos in builder.ClosedPositions)
                {
                    GridItemPos pos00 = builderPos;
                    if (!IsBlockPlaced(pos00))
                    {
                        WorldBlock block;
                        if (resultBlocks.TryGetValue(pos00, out block))
                        {
                            block.p00.Terrain = builder.Terrain;
                        }
                        else
                        {
                            block = new WorldBlock(builder.Terrain, TerrainType.NONE, TerrainType.NONE, TerrainType.NONE);
                        }
                        resultBlocks[pos00] = block;
                    }
                    GridItemPos pos01 = builderPos + GridItemPos.Left;
                    if (!IsBlockPlaced(pos01))
                    {
                        WorldBlock block;
                        if (resultBlocks.TryGetValue(pos01, out block))
                        {
                            block.p01.Terrain = builder.Terrain;
                        }
                        else
                        {
                            block = new WorldBlock(TerrainType.NONE, builder.Terrain, TerrainType.NONE, TerrainType.NONE);
                        }
                        resultBlocks[pos01] = block;
                    }

                    GridItemPos pos11 = builderPos + GridItemPos.Left + GridItemPos.Up;
                    if (!IsBlockPlaced(pos11))
                    {
                        WorldBlock block;
                        if (resultBlocks.TryGetValue(pos11, out block))
                        {
                            block.p11.Terrain = builder.Terrain;
                        }
                        else
                        {
                            block = new WorldBlock(TerrainType.NONE, TerrainType.NONE, TerrainType.NONE, builder.Terrain);
                        }
                        resultBlocks[pos11] = block;
                    }

                    GridItemPos pos10 = builderPos + GridItemPos.Up;
                    if (!IsBlockPlaced(pos10))
                    {
                        WorldBlock block;
                        if (resultBlocks.TryGetValue(pos10, out block))
                        {
                            block.p10.Terrain = builder.Terrain;
                        }
                        else
                        {
                            block = new WorldBlock(TerrainType.NONE, TerrainType.NONE, builder.Terrain, TerrainType.NONE);
                        }
                        resultBlocks[pos10] = block;
                    }
                }

                // Every setting terrain except the zone's, passed to TryToCompleteBlock.
                List<TerrainType> terrains = new List<TerrainType>();
                foreach (TerrainType terrain in Ether.LevelGenerator.getTerrains(m_settingType))
                {
                    if (terrain != builder.Terrain)
                    {
                        terrains.Add(terrain);
                    }
                }

                Dictionary<GridItemPos, WorldBlock> result = new Dictionary<GridItemPos, WorldBlock>();

                // Now generate terrain
                foreach (KeyValuePair<GridItemPos, WorldBlock> pair in resultBlocks)
                {
                    // Starts from the board's current block and copies planned terrain only into
                    // parts that have none yet, so existing parts are kept.
                    var block = m_zoneManager.GetBlockAt(pair.Key.X, pair.Key.Y);
                    if (!block.p00.HasTerrain)
                    {
                        block.p00.Terrain = pair.Value.p00.Terrain;
                    }
                    if (!block.p01.HasTerrain)
                    {
                        block.p01.Terrain = pair.Value.p01.Terrain;
                    }
                    if (!block.p10.HasTerrain)
                    {
                        block.p10.Terrain = pair.Value.p10.Terrain;
                    }
                    if (!block.p11.HasTerrain)
                    {
                        block.p11.Terrain = pair.Value.p11.Terrain;
                    }
                    // Blocks the generator can't complete stay off the board and out of the
                    // result; a group that reaches this point returns even if none were added.
                    if (m_generator.TryToCompleteBlock(block, out block, terrains))
                    {
                        m_zoneManager.Add(pair.Key, block, AddGridItemCause.Auto);
                        result.Add(pair.Key, block);
                    }
                }


                return new Result(_besideIslandFirst(result));
            }

            // Reached only when every group was skipped, which sends Next to its random-block
            // fallback.
            return null;
        }
    }
}
