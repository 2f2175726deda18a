using System.Collections.Generic;
using System.Reflection;
using Ether;
using Logic;
using SharedTypes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The game's own tasks as the session runs them: queued with addTask, stepped once a frame by
    // proceedTasks, with the engine stepping between frames.
    public class LogicTaskTests
    {
        // A battle entered from the lobby: EtherWorldCore queues the arena's preload and the start
        // of the battle; once the arena scene is there, its objects show and the ArenaMain that
        // runs the battle is made on them, while the lobby keeps its scene mode.
        [Fact]
        public void Battle_StartsOnThePreloadedArena_AndTheLobbyKeepsItsSceneMode()
        {
            var tasks = LogicTaskManagerTests.NewSession();
            GameObject ground = null;
            Engine.SceneLoader = name => { if (name == "arena") ground = new GameObject("arena ground"); };
            try
            {
                tasks.addTask(new LoadSceneTask("arena", SceneMode.PreloadScene));
                tasks.addTask(new StartBattleAfterPreloadTask("arena"));

                tasks.proceedTasks();
                Assert.Equal(SceneState.Loading, GameCore.Session.sceneState);
                Assert.Null(Battle.arenaMain);

                Engine.Step();
                tasks.proceedTasks();

                Assert.NotNull(ground);
                Assert.True(ground.activeSelf);
                Assert.NotNull(Battle.arenaMain);
                Assert.Equal("arena", Battle.arenaMain.ArenaName);
                Assert.Equal(SceneMode.Lobby, GameCore.Session.sceneMode);
                Assert.Equal(SceneState.Normal, GameCore.Session.sceneState);
            }
            finally
            {
                Engine.SceneLoader = null;
                if (Battle.arenaMain != null) Object.DestroyImmediate(Battle.arenaMain.gameObject);
                Battle.arenaMain = null;
                if (ground != null) Object.DestroyImmediate(ground);
            }
        }

        // A social login that found its account tied to another player starts the merge; a server
        // that refuses the merge bundle (here: online with no valid session, which
        // RemoteWebService answers at once) ends it in onFail, with no merge asked for.
        [Fact]
        public void AccountMerge_RefusedByTheServer_EndsInOnFail()
        {
            var tasks = LogicTaskManagerTests.NewSession();
            FieldInfo online = typeof(RemoteWebService).GetField("s_isOnline", BindingFlags.NonPublic | BindingFlags.Static);
            online.SetValue(null, true);
            try
            {
                var login = new SocialNetworkLoginTask("fb", SocialNetworkLoginTask.TaskType.Add);
                login.User.sn_uid = "100200";
                login.User.name = "Player";
                int succeeded = 0, failed = 0;
                var merge = new SocialRequestMergeBundleLogicTask(login, () => succeeded++, () => failed++, false);

                tasks.addTask(merge);
                tasks.proceedTasks();
                Assert.Equal(SocialRequestMergeBundleLogicTask.State.Failure, merge.state);
                Assert.Equal(0, failed);

                tasks.proceedTasks();
                Assert.Equal(1, failed);
                Assert.Equal(0, succeeded);
                Assert.True(merge.isRemoving);
            }
            finally
            {
                online.SetValue(null, false);
            }
        }

        // A box shown by its task (the "connecting" box of a social sign-in) is closed by whoever
        // removes the task: the sign-in's end removes it, and the box hides.
        [Fact]
        public void ShowWindowTask_RemovedWhileItsWindowIsOpen_ClosesTheWindow()
        {
            var tasks = LogicTaskManagerTests.NewSession();
            var root = new GameObject("ui root");
            EoUIRoot.uiRoot = root.AddComponent<UIRoot>();
            var go = new GameObject("connecting box");
            go.SetActive(false);
            go.transform.parent = root.transform;
            var box = go.AddComponent<ColliderWindow>();
            box.createBackgroundCollider = false;
            box.animationType = UIWindow.AnimationType.None;
            go.SetActive(true);
            try
            {
                var task = new ShowWindowTask(box, true);
                tasks.addTask(task);
                tasks.proceedTasks();
                Engine.Step();
                Assert.True(box.isActive());

                task.removeTask();
                Engine.Step();
                Assert.True(box.isIdle());
            }
            finally
            {
                EoUIRoot._activeWindows.Clear();
                Object.DestroyImmediate(root);
            }
        }

        // A pattern quest that starts lays its pattern on the island; the camera then moves until
        // the newest pattern sits in the middle of the view.
        [Fact]
        public void PatternQuest_BringsTheNewestPatternToTheMiddleOfTheView()
        {
            var tasks = LogicTaskManagerTests.NewSession();
            DataLoader.Run(false);
            ScriptableObject.CreateInstance<GameParamStorage>();
            PropertyInfo worldState = typeof(EtherWorldCore).GetProperty("worldState");
            worldState.SetValue(null, EtherWorldCore.EtherWorldState.Building);
            var cameraObject = new GameObject("world camera");
            cameraObject.AddComponent<Camera>();
            var eoCamera = cameraObject.AddComponent<EoCamera>();
            eoCamera.CameraForScene = EoCamera.Scene.METAGAME;
            cameraObject.AddComponent<EoCameraMetagameSpring>().enabled = false;
            MetagameGui.MainCamera = eoCamera;
            var patterns = UserData.CurrentPatternInfo;
            patterns.Add(new UserData.PatternBlockInfo(1, -6, -6, TerrainType.LAKE, TerrainType.LAKE, TerrainType.LAKE, TerrainType.LAKE));
            patterns.Add(new UserData.PatternBlockInfo(2, 3, 4, TerrainType.GLADE, TerrainType.GLADE, TerrainType.GLADE, TerrainType.GLADE));
            patterns.Add(new UserData.PatternBlockInfo(2, 5, 4, TerrainType.GLADE, TerrainType.GLADE, TerrainType.GLADE, TerrainType.GLADE));
            try
            {
                tasks.addTask(new ForusCameraOnPatternTask());
                for (int frame = 0; frame < 300 && tasks.hasTaskOfType<ForusCameraOnPatternTask>(); frame++)
                {
                    tasks.proceedTasks();
                    Engine.Step();
                }

                Assert.False(tasks.hasTaskOfType<ForusCameraOnPatternTask>());
                // The camera follows its center once the world takes input again (no grid here).
                eoCamera.UpdateTransform();
                Vector3 middle = eoCamera.GetWorldPosAtScreenPos(new Vector2(0.5f, 0.5f));
                Vector3 expected = WorldGridMono.GridManagerMono.GridPosToWorldPos(new WorldGridSharedTypes.GridItemPos(4, 4));
                Assert.True(Vector3.Distance(expected, middle) < 0.01f, "view middle " + middle + ", pattern " + expected);
            }
            finally
            {
                patterns.Clear();
                MetagameGui.MainCamera = null;
                worldState.SetValue(null, EtherWorldCore.EtherWorldState.NotInit);
                Object.DestroyImmediate(cameraObject);
            }
        }
    }
}
