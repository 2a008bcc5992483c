/*
 * Resource dictionary whose entries come from its compiled XAML, loaded by InitializeComponent in
 * the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefaultTheme : ResourceDictionary
    {
        public DefaultTheme()
        {
            InitializeComponent();
            
        }

    }
}
