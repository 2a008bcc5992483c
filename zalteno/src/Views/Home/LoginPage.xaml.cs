namespace zalteno.Views.Home
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        LoginPageModel _vm;

        public LoginPage()
        {
            // Builds the XAML card; its bindings resolve only once BindingContext is set.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_vm == null)
            {
                BindingContext = _vm = new LoginPageModel();
            }
        }

        async void login(object sender, EventArgs e)
        {
            HomePage hpage = new HomePage();
            // Each press pushes a new HomePage onto the stack, so repeated presses stack several
            // copies.
            await Navigation.PushAsync(hpage, true);
        }
    }
}
