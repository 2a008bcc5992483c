/*
 * Xamarin.Forms page that loads its compiled XAML and binds it to a new SetariServerModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetariServer : ContentPage
    {
        private SetariServerModel _vm;
        public SetariServer()
        {
            InitializeComponent();
            // XAML bindings resolve against this model, which is also kept in _vm.
            this.BindingContext = _vm = new SetariServerModel();
        }
    }
}
