/*
 * Backs a paged list screen whose content depends on the title of the current Shell item, which
 * the constructor reads once into Commanda. SetData picks one of five loaders by that title. Each
 * loader runs a query on a background task, fetches 20 rows starting at the FirstBatch offset,
 * turns them into Item objects in Items and advances the offset, so repeated "MORE" commands
 * append further pages. Selecting an item or the "ADD" command goes through OnItemSelected, which
 * navigates or adds an article depending on Commanda, and "CAUT" opens the search page with the
 * same Commanda. GetTipAct supplies the document-type captions used by the invoice, reception and
 * inventory loaders.
 */
using zalteno.Models;
using zalteno.Views;
using zalteno.Views.Common;
using zalteno.Views.Utilitare;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.ViewModels
{
    public class ComunModel : BaseViewModel
    {
        /// <summary>
        /// Title of the Shell item that was current when the model was built. It stays empty if
        /// reading that title throws; then SetData picks no loader and OnItemSelected only toggles
        /// IsBusy.
        /// </summary>
        private string Commanda = "";

        /// <summary>
        /// Row offset for the next page. It starts at 0 and grows by the number of rows each load
        /// returns: 20 after the first full page, 40 after the second, so the next query uses LIMIT
        /// 40,20. All loaders share it and nothing here resets it, and a value of 0 is also what
        /// makes a loader clear Items first.
        /// </summary>
        private int FirstBatch;

        private string _cautare;
        private Item _selectedItem;
        /// <summary>
        /// True by default; SetData sets it to false only for the Clienti and Furnizori catalogs.
        /// </summary>
        private bool _isIst = true;

        public string Cautare { get => _cautare; set => _cautare = value; }
        public bool IsIst { get => _isIst; set => SetProperty(ref _isIst, value); }
        public ICommand BtnCommand { get; set; }
        public ObservableCollection<Item> Items { get; }
        public Item SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                SetProperty(ref _selectedItem, value);
                // Only a non-null selection acts, passing the item's Id; clearing the selection
                // does nothing beyond SetProperty.
                if (_selectedItem != null)
                {
                    OnItemSelected(_selectedItem.Id);
                }
            }
        }

        public ComunModel()
        {
            BtnCommand = new Command<string>(CommandBtn);
            Items = new ObservableCollection<Item>();

            // If reading the Shell title throws, the exception is ignored and Commanda keeps its
            // empty default.
            try
            { Commanda = Shell.Current.CurrentItem.Title; } catch (Exception) { }

            // Loads the first page at once, since FirstBatch is still 0.
            SetData();
        }

        /// <summary>
        /// Handles the button command parameter. "ADD" opens the editor with id 0 and "CAUT" opens
        /// search. "MORE" fetches the next page only when no load is running, so two requests
        /// cannot read the same FirstBatch offset.
        /// </summary>
        private void CommandBtn(string cmd)
        {
            if (cmd.Equals("ADD")) { OnItemSelected(0); }
            else if (cmd.Equals("IST")) { }
            else if (cmd.Equals("CAUT")) { Cauta(); }
            else if (cmd.Equals("MORE")) { if (!IsBusy) { SetData(); } }
        }

        /// <summary>
        /// Dispatches on Commanda, and the catalog cases also set IsIst to false. An unmatched
        /// Commanda leaves the list and the title unchanged.
        /// </summary>
        private void SetData()
        {
            if (Commanda.Equals("Clienti")) { IsIst = false; Title = "CATALOG CLIENTI"; GetClienti(); }
            else if (Commanda.Equals("Furnizori")) { IsIst = false; Title = "CATALOG FURNIZORI"; GetFurnizori(); }
            else if (Commanda.Equals("Facturi")) { Title = "Facturi"; GetFacturi(); }
            else if (Commanda.Equals("Receptii")) { Title = "Receptii"; GetReceptii(); }
            else if (Commanda.Equals("Inventar")) { Title = "Inventare"; GetInventar(); }
        }

        /// <summary>
        /// Loads the next 20 customers from cli_catalog, ordered by name.
        /// </summary>
        private void GetClienti()
        {
            // Set before the task starts so that a "MORE" press during the load is ignored; the
            // task clears it again when it finishes.
            IsBusy = true;
            Task.Run(async () =>
            {
                try
                {
                    // Only the first page replaces the list; later pages append to it.
                    if (FirstBatch == 0) { Items.Clear(); }
                    // The offset and the fixed page size go into LIMIT offset,count, so the
                    // queries run as LIMIT 0,20, then LIMIT 20,20, and so on.
                    DataTable reader = await DS.GetDataDbAsync("SELECT id,nume,oras,judet,adresa,cod,istva,sold FROM cli_catalog " +
                        "ORDER BY nume ASC LIMIT " + FirstBatch + ",20");
                    int count = reader.Rows.Count;
                    if (count > 0)
                    {
                        // Advances by the rows actually returned. A short last page of 7 rows
                        // after 40 gives 47, and an empty result leaves the offset unchanged, so
                        // the next "MORE" asks for the same position again.
                        FirstBatch += count;
                        foreach (DataRow rs in reader.Rows)
                        {
                            string cod = rs["cod"].ToString();
                            // When istva is "1" the CIF gets an "RO" prefix, so cod 123456 is
                            // shown as "CIF : RO123456".
                            if (rs["istva"].ToString().Equals("1")) { cod = "RO" + cod; }
                            // Column 0 is id; the description joins address, town and county with
                            // commas.
                            Items.Add(new Item() { Id = int.Parse(rs[0].ToString()), Denumire = rs["nume"].ToString(), Description = rs["adresa"].ToString() + ", " + rs["oras"].ToString() + ", " + rs["judet"].ToString(), LeftText = "CIF : " + cod, RightText = "SOLD : " + HELP.FormatDouble(rs["sold"].ToString(), 2) });
                        }
                    }
                }
                catch (Exception ex) { await DS.WriteLogFile(ex.ToString(), Commanda); }
                // Runs after both a successful load and a logged failure, so the busy flag is
                // always cleared. The reset is posted to the main thread rather than set from the
                // background task.
                Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
            });
        }

        /// <summary>
        /// Same paging and row mapping as GetClienti, but it reads furn_catalog and shares the same
        /// FirstBatch offset.
        /// </summary>
        private void GetFurnizori()
        {
            IsBusy = true;
            Task.Run(async () =>
            {
                try
                {
                    if (FirstBatch == 0) { Items.Clear(); }
                    DataTable reader = await DS.GetDataDbAsync("SELECT id,nume,oras,judet,adresa,cod,istva,sold FROM furn_catalog " +
                        "ORDER BY nume ASC LIMIT " + FirstBatch + ",20");
                    int count = reader.Rows.Count;
                    if (count > 0)
                    {
                        FirstBatch += count;
                        foreach (DataRow rs in reader.Rows)
                        {
                            string cod = rs["cod"].ToString();
                            if (rs["istva"].ToString().Equals("1")) { cod = "RO" + cod; }
                            Items.Add(new Item() { Id = int.Parse(rs[0].ToString()), Denumire = rs["nume"].ToString(), Description = rs["adresa"].ToString() + ", " + rs["oras"].ToString() + ", " + rs["judet"].ToString(), LeftText = "CIF : " + cod, RightText = "SOLD : " + HELP.FormatDouble(rs["sold"].ToString(), 2) });
                        }
                    }
                }
                catch (Exception ex) { await DS.WriteLogFile(ex.ToString(), Commanda); }
                Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
            });
        }

        /// <summary>
        /// Loads the next 20 reg_miscari records with tipop=1 and a nonzero status, captioned
        /// through the Facturi branch of GetTipAct.
        /// </summary>
        private void GetFacturi()
        {
            IsBusy = true;
            Task.Run(async () =>
            {
                try
                {
                    if (FirstBatch == 0) { Items.Clear(); }
                    DataTable reader = await DS.GetDataDbAsync("SELECT id,denumire,dataact,tipact,issec,nract,inffact,status,valtot FROM reg_miscari " +
                        "WHERE tipop=1 AND status!=0 LIMIT " + FirstBatch + ",20");
                    int count = reader.Rows.Count;
                    if (count > 0)
                    {
                        FirstBatch += count;
                        foreach (DataRow rs in reader.Rows)
                        {
                            int status = int.Parse(rs["status"].ToString());//status
                            int isSec;
                            // A missing or non-numeric issec leaves isSec at 0, which labels the
                            // record SEDIU CENTRAL; any positive value gives PUNCT LUCRU.
                            int.TryParse(rs["issec"].ToString(), out isSec);
                            string LocLucru = "SEDIU CENTRAL";
                            string Adresa = "";
                            if (isSec > 0) { LocLucru = "PUNCT LUCRU"; }
                            // The caption joins the type name, the document number and the result
                            // of HELP.FormatData for dataact, giving for example "FACTURA FISCALA
                            // 15 din data :" followed by that result.
                            string Descriere = GetTipAct(int.Parse(rs["tipact"].ToString())) + " " + rs["nract"].ToString() + " din data :" + HELP.FormatData(rs["dataact"].ToString(), "yyyy-MM-dd HH:mm:ss", "dd/MM/yyyy");
                            string jso_info = rs["inffact"].ToString();
                            // inffact holds JSON. When it is empty or does not parse, Adresa stays
                            // empty and the row is still added.
                            if (!string.IsNullOrEmpty(jso_info))
                            {
                                try
                                {
                                    InfFact infFact = JsonConvert.DeserializeObject<InfFact>(jso_info);
                                    Adresa = infFact.adresa + ", " + infFact.oras + ", " + infFact.judet;
                                }
                                catch (Exception) { }
                            }
                            // The address built from inffact goes into Imagine. IsVisible is set
                            // only by the invoice and reception loaders.
                            Items.Add(new Item() { Id = int.Parse(rs[0].ToString()), Denumire = rs["denumire"].ToString(), Description = Descriere, LeftText = LocLucru, RightText = "VALOARE : " + HELP.FormatDouble(rs["valtot"].ToString(), 2), Imagine = Adresa, IsVisible = true });
                        }
                    }
                }
                catch (Exception ex) { await DS.WriteLogFile(ex.ToString(), Commanda); }
                Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
            });
        }

        /// <summary>
        /// Same as GetFacturi except for tipop=2; GetTipAct then uses the Receptii captions because
        /// Commanda is "Receptii".
        /// </summary>
        private void GetReceptii()
        {
            IsBusy = true;
            Task.Run(async () =>
            {
                try
                {
                    if (FirstBatch == 0) { Items.Clear(); }
                    DataTable reader = await DS.GetDataDbAsync("SELECT id,denumire,dataact,tipact,issec,nract,inffact,status,valtot FROM reg_miscari " +
                        "WHERE tipop=2 AND status!=0 LIMIT " + FirstBatch + ",20");
                    int count = reader.Rows.Count;
                    if (count > 0)
                    {
                        FirstBatch += count;
                        foreach (DataRow rs in reader.Rows)
                        {
                            int status = int.Parse(rs["status"].ToString());//status
                            int isSec;
                            int.TryParse(rs["issec"].ToString(), out isSec);
                            string LocLucru = "SEDIU CENTRAL";
                            string Adresa = "";
                            if (isSec > 0) { LocLucru = "PUNCT LUCRU"; }
                            string Descriere = GetTipAct(int.Parse(rs["tipact"].ToString())) + " " + rs["nract"].ToString() + " din data :" + HELP.FormatData(rs["dataact"].ToString(), "yyyy-MM-dd HH:mm:ss", "dd/MM/yyyy");
                            string jso_info = rs["inffact"].ToString();
                            if (!string.IsNullOrEmpty(jso_info))
                            {
                                try
                                {
                                    InfFact infFact = JsonConvert.DeserializeObject<InfFact>(jso_info);
                                    Adresa = infFact.adresa + ", " + infFact.oras + ", " + infFact.judet;
                                }
                                catch (Exception) { }
                            }
                            Items.Add(new Item() { Id = int.Parse(rs[0].ToString()), Denumire = rs["denumire"].ToString(), Description = Descriere, LeftText = LocLucru, RightText = "VALOARE : " + HELP.FormatDouble(rs["valtot"].ToString(), 2), Imagine = Adresa, IsVisible = true });
                        }
                    }
                }
                catch (Exception ex) { await DS.WriteLogFile(ex.ToString(), Commanda); }
                Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
            });
        }

        /// <summary>
        /// Loads the next 20 inventories, ordered by stare and then by dataInch. The caption comes
        /// from the tip column through the Inventar branch of GetTipAct.
        /// </summary>
        private void GetInventar()
        {
            IsBusy = true;
            Task.Run(async () =>
            {
                try
                {
                    if (FirstBatch == 0) { Items.Clear(); }
                    DataTable reader = await DS.GetDataDbAsync("SELECT id,dataDesc,dataInch,tip,stare FROM " +
                        "inv_inventar ORDER BY stare ASC,dataInch ASC LIMIT " + FirstBatch + ",20");
                    int count = reader.Rows.Count;
                    if (count > 0)
                    {
                        FirstBatch += count;
                        foreach (DataRow rs in reader.Rows)
                        {
                            string Descriere = GetTipAct(int.Parse(rs["tip"].ToString()));
                            string data = "";
                            // A stare of "1" shows the opening date from dataDesc; any other value
                            // shows the closing date from dataInch.
                            if (rs["stare"].ToString().Equals("1"))
                            {
                                data = "DESCHIS LA DATA : " + HELP.FormatData(rs["dataDesc"].ToString(), "yyyy-MM-dd HH:mm:ss", "dd/MM/yyyy");
                            }
                            else
                            {
                                data = "INCHIS LA DATA : " + App.HELP.FormatData(rs["dataInch"].ToString(), "yyyy-MM-dd HH:mm:ss", "dd/MM/yyyy");
                            }
                            Items.Add(new Item() { Id = int.Parse(rs[0].ToString()), Denumire = Descriere, Description = data });
                        }
                    }
                }
                catch (Exception ex) { await DS.WriteLogFile(ex.ToString(), Commanda); }
                Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
            });
        }

        /// <summary>
        /// Opens PageCautare with Commanda as a query parameter, which PageCautareModel receives
        /// through its QueryProperty.
        /// </summary>
        private async void Cauta()
        {
            await Shell.Current.GoToAsync($"{nameof(PageCautare)}?Commanda={Commanda}");
        }



        /// <summary>
        /// Shared by list selection, which passes the item Id, and the ADD button, which passes 0.
        /// With Commanda "ARTICOLADD" the id goes to DS.AddArticolBon and the page pops back. For
        /// the two catalogs it opens ClientEdit, for example
        /// ClientEdit?ItemId=0&amp;Commanda=Clienti for ADD. Any other Commanda only toggles
        /// IsBusy.
        /// </summary>
        private async void OnItemSelected(int id)
        {
            IsBusy = true;
            if (id < 0) { return; }

            if (Commanda.Equals("ARTICOLADD"))
            {
                await DS.AddArticolBon(id);
                await Shell.Current.GoToAsync("..");
            }
            else if (Commanda.Equals("Clienti") || Commanda.Equals("Furnizori"))
            {
                await Shell.Current.GoToAsync($"{nameof(ClientEdit)}?ItemId={id}&{nameof(Commanda)}={Commanda}");
            }

            IsBusy = false;
        }

        /// <summary>
        /// Maps a numeric type code to a caption, with a separate code table for each Commanda. Any
        /// code not listed, and any other Commanda, falls through to "FACTURA FISCALA"; Facturi
        /// code 1 and Inventar code 5 both return it.
        /// </summary>
        private string GetTipAct(int tip)
        {
            if (Commanda.Equals("Facturi"))
            {
                if (tip == 0) { return "FACTURA FISCALA"; }
                else if (tip == 3) { return "FACTURA PROFORMA"; }
                else if (tip == 4) { return "FACTURA STORNO"; }
                else if (tip == 8) { return "FACTURA LA BON FISCAL"; }
            }
            else if (Commanda.Equals("Receptii"))
            {
                if (tip == 1) { return "FACTURA FISCALA"; }
                else if (tip == 2) { return "AVIZ INSOTIRE"; }
                else if (tip == 3) { return "BON FISCAL"; }
                else if (tip == 4) { return "BON FISCAL CU CIF"; }
            }
            else if (Commanda.Equals("Inventar"))
            {
                if (tip == 0) { return "Inventar cu stoc faptic 0"; }
                else if (tip == 1) { return "Inventar cu stoc faptic = stoc scriptic"; }
                else if (tip == 2) { return "Inventar pe locatie"; }
                else if (tip == 3) { return "Inventar instant"; }
                else if (tip == 4) { return "Inventar articol"; }
            }
            return "FACTURA FISCALA";
        }
    }
}
