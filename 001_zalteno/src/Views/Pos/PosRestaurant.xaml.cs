using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Pos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosRestaurant : ContentPage
    {
        PosFastFoodModel _vm;
        public PosRestaurant()
        {
            InitializeComponent();
            // Creating the view model before binding means the XAML bindings resolve against
            // PosFastFoodModel, shared with the fast-food screen.
            this.BindingContext = _vm = new PosFastFoodModel();
        }
    }
}
