using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedTypes;
using WorldGridLogic;
using WorldGridSharedTypes;
using Xunit;

namespace Game.Tests
{
    public class WorldTests
    {
        private const TerrainType F = TerrainType.FOREST;
        private const TerrainType L = TerrainType.LAKE;
        private const TerrainType G = TerrainType.GLADE;

        private static WorldBlock Block(TerrainType p00, TerrainType p01, TerrainType p10, TerrainType p11)
        {
            return new WorldBlock(p00, p01, p10, p11);
        }

        private static GridItemPos P(int x, int y)
        {
            return new GridItemPos(x, y);
        }

        private class Events
        {
            public readonly List<EventBase> completed = new List<EventBase>();
            public readonly List<EventBase> materials = new List<EventBase>();
            public readonly List<EventBase> reopened = new List<EventBase>();

            public Events(GridZoneManager zones)
            {
                zones.EventSystem.SetListener(GameEventType.ZONE_COMPLETE, completed.Add);
                zones.EventSystem.SetListener(GameEventType.ZONE_UPDATE_MATERIAL, materials.Add);
                zones.EventSystem.SetListener(GameEventType.ZONE_CHANGED_TERRAIN, reopened.Add);
            }
        }

        // A forest corner shared by four blocks: the forest zone is closed by the fourth block.
        private static KeyValuePair<GridItemPos, WorldBlock>[] ForestCorner()
        {
            return new[]
            {
                new KeyValuePair<GridItemPos, WorldBlock>(P(0, 0), Block(F, L, L, L)),
                new KeyValuePair<GridItemPos, WorldBlock>(P(-1, 0), Block(L, F, L, L)),
                new KeyValuePair<GridItemPos, WorldBlock>(P(0, 1), Block(L, L, F, L)),
                new KeyValuePair<GridItemPos, WorldBlock>(P(-1, 1), Block(L, L, L, F)),
            };
        }

        // Places blocks as the grid core does: the zone manager must accept each one.
        private static void Place(GridManager grid, GridZoneManager zones, GridItemPos pos, WorldBlock block)
        {
            Assert.True(zones.CanAddToPos(pos.X, pos.Y, block), "refused at " + pos);
            Assert.True(grid.Add(pos.X, pos.Y, block));
            zones.Add(pos.X, pos.Y, block, AddGridItemCause.Player);
        }

        [Fact]
        public void PlacingBlocks_GrowsAvailablePositionsAroundThem_AndCompletesTheZoneTheyClose()
        {
            var grid = new GridManager();
            var zones = new GridZoneManager();
            var events = new Events(zones);
            var corner = ForestCorner();

            Place(grid, zones, corner[0].Key, corner[0].Value);
            Assert.Equal(new[] { P(-1, 0), P(0, -1), P(0, 1), P(1, 0) }, grid.AvailablePositions.OrderBy(p => p.X).ThenBy(p => p.Y));
            Assert.Equal(4, grid.NotAvailableNearWorld.Count);

            Place(grid, zones, corner[1].Key, corner[1].Value);
            Assert.Contains(P(-2, 0), grid.AvailablePositions);
            Assert.Contains(P(-1, 1), grid.AvailablePositions);
            Assert.DoesNotContain(P(-1, 0), grid.AvailablePositions);

            Place(grid, zones, corner[2].Key, corner[2].Value);
            int forest = corner[0].Value.p00.ZoneId;
            Assert.False(zones.IsZoneCompleted(forest));
            List<ZoneInfoShort> closing = zones.GetOneStepToCloseZonePos()[P(-1, 1)];
            Assert.Contains(closing, z => z.ZoneId == forest && z.Terrain == F && z.Size == 4);
            Assert.Empty(events.completed);

            Place(grid, zones, corner[3].Key, corner[3].Value);
            Assert.True(zones.IsZoneCompleted(forest));
            Assert.Equal(4, zones.GetZoneSize(forest));
            EventBase completed = Assert.Single(events.completed);
            Assert.Equal(new HashSet<int> { forest }, completed.Get<HashSet<int>>("collection_id"));
            Assert.Equal(4, completed.Get<HashSet<GridItemPos>>("collection_xy").Count);
            Assert.Equal(AddGridItemCause.Player, completed.Get<AddGridItemCause>("reason"));
            Assert.All(corner, pair => Assert.True(pair.Value.IsAttached));
            Assert.False(corner[0].Value.p01.IsActive);
            Assert.False(zones.IsZoneCompleted(corner[0].Value.p01.ZoneId));
        }

        [Fact]
        public void RejectedPlacements_AreRefused()
        {
            var grid = new GridManager();
            var zones = new GridZoneManager();
            Place(grid, zones, P(0, 0), Block(F, L, L, L));

            // Apart from the island, on a placed cell, a quarter against its neighbour, not full.
            Assert.False(zones.CanAddToPos(3, 0, Block(L, L, L, L)));
            Assert.False(grid.Add(3, 0, Block(L, L, L, L)));
            Assert.False(zones.CanAddToPos(0, 0, Block(F, L, L, L)));
            Assert.False(grid.Add(0, 0, Block(F, L, L, L)));
            Assert.False(zones.CanAddToPos(-1, 0, Block(L, L, L, L)));
            Assert.False(zones.CanAddToPos(-1, 0, Block(L, F, L, TerrainType.NONE)));
            Assert.True(zones.CanAddToPos(-1, 0, Block(G, F, G, L)));

            // A block that only fits turned: its forest quarter has to come to p01.
            WorldBlock turned = Block(F, L, L, L);
            Assert.False(zones.CanAddToPos(-1, 0, turned));
            turned.Rotate(BlockRotationType.DEGREES_90);
            Assert.Equal(F, turned.p01.Terrain);
            Assert.True(zones.CanAddToPos(-1, 0, turned));

            // Around the free cell (0, 0), with (-1, 1) free too, the block on the left asks its
            // p00 for forest and the block above asks it for glade: nothing fits there.
            grid = new GridManager();
            zones = new GridZoneManager();
            Place(grid, zones, P(-1, -1), Block(L, L, L, L));
            Place(grid, zones, P(-1, 0), Block(L, F, L, L));
            Place(grid, zones, P(0, -1), Block(L, L, L, L));
            Place(grid, zones, P(1, -1), Block(L, L, L, L));
            Place(grid, zones, P(1, 0), Block(L, L, L, L));
            Place(grid, zones, P(1, 1), Block(L, L, L, L));
            Place(grid, zones, P(0, 1), Block(L, L, G, L));
            WorldBlock wanted = zones.GetBlockAt(0, 0);
            Assert.Equal(WorldBlockPart.CONFLICT_ID, wanted.p00.ZoneId);
            Assert.Equal(new[] { L, L, L }, new[] { wanted.p01.Terrain, wanted.p10.Terrain, wanted.p11.Terrain });
            Assert.Contains(P(0, 0), grid.AvailablePositions);
            WorldBlock unused;
            Assert.False(new WorldBlockGenerator(new HashSet<TerrainType> { F, L, G }).TryToCompleteBlock(wanted, out unused));
            foreach (TerrainType t in new[] { F, L, G })
            {
                Assert.False(zones.CanAddToPos(0, 0, Block(t, L, L, L)));
            }
        }

        [Fact]
        public void Grid_CoversFootprints_ReplacesPatternBlocks_AndShrinksAroundRemovedBlocks()
        {
            var grid = new GridManager();
            Assert.True(grid.Add(0, 0, Block(F, F, F, F)));

            // An encounter covers two cells right and two down from its anchor.
            var portal = new TestEncounter();
            Assert.False(grid.CanPlaceItem(3, 3, portal));
            Assert.True(grid.Add(1, 1, portal));
            Assert.True(grid.IsBlocked(2, 0));
            Assert.Same(portal, grid.GetBlockingItem(2, 0));
            Assert.Equal(P(1, 1), grid.GetItemPosForBlockedPos(P(2, 0)));
            Assert.Null(grid.GetAt(2, 0));
            Assert.DoesNotContain(P(1, 0), grid.AvailablePositions);
            Assert.Equal(4, grid.GetBlockedPositions(GridItemType.ENCOUNTER).Count);
            Assert.False(grid.Add(2, 1, Block(F, F, F, F)));

            // A pattern hint stands anywhere and leaves its cell free for a block.
            var hint = new PatternBlock(1, F, TerrainType.PATTERN_ANY, F, TerrainType.PATTERN_ANY);
            Assert.True(grid.AddForce(-1, 0, hint));
            Assert.Contains(P(-1, 0), grid.AvailablePositions);
            var block = Block(F, F, F, F);
            Assert.True(grid.Add(-1, 0, block));
            Assert.Same(block, grid.GetAt(-1, 0));
            Assert.Equal(0, grid.GetCount(GridItemType.PATTERN_BLOCK));
            Assert.Contains(P(-1, 0), grid.DetachedPositions);

            grid.RemoveAt(-1, 0);
            Assert.DoesNotContain(P(-2, 0), grid.AvailablePositions);
            Assert.Contains(P(-1, 0), grid.AvailablePositions);
            Assert.False(grid.IsDetachedPosition(-1, 0));
        }

        private class TestEncounter : Encounter
        {
            public override EncounterType EncounterType { get { return EncounterType.PVP_PORTAL; } }
        }

        // Two forest zones, at (0, 0) p00 and (1, 1) p00, that the block at (0, 1) joins.
        private static KeyValuePair<GridItemPos, WorldBlock>[] TwoForests()
        {
            return new[]
            {
                new KeyValuePair<GridItemPos, WorldBlock>(P(0, 0), Block(F, L, L, L)),
                new KeyValuePair<GridItemPos, WorldBlock>(P(1, 0), Block(L, G, L, G)),
                new KeyValuePair<GridItemPos, WorldBlock>(P(1, 1), Block(F, G, L, G)),
            };
        }

        [Fact]
        public void Zones_OfATerrainThatOneBlockCouldJoin_AreGrouped_AndMergeWhenItIsPlaced()
        {
            var grid = new GridManager();
            var zones = new GridZoneManager();
            var events = new Events(zones);
            var forests = TwoForests();
            foreach (var pair in forests)
            {
                Place(grid, zones, pair.Key, pair.Value);
            }
            int below = forests[0].Value.p00.ZoneId;
            int right = forests[2].Value.p00.ZoneId;
            Assert.NotEqual(below, right);
            Assert.Equal(new[] { below, right }.OrderBy(i => i), zones.GetAdjacentZonesOfTheSameTerrain(below).OrderBy(i => i));
            Assert.Equal(new[] { P(2, 2) }, zones.GetZoneAtomPositions(right));
            Assert.Equal(new[] { P(0, 1), P(1, 2) }, zones.GetZoneOpenPos(right).OrderBy(p => p.X));
            Assert.Equal(new[] { below, right }.OrderBy(i => i), zones.GetZoneIds(SearchZoneIdParam.ZONE_INCOMPLETE, 0)
                .Where(id => zones.GetZoneTerrain(id) == F).OrderBy(i => i));
            events.materials.Clear();

            var joining = Block(F, F, F, L);
            Place(grid, zones, P(0, 1), joining);
            int forest = joining.p00.ZoneId;
            Assert.All(new[] { forests[0].Value.p00, forests[2].Value.p00, joining.p01, joining.p10 }, part => Assert.Equal(forest, part.ZoneId));
            Assert.Equal(new HashSet<GridItemPos> { P(0, 0), P(1, 1) }, Assert.Single(events.materials).Get<HashSet<GridItemPos>>("collection_id"));
            Assert.Equal(3, zones.GetZoneSize(forest));
            Assert.Equal(new[] { P(-1, 0), P(-1, 1), P(0, 2), P(1, 2) }, zones.GetZoneOpenPos(forest).OrderBy(p => p.X).ThenBy(p => p.Y));
        }

        [Fact]
        public void Zones_HeldBackFromClosing_CloseWhenLetGo_ReopenOnRemoval_AndTheirCopyStaysApart()
        {
            var grid = new GridManager();
            var zones = new GridZoneManager();
            var events = new Events(zones);
            var corner = ForestCorner();
            zones.SetClosable(false);
            foreach (var pair in corner)
            {
                Place(grid, zones, pair.Key, pair.Value);
            }
            int forest = corner[0].Value.p00.ZoneId;
            Assert.Equal(0, zones.GetZoneOpenPosCount(forest));
            Assert.False(zones.IsZoneCompleted(forest));
            Assert.Empty(events.completed);

            // A block added to the copy leaves the grid's zones and blocks as they were.
            int lake = corner[0].Value.p01.ZoneId;
            int lakeOpen = zones.GetZoneOpenPosCount(lake);
            GridZoneManager copy = zones.Clone();
            copy.Add(1, 0, Block(L, G, L, G), AddGridItemCause.Auto);
            Assert.Equal(lake, corner[0].Value.p01.ZoneId);
            Assert.Equal(lakeOpen, zones.GetZoneOpenPosCount(lake));
            Assert.Equal(WorldBlockPart.INVALID_ID, zones.GetBlockAt(1, 0).p00.ZoneId);
            Assert.NotEqual(WorldBlockPart.INVALID_ID, copy.GetBlockAt(1, 0).p00.ZoneId);

            zones.SetClosable(true);
            Assert.True(zones.IsZoneCompleted(forest));
            Assert.Equal(AddGridItemCause.Auto, Assert.Single(events.completed).Get<AddGridItemCause>("reason"));

            // Taking a block of the closed zone away opens it again.
            zones.Remove(-1, 1);
            EventBase reopened = Assert.Single(events.reopened);
            Assert.Contains(forest, reopened.Get<List<int>>("collection_id"));
            Assert.Equal(new[] { P(-1, 0), P(0, 0), P(0, 1) }, reopened.Get<List<GridItemPos>>("collection_xy").OrderBy(p => p.X).ThenBy(p => p.Y));
            Assert.False(zones.IsZoneCompleted(forest));
            Assert.Equal(new[] { P(-1, 1) }, zones.GetZoneOpenPos(forest));
            Assert.False(corner[0].Value.p00.IsActive);
            Assert.Equal(P(-1, 1), GridZoneManager.BlockOfAtom(P(-1, 1)));
            Assert.Equal(P(-1, 1), GridZoneManager.BlockOfAtom(P(-2, 2)));
            Assert.Equal(P(0, 0), GridZoneManager.BlockOfAtom(P(1, -1)));
        }

        [Fact]
        public void Patterns_AcceptMatchingBlocks_AndFillFreeQuarters()
        {
            var patterns = new GridPatternManager(new HashSet<TerrainType> { F, L, G });
            patterns.Add(2, 3, new PatternBlock(7, F, TerrainType.PATTERN_ANY, TerrainType.PATTERN_ANY, L));
            patterns.Add(5, 5, new PatternBlock(8, TerrainType.ICE, F, F, F));

            Assert.True(patterns.CheckAgainstPattern(2, 3, Block(F, G, G, L)));
            Assert.False(patterns.CheckAgainstPattern(2, 3, Block(G, G, G, L)));
            Assert.True(patterns.CheckAgainstPattern(0, 0, Block(G, G, G, G)));
            Assert.True(patterns.CheckAgainstPattern(5, 5, Block(G, G, G, G)));

            WorldBlock partial = Block(TerrainType.NONE, G, TerrainType.NONE, TerrainType.NONE);
            Assert.True(patterns.FillInFromPattern(2, 3, partial));
            Assert.Equal(new[] { F, G, TerrainType.NONE, L }, partial.Parts.Select(p => p.Terrain));
            Assert.False(patterns.FillInFromPattern(2, 3, Block(G, G, G, G)));
        }

        [Fact]
        public void GeneratedBlocks_FitACellBesideTheIsland()
        {
            var terrains = new HashSet<TerrainType> { F, L, G };
            var generator = new WorldBlockGenerator(terrains);
            var grid = new GridManager();
            var zones = new GridZoneManager();
            Place(grid, zones, P(0, 0), Block(F, L, G, F));
            Place(grid, zones, P(1, 0), Block(L, G, F, F));

            for (int i = 0; i < 30; i++)
            {
                var block = (WorldBlock)generator.GenerateWorldBlock(grid.AvailablePosNeighbours, zones.GetOneStepToCloseZonePos(),
                    i % 2 == 0 ? WorldBlockGenerator.GenerationCause.NextBlock : WorldBlockGenerator.GenerationCause.Recycle, zones.GetBlockAt);
                Assert.True(block.IsFull);
                Assert.All(block.Parts, p => Assert.Contains(p.Terrain, terrains));
                bool fits = false;
                for (int turn = 0; turn < 4; turn++, block.Rotate(BlockRotationType.DEGREES_90))
                {
                    fits |= grid.AvailablePositions.Any(pos => zones.CanAddToPos(pos.X, pos.Y, block));
                }
                Assert.True(fits, WorldBlockGenerator.DebugLog);
            }
        }

        [Fact]
        public void ActiveBlockQueue_RaisesChangesOfTheActiveItem()
        {
            var queue = new ActiveBlock(2);
            var changes = new List<bool>();
            queue.EventSystem.SetListener(GameEventType.ACTIVE_BLOCK_CHANGE_VALUE, e => changes.Add(e.Get<bool>("flag")));
            WorldBlock first = Block(F, F, F, F), second = Block(L, L, L, L), recycled = Block(G, G, G, G);

            Assert.True(queue.Add(QueueAddType.LAST, first));
            Assert.True(queue.Add(QueueAddType.LAST, second));
            Assert.False(queue.Add(QueueAddType.LAST, recycled));
            Assert.Equal(new[] { false }, changes);

            queue.Next(false);
            Assert.True(queue.Add(QueueAddType.NEXT, recycled));
            queue.Next(true);
            Assert.Same(recycled, queue.Value);
            Assert.Equal(new[] { false, false, true }, changes);
        }
    }
}
