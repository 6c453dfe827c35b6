// Stand-in for the game's HTTP server: the console entry. Starts the server with the settings
// GAME_SERVER_PORT, GAME_SERVER_MAINTENANCE, GAME_SERVER_VERSION and GAME_SERVER_WARN_MAINTENANCE, prints its address and runs until killed.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main()
        {
            using (Server server = Server.FromEnvironment())
            {
                server.Start();
                Console.WriteLine(server.Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
