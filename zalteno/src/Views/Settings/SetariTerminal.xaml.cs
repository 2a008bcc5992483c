/*
 * Page code-behind that builds its compiled XAML layout, then binds it to a new settings view
 * model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetariTerminal : ContentPage
    {
        private SetariTerminalModel _vm;
        public SetariTerminal()
        {
            InitializeComponent();
            // Set after InitializeComponent so XAML bindings resolve against this model, which the
            // field also keeps.
            BindingContext = _vm = new Settings.SetariTerminalModel();
        }
    }
}
