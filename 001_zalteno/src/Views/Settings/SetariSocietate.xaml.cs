using zalteno.Models;
using zalteno.Resources;

using Newtonsoft.Json;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetariSocietate : ContentPage
    {
        SetariSocietateModel _vm;

        public SetariSocietate()
        {
            InitializeComponent();

            // The XAML binds every entry, checkbox and the back and save commands to this model.
            BindingContext = _vm = new SetariSocietateModel();
        }
    }
}
