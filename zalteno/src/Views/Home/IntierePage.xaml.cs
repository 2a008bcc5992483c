/*
 * Xamarin.Forms page that loads its compiled XAML layout, then binds it to its own new
 * IntierePageModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntierePage : ContentPage
    {

        public IntierePage()
        {
            InitializeComponent();
            this.BindingContext = new IntierePageModel();
        }

}
}
