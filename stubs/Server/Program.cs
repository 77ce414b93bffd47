// Stand-in for the game's backend: the command line (--port, default 5080; --data, default the repo's src/Resources/Data).
using System;
using System.Threading;

namespace Server;

static class Program
{
    static void Main(string[] args)
    {
        int port = 5080;
        string data = null;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--data") data = args[++i];
        }
        using var server = StubServer.Start(port, data);
        Console.WriteLine($"Stub server listening on http://127.0.0.1:{server.Port}/ (data: {server.DataDir})");
        Thread.Sleep(Timeout.Infinite);
    }
}
