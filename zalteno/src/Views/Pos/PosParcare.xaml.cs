/*
 * Builds the page from its compiled XAML, then binds it to a new PosParcareModel, also kept in
 * _vm.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Pos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosParcare : ContentPage
    {
        PosParcareModel _vm;
        public PosParcare()
        {
            InitializeComponent();
            BindingContext = _vm = new PosParcareModel();
        }
    }
}
