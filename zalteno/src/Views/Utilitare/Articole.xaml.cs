/*
 * Xamarin.Forms page that builds one ArticoleModel as its binding context and passes each page
 * appearance on to that model.
 */
using zalteno.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Utilitare
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Articole : ContentPage
    {
        private readonly ArticoleModel _vm;
        public Articole()
        {
            InitializeComponent();
            // Keeping the same instance in _vm lets OnAppearing reach the model the XAML bindings
            // use.
            BindingContext = _vm = new ArticoleModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
    }
}
