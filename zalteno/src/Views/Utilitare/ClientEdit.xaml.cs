/*
 * Builds a compiled XAML page whose bindings read from a new ClientEditModel made with it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Utilitare
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientEdit : ContentPage
    {
        ClientEditModel _vm;
        public ClientEdit()
        {
            InitializeComponent();
            // Runs after InitializeComponent, and the field keeps the same model instance for the
            // code-behind.
            BindingContext = _vm = new ClientEditModel();
        }
    }
}
