// Stand-in for the game's server and chat server: one small program on 127.0.0.1.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5790;
            Server server = new Server(port);
            server.Start();
            Console.WriteLine("Game server stand-in listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
