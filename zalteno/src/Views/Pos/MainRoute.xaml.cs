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

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each time the sale item shows (first start, back from the sale screen) the model
            // sets the device up, or skips it once done, and opens the sale screen.
            ((MainRouteModel)BindingContext).StartDevice();
        }
    }
}
