/*
 * Code-behind for a compiled XAML page that creates its view model and binds the page to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetariEchipamente : ContentPage
    {
        SetariEchipamenteModel _vm;
        public SetariEchipamente()
        {
            InitializeComponent();

            // The same model object is kept in _vm as a typed reference and set as the binding
            // source for the page's XAML bindings.
            BindingContext = _vm = new SetariEchipamenteModel();
        }
    }
}
