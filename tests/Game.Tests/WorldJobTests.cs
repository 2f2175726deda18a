using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>A mission's world played from the start, in a run of the host on the server stand-in.</summary>
public class WorldJobTests : IDisposable
{
    readonly string _folder = Path.Combine(Path.GetTempPath(), "world-job-tests-" + Guid.NewGuid().ToString("N"));
    readonly GameServer.Server _server = HostRun.Server();

    public void Dispose()
    {
        _server.Stop();
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    /// <summary>
    /// A group-B player (the second to register) taps mission 1 on the map and starts it, places two offered
    /// blocks on cells where they fit, recycles the next, turns the joker on and places it, and taps auto-build:
    /// every tap reaches its object and nothing throws.
    /// </summary>
    [Fact]
    public void AGroupBPlayerPlacesRecyclesUsesAJokerAndAutoBuilds()
    {
        HostRun.Run(_server, Path.Combine(_folder, "first"), 150);
        string input = Path.Combine(_folder, "input.txt");
        const string cell = "tap WorldGrid AvailablePositions/*BlockAvailablePos";
        File.WriteAllLines(input, new[]
        {
            "tap NotificationWindow/_dragPanel/Page/_closeButton", "tap StoryWindow/Background Collider",
            "tap Nodes/missionMapNormalNodePrefab(Clone)", "tap StoryWindow/Background Collider", "wait 20",
            "tap StoryWindow/Background Collider", "tap MissionBriefingWindow/_startButton", "wait 300",
            cell, "wait 90", cell, "wait 90", "tap MetagamePanel/recycleParent/hud_block(Clone)/recycleButton", "wait 60",
            "tap MetagamePanel/_jokerSwitch", "wait 30", cell, "wait 90", "tap MetagamePanel/_autoBattleButton", "wait 600",
        });
        List<string> console = HostRun.Run(_server, Path.Combine(_folder, "second"), 2000, input);

        Assert.Contains("[ABTestGroup]B", console);
        Assert.Equal(3, console.Count(line => line.StartsWith("Host: tap WorldGrid Island/WorldGrid AvailablePositions/(")));
        Assert.Contains("Host: tap UIRoot/Windows/MetagamePanel/_autoBattleButton", console);
        Assert.DoesNotContain(console, line => line.StartsWith("Exception") || line.StartsWith("Host: never shown"));
    }
}
