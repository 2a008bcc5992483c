using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Pos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosRestaurant : ContentPage
    {
        public PosRestaurant()
        {
            // Builds the tiles from the XAML; must run before touching any child view.
            InitializeComponent();
        }
    }
}
