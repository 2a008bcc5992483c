/*
 * Holds an item identifier that Xamarin.Forms Shell navigation sets from the "ItemId" query
 * parameter through the QueryProperty attribute.
 */
using zalteno.ViewModels;
using Xamarin.Forms;

namespace zalteno.Views.Settings
{
    [QueryProperty("ItemId", "ItemId")]
    public class SetariTerminalModel : BaseViewModel
    {
        string _itemId;

        public string ItemId
        {
            get => _itemId;
            set => SetProperty(ref _itemId, value);
        }
    }
}
