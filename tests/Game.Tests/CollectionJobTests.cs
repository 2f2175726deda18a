using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The creature collection's jobs as a player does them: the host started with the player's input (GAME_INPUT)
/// on the server stand-in, its game run in the test (its own copy of the game's assemblies), so that what the
/// player has at the end can be read.
/// </summary>
public class CollectionJobTests : IDisposable
{
    GameServer.Server _server;
    readonly string _folder = Path.Combine(Path.GetTempPath(), "collection-jobs-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        _server.Stop();
        Directory.Delete(_folder, true);
    }

    /// <summary>A new player's run with the input; what the game saw (Watch), and the host's exit code last.</summary>
    Dictionary<string, string> Play(int frames, params string[] input)
    {
        string root = HostRun.RepositoryRoot();
        _server = new GameServer.Server(new GameServer.Settings
        {
            Port = 0,
            DataFolder = Path.Combine(root, "data", "Resources"),
            ContentFolder = Path.Combine(root, "data", "Server"),
        });
        _server.Start();
        Directory.CreateDirectory(_folder);
        string inputFile = Path.Combine(_folder, "input.txt");
        File.WriteAllLines(inputFile, input);
        Dictionary<string, string> settings = new Dictionary<string, string>
        {
            { "GAME_SERVER_PORT", _server.Port.ToString() }, { "GAME_FRAME_LIMIT", frames.ToString() }, { "GAME_INPUT", inputFile },
            { "GAME_PERSISTENT_DATA_PATH", Path.Combine(_folder, "persistent") }, { "GAME_TEMPORARY_CACHE_PATH", Path.Combine(_folder, "cache") },
            { "GOOGLE_PLAY_USER_ID", "gp-tester" },
        };
        foreach (KeyValuePair<string, string> setting in settings)
            Environment.SetEnvironmentVariable(setting.Key, setting.Value);
        Directory.SetCurrentDirectory(root);
        try
        {
            Assembly tests = new WindowsSceneTests.OwnGame().LoadFromAssemblyPath(typeof(CollectionJobTests).Assembly.Location);
            return (Dictionary<string, string>)tests.GetType(nameof(CollectionJobTests)).GetMethod(nameof(Run), BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        }
        finally
        {
            // The host's start sets the analytics address to this server's; a later test's host would inherit it.
            foreach (string variable in settings.Keys)
                Environment.SetEnvironmentVariable(variable, null);
            Environment.SetEnvironmentVariable("GAME_ANALYTICS_URL", null);
        }
    }

    static readonly Dictionary<string, string> s_seen = new Dictionary<string, string>();

    /// <summary>Runs the host, with a watcher in its lobby, and what it saw; a logged exception and the exit code too.</summary>
    static Dictionary<string, string> Run()
    {
        var scenes = (Dictionary<string, Action>)typeof(Program).GetField("s_scenes", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        Action lobby = scenes["lobby"];
        scenes["lobby"] = () => { lobby(); UnityEngine.Object.DontDestroyOnLoad(new GameObject("Watch").AddComponent<Watch>().gameObject); };
        StringWriter log = new StringWriter();
        TextWriter error = Console.Error;
        Console.SetError(log);
        try
        {
            s_seen["exit"] = Program.Main(new string[0]).ToString();
        }
        finally
        {
            Console.SetError(error);
        }
        s_seen["exception"] = log.ToString().Contains("Exception: ").ToString();
        return s_seen;
    }

    /// <summary>The player's creatures and resources and the achievements unlocked when the fusion opens and when the app closes, and the table's cards then.</summary>
    sealed class Watch : MonoBehaviour
    {
        void Update()
        {
            if (FusionSceneController.instance != null && !s_seen.ContainsKey("fusion"))
            {
                s_seen["fusion"] = State();
                s_seen["achievements at fusion"] = string.Join(" ", AndroidActivity.Current.UnlockedAchievements);
            }
        }

        void OnApplicationQuit()
        {
            s_seen["end"] = State();
            s_seen["achievements"] = string.Join(" ", AndroidActivity.Current.UnlockedAchievements);
            List<int> cards = new List<int>();
            foreach (FusionCreatureSlot card in EoUIRoot.get<UnitTableWindowDefault>().GetComponentsInChildren<FusionCreatureSlot>())
                if (card.transform.parent.name == "_grid")
                    cards.Add(card.unitInstance.CollectionId);
            cards.Sort();
            s_seen["cards"] = string.Join(" ", cards);
        }

        /// <summary>Ether, gold, then each creature (collection id:level), by collection id.</summary>
        static string State()
        {
            List<UnitInstance> units = new List<UnitInstance>(UserData.UnitCollection.UnitsCollection);
            units.Sort((a, b) => a.CollectionId.CompareTo(b.CollectionId));
            return UserData.Stats.Ether + " " + UserData.Stats.Gold + " " + string.Join(" ", units.ConvertAll(u => u.CollectionId + ":" + u.Level));
        }
    }

    /// <summary>
    /// In a mission's world the player opens the fusion, picks a base and a feeder and fuses them: the feeder is
    /// gone, the base is a level up, the price is paid in ether, the result shows and the collection goes to the
    /// server, and the first fusion's achievement is unlocked on Google Play. Back in the table, a long press opens a creature's card, whose sale pays its price in gold and
    /// takes its card off the table.
    /// </summary>
    [Fact]
    public void APlayerFusesTwoCreaturesThenSellsOneFromItsCard()
    {
        Dictionary<string, string> seen = Play(1500,
            "tap NotificationWindow/_dragPanel/Page/_closeButton", "tap StoryWindow/Background Collider",
            "tap Nodes/missionMapNormalNodePrefab(Clone)", "tap MissionBriefingWindow/_startButton", "wait 150",
            "tap StoryWindow/Background Collider", "tap MetagameBottomPanel/_fusionButton",
            "tap _grid/_slotPrefab(Clone)", "wait 30", "tap _grid/_slotPrefab(Clone)",
            "tap FusionRoundBottomPanel/m_applyButton", "wait 30", "tap FusionRoundBottomPanel/m_applyButton",
            // The feeder is in the deck and rarer than the base: the player confirms both warnings.
            "tap UIDialogBox/m_yesButtonObj", "wait 5", "tap UIDialogBox/m_yesButtonObj",
            "tap FusionEnhanceResultWindow/_continueButton", "tap FusionBottomPanel",
            "hold _grid/_slotPrefab(Clone) 30", "tap _sellButton", "tap UIDialogBox/m_yesButtonObj", "wait 30");

        Assert.Equal("0", seen["exit"]);
        Assert.Equal("False", seen["exception"]);
        string[] before = seen["fusion"].Split(' '), after = seen["end"].Split(' ');
        // 100 ether, and five creatures at level 1; then one fed and one sold, the base at level 2 for 20 ether.
        Assert.Equal(7, before.Length);
        Assert.Equal(5, after.Length);
        Assert.Equal(int.Parse(before[0]) - 20, int.Parse(after[0]));
        Assert.Equal(int.Parse(before[1]) + 5, int.Parse(after[1]));
        Assert.Single(Array.FindAll(after, u => u.EndsWith(":2")));
        // The table shows the creatures left, the base's card back among them.
        List<string> left = new List<string>(after).GetRange(2, 3).ConvertAll(u => u.Split(':')[0]);
        Assert.Equal(string.Join(" ", left), seen["cards"]);
        List<int> committed = Spark.Deserialize<UnitCollection>(_server.State.Players[0].Sync["UnitCollection"]).Units.ConvertAll(u => u.CollectionId);
        committed.Sort();
        Assert.Equal(string.Join(" ", left), string.Join(" ", committed));
        Assert.DoesNotContain("achievement_first_fusion", seen["achievements at fusion"]);
        Assert.Contains("achievement_first_fusion", seen["achievements"]);
    }
}
