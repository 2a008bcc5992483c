using zalteno.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace zalteno.Views
{
    public partial class StartPage : ContentPage
    {
        private readonly StartPageModel _startPageModel;

        public StartPage()
        {
            InitializeComponent();
            this.Title = Preferences.Get(App.Prefs.MyApp, "POS");
            _startPageModel = new StartPageModel();
            BindingContext = _startPageModel;

            // Subscribed for the page's lifetime; clearing the list selection lets the same user
            // be tapped again after logout, and the split panel is closed only when it is open.
            MessagingCenter.Subscribe<object, int>(this, "UserLogout", (s, val) =>
            {
                LvUtilizatori.SelectedItem = null;
                if(SplitMaster.ShowSplit)
                    SplitMaster.SwitchSplit();
            });
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back button, so the start page cannot be left
            // without logging in.
            return true;
        }

        protected override void OnAppearing()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // Defensive second pass; the call above has already hidden the bar.
            if (NavigationPage.GetHasNavigationBar(this))
                NavigationPage.SetHasNavigationBar(this, !NavigationPage.GetHasNavigationBar(this));
            _startPageModel.OnAppearing();
        }
    }
}
