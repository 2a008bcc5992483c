/*
 * Xamarin.Forms page that builds its XAML layout, then binds it to a new ArticolEditModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Utilitare
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticolImport : ContentPage
    {
        ArticolEditModel _vm;

        public ArticolImport()
        {
            InitializeComponent();

            // The field and BindingContext hold the same instance, so code-behind and bindings
            // share state.
            BindingContext = _vm = new ArticolEditModel();
        }
    }
}
