using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetariContCont : ContentPage
    {
        SetariContContModel _vm;
        public SetariContCont()
        {
            InitializeComponent ();
          
            // Every XAML binding on this page, including the Save and Back commands, resolves
            // against this model.
            BindingContext = _vm = new SetariContContModel();
        }
    }
}
