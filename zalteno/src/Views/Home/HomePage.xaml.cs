/*
 * Home screen that, each time it appears, reads denumire from the adm_societate row with id 1 on a
 * background task, then on the main thread fills the labels and shows the login button only when
 * App.HELP.IsLicenta is true.
 */
using zalteno.Services;
using System.Data;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Kept across appearances, so when the query returns anything but exactly one row, the
        /// previously shown value stays.
        /// </summary>
        private string soc = "";

        public HomePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The query runs off the UI thread; any exception silently skips every label update.
            Task.Run(async () =>
            {
                try
                {
                    DataTable dt = await DependencyService.Get<IDataStore>().GetDataDbAsync("SELECT denumire FROM adm_societate WHERE id=1");

                    if(dt.Rows.Count == 1)
                    {
                        DataRow idr = dt.Rows[0];
                        soc = idr["denumire"].ToString();
                    }

                    // Controls may only be changed on the main thread.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        txtVer.Text = "Versiune " + App.APPVER;
                        txtExp.Text = App.HELP.ExpLic;
                        txtFirma.Text = soc;

                        BtnLogin.IsVisible = App.HELP.IsLicenta;
                    });
                }
                catch (System.Exception)
                {
                }
            });

        }        

        private void Button_Licenta(object sender, System.EventArgs e)
        {
            Application.Current.MainPage.Navigation.PushAsync(new LicentaPage());
        }

        private void Button_Login(object sender, System.EventArgs e)
        {
            Application.Current.MainPage.Navigation.PushAsync( new LoginPage());
        }
    }
}
