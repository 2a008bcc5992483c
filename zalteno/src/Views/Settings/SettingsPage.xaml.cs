/*
 * Creates the settings page with a new view model as its binding context, and on each appearance
 * refreshes that model and gives it the page's picker.
 */
using zalteno.Models;
using zalteno.Resources;
using zalteno.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        SettingsPageModel _vm;
        public SettingsPage()
        {
            InitializeComponent();
            BindingContext = _vm = new SettingsPageModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
            // Set only after the model's OnAppearing has run.
            _vm.Picker = picker;
        }
    }
}
