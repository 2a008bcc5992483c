/*
 * Loads the name of one record for an edit page. Shell query parameters supply an id and a command
 * name. Setting Commanda starts the load, so ItemId must already be set for its id to be used. The
 * command picks either the client or the supplier catalog table. The lookup runs on a background
 * task, sets the busy flag meanwhile and logs any exception.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using zalteno.Views.Utilitare;
using Xamarin.Essentials;
using zalteno.Models;
using System.Data;
using Xamarin.Forms.PancakeView;
using zalteno.ViewModels;

namespace zalteno.Views.Utilitare
{
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    [QueryProperty(nameof(Commanda), nameof(Commanda))]
    public class ClientEditModel : BaseViewModel
    {
        int ID;
        public string ItemId
        {
            get => _itemId;
            set
            {
                SetProperty(ref _itemId, value);
            }
        }
        public string Commanda
        {
            get => _commanda;
            set
            {
                SetProperty(ref _commanda, value);
                SetItem();
            }
        }
        public string Nume { get => _nume; set => SetProperty(ref _nume, value); }
        string _itemId;
        string _commanda;
        string _nume;
        string idfirma = "1";
        string Tbl = "cli_catalog";

        public ClientEditModel()
        {
            Title = "Client";
        }

        void SetItem()
        {
            if ((ItemId == null) && (Commanda == null)) return;
            // An id that fails to parse leaves ID at 0, which skips the lookup below.
            int.TryParse(ItemId, out ID);
            // Any other command keeps the "Client" title and the cli_catalog table.
            if (Commanda.Equals("Furnizori")) { Title = "Furnizor"; Tbl = "furn_catalog"; }
            Task.Run(async () => {
                try
                {
                    IsBusy = true;
                    idfirma = await DS.GetItemAsync("SOC", "id");
                    if (ID > 0)
                    {
                        DataTable dt = await DS.GetDataDbAsync("SELECT * FROM " + Tbl + " WHERE id=" + ID.ToString());
                        // Only a single-row result sets Nume; an empty result leaves it unchanged.
                        if (dt.Rows.Count == 1)
                        {
                            DataRow dr = dt.Rows[0];
                            Nume = dr["nume"].ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DS.WriteLogFile(ex.ToString(), "EROARE CLIENT");
                }
                // Runs after success or a logged error, so the busy flag is always cleared on the
                // UI thread.
                Device.BeginInvokeOnMainThread(() => {
                    IsBusy = false;
                });
            });
        }
    };
}
