using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ether.Events;
using SharedTypes;
using UnityEngine;
using WorldGrid;
using WorldGridLogic;
using WorldGridSharedTypes;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The metagame island as the program joins it: EtherWorldCore's start hands the saved items
    /// to MetagameLocation.Load and Init, which build the WorldGridCore; blocks are then placed on
    /// it as MetagameLocation places the player's block (WorldGridCore.Add with cause Player) and
    /// the blocks the game builds itself (MetagameLocation.AddWorldBlock). The game data is a
    /// mission of the VITAL setting (forest, lake, glade) in asset files, loaded by the game's own
    /// loaders.
    /// </summary>
    public class WorldTests : IDisposable
    {
        private const TerrainType F = TerrainType.FOREST;
        private const TerrainType L = TerrainType.LAKE;
        private const TerrainType G = TerrainType.GLADE;
        private const TerrainType N = TerrainType.NONE;

        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "world-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string m_resources = Engine.ResourcesPath;
        private readonly List<GameObject> m_objects = new List<GameObject>();
        private readonly List<ZoneCompleteEventData> m_completed = new List<ZoneCompleteEventData>();
        private readonly List<PatternBlockMatched> m_matched = new List<PatternBlockMatched>();

        public WorldTests()
        {
            Directory.CreateDirectory(Path.Combine(m_folder, "Serialized"));
            Directory.CreateDirectory(Path.Combine(m_folder, "bundled_resources", "packs"));
            Asset("Serialized/_assets_paths.txt", "GameMissionStorage\nGameEpisodeStorage\nQuestStorage\nGameParamStorage\n");
            Asset("Serialized/GameMissionStorage.asset",
                "{ \"script\": \"GameMissionStorage\", \"m_items\": [ { \"_internalId\": 1, \"_episodeId\": 1, \"_setting\": \"VITAL\", \"_maxSize\": 40, \"_blockCost\": 1, \"_blockRepickCost\": 2, \"_portalsEnabled\": false } ] }");
            Asset("Serialized/GameEpisodeStorage.asset", "{ \"script\": \"GameEpisodeStorage\", \"m_items\": [ { \"_internalId\": 1 } ] }");
            Asset("Serialized/QuestStorage.asset", "{ \"script\": \"QuestStorage\" }");
            Asset("Serialized/GameParamStorage.asset", "{ \"script\": \"GameParamStorage\" }");
            Asset("bundled_resources/packs/mg_vital_pack.asset",
                "{ \"script\": \"MetagameData\", \"_terrains\": [ { \"terrain\": \"FOREST\" }, { \"terrain\": \"LAKE\" }, { \"terrain\": \"GLADE\" } ], " +
                "\"_defenderPortalPrefab\": { \"prefabs\": [ \"world/portal\" ] } }");
            var portal = new GameObject("Portal");
            m_objects.Add(portal);
            Engine.AddResource("world/portal", portal);
            Engine.ResourcesPath = m_folder;
            DataLoader.Run(true);
            Data.MetagameData.clearDataReference();
            Data.MetagameData.loadMgData(SettingType.VITAL);

            typeof(GameCore).GetField("_session", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Logic.LogicSession(null));
            GameCore.Session.globalEventSystem.addListener<ZoneCompleteEventData>(m_completed.Add);
            GameCore.Session.globalEventSystem.addListener<PatternBlockMatched>(m_matched.Add);
            var stats = new DataSync.Base<UserStats>("stats.bin");
            typeof(DataSync.Base<UserStats>).GetField("m_workingCopy", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stats, new UserStats());
            typeof(DataSync).GetProperty("UserStats").SetValue(null, stats);
            UserData.Stats.CurrentMissionId = 1;

            // The scene's world core (whose Start this test does in its stead) and weather.
            var world = new GameObject("world");
            world.AddComponent<EtherWorldCore>().enabled = false;
            world.AddComponent<Weather>();
            m_objects.Add(world);
        }

        public void Dispose()
        {
            MetagameLocation.Shutdown();
            WorldBlockWaveController.instance.onWorldGridShutDown();
            foreach (GameObject go in m_objects)
            {
                UnityEngine.Object.DestroyImmediate(go);
            }
            Engine.ResourcesPath = m_resources;
            Directory.Delete(m_folder, true);
        }

        private void Asset(string path, string text)
        {
            File.WriteAllText(Path.Combine(m_folder, path), text);
        }

        private static WorldBlock B(TerrainType p00, TerrainType p01, TerrainType p10, TerrainType p11)
        {
            return new WorldBlock(p00, p01, p10, p11);
        }

        private static GridItemPos P(int x, int y)
        {
            return new GridItemPos(x, y);
        }

        private static KeyValuePair<GridItemPos, IGridItem> At(int x, int y, IGridItem item)
        {
            return new KeyValuePair<GridItemPos, IGridItem>(P(x, y), item);
        }

        /// <summary>
        /// The location's start: the saved location holds the items, UserData hands them
        /// (pattern hints first, then world blocks) to MetagameLocation, then the wave controller
        /// starts.
        /// </summary>
        private static WorldGridCore Load(params KeyValuePair<GridItemPos, IGridItem>[] items)
        {
            MetagameLocation.Shutdown();
            var location = new UserData.LocationData();
            typeof(UserData).GetField("m_locationData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, location);
            foreach (var pair in items)
            {
                var hint = pair.Value as PatternBlock;
                var block = pair.Value as WorldBlock;
                var portal = pair.Value as PvpPortal;
                if (portal != null)
                {
                    location.Portals.Add(new UserData.PortalInfo(pair.Key.X, pair.Key.Y, portal.Army));
                }
                else if (hint != null)
                {
                    location.PatternBlockList.Add(new UserData.PatternBlockInfo(hint.PatternId, pair.Key.X, pair.Key.Y,
                        hint.p00.Terrain, hint.p01.Terrain, hint.p10.Terrain, hint.p11.Terrain));
                }
                else
                {
                    location.BlocksList.Add(new UserData.WorldBlockInfo(pair.Key.X, pair.Key.Y,
                        block.p00.Terrain, block.p01.Terrain, block.p10.Terrain, block.p11.Terrain));
                }
            }

            MetagameLocation.Load(SettingType.VITAL, items.ToList(), new List<IGridItem>());
            MetagameLocation.Init();
            WorldBlockWaveController.instance.onWorldGridInit();
            return MetagameLocation.WorldGrid;
        }

        /// <summary>
        /// The player's block put down at a cell, as MetagameLocation places it, and the frame
        /// after, in which the world core updates the location.
        /// </summary>
        private static bool Place(WorldGridCore grid, int x, int y, WorldBlock block)
        {
            bool placed = grid.Add(x, y, block, AddGridItemCause.Player);
            Engine.Step();
            MetagameLocation.Update();
            return placed;
        }

        private void DispatchEvents()
        {
            GameCore.Session.globalEventSystem.update();
        }

        private static IEnumerable<GridItemPos> Sorted(IEnumerable<GridItemPos> positions)
        {
            return positions.OrderBy(p => p.X).ThenBy(p => p.Y);
        }

        // A forest corner that four blocks share: the fourth block closes the forest zone.
        private static readonly KeyValuePair<GridItemPos, WorldBlock>[] ForestCorner =
        {
            new KeyValuePair<GridItemPos, WorldBlock>(P(0, 0), B(F, L, L, L)),
            new KeyValuePair<GridItemPos, WorldBlock>(P(-1, 0), B(L, F, L, L)),
            new KeyValuePair<GridItemPos, WorldBlock>(P(0, 1), B(L, L, F, L)),
            new KeyValuePair<GridItemPos, WorldBlock>(P(-1, 1), B(L, L, L, F)),
        };

        private static WorldBlock Corner(int i)
        {
            return ForestCorner[i].Value.Clone();
        }

        [Fact]
        public void PlacedBlocks_GrowTheAvailablePositions_AndTheBlockThatClosesZonesCompletesThem()
        {
            // Two rows of three blocks, with a forest corner on the left and a glade corner on
            // the right: the middle block of the top row closes both.
            WorldGridCore grid = Load(At(0, 0, B(F, G, L, L)));
            Assert.Equal(new[] { P(-1, 0), P(0, -1), P(0, 1), P(1, 0) }, Sorted(grid.AvailablePos));

            Assert.True(Place(grid, -1, 0, B(L, F, L, L)));
            Assert.Equal(new[] { P(-2, 0), P(-1, -1), P(-1, 1), P(0, -1), P(0, 1), P(1, 0) }, Sorted(grid.AvailablePos));
            Assert.True(Place(grid, 1, 0, B(G, L, L, L)));
            Assert.True(Place(grid, -1, 1, B(L, L, L, F)));
            Assert.True(Place(grid, 1, 1, B(L, L, G, L)));
            var first = (WorldBlock)grid.GetAt(0, 0);
            int forest = first.p00.ZoneId;
            int glade = first.p01.ZoneId;
            Assert.False(grid.GetZoneInfo(forest).IsCompleted);
            Assert.Equal(1, grid.GetZoneInfo(glade).OpenPositions);

            var closing = B(L, L, F, G);
            Assert.True(Place(grid, 0, 1, closing));
            DispatchEvents();
            Assert.Equal(new[] { F, G }, new[] { forest, glade }.Select(id => grid.GetZoneInfo(id))
                .Where(zone => zone.IsCompleted && zone.Size == 4).Select(zone => zone.Terrain));
            Assert.Equal(new[] { forest, glade }, Assert.Single(m_completed).zoneList.Select(zone => zone.ZoneId).OrderBy(id => id));
            Assert.Equal(new Vector3(0, 0, 1), MetagameLocation.LastZoneCenter);
            // The quarters of the complete zones are active, the lake quarters are not.
            Assert.True(closing.p10.IsActive && closing.p11.IsActive);
            Assert.False(closing.p00.IsActive);
            Assert.Equal(6, UserData.CurrentBlocks.Count);
            Assert.Equal(6, grid.GetWorldGridCount(GridItemType.WORLD_BLOCK));
        }

        /// <summary>
        /// The shipped start: mission 1's layout rings a cell with forest corners, and its first
        /// offered block, all forest, closes there a zone holding a block of one terrain, which
        /// gets the mission's dungeon with its gold reward.
        /// </summary>
        [Fact]
        public void TheShippedStart_ClosesAZoneWhoseForestBlockGetsTheDungeon()
        {
            Engine.ResourcesPath = Path.Combine(HostRun.RepositoryRoot(), "data", "Resources");
            Resources.UnloadUnusedAssets();
            DataLoader.Run(true);
            GameMission mission = GameMission.Get(1);
            // The treasure house, the list's other building, is left out of the draw.
            mission.buildings.list.RemoveAll(b => b.buildingId != 2);

            var items = LayoutData.Get(mission.layouts[0]).GetWorldBlocksForSetting(SettingType.VITAL)
                .Select(b => At(b.X, b.Y, B(b.p00, b.p01, b.p10, b.p11))).ToArray();
            WorldGridCore grid = Load(items);
            var units = new DataSync.Base<UnitCollection>("units.bin");
            typeof(DataSync.Base<UnitCollection>).GetField("m_workingCopy", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(units, new UnitCollection());
            typeof(DataSync).GetProperty("UnitCollection").SetValue(null, units);
            UserData.UnitCollection.AddInitialUnits();
            // The mission's quest line, as its start gives it: with no quest left, zones get no building.
            UserData.CurrentMissionData.Quests = mission.questLine.Select(id => QuestData.Get(id).getInstance()).ToList();
            Ether.Block first = mission.initialStack[0];
            Assert.True(Place(grid, -1, 1, B(first.p00, first.p01, first.p10, first.p11)));
            DispatchEvents();

            var dungeon = Assert.IsType<DungeonBuilding>(grid.GetBuilding(-1, 1));
            Assert.Equal(2, dungeon.BuildingId);
            Assert.Contains(dungeon.resourceRewards[0], r => r.Resource == UserResource.GOLD && r.Value == 10);
        }

        [Fact]
        public void RefusedPlacements_LeaveTheIslandAsItWas()
        {
            // The portal saved at (1, 1) covers (1, 1), (2, 1), (1, 0) and (2, 0).
            WorldGridCore grid = Load(At(0, 0, Corner(0)), At(1, 1, PvpPortal.Create(new ArmyDescription(), false)));
            Assert.Equal(new[] { P(-1, 0), P(0, -1), P(0, 1) }, Sorted(grid.AvailablePos));

            Assert.False(Place(grid, -1, 0, B(L, F, L, N)));      // a quarter with no terrain
            Assert.False(Place(grid, 0, 0, Corner(0)));           // a taken cell
            Assert.False(Place(grid, 3, 0, B(L, L, L, L)));       // apart from the island
            Assert.False(Place(grid, -1, 0, B(L, L, L, L)));      // lake against the forest quarter
            Assert.False(Place(grid, 1, 0, B(L, L, L, L)));       // a cell the portal covers

            Assert.False(grid.HasAt(-1, 0));
            Assert.False(grid.HasAt(3, 0));
            Assert.IsType<PvpPortal>(grid.GetAt(1, 1));
            Assert.Equal(1, grid.GetWorldGridCount(GridItemType.WORLD_BLOCK));
            Assert.Equal(3, grid.AvailablePosCount);
            Assert.Single(UserData.CurrentBlocks);

            // Around the free cell (0, 0) the block on its left asks its p00 for forest and the
            // block above asks it for glade: no block fits there, and none is offered it.
            grid = Load(At(-1, -1, B(L, L, L, L)), At(-1, 0, B(L, F, L, L)), At(0, -1, B(L, L, L, L)), At(1, -1, B(L, L, L, L)),
                At(1, 0, B(L, L, L, L)), At(1, 1, B(L, L, L, L)), At(0, 1, B(L, L, G, L)));
            Assert.Contains(P(0, 0), grid.AvailablePos);
            foreach (TerrainType t in new[] { F, L, G })
            {
                Assert.DoesNotContain(P(0, 0), grid.GetAvailablePositionsFor(B(t, L, L, L)).Positions);
                Assert.False(Place(grid, 0, 0, B(t, L, L, L)));
            }
        }

        /// <summary>
        /// A tap on a portal: pressed and released over it a frame apart while the metagame GUI hands
        /// the world its input mode every frame (MetagameGui.Update), as it does in the game.
        /// </summary>
        [Fact]
        public void ATapOnAPortal_WhileTheGuiHandsOnTheSameInputMode_ClicksThePortal()
        {
            WorldGridCore grid = Load(At(0, 0, Corner(0)), At(1, 1, PvpPortal.Create(new ArmyDescription(), false)));
            var clicks = new List<EventBase>();
            grid.EventSystem.SetListener(GameEventType.CLICK_ON_ENCOUNTER, clicks.Add);
            // The world's camera looks straight down on the portal's middle, (3, 0, 1) on the ground.
            var cameraObject = new GameObject("world camera") { tag = "MainCamera" };
            m_objects.Add(cameraObject);
            Camera camera = cameraObject.AddComponent<Camera>();
            cameraObject.transform.position = new Vector3(3, 10, 1);
            cameraObject.transform.rotation = Quaternion.Euler(90, 0, 0);
            var eoCamera = new GameObject("eo camera").AddComponent<EoCamera>();
            m_objects.Add(eoCamera.gameObject);
            eoCamera.enabled = false;
            MetagameGui.MainCamera = eoCamera;
            try
            {
                Engine.SetMousePosition(camera.WorldToScreenPoint(new Vector3(3, 0, 1)));
                foreach (bool down in new[] { true, false })
                {
                    Engine.SetMouseButton(0, down);
                    MetagameLocation.InputMode = WorldGridCore.InputMode.ON;
                    MetagameLocation.Update();
                    Engine.Step();
                }
            }
            finally
            {
                MetagameGui.MainCamera = null;
            }

            Assert.Single(clicks);
            Assert.Equal(1, clicks[0].Get<int>("x"));
            Assert.Equal(1, clicks[0].Get<int>("y"));
            Assert.Equal(EncounterType.PVP_PORTAL, clicks[0].Get<EncounterType>("type"));
        }

        [Fact]
        public void AvailablePositionsForABlock_NameTheTurnItFitsIn_AndTheCellsThatCloseAZone()
        {
            WorldGridCore grid = Load(At(0, 0, Corner(0)), At(-1, 0, Corner(1)), At(0, 1, Corner(2)));

            // The forest quarter of this block has to come to p11 for the cell (-1, 1), which
            // closes the forest zone; above the island it fits as it is.
            var block = B(F, L, L, L);
            AvailablePosInfo info = grid.GetAvailablePositionsFor(block);
            Assert.Equal(F, block.p00.Terrain);
            Assert.Contains(P(-1, 1), info.Positions);
            Assert.True(info.IsOneStepToCloseZone(P(-1, 1)));
            Assert.Equal(BlockRotationType.DEGREES_180, info.GetRotation(P(-1, 1)));
            Assert.Equal(BlockRotationType.NONE, info.GetRotation(P(0, 2)));
            Assert.False(info.IsOneStepToCloseZone(P(0, 2)));
            Assert.DoesNotContain(P(-2, 1), info.Positions);

            Assert.False(Place(grid, -1, 1, B(F, L, L, L)));
            block.Rotate(info.GetRotation(P(-1, 1)));
            Assert.True(Place(grid, -1, 1, block));
            Assert.True(grid.GetZoneInfo(block.p11.ZoneId).IsCompleted);
        }

        [Fact]
        public void RemovingABlock_FreesItsCell_SplitsTheZoneItJoined_AndReopensTheZoneItClosed()
        {
            WorldGridCore grid = Load(At(0, 0, Corner(0)), At(-1, 0, Corner(1)), At(0, 1, Corner(2)), At(-1, 1, Corner(3)),
                At(1, 0, B(L, L, L, L)), At(2, 0, B(L, L, L, L)));
            var corner = (WorldBlock)grid.GetAt(0, 0);
            var right = (WorldBlock)grid.GetAt(2, 0);
            int forest = corner.p00.ZoneId;
            Assert.True(grid.GetZoneInfo(forest).IsCompleted);
            Assert.Equal(corner.p01.ZoneId, right.p00.ZoneId);
            Assert.False(grid.IsDetachedPosition(0, 0));
            int zones = grid.GetZoneCount();

            grid.RemoveAt(1, 0);
            Assert.False(grid.HasAt(1, 0));
            Assert.Contains(P(1, 0), grid.AvailablePos);
            Assert.DoesNotContain(P(1, -1), grid.AvailablePos);
            Assert.Equal(zones + 1, grid.GetZoneCount());
            Assert.NotEqual(corner.p01.ZoneId, right.p00.ZoneId);
            Assert.Equal(1, grid.GetZoneInfo(right.p00.ZoneId).Size);

            grid.RemoveAt(-1, 1);
            ZoneInfo reopened = grid.GetZoneInfo(forest);
            Assert.False(reopened.IsCompleted);
            Assert.Equal(3, reopened.Size);
            Assert.Equal(1, reopened.OpenPositions);
            Assert.False(corner.p00.IsActive);
            Assert.True(grid.IsDetachedPosition(0, 0));

            // Put back, the blocks close the forest again and join the lake again.
            Assert.True(Place(grid, -1, 1, Corner(3)));
            Assert.True(Place(grid, 1, 0, B(L, L, L, L)));
            DispatchEvents();
            Assert.True(grid.GetZoneInfo(forest).IsCompleted);
            Assert.Equal(forest, Assert.Single(Assert.Single(m_completed).zoneList).ZoneId);
            Assert.Equal(corner.p01.ZoneId, right.p00.ZoneId);
            Assert.Equal(zones, grid.GetZoneCount());
        }

        [Fact]
        public void ASavedIsland_IsRebuiltWhateverTheOrderOfItsItems_AndItsCompleteZonesDoNotCompleteAgain()
        {
            // (0, 0) comes before any block beside it; the pattern hint at (0, 1) gives way to
            // the block saved there, the one at (1, 0) stays.
            WorldGridCore grid = Load(
                At(0, 1, new PatternBlock(1, L, L, F, TerrainType.PATTERN_ANY)),
                At(1, 0, new PatternBlock(1, L, L, L, L)),
                At(-1, 1, Corner(3)), At(0, 0, Corner(0)), At(-1, 0, Corner(1)), At(0, 1, Corner(2)));

            Assert.Equal(4, grid.GetWorldGridCount(GridItemType.WORLD_BLOCK));
            Assert.IsType<WorldBlock>(grid.GetAt(0, 1));
            Assert.IsType<PatternBlock>(grid.GetAt(1, 0));
            Assert.Contains(P(1, 0), grid.AvailablePos);
            var corner = (WorldBlock)grid.GetAt(0, 0);
            Assert.True(grid.GetZoneInfo(corner.p00.ZoneId).IsCompleted);
            Assert.True(corner.p00.IsActive);

            Assert.True(Place(grid, 0, -1, B(L, L, L, L)));
            DispatchEvents();
            Assert.Empty(m_completed);
        }

        /// <summary>
        /// The island the game builds on by itself, and its zones held open while it does.
        /// </summary>
        private void BuildAutomatically(WorldGridCore grid, AutoBuilding.Result result)
        {
            int completed = grid.GetZoneIds(SearchZoneIdParam.ZONE_COMPLETE, 0).Count;
            MetagameLocation.SetZonesClosable(false);
            foreach (KeyValuePair<GridItemPos, WorldBlock> pair in result.blocks)
            {
                Assert.True(MetagameLocation.AddWorldBlock(pair.Key.X, pair.Key.Y, pair.Value, AddGridItemCause.Auto), "refused at " + pair.Key);
            }
            Assert.Equal(completed, grid.GetZoneIds(SearchZoneIdParam.ZONE_COMPLETE, 0).Count);
            MetagameLocation.SetZonesClosable(true);
            Assert.True(grid.GetZoneIds(SearchZoneIdParam.ZONE_COMPLETE, 0).Count > completed);
        }

        [Fact]
        public void AutoBuilding_PlansZonesOnACopy_WhoseBlocksTheIslandTakes_AndTheyCompleteOnceZonesMayClose()
        {
            for (int run = 0; run < 10; run++)
            {
                WorldGridCore grid = Load(At(0, 0, B(F, F, F, F)), At(1, 0, B(F, G, F, G)));

                // As the mission's end plans them, all before any is built: four blocks close no
                // zone, so the builder lays one more block first and builds beside it; then a
                // zone of a size.
                AutoBuilding builder = MetagameLocation.GetAutoBuilder();
                AutoBuilding.Result byBlocks = builder.Next(AutoBuilding.AutoBuildType.BlocksToUse, 4, int.MaxValue, true);
                AutoBuilding.Result bySize = builder.Next(AutoBuilding.AutoBuildType.ZoneSize, 20, 8, true);
                Assert.Equal(2, grid.GetWorldGridCount(GridItemType.WORLD_BLOCK));
                Assert.Empty(grid.GetZoneIds(SearchZoneIdParam.ZONE_COMPLETE, 0));

                BuildAutomatically(grid, byBlocks);
                BuildAutomatically(grid, bySize);
                Assert.Equal(2 + byBlocks.count + bySize.count, UserData.CurrentBlocks.Count);
            }
        }

        [Fact]
        public void AutoBuilding_BuildsRoundAPortalBesideTheIsland()
        {
            for (int run = 0; run < 100; run++)
            {
                // A few of the player's blocks, then a portal (two by two) on a free place beside the island.
                WorldGridCore grid = Load(At(0, 0, B(F, G, L, F)));
                for (int i = 0; i < 1 + run % 5; i++)
                {
                    var block = (WorldBlock)grid.GenerateBlockNext();
                    AvailablePosInfo info = grid.GetAvailablePositionsFor(block);
                    GridItemPos pos = info.Positions.ElementAt(run % info.Positions.Count());
                    block.Rotate(info.GetRotation(pos));
                    Assert.True(grid.Add(pos.X, pos.Y, block, AddGridItemCause.Player));
                }
                PvpPortal portal = PvpPortal.Create(new ArmyDescription(), false);
                List<GridItemPos> places = grid.GetAvailablePositionsFor(portal).Positions.ToList();
                GridItemPos place = places[run % places.Count];
                Assert.True(grid.Add(place.X, place.Y, portal, AddGridItemCause.Auto));

                // The player's auto-build plans its zones at once, then the island takes their blocks zone by zone.
                AutoBuilding builder = MetagameLocation.GetAutoBuilder();
                var zones = new List<AutoBuilding.Result>();
                for (int zone = 3, blocks = 10; zone > 0; zone--)
                {
                    AutoBuilding.Result result = builder.Next(AutoBuilding.AutoBuildType.BlocksToUse, blocks / zone, int.MaxValue, true);
                    if (result != null)
                    {
                        zones.Add(result);
                        blocks -= result.count;
                    }
                }
                foreach (AutoBuilding.Result result in zones)
                {
                    MetagameLocation.SetZonesClosable(false);
                    foreach (KeyValuePair<GridItemPos, WorldBlock> pair in result.blocks)
                        Assert.True(MetagameLocation.AddWorldBlock(pair.Key.X, pair.Key.Y, pair.Value, AddGridItemCause.Auto), "refused at " + pair.Key + ", the portal at " + place);
                    MetagameLocation.SetZonesClosable(true);
                }
            }
        }

        [Fact]
        public void AutoBuilding_GrowsAZoneFromTheCornersItsQuartersSit_OnBothSidesOfTheOrigin()
        {
            // Four forest quarters at fine X -1 and 0, fine Y -1 and 0. The builder's cells are the
            // squares of four quarters round a block's top-left corner: these quarters start the
            // cells of blocks (0, 0) and (0, -1), whose other quarters lie in the four blocks
            // above and below the two; those four close the forest, a zone of six blocks.
            WorldGridCore grid = Load(At(-1, 0, B(L, F, L, F)), At(0, 0, B(F, L, F, L)));

            AutoBuilding.Result result = MetagameLocation.GetAutoBuilder().Next(AutoBuilding.AutoBuildType.BlocksToUse, 4, int.MaxValue, true);
            Assert.Equal(new[] { P(-1, -1), P(-1, 1), P(0, -1), P(0, 1) }, Sorted(result.blocks.Keys));

            BuildAutomatically(grid, result);
            ZoneInfo forest = grid.GetZoneInfo(((WorldBlock)grid.GetAt(0, 0)).p00.ZoneId);
            Assert.True(forest.IsCompleted);
            Assert.Equal(6, forest.Size);
        }

        [Fact]
        public void APatternHint_IsOfferedOnlyToBlocksThatMatchIt_AndGivesWayToTheBlockPlacedOnIt()
        {
            WorldGridCore grid = Load(At(1, 0, new PatternBlock(1, L, F, L, F)), At(0, 0, B(L, L, L, L)));

            Assert.DoesNotContain(P(1, 0), grid.GetAvailablePositionsFor(B(L, G, L, G)).Positions);
            var block = B(F, F, L, L);
            AvailablePosInfo info = grid.GetAvailablePositionsFor(block);
            Assert.Contains(P(1, 0), info.Positions);
            Assert.Equal(BlockRotationType.DEGREES_90, info.GetRotation(P(1, 0)));

            block.Rotate(info.GetRotation(P(1, 0)));
            Assert.True(Place(grid, 1, 0, block));
            DispatchEvents();
            Assert.Same(block, grid.GetAt(1, 0));
            Assert.Equal(0, grid.GetWorldGridCount(GridItemType.PATTERN_BLOCK));
            Assert.Single(m_matched);

            // A pattern quest lays a shape of its terrain on free cells, one hint a cell, saved
            // under a new pattern id.
            MetagameLocation.GeneratePattern(G, 6, 1);
            List<UserData.PatternBlockInfo> saved = UserData.CurrentPatternInfo.Where(hint => hint.PatternId == 2).ToList();
            Assert.Equal(6, saved.Count);
            Assert.Equal(6, grid.GetWorldGridCount(GridItemType.PATTERN_BLOCK));
            Assert.All(saved, hint => Assert.IsType<PatternBlock>(grid.GetAt(hint.X, hint.Y)));
            Assert.Equal(8, saved.Sum(hint => new[] { hint.p00, hint.p01, hint.p10, hint.p11 }.Count(t => t == G)));
        }

        [Fact]
        public void TheNextBlocks_FitACellBesideTheIsland_AndAJokerTakesTheTerrainsItsCellAsksFor()
        {
            WorldGridCore grid = Load(At(1, 0, new PatternBlock(1, TerrainType.PATTERN_ANY, G, TerrainType.PATTERN_ANY, G)),
                At(0, 0, Corner(0)), At(-1, 0, Corner(1)), At(0, 1, Corner(2)));
            for (int i = 0; i < 30; i++)
            {
                var block = (WorldBlock)(i % 2 == 0 ? grid.GenerateBlockNext() : grid.GenerateBlockRecycle());
                Assert.True(block.IsFull);
                Assert.All(block.Parts, part => Assert.Contains(part.Terrain, new[] { F, L, G }));
                Assert.NotEmpty(grid.GetAvailablePositionsFor(block).Positions);
            }

            // Game parameters that weigh a cell closing a zone 100000 times: the next block is
            // drawn for the cell (-1, 1), which closes the forest, against the other cells
            // weighing one each.
            Asset("Serialized/ClosingParams.asset", "{ \"script\": \"GameParamStorage\", \"_mgBlockGenParam\": { \"_closingZoneWeight\": 100000 } }");
            Resources.Load("Serialized/ClosingParams", typeof(ScriptableObject));
            Assert.Equal(100000, GameParamStorage.mgBlockGenParam.closingZoneWeight);
            Assert.True(grid.GetAvailablePositionsFor(Corner(3)).IsOneStepToCloseZone(P(-1, 1)));
            int closing = 0;
            for (int i = 0; i < 10; i++)
            {
                AvailablePosInfo info = grid.GetAvailablePositionsFor(grid.GenerateBlockNext());
                closing += info.Positions.Contains(P(-1, 1)) ? 1 : 0;
            }
            Assert.True(closing >= 9, closing + " of 10 blocks fit the closing cell");

            // A joker at (1, 0) takes lake from the block on its left and glade from the hint.
            Assert.True(grid.Add(1, 0, new JokerBlock(), AddGridItemCause.Player));
            var joker = (WorldBlock)grid.GetAt(1, 0);
            Assert.Equal(new[] { L, G, L, G }, joker.Parts.Select(part => part.Terrain));
        }

        /// <summary>
        /// The active block as MetagameLocation queues it. Nothing outside MetagameLocation holds
        /// it, so the test takes it from there.
        /// </summary>
        private static ActiveBlockCore ActiveBlock()
        {
            return (ActiveBlockCore)typeof(MetagameLocation).GetField("_activeBlock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// The terrains of the one block the saved queue holds.
        /// </summary>
        private static TerrainType[] SavedQueue()
        {
            Ether.Block saved = Assert.Single(UserData.CurrentActiveBlocks);
            return new[] { saved.p00, saved.p01, saved.p10, saved.p11 };
        }

        [Fact]
        public void ThePlayersBlock_IsPaidFor_PlacedWhereItFits_AndANewBlockThatFitsComesNext()
        {
            WorldGridCore grid = Load(At(0, 0, Corner(0)), At(-1, 0, Corner(1)), At(0, 1, Corner(2)));
            UserData.Stats.IncrResource(UserResource.GOLD, 4);
            ActiveBlockCore active = ActiveBlock();
            var first = (WorldBlock)active.Value;
            Assert.Equal(first.Parts.Select(p => p.Terrain), SavedQueue());

            // The active block put down on one of its positions, turned as they say, is handed
            // to MetagameLocation as the player's drop is.
            active.PlaceRandomBlock();
            Engine.Step();
            MetagameLocation.Update();
            Assert.Equal(4, grid.GetWorldGridCount(GridItemType.WORLD_BLOCK));
            Assert.Equal(3, UserData.Stats.Gold);
            var next = (WorldBlock)active.Value;
            Assert.NotSame(first, next);
            Assert.NotEmpty(grid.GetAvailablePositionsFor(next).Positions);
            Assert.Equal(next.Parts.Select(p => p.Terrain), SavedQueue());

            // Recycled for the repick price, it gives way to another block that fits, which the
            // saved queue holds in its place.
            Assert.True(MetagameLocation.RecycleActiveBlock());
            Assert.Equal(1, UserData.Stats.Gold);
            var recycled = (WorldBlock)active.Value;
            Assert.NotSame(next, recycled);
            Assert.NotEmpty(grid.GetAvailablePositionsFor(recycled).Positions);
            Assert.Equal(recycled.Parts.Select(p => p.Terrain), SavedQueue());
            Assert.False(MetagameLocation.RecycleActiveBlock());
            Assert.Same(recycled, active.Value);
        }

        // Offline time on the stats' load: with a 600 s cooldown, 120 s of it left and 1400 s
        // away, the wind comes after 120 s and after two whole cooldowns more, and 80 s stay as
        // progress.
        [Fact]
        public void EtherWindOnStatsLoad_TakesTheSavedRemainderFirst_ThenWholeCooldowns()
        {
            Asset("Serialized/WindParams.asset", "{ \"script\": \"GameParamStorage\", \"_mgCommonParam\": { \"_etherWindUnlockMissionId\": 1, \"_etherWindCap\": 5, \"_etherWindCooldownMin\": 10 } }");
            Resources.Load("Serialized/WindParams", typeof(ScriptableObject));
            TimerManager.ClearTimers();
            UserData.InitTimers();
            UserData.Stats.CompletedMissions.Add(1);
            UserData.Stats.EtherWindCooldownTimeLeft = 120;
            UserData.Stats.lastSaveOnlineTime = 100000;
            var time = (Logic.ServerTimeRequestTask)Activator.CreateInstance(typeof(Logic.ServerTimeRequestTask), true);
            typeof(Logic.ServerTimeRequestTask).GetProperty("serverTime").SetValue(time, 101400);
            typeof(Logic.ServerTimeRequestTask).GetProperty("localTimeSinceStartup").SetValue(time, Mathf.RoundToInt(Time.realtimeSinceStartup));
            typeof(Logic.ServerTimeRequestTask).GetProperty("state").SetValue(time, Logic.ServerTimeRequestTask.State.Success);
            FieldInfo cached = typeof(Logic.ServerTimeRequestTask).GetField("s_requestTask", BindingFlags.NonPublic | BindingFlags.Static);
            cached.SetValue(null, time);
            try
            {
                UserData.OnStatsLoad();
            }
            finally
            {
                cached.SetValue(null, null);
            }

            Assert.Equal(3, UserData.Stats.EtherWind);
            Assert.Equal(80, UserData.EtherWindTimer.CurrentTime);
        }

        // An ambient effect of the island, activated, loops its animation past the clip's end.
        [Fact]
        public void AnActivatedAmbientEffect_LoopsItsAnimation()
        {
            var effect = new GameObject("ambient");
            m_objects.Add(effect);
            effect.SetActive(false);
            var clip = new AnimationClip("sway", 1f);
            var animation = effect.AddComponent<Animation>();
            animation.AddClip(clip, clip.name);
            animation.clip = clip;
            var ambient = effect.AddComponent<MetagameAmbientEffect>();
            ambient.hasAnimations = true;
            effect.SetActive(true);

            ambient.onActivate();
            for (int i = 0; i < 15; i++)
                Engine.Step(0.1f);

            Assert.True(animation.IsPlaying(clip.name));
        }
    }
}
