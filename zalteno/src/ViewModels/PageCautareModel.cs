/*
 * Runs a text search over one catalog chosen by the Commanda navigation parameter and lists the
 * matches in Items. Setting Cautare reruns the search once the text has more than two characters
 * and empties the list otherwise. ExecuteLoadItemsCommand matches the text as a substring in the
 * article, customer or supplier catalog. Selecting a row only has an effect in ARTICOLADD mode,
 * where the article is added, a message is sent and the page pops back.
 */
using zalteno.Models;
using zalteno.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.ViewModels
{
    /// <summary>
    /// Shell sets Commanda from the query, as sent for example by ComunModel.Cauta.
    /// </summary>
    [QueryProperty(nameof(Commanda), nameof(Commanda))]
    public class PageCautareModel : BaseViewModel
    {
        private string _command;
        public string Commanda
        {
            get { return _command; }
            set { _command = value; }
        }

        private string _cautare;
        public string Cautare
        {
            get { return _cautare; }
            set
            {
                _cautare = value;
                // Each change to three or more characters starts a full new query: "ab" clears the
                // list, while "abc" searches for %abc%.
                if (_cautare.Length>2)
                LoadItemsCommand.Execute("");
                else
                    Items.Clear();
            }
        }

        public Command LoadItemsCommand { get; }
        public ObservableCollection<Item> Items { get; }
        private Item _selectedItem;
        public Item SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                SetProperty(ref _selectedItem, value);
                OnItemSelected(value);
            }
        }


        public PageCautareModel()
        {
            Items = new ObservableCollection<Item>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        /// <summary>
        /// Clears Items before querying, so each search replaces the previous results.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            IsBusy = true;
            try
            {
                Items.Clear();
                // Single quotes are doubled so the text stays inside the LIKE literals.
                string cautare = Cautare?.Replace("'", "''");
                // Two Commanda values share each catalog; any other value, such as Facturi, leaves
                // the list empty.
                if (Commanda.Equals("ARTICOLE") || Commanda.Equals("ARTICOLADD"))
                {
                    Title = "CATALOG ARTICOLE";
                    DataTable reader = await DS.GetDataDbAsync("SELECT id,denumire,stocReal AS param1,pret AS param2 FROM art_catalog WHERE denumire LIKE'%"+cautare+"%'");
                    foreach (DataRow rs in reader.Rows)
                    {
                        // Stock goes through HELP.FormatDouble with 3 and price with 2. Article
                        // rows set IsVisible true and IsTextVisible false, unlike customer and
                        // supplier rows.
                        Items.Add(new Item() { Id = int.Parse(rs["id"].ToString()), Denumire =rs["denumire"].ToString() ,LeftText=  "STOC : "+HELP.FormatDouble(rs["param1"].ToString(),3),RightText= "PRET : " + HELP.FormatDouble(rs["param2"].ToString(),2),IsVisible=true,IsTextVisible=false});
                    }
                }
                else if (Commanda.Equals("Clienti") || Commanda.Equals("ClientAdd"))
                {
                    Title = "CATALOG CLIENTI";
                    // Matches either the name or the CIF code, so a search for digits can find
                    // customers by cod.
                    DataTable reader = await DS.GetDataDbAsync("SELECT id,nume,oras,judet,adresa,cod,istva,sold FROM cli_catalog WHERE nume LIKE'%" + cautare+"%' OR cod LIKE'%"+cautare+"%'");
                    foreach (DataRow rs in reader.Rows)
                    {
                        string cod = rs["cod"].ToString();
                        if (rs["istva"].ToString().Equals("1")) { cod = "RO" + cod; }
                        Items.Add(new Item() { Id = int.Parse(rs[0].ToString()), Denumire = rs["nume"].ToString(), Description=rs["adresa"].ToString()+", "+rs["oras"].ToString()+", "+rs["judet"].ToString() ,LeftText="CIF : "+cod, RightText = "SOLD : "+HELP.FormatDouble(rs["sold"].ToString(),2) });
                    }
                }
                else if (Commanda.Equals("Furnizori") || Commanda.Equals("FurnizorAdd"))
                {
                    Title = "CATALOG FURNIZORI";
                    DataTable reader = await DS.GetDataDbAsync("SELECT id,nume,oras,judet,adresa,cod,istva,sold FROM furn_catalog WHERE nume LIKE'%" + cautare + "%' OR cod LIKE'%" + cautare + "%'");
                    foreach (DataRow rs in reader.Rows)
                    {
                        string cod = rs["cod"].ToString();
                        if (rs["istva"].ToString().Equals("1")) { cod = "RO" + cod; }
                        Items.Add(new Item() { Id = int.Parse(rs[0].ToString()), Denumire = rs["nume"].ToString(), Description = rs["adresa"].ToString() + ", " + rs["oras"].ToString() + ", " + rs["judet"].ToString(), LeftText = "CIF : " + cod, RightText = "SOLD : " + HELP.FormatDouble(rs["sold"].ToString(), 2) });
                    }
                }
                    
            }
            catch (Exception)
            {
               
            }
            finally
            {
                // Runs whether or not the query throws. Errors are otherwise ignored, and Items
                // keeps whatever rows were added before the failure.
                IsBusy = false;
            }
        }
        /// <summary>
        /// Called on every selection change, including null, which returns at once. In ARTICOLADD
        /// mode it adds the article, sends "AddComandModal" with "AddArt" to subscribers and
        /// navigates back; other modes do nothing.
        /// </summary>
        async void OnItemSelected(Item item)
        {
            if (item == null)
                return;
            if (Commanda.Equals("ARTICOLADD"))
            {
                await DS.AddArticolBon(item.Id);
                MessagingCenter.Send<object, string>(this, "AddComandModal", "AddArt");
                await Shell.Current.GoToAsync("..");              
            }
        }
    }
}
