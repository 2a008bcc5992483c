/*
 * Builds the shared services once in the constructor, then swaps Current.MainPage as the user
 * moves from the start page to setup or to the shell. HELP must be assigned before CON, which
 * reads its APPID and APPVER, and the static members assume an App already exists.
 */
using System.Threading.Tasks;
using zalteno.Services;
using zalteno.Views;
using zalteno.Views.Home;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno
{
    /// <summary>
    /// The application: registers the services, holds the helpers and the server connection, and
    /// switches the main page between the first-run setup, the user list and the shell.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>Preferences keys of the app.</summary>
        public static class Prefs
        {
            public const string MyApp = "MyApp";
        }

        public static IHelp HELP { get; private set; }
        public static Connect CON { get; private set; }
        /// <summary>
        /// Reads through HELP, so it throws before the App constructor has run.
        /// </summary>
        public static string APPVER => HELP.APPVER;
        public static bool IsProgram { get; private set; }

        public App()
        {
            InitializeComponent();

            HELP = new Help();
            DependencyService.RegisterSingleton<IHelp>(HELP);
            DependencyService.Register<AlerteCLass>();
            DependencyService.Register<IDataStore, DataStore>();
            CON = new Connect(HELP.APPID, HELP.APPVER);
            IsProgram = false;

            MainPage = new StartPage();
        }

        public static void Alert(string title, string msg, string btn = "OK")
        {
            // Queues the alert on the main thread and returns without waiting; MainPage is read
            // only when the queued call runs.
            Device.BeginInvokeOnMainThread(async () => await Current.MainPage.DisplayAlert(title, msg, btn));
        }

        public static Task<bool> AlertMsg(string title, string msg, string yes, string no)
        {
            // Unlike Alert it does not switch threads, and the task completes with true for the
            // yes button.
            return Current.MainPage.DisplayAlert(title, msg, yes, no);
        }

        public static void GoToInit()
        {
            Current.MainPage = new IntierePage();
        }

        public static void StartProgram()
        {
            IsProgram = true;
            Current.MainPage = new AppShell();
        }
    }
}
