using zalteno.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Pos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosFastFood : ContentPage
    {
    }
}
