using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Pos
{
    /// <summary>
    /// The sale menu item: its model sets the device up and opens the sale screen.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainRoute : ContentPage
    {
        public MainRoute()
        {
            InitializeComponent();
        }
    }
}
