// Stand-in for the Tremol fiscal printer (the device the app's Fiscal/TremolPrinter.cs drives
// over TCP): `dotnet run --project stubs/FiscalPrinter -- [port] [password]` listens on
// 127.0.0.1 (port 8000, password 0000 unless given) and prints its paper on standard output.
using System;
using System.Threading;

namespace FiscalPrinter
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8000;
            string pass = args.Length > 1 ? args[1] : Device.DefaultPassword;
            var dev = Device.Start(port, pass, Console.Out);
            Console.WriteLine("Fiscal printer stand-in on 127.0.0.1:" + dev.Port + " (password " + pass + "); Ctrl+C stops it.");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            dev.Stop();
            return 0;
        }
    }
}
