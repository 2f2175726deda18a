using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>Facebook sign-in from the mission map, in a run of the host on the server's content.</summary>
public class FacebookTests : IDisposable
{
    readonly string _folder = Path.Combine(Path.GetTempPath(), "facebook-tests-" + Guid.NewGuid().ToString("N"));
    readonly GameServer.Server _server;

    public FacebookTests()
    {
        string data = Path.Combine(HostRun.RepositoryRoot(), "data");
        _server = new GameServer.Server(new GameServer.Settings
        {
            Port = 0,
            StateFile = null,
            DataFolder = Path.Combine(data, "Resources"),
            ContentFolder = Path.Combine(data, "Server"),
        });
        _server.Log = s => { };
        _server.Start();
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
}
