using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>Facebook sign-in from the mission map, in a run of the host on the server's content.</summary>
public class FacebookTests : IDisposable
{
    readonly string _folder = Path.Combine(Path.GetTempPath(), "facebook-tests-" + Guid.NewGuid().ToString("N"));
    GameServer.Server _server = HostRun.Server();

    public FacebookTests()
    {
        Directory.CreateDirectory(_folder);
    }

    public void Dispose()
    {
        _server.Stop();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// A new player taps the map's Facebook button and connects in the offer that opens: the Facebook user's
    /// account is bound to the player on the server, and the connect window closes (the last tap waits for it
    /// to show again, which it doesn't).
    /// </summary>
    [Fact]
    public void TheMapsFacebookOfferConnectsTheAccountAndItsWindowCloses()
    {
        string input = Path.Combine(_folder, "input.txt");
        File.WriteAllLines(input, new[]
        {
            "tap NotificationWindow/_dragPanel/Page/_closeButton", "tap StoryWindow/Background Collider",
            "tap MissionMapBottomPanel/_facebookButton", "tap FacebookOfferWindow/_connectButton", "wait 60",
            "tap SocialConnectWindow/Background Collider",
        });
        List<string> console = HostRun.Run(_server, _folder, 750, input, ("FACEBOOK_USER_ID", "fb100"), ("FACEBOOK_USER_NAME", "Fiona"));

        Assert.Contains("fb connect sucessful!", console);
        Assert.Equal("fb100", Assert.Single(_server.State.Players).Social["fb"]);
        Assert.Equal("Host: never shown: SocialConnectWindow/Background Collider", console[console.Count - 1]);
    }

    /// <summary>A Facebook user with a first and a last name connects: the server keeps the two names apart.</summary>
    [Fact]
    public void TheConnectedFacebookName_KeepsFirstAndLastNameApart()
    {
        string input = Path.Combine(_folder, "input.txt");
        File.WriteAllLines(input, new[]
        {
            "tap NotificationWindow/_dragPanel/Page/_closeButton", "tap StoryWindow/Background Collider",
            "tap MissionMapBottomPanel/_facebookButton", "tap FacebookOfferWindow/_connectButton", "wait 60",
        });
        HostRun.Run(_server, _folder, 750, input, ("FACEBOOK_USER_ID", "fb102"), ("FACEBOOK_USER_NAME", "Fiona Lee"));

        Assert.Equal("Fiona Lee", Assert.Single(_server.State.Players).SocialNames["fb"]);
    }

    /// <summary>
    /// A player whose mission 2 the shipped admin events unlocked at the first start connects Facebook on the map
    /// at the next start, before entering any world: the reward's creature is unpacked there and joins the
    /// collection on the server, and the Facebook button is gone.
    /// </summary>
    [Fact]
    public void TheConnectRewardsCreature_UnpackedOnTheMap_JoinsTheCollection()
    {
        _server.Stop();
        _server = HostRun.Server(Path.Combine(HostRun.RepositoryRoot(), "data", "Server", "AdminEvents.json"));
        HostRun.Run(_server, _folder, 400);
        Func<int> units = () => Spark.Deserialize<UnitCollection>(Assert.Single(_server.State.Players).Sync["UnitCollection"]).Units.Count;
        int before = units();
        string input = Path.Combine(_folder, "input.txt");
        File.WriteAllLines(input, new[]
        {
            "tap NotificationWindow/_dragPanel/Page/_closeButton", "tap StoryWindow/Background Collider",
            "tap MissionMapBottomPanel/_facebookButton", "tap FacebookOfferWindow/_connectButton", "wait 60",
            "tap FacebookRewardWindow/_okButton", "tap GoodsUnpackWindow/m_slots0/m_meshRenderer", "wait 200",
            "tap? MissionMapBottomPanel/_facebookButton",
        });
        List<string> console = HostRun.Run(_server, _folder, 900, input, ("FACEBOOK_USER_ID", "fb101"));

        Assert.DoesNotContain(console, line => line.StartsWith("Exception") || line.StartsWith("Host: never shown"));
        Assert.Equal(before + 1, units());
        Assert.Single(console, line => line.EndsWith("MissionMapBottomPanel/_facebookButton"));
    }
}
