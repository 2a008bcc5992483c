// Stand-in for starting the shop's own server: `dotnet run --project stubs/PosServer [-- PORT]`
// (default 8080) listens on 127.0.0.1 until Ctrl+C.
using System;

namespace PosServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8080;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: PosServer [PORT]");
                return 2;
            }
            using var server = PosServer.Start(port);
            server.Log = Console.Out;
            Console.WriteLine($"PosServer: http://127.0.0.1:{server.Port}{PosServer.Path}");
            var stop = new System.Threading.ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            return 0;
        }
    }
}
