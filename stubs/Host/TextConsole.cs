// Stand-in for the phone's touch screen: reads a user's commands from a text stream, one per line, and
// prints the screen as text after each (see Phone for what each command does). It also plays the phone's
// file picker (Xamarin.Essentials.FilePicker): the next line typed is the chosen file's path.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Host
{
    public static class TextConsole
    {
        public const string Help = "commands: tap X | type X text | pick LIST N | choose PICKER N | toggle X | swipe LIST N ITEM | scroll LIST | menu TITLE | back | answer yes|no|TEXT | quit"
            + "  (X with spaces in the middle of a command goes in double quotes; X#N is the Nth element X)";

        /// <summary>Runs commands from input until 'quit', the end of input or the app closing; returns the exit code.</summary>
        public static int Run(Phone phone, TextReader input, TextWriter output)
        {
            TaskCompletionSource<string> picking = null;
            string pickTitle = null;
            // Takes the place of the system file chooser: the pick's task waits for the next input
            // line, which becomes the path whatever it says.
            Xamarin.Essentials.FilePicker.PlatformPick = title =>
            {
                picking = new TaskCompletionSource<string>();
                pickTitle = title;
                return picking.Task;
            };
            int errorsShown = 0;
            void Show()
            {
                var errors = phone.Errors;
                foreach (var e in errors.Skip(errorsShown)) output.WriteLine("CRASH: " + e.GetType().Name + ": " + e.Message);
                errorsShown = errors.Count;
                try { output.WriteLine(phone.Screen()); }
                catch (Exception e) { output.WriteLine("ERROR: the screen cannot be shown: " + e.Message); }
                if (picking != null) output.WriteLine("PICK FILE: " + pickTitle);
                output.Flush();
            }
            Show();
            string line;
            while (!phone.Closed && (line = input.ReadLine()) != null)
            {
                output.WriteLine("> " + line);
                if (picking != null)
                {
                    var pick = picking;
                    picking = null;
                    // A blank line gives null, as Xamarin.Essentials does when the user cancels
                    // the picker.
                    phone.OnLoop(() => pick.TrySetResult(line.Trim().Length == 0 ? null : line.Trim()));
                }
                else if (line.Trim() == "quit") break;
                else if (line.Trim().Length > 0)
                {
                    try { Execute(phone, line.Trim()); }
                    catch (Exception e) { output.WriteLine("ERROR: " + e.Message); }
                }
                Show();
            }
            phone.Dispose();
            return 0;
        }

        /// <summary>Runs one command line on the phone.</summary>
        public static void Execute(Phone phone, string line)
        {
            string command = Word(ref line);
            switch (command)
            {
                case "tap": phone.Tap(Unquote(line)); break;
                case "type": { string x = Word(ref line); phone.Type(x, line); break; }
                case "pick": { string list = Word(ref line); phone.Pick(list, Number(line)); break; }
                case "choose": { string picker = Word(ref line); phone.Choose(picker, Number(line)); break; }
                case "toggle": phone.Toggle(Unquote(line)); break;
                case "swipe": { string list = Word(ref line); int n = Number(Word(ref line)); phone.Swipe(list, n, Unquote(line)); break; }
                case "scroll": phone.Scroll(Unquote(line)); break;
                case "menu": phone.Menu(Unquote(line)); break;
                case "back": phone.Back(); break;
                case "answer": phone.Answer(Unquote(line)); break;
                default: throw new PhoneException("unknown command; " + Help);
            }
        }

        /// <summary>Takes the first word (or "quoted words") off the line.</summary>
        static string Word(ref string line)
        {
            line = line.TrimStart();
            int end;
            string word;
            if (line.StartsWith("\"") && (end = line.IndexOf('"', 1)) > 0) { word = line.Substring(1, end - 1); end++; }
            else { end = line.IndexOf(' '); if (end < 0) end = line.Length; word = line.Substring(0, end); }
            line = end < line.Length ? line.Substring(end + 1) : "";
            return word;
        }

        static string Unquote(string s) { s = s.Trim(); return s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s; }

        static int Number(string s) => int.TryParse(s.Trim(), out int n) ? n : throw new PhoneException($"'{s.Trim()}' is not a row number");
    }
}
