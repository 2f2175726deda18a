// Stand-in for the game's server (not the game's real server): see Server.cs.
using System;
using System.Threading;

namespace GameServer
{
    /// <summary>Runs the server stand-in until it is stopped (Ctrl+C).</summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            using (Server server = new Server(Settings.FromEnvironment()))
            {
                server.Start();
                stop.Wait();
            }
        }
    }
}
