using zalteno.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Pos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosBon : ContentPage
    {
        public PosBon()
        {
            // Swipe commands resolve through colectionBon's BindingContext, so callers must assign
            // one.
            InitializeComponent();
        }
    }
}
