using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;

/// <summary>The host's windows scene, as the game has it once a new player reaches the lobby.</summary>
public class WindowsSceneTests : IDisposable
{
    GameServer.Server _server;
    readonly string _folder = Path.Combine(Path.GetTempPath(), "windows-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Windows the game shows only with what a battle, the fusion scene, a mission's world or the server's shop
    /// and news data give them, or (the creature tables) the selection they list for (their jobs' tests show
    /// them): shown bare they read it and throw.
    /// </summary>
    static readonly string[] s_shownWithTheirJobsContent =
    {
        "UnitTableWindowDefault", "UnitTableWindowArenaDeckBuilding",
        "ArenaUnitTooltipWindow", "BattleBriefing", "BattleTopPanel", "BattleDebriefingWindowDefeat",
        "BattleDebriefingWindowVictory", "FusionEnhanceResultWindow", "FusionHUD",
        "PassiveAbilityChangeWindow", "UnitWindowRoot", "ModelViewerWindow", "MetagamePanel",
        "PortalBriefingWindow", "QuestProgressWindow", "ShopWindow", "ShopOfferWindow", "OfferPreviewWindow",
        "NotificationWindow",
    };

    /// <summary>The game's assemblies loaded afresh, so that the started game's static state is its own.</summary>
    internal sealed class OwnGame : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }

    public void Dispose()
    {
        _server.Stop();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// The host starts a new player to the lobby with no exception; there every other window is shown and
    /// hidden, and none logs one or a label it can't localize: what each window's code finds in the scene is there; the
    /// resources panel shows the player's gold and ether.
    /// </summary>
    [Fact]
    public void EachWindowShowsAndHidesWithNoException()
    {
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Game.sln")))
            root = Path.GetDirectoryName(root);
        _server = new GameServer.Server(new GameServer.Settings
        {
            Port = 0,
            DataFolder = Path.Combine(root, "data", "Resources"),
            ContentFolder = Path.Combine(root, "data", "Server"),
        });
        _server.Start();
        Environment.SetEnvironmentVariable("GAME_SERVER_PORT", _server.Port.ToString());
        Environment.SetEnvironmentVariable("GAME_FRAME_LIMIT", "2000");
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Path.Combine(_folder, "persistent"));
        Environment.SetEnvironmentVariable("GAME_TEMPORARY_CACHE_PATH", Path.Combine(_folder, "cache"));
        Directory.SetCurrentDirectory(root);
        try
        {
            Assembly tests = new OwnGame().LoadFromAssemblyPath(typeof(WindowsSceneTests).Assembly.Location);
            object failed = tests.GetType(nameof(WindowsSceneTests)).GetMethod(nameof(ShowEachWindow), BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Assert.Empty((List<string>)failed);
        }
        finally
        {
            // The host's start sets the analytics address to this server's; a later test's host would inherit it.
            foreach (string variable in new[] { "GAME_SERVER_PORT", "GAME_FRAME_LIMIT", "GAME_PERSISTENT_DATA_PATH", "GAME_TEMPORARY_CACHE_PATH", "GAME_ANALYTICS_URL" })
                Environment.SetEnvironmentVariable(variable, null);
        }
    }

    static readonly StringWriter s_log = new StringWriter();
    static readonly List<string> s_failed = new List<string>();

    /// <summary>Runs the host with a visitor of the windows in its lobby; the windows that logged an exception ("start" for the start).</summary>
    static List<string> ShowEachWindow()
    {
        var scenes = (Dictionary<string, Action>)typeof(Program).GetField("s_scenes", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        Action lobby = scenes["lobby"];
        scenes["lobby"] = () => { lobby(); new GameObject("WindowVisitor").AddComponent<WindowVisitor>(); };
        TextWriter console = Console.Error;
        Console.SetError(s_log);
        try
        {
            Program.Main(new string[0]);
        }
        finally
        {
            Console.SetError(console);
        }
        return s_failed;
    }

    /// <summary>Once the lobby is up, shows and hides every window in turn, then closes the app.</summary>
    sealed class WindowVisitor : MonoBehaviour
    {
        IEnumerator Start()
        {
            for (int i = 0; i < 30; i++)
                yield return null;
            if (Failed(s_log.ToString()))
                s_failed.Add("start");
            var windows = (Dictionary<Type, UIWindow>)typeof(EoUIRoot).GetField("_instances", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            if (windows.Count != Array.FindAll(typeof(UIWindow).Assembly.GetTypes(), t => typeof(UIWindow).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition).Length)
                s_failed.Add("a window class with no window: " + windows.Count);
            foreach (UIWindow window in new List<UIWindow>(windows.Values))
            {
                if (window is LoadingWindow || Array.IndexOf(s_shownWithTheirJobsContent, window.GetType().Name) >= 0)
                    continue;
                // The few that take content from their caller get it plainly.
                if (window is EventWindow)
                    ((EventWindow)window).eventList = new List<SharedTypes.MissionEventData>().AsReadOnly();
                if (window is StoryWindow)
                    ((StoryWindow)window).param = new DialogDataEntry("", false, false);
                if (window is MissionBriefingWindow)
                    typeof(MissionBriefingWindow).GetProperty("mission").SetValue(window, GameParamStorage.gameEpisodes[0].firstMission);
                // What the game has open (the start's messages, the map) is closed first, as a user closes it.
                for (int i = 0; i < 5 && !window.isIdle(); i++)
                {
                    window.hide(UIWindow.WindowMode.NotAnimated);
                    yield return null;
                }
                int before = s_log.GetStringBuilder().Length;
                Try(() => Show(window));
                yield return null;
                yield return null;
                Try(() => window.hide(UIWindow.WindowMode.NotAnimated));
                yield return null;
                // Back to the lobby, out of the mission that a window was shown in.
                Battle.ResetChest();
                UserData.Stats.CurrentMissionId = -1;
                if (Failed(s_log.GetStringBuilder().ToString(before, s_log.GetStringBuilder().Length - before))
                    || window is ResourcesPanel && Label(window, "_goldLabel") + " " + Label(window, "_etherLabel") != UserData.Stats.Gold + " " + UserData.Stats.Ether)
                    s_failed.Add(window.GetType().Name);
            }
            Application.Quit();
        }

        /// <summary>
        /// Shows a window: those that no job's run shows yet, and the life offer, with the content their code asks of
        /// their caller (in the first mission, where they read it); the others bare.
        /// </summary>
        static void Show(UIWindow window)
        {
            GameMission mission = GameParamStorage.gameEpisodes[0].firstMission;
            UnitInstance unit = UserData.UnitCollection.GetAllUnits(true)[0];
            switch (window)
            {
                case UnitUnlockedMessageWindow unlocked:
                    unlocked.bossData = BossData.Get(mission.bossId);
                    unlocked.show(UIWindow.WindowMode.Animated);
                    break;
                case BossBriefingWindow briefing:
                    briefing.bossData = BossData.Get(mission.bossId);
                    briefing.show(UIWindow.WindowMode.Animated);
                    break;
                case QuestBriefingDebriefingWindow quest:
                    quest.show(QuestData.Get(mission.questLine[0]).getInstance(), Logic.ShowQuestWindowTask.InformationType.QuestBriefing);
                    break;
                case FusionAbilityUpgradeWindow upgrade:
                    upgrade.show(unit, UnitInstance.CreateNotForCollection(unit.UnitId, unit.Level + 1, unit.Variation));
                    break;
                case EtherlordUnitSelectionWindow selection:
                    // The deckbuilding scene's controller, with the drag controller that the scene holds.
                    GameObject scene = new GameObject("mg_deckbuilding");
                    scene.AddComponent<FusionDragController>();
                    scene.SetActive(false);
                    selection.show(scene.AddComponent<EtherlordSceneController>());
                    break;
                case HeartOfferWindow _:
                    // In a mission's battle briefing, as its repick offers a life (BattleBriefing.cs:122).
                    UserData.Stats.CurrentMissionId = mission.Id;
                    window.show(UIWindow.WindowMode.Animated);
                    break;
                case ChestKeyFoundWindow _:
                case ChestOpenWindow _:
                    // In a mission's battle, with the chest of its win streak (Battle.EnterArenaPvP).
                    UserData.Stats.CurrentMissionId = mission.Id;
                    typeof(Battle).GetProperty("CurrentChest").SetValue(null, new ChestState(1, 0, false));
                    window.GetType().GetMethod("show", new[] { typeof(ArenaMain) }).Invoke(window, new object[] { null });
                    break;
                default:
                    window.show(UIWindow.WindowMode.NotAnimated);
                    break;
            }
        }

        static bool Failed(string log)
        {
            return log.Contains("Exception: ") || log.Contains("Can't localize");
        }

        static string Label(UIWindow window, string field)
        {
            return ((UILabel)window.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window)).text;
        }

        static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
