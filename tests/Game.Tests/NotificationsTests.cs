using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>
/// The news window and the local reminders, in one run of the host on the server's content: a user closes the
/// news page the game shows at the start, then puts the app in the background.
/// </summary>
public class NotificationsTests : IClassFixture<NotificationsTests.Run>
{
    const string CloseButton = "NotificationWindow/_dragPanel/Page/_closeButton";

    public sealed class Run : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "notifications-tests-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Console;

        public Run()
        {
            Directory.CreateDirectory(_folder);
            string input = Path.Combine(_folder, "input.txt");
            // The second tap waits for the close button to show again, which it doesn't once the window has closed.
            File.WriteAllLines(input, new[] { "tap " + CloseButton, "pause", "wait 5", "tap " + CloseButton });
            string data = Path.Combine(HostRun.RepositoryRoot(), "data");
            GameServer.Server server = new GameServer.Server(new GameServer.Settings
            {
                Port = 0,
                DataFolder = Path.Combine(data, "Resources"),
                ContentFolder = Path.Combine(data, "Server"),
            });
            server.Log = s => { };
            server.Start();
            try
            {
                Console = HostRun.Run(server, _folder, 900, input);
            }
            finally
            {
                server.Stop();
            }
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }
    }

    readonly List<string> _console;

    public NotificationsTests(Run run)
    {
        _console = run.Console;
    }

    [Fact]
    public void TheNewsPageShowsAndItsCloseButtonClosesIt()
    {
        Assert.Single(_console, line => line.StartsWith("Host: tap ") && line.EndsWith(CloseButton));
        Assert.Contains("Host: never shown: " + CloseButton, _console);
    }

    [Fact]
    public void APauseSchedulesTheDayOneReminderWithItsText()
    {
        string text = Array.Find(File.ReadAllLines(Path.Combine(HostRun.RepositoryRoot(), "data", "Resources", "localization", "en", "common", "notifications.txt")),
            line => line.StartsWith("push_notification_text_1day\t")).Split('\t')[1];
        const string Scheduled = "Android: notification DAY_1 at ";
        int pause = _console.IndexOf("Host: pause");
        int reminder = _console.FindIndex(pause + 1, line => line.StartsWith(Scheduled));
        Assert.True(pause >= 0 && reminder > pause && reminder < _console.IndexOf("Host: wait 5"));
        Assert.EndsWith(": " + text, _console[reminder]);
        DateTime at = DateTime.ParseExact(_console[reminder].Substring(Scheduled.Length, 20), "u", null).ToUniversalTime();
        Assert.InRange(at - DateTime.UtcNow, TimeSpan.FromHours(23), TimeSpan.FromHours(24));
    }
}
