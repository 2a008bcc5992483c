using zalteno.ViewModels;
using zalteno.Views.Pos;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Pos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosFastFood : ContentPage
    {
        /// <summary>
        /// Page for the fast-food counter; its item list and selection styling are declared
        /// entirely in PosFastFood.xaml.
        /// </summary>
        public PosFastFood()
        {
            // Builds the XAML-declared tree; the page has no controls until this runs.
            InitializeComponent ();
        }
    }
}
