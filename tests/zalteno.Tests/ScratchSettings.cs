using System;
using System.IO;
using Xamarin.Forms;
using Xunit;

namespace zalteno.Tests
{
    public class ScratchSettings
    {
        static StringWriter log = new StringWriter();
        static PosServer.PosServer srv;
        static System.Collections.Generic.HashSet<Exception> errs = new System.Collections.Generic.HashSet<Exception>();
        static void Run(Host.Phone phone, string cmd)
        {
            bool show = cmd.StartsWith("@"); if (show) cmd = cmd.Substring(1);
            if (srv != null) cmd = cmd.Replace("__PORT__", srv.Port.ToString());
            log.WriteLine("> " + cmd);
            try
            {
                var parts = cmd.Split(' ', 2);
                var rest = parts.Length > 1 ? parts[1] : "";
                switch (parts[0])
                {
                    case "tap": phone.Tap(rest); break;
                    case "type": { var i = rest.IndexOf('|'); phone.Type(rest.Substring(0, i), rest.Substring(i + 1)); break; }
                    case "pick": { var i = rest.LastIndexOf(' '); phone.Pick(rest.Substring(0, i), int.Parse(rest.Substring(i + 1))); break; }
                    case "choose": { var i = rest.LastIndexOf(' '); phone.Choose(rest.Substring(0, i), int.Parse(rest.Substring(i + 1))); break; }
                    case "toggle": phone.Toggle(rest); break;
                    case "back": phone.Back(); break;
                    case "answer": phone.Answer(rest); break;
                    case "go": phone.OnLoop(() => Shell.Current.GoToAsync(rest)); break;
                    case "sql": TestApp.Exec(rest); break;
                    case "q": foreach (System.Data.DataRow r in TestApp.Query(rest).Rows) log.WriteLine(string.Join(" | ", r.ItemArray)); break;
                    case "srv": srv = PosServer.PosServer.Start(0); log.WriteLine("PORT " + srv.Port); break;
                    case "rcv": foreach (var f in srv.Received) log.WriteLine(string.Join(",", f)); break;
                    case "file": Xamarin.Essentials.FilePicker.PlatformPick = t => System.Threading.Tasks.Task.FromResult(rest); break;
                }
            }
            catch (Exception e) { log.WriteLine("ERROR: " + e.Message); }
            var scr = phone.Screen();
            if (show) log.WriteLine(scr); else foreach (var l in scr.Split('\n')) if (l.StartsWith("ALERT") || l.StartsWith("ACTION") || l.StartsWith("==")) log.WriteLine(l);
            foreach (var e in phone.Errors) if (errs.Add(e)) log.WriteLine("CRASH: " + e);
        }

        [Fact]
        public void Explore()
        {
            var cmds = File.ReadAllLines("/tmp/scratch/cmds.txt");
            using var phone = TestApp.Login();
            foreach (var c in cmds) if (c.Trim().Length > 0) Run(phone, c);
            log.WriteLine("PROFILE " + TestApp.Profile);
            File.WriteAllText("/tmp/scratch/out.txt", log.ToString());
        }
    }
}
