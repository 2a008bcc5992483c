// Stand-in for launching the app on an Android phone: starts the headless phone with zalteno.App
// (option --tablet makes it a tablet) and lets a user drive it with text commands on standard input.
using System;
using System.Linq;
using System.Text;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            bool tablet = args.Contains("--tablet");
            var phone = new Phone(() => new zalteno.App(), tablet);
            return TextConsole.Run(phone, Console.In, Console.Out);
        }
    }
}
