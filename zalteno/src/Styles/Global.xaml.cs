// Code-behind of Styles/Global.xaml, the shared colours, styles and icons of the app.
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Styles
{
    /// <summary>
    /// The class lets Global.xaml be compiled and merged as an instance (&lt;styles:Global /&gt;),
    /// which keeps its keys visible to the ResourceDictionary indexer used by C# code.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Global : ResourceDictionary
    {
        public Global()
        {
            InitializeComponent();
        }
    }
}
