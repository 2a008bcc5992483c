using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : ContentPage
    {
        public StartPage()
        {
            // Builds the XAML tree; bindings show nothing until BindingContext is assigned.
            InitializeComponent();
        }
    }
}
