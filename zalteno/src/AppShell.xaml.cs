using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using zalteno.ViewModels;
using zalteno.Views;
using zalteno.Views.Common;
using zalteno.Views.Pos;
using zalteno.Views.Settings;
using zalteno.Views.Utilitare;

namespace zalteno
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppShell : Xamarin.Forms.Shell
	{
		public AppShell()
		{
			InitializeComponent();

            // Settings, common, sale, search and editing routes are registered whenever a shell is
            // built, so they resolve as soon as the shell exists.
            RegisterRoutes();
            RegisterPos();
        }

        void RegisterRoutes()
        {
            //settings
            Routing.RegisterRoute("settings", typeof(SettingsPage));
            // Navigation callers must spell these route strings exactly as registered.
            Routing.RegisterRoute("SetariModalComun", typeof(SetariModalComun));

            Routing.RegisterRoute("SetariSocietate", typeof(SetariSocietate));
            Routing.RegisterRoute("SetariUtilizator", typeof(SetariUtilizator));
            Routing.RegisterRoute("SetariEchipamente", typeof(SetariEchipamente));
            Routing.RegisterRoute("SetariContCont", typeof(SetariContCont));
            Routing.RegisterRoute("SetariServer", typeof(SetariServer));
            Routing.RegisterRoute("SetariTerminal", typeof(SetariTerminal));

            //common
            Routing.RegisterRoute("ModalComun", typeof(ModalComun));
        }
        /// <summary>
        /// The sale, search and editing routes (also run by MainRouteModel after device setup).
        /// </summary>
        public static void RegisterPos()
        {
            //main
            Routing.RegisterRoute("PosFastFood", typeof(PosFastFood));
            Routing.RegisterRoute("PosBon", typeof(PosBon));
            Routing.RegisterRoute("PosRestaurant", typeof(PosRestaurant));
            Routing.RegisterRoute("PosParcare", typeof(PosParcare));

            Routing.RegisterRoute("PageCautare", typeof(PageCautare));

            //utilitare
            Routing.RegisterRoute("ArticolEdit", typeof(ArticolEdit));
            Routing.RegisterRoute("ArticolImport", typeof(ArticolImport));
            Routing.RegisterRoute("ClientEdit", typeof(ClientEdit));
        }

    }
}
