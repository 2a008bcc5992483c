/*
 * Code-behind for a Grid whose content is declared in compiled XAML, and its constructor only
 * loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zalteno.Services;

namespace zalteno.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutHeaderTemplate : Grid
    {

        #region CONSTRUCTOR

        #region FlyoutHeaderTemplate

        public FlyoutHeaderTemplate()
        {
            // Builds the XAML-declared children, without which the grid stays empty.
            InitializeComponent();
        }

        #endregion

        #endregion
    }
}
