/*
 * Code-behind for a Grid whose content comes entirely from its compiled XAML markup; it adds no
 * behavior beyond loading that markup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Common
{
    /// <summary>
    /// Item template related to FlyoutMenu
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutItemTemplate : Grid
    {
        public FlyoutItemTemplate()
        {
            // Loads the child elements defined in XAML; any named elements from the markup stay
            // null until this call has run.
            InitializeComponent();
        }
    }
}
