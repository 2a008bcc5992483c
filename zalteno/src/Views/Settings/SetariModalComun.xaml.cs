/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML and binds it to a new
 * SetariModalComunModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetariModalComun : ContentPage
    {
        SetariModalComunModel _vm;
        public SetariModalComun()
        {
            InitializeComponent();
            // Set after InitializeComponent so bindings declared in the XAML resolve against the
            // model; _vm keeps a typed reference to it.
            BindingContext = _vm = new SetariModalComunModel();
        }
    }
}
