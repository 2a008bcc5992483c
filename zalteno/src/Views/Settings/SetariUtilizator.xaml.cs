/*
 * Code-behind for a Xamarin.Forms page: builds its compiled XAML, then binds it to a new settings
 * view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetariUtilizator : ContentPage
    {
        private SetariUtilizatorModel _vm;
        public SetariUtilizator()
        {
            InitializeComponent();
            // Each page instance creates its own view model and keeps it in a field as well as in
            // BindingContext.
            BindingContext = _vm = new SetariUtilizatorModel();
        }
    }
}
