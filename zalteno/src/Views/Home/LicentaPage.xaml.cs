namespace zalteno.Views.Home {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class LicentaPage : global::Xamarin.Forms.ContentPage {

		public LicentaPage()
		{
            this.InitializeComponent();
		}

		protected override void OnAppearing()
		{
			// Fields are refilled on every appearance, so values changed elsewhere show when the
			// user returns to this page; the back button is shown only when App.HELP.IsLicenta is
			// true.
			base.OnAppearing();

			txtCif.Text = App.HELP.CifSoc;
			txtLice.Text = App.HELP.Licenta;
			txtIden.Text = App.HELP.Identificator;
			txtVer.Text = "Versiune " + App.APPVER;
			BtnBack.IsVisible = App.HELP.IsLicenta;
		}

		async void Button_Licenta(object sender, EventArgs e)
		{
			// Only the CIF text is passed, with two empty strings for the other arguments.
			if (await App.CON.GetLicenta(txtCif.Text, "", ""))
			{
				// Writes the SystemId and LicenseKey from Preferences into every pos_set row,
				// doubling single quotes to keep the SQL literals intact.
				await DependencyService.Get<Services.IDataStore>().UpdateDbAsync("UPDATE pos_set SET identif='" + Xamarin.Essentials.Preferences.Get("SystemId", string.Empty).Replace("'", "''") + "',licenta='" + Xamarin.Essentials.Preferences.Get("LicenseKey", string.Empty).Replace("'", "''") + "'");
				await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
			}
			else
			{
				// On failure, shows the LicenseKey currently held in Preferences.
				txtLice.Text = Xamarin.Essentials.Preferences.Get("LicenseKey", string.Empty);
			}
		}
          
		void GoBack(object sender, EventArgs e)
		{
			Application.Current.MainPage.Navigation.PopAsync();
		}
    }
}
