using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Utilitare
{
    /// <summary>
    /// One list page for the Clienti, Furnizori, Facturi, Receptii and Inventar menu items; its
    /// model picks the list by the menu item's title.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Comun : ContentPage
    {
        public Comun()
        {
            InitializeComponent();
        }
    }
}
