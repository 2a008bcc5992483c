using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Home {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage {
        public LoginPage() {
            // Builds the XAML card; its bindings resolve only once BindingContext is set.
            InitializeComponent();
        }
    }
}
