/*
 * Drives a multi-level settings screen by refilling one Items collection with a different menu or
 * database list, chosen by the string in OnLevel. Tapping an item sets SelectedItem, whose setter
 * runs ClickedItem. A non-numeric RightText becomes the new OnLevel and picks a builder, while a
 * numeric RightText is a row id handed to GoToPage, which picks a Shell route from OnLevel. GoBack
 * and OnAppearing both rebuild through LoadItem, so OnLevel must name the screen to come back to
 * before leaving the page. Settings dictionaries, department names and document series are cached
 * in fields, and picker choices are written into SET and saved through DS.SetItems.
 */
using zalteno.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace zalteno.Views.Settings
{
    public class SettingsPageModel : ViewModels.BaseViewModel
    {
        /// <summary>
        /// Keys of the nomenclature lists built by GetFromNom. LoadItem uses it to route reloads,
        /// and GoBack returns from any of them to the SetNom menu.
        /// </summary>
        private readonly string[] nomenccmd = new string[] { "DepArt", "UmArt", "AdmLiv", "ContCont", "NomPlata", "NomTva", "NomCont" };
        private readonly string[] seriiccmd = new string[] { "SerFact", "SerChit", "SerProf", "SerNir", "SetColArt", "TipVanz" };
        /// <summary>
        /// Holds the RightText of the last tapped item, not its display name, and is passed as the
        /// Title query value on the SetariModalComun route. After a row tap it is the row id, e.g.
        /// "4".
        /// </summary>
        private string Titlu = "";
        private bool _showbutton;
        private bool _showLoading;
        private bool _showadd;
        private Item _selected;
        /// <summary>
        /// SOC, SET and USR are filled by GetDefaults. Their indexers throw when a key is missing,
        /// and the builders that read them catch this inside their try blocks.
        /// </summary>
        private Dictionary<string, string> SOC;
        private Dictionary<string, string> SET;
        private Dictionary<string, string> USR;
        /// <summary>
        /// Maps department id to name. It is read from art_dep on the first SetPerif visit and then
        /// reused for the life of this view model.
        /// </summary>
        private Dictionary<string, string> Depart;
        /// <summary>
        /// Document series for the current company and station, cached by GetSoft. Null means they
        /// must be read again.
        /// </summary>
        private List<AdmSerii> Serii;

        /// <summary>
        /// Key of the screen now shown, empty for the root menu. It selects the builder in
        /// LoadItem, the parent in GoBack, the route in GoToPage and the SET key in
        /// OnSelectedPiker.
        /// </summary>
        private string OnLevel = "";
        private string PreLevel = "";

        /// <summary>
        /// Assigned from outside this class. ShowPiker uses it directly, so it must be set before a
        /// TipVanz or SetColArt item is tapped.
        /// </summary>
        public Picker Picker;
        public ICommand LoadItemsCommand { get; }
        public ICommand BackSettings { get; }
        /// <summary>
        /// Opens the editor for the current OnLevel with ItemId 0, the same id passed for levels
        /// that have no row.
        /// </summary>
        public ICommand AddComand { get; }

        /// <summary>
        /// The single list bound to the page. Every builder clears it and then refills it.
        /// </summary>
        public ObservableCollection<Item> Items { get; }
        public ObservableCollection<string> ListCont { get; set; }

        public Item SelectedItem
        {
            get => _selected;
            // ClickedItem runs on every assignment, including null. It is async void, so the
            // setter returns before any navigation or load has finished.
            set
            {
                SetProperty(ref _selected, value);
                ClickedItem();
            }
        }
        public bool ShowLoading
        {
            get => _showLoading;
            set => SetProperty(ref _showLoading, value);
        }
        public bool IsButton
        {
            get => _showbutton;
            set => SetProperty(ref _showbutton, value);
        }
        public bool IsAdd
        {
            get => _showadd;
            set => SetProperty(ref _showadd, value);
        }
        private int _selectedPiker = -1;
        /// <summary>
        /// -1 means no choice. Any other value saves the option at that index into SET through
        /// OnSelectedPiker.
        /// </summary>
        public int SelectedPiker { get => _selectedPiker; set { SetProperty(ref _selectedPiker, value); OnSelectedPiker(); } }

        public SettingsPageModel()
        {
            Items = new ObservableCollection<Item>();
            BackSettings = new Command(GoBack);
            LoadItemsCommand = new Command(async () => await LoadItem());
            AddComand = new Command(async () => await GoToPage("0"));
            // GetDefaults is async void and not awaited, so SET, SOC and USR are assigned only as
            // each DS call completes. AddItems fills the root menu at once without reading them.
            GetDefaults();
            AddItems();

        }
        private async void GetDefaults()
        {
            SET = await DS.GetItemsAsync("SET");
            SOC = await DS.GetItemsAsync("SOC");
            USR = await DS.GetItemsAsync("USR");
        }
        /// <summary>
        /// Rebuilds Items for the current OnLevel. Nomenclature keys and SetPerif go to GetFromNom.
        /// A key with no builder, such as the empty root key, SerFact or TipVanz, falls back to the
        /// root menu.
        /// </summary>
        private async Task LoadItem()
        {
            // The async void builders called below may refill the list after LoadItem has already
            // returned.
            Items.Clear();
            if (nomenccmd.Contains(OnLevel) || OnLevel.Equals("SetPerif"))
                await GetFromNom();
            else if (OnLevel.Equals("SetSoft"))
                GetSoft();
            else if (OnLevel.Equals("SetNom"))
                GetNome();
            else if (OnLevel.Equals("AdmUtil"))
                GetUtilizatori();
            else if (OnLevel.Equals("InfoSoft"))
                GetInfoSoft();
            else if (OnLevel.Equals("SetDb"))
                GetDatabase();
            else if (OnLevel.Equals("SetBanc"))
                GetBanca();
            else
                AddItems();

        }
        /// <summary>
        /// Moves OnLevel one step up. Nomenclature lists return to SetNom and InfoSoft returns to
        /// SetSoft. Every other level, including AdmUtil and the series and picker keys, returns to
        /// the root. The list is then rebuilt through the same command the page uses.
        /// </summary>
        private void GoBack()
        {
            if (nomenccmd.Contains(OnLevel))
                OnLevel = "SetNom";
            else if (OnLevel.Equals("InfoSoft"))
                OnLevel = "SetSoft";
            else
                OnLevel = "";
            LoadItemsCommand.Execute(null);
        }

        /// <summary>
        /// Routes a tap by RightText. A row id such as "7" leaves OnLevel on the list it came from,
        /// so the default branch can open that row with the list's route.
        /// </summary>
        private async void ClickedItem()
        {

            if (SelectedItem == null)
                return;

            // TryParse leaves nrCom at 0 when parsing fails. Menu keys like "SetDb" and an empty
            // RightText therefore both count as non-numeric, and an empty RightText sets OnLevel
            // to empty.
            int.TryParse(SelectedItem.RightText, out int nrCom);
            if (nrCom < 1)
                OnLevel = SelectedItem.RightText;
            Titlu = SelectedItem.RightText;
            switch (SelectedItem.RightText)
            {
                case "SetDb":
                    GetDatabase();

                    break;
                // OnLevel is already SetServ here, which makes GoToPage choose the SetariServer
                // route. That route does not use the id.
                case "SetServ":
                    await GoToPage("0");
                    break;
                case "SetBanc":
                    GetBanca();
                    break;
                case "UmArt":
                case "NomCont":
                case "DepArt":
                case "AdmLiv":
                case "NomTva":
                case "ContCont":
                case "NomPlata":
                case "SetPerif":
                    await GetFromNom();
                    // Title is set after the list loads because GetFromNom does not set it.
                    // SelectedItem still points to the tapped menu entry even though Items was
                    // cleared.
                    Title = SelectedItem.Denumire;
                    break;
                // Opens the shared editor with Commanda set to the series key, e.g.
                // SetariModalComun?ItemId=0&Commanda=SerFact&Title=SerFact.
                case "SerFact":
                case "SerChit":
                case "SerProf":
                case "SerNir":
                    Title = SelectedItem.Denumire;
                    // The series are read again when software settings show after the edit.
                    Serii = null;

                    await GoToPage("0");
                    break;
                case "SetSoft":
                    GetSoft();
                    break;
                case "SetNom":
                    GetNome();
                    break;
                case "InfoSoft":
                    GetInfoSoft();
                    break;
                case "AdmUtil":
                    GetUtilizatori();
                    break;
                case "SetFisc":
                    // OnLevel is SetFisc, so this opens SetariEchipamente with ItemId 1 and
                    // Commanda SetFisc.
                    await GoToPage("1");
                    break;
                case "SetSoc":
                    await GoToPage("0");
                    break;
                // The lines above set OnLevel to the command name, and SetDb is restored here. A
                // later LoadItem then rebuilds the database menu instead of falling back to the
                // root.
                case "ResetDb":
                case "BackupDb":
                case "ReinstalDb":
                    Title = SelectedItem.Denumire;
                    OnLevel = "SetDb";
                    await DS.IntretinereDb(SelectedItem.RightText);
                    break;
                // OnLevel is reset to SetBanc so GoToPage uses the SetariTerminal route. The
                // display name, e.g. "Smart Pay", is passed as ItemId rather than the key.
                case "SmartPay":
                case "DatecsPay":
                case "VivaWallet":
                    OnLevel = "SetBanc";
                    await GoToPage(SelectedItem.Denumire);
                    break;
                // OnLevel stays on TipVanz or SetColArt while the picker is open, because
                // OnSelectedPiker chooses the SET key from it.
                case "TipVanz":
                case "SetColArt":
                    ShowPiker(SelectedItem.RightText);
                    break;
                // Reached by row ids from a loaded list and by keys with no case here. Only a
                // positive number navigates, using the list key still held in OnLevel: OnLevel
                // AdmUtil with id 7 opens SetariUtilizator?ItemId=7.
                default:
                    if (nrCom > 0)
                        await GoToPage(SelectedItem.RightText);
                    break;
            }
        }
        /// <summary>
        /// Fills Items from the table behind the current key, with one early-returning branch per
        /// key. Each row becomes an Item whose RightText is the row id, so a tap opens that record.
        /// IsToggled is true for an enabled row: disabled columns count "0" as on, while activ,
        /// inuse and is_opt count "1". Errors are logged under GetNom, and finally clears IsBusy.
        /// </summary>
        private async Task GetFromNom()
        {
            // Only the branches whose lists accept new entries turn IsAdd on. NomPlata and NomTva
            // leave it off.
            IsAdd = false;
            PreLevel = "SetNom";
            IsBusy = true;
            try
            {
                Items.Clear();

                if (OnLevel.Equals("DepArt"))
                {
                    IsAdd = true;
                    DataTable dt = await DS.GetDataDbAsync("SELECT id,nume,disabled FROM art_dep");
                    foreach (DataRow dr in dt.Rows)
                    {
                        Items.Add(new Item { RightText = dr["id"].ToString(), Denumire = dr["nume"].ToString(), IsToggled = dr["disabled"].ToString().Equals("0"), IsVisible = true, IsTextVisible = false });
                    }
                    return;
                }
                if (OnLevel.Equals("AdmLiv"))
                {
                    IsAdd = true;
                    DataTable dt = await DS.GetDataDbAsync("SELECT id,nume,activ FROM adm_terti");
                    foreach (DataRow dr in dt.Rows)
                    {
                        Items.Add(new Item { RightText = dr["id"].ToString(), Denumire = dr["nume"].ToString(), IsToggled = dr["activ"].ToString().Equals("1"), IsVisible = true, IsTextVisible = false });
                    }
                    return;
                }
                if (OnLevel.Equals("ContCont"))
                {
                    IsAdd = true;
                    DataTable dt = await DS.GetDataDbAsync("SELECT id,denumire,inuse FROM adm_servicii");
                    foreach (DataRow dr in dt.Rows)
                    {
                        Items.Add(new Item { RightText = dr["id"].ToString(), Denumire = dr["denumire"].ToString(), IsToggled = dr["inuse"].ToString().Equals("1"), IsVisible = true, IsTextVisible = false });
                    }
                    return;
                }
                if (OnLevel.Equals("UmArt"))
                {
                    IsAdd = true;
                    DataTable dt = await DS.GetDataDbAsync("SELECT id,denumire,disabled FROM adm_nomenc WHERE tip='UM'");
                    foreach (DataRow dr in dt.Rows)
                    {
                        Items.Add(new Item { RightText = dr["id"].ToString(), Denumire = dr["denumire"].ToString(), IsToggled = dr["disabled"].ToString().Equals("0"), IsVisible = true, IsTextVisible = false });
                    }
                    return;
                }
                if (OnLevel.Equals("NomPlata"))
                {
                    DataTable dt = await DS.GetDataDbAsync("SELECT id,valoare,is_opt FROM adm_nomenc WHERE tip='TIPPLATIPOS'");
                    foreach (DataRow dr in dt.Rows)
                    {
                        Items.Add(new Item { RightText = dr["id"].ToString(), Denumire = dr["valoare"].ToString(), IsToggled = dr["is_opt"].ToString().Equals("1"), IsVisible = true, IsTextVisible = false });
                    }
                    return;
                }
                if (OnLevel.Equals("NomTva"))
                {
                    DataTable dt = await DS.GetDataDbAsync("SELECT id,denumire,valoare,disabled FROM adm_nomenc WHERE tip='COTE TVA'");
                    foreach (DataRow dr in dt.Rows)
                    {
                        // The label joins name and rate: denumire "A" and valoare "19" give "COTA
                        // TVA A( 19 )".
                        Items.Add(new Item { RightText = dr["id"].ToString(), Denumire = "COTA TVA " + dr["denumire"].ToString() + "( " + dr["valoare"].ToString() + " )", IsToggled = dr["disabled"].ToString().Equals("0"), IsVisible = true, IsTextVisible = false });
                    }
                    return;
                }
                if (OnLevel.Equals("NomCont"))
                {
                    IsAdd = true;
                    DataTable dt = await DS.GetDataDbAsync("SELECT id,denumire,disabled FROM adm_nomenc WHERE tip='CONTURI'");
                    foreach (DataRow dr in dt.Rows)
                    {
                        Items.Add(new Item { RightText = dr["id"].ToString(), Denumire = dr["denumire"].ToString(), IsToggled = dr["disabled"].ToString().Equals("0"), IsVisible = true, IsTextVisible = false });
                    }
                    return;
                }
                if (OnLevel.Equals("SetPerif"))
                {
                    IsAdd = true;
                    IsButton = true;
                    Items.Clear();
                    // Departments are read only while the cache is null, and later visits reuse
                    // the same map.
                    if (Depart == null)
                    {
                        Depart = new Dictionary<string, string>();
                        DataTable d = await DS.GetDataDbAsync("SELECT id,nume FROM art_dep");
                        foreach (DataRow dr in d.Rows)
                            Depart.Add(dr["id"].ToString(), dr["nume"].ToString());
                    }
                    // Only equipment with isfisc=0 is listed here. SetFisc reaches the fiscal
                    // device through its own route.
                    DataTable dt = await DS.GetDataDbAsync("SELECT id,tip,model,modlucru FROM adm_echipamente WHERE isfisc=0");
                    foreach (DataRow dr in dt.Rows)
                    {
                        string numeDep = "";
                        bool isdep = false;
                        // For a SECTIE device, modlucru holds comma-separated department ids.
                        // Split does not trim, so ids must match keys exactly: "1,3" with
                        // departments 1 Bar and 3 Terasa gives "Bar ,Terasa ,", but "1, 3" matches
                        // only 1. Names follow the order of Depart, not of modlucru.
                        if (dr["tip"].Equals("SECTIE") && dr["modlucru"].ToString() != "")
                        {
                            isdep = true;
                            var s = dr["modlucru"].ToString().Split(',');
                            foreach (KeyValuePair<string, string> item in Depart)
                            {
                                if (s.Contains(item.Key))
                                    numeDep += item.Value + " ,";
                            }
                        }

                        // IsTextVisible shows the department names only for section devices.
                        Items.Add(new Item { RightText = dr["id"].ToString(), Denumire = dr["tip"].ToString() + " " + dr["model"].ToString(), Description = numeDep, IsTextVisible = isdep });
                    }
                    return;
                }


            }
            catch (Exception ex) { await DS.WriteLogFile(ex.ToString(), "GetNom"); }
            finally { IsBusy = false; }
        }
        /// <summary>
        /// Lists users whose level is at or below the current user's level in USR, with that level
        /// quoted as text and single quotes doubled. A missing level key or an unassigned USR
        /// throws inside try. The error is only logged under AdmUtil, and the list stays empty.
        /// IsToggled is true when ban is "0".
        /// </summary>
        private async void GetUtilizatori()
        {
            IsBusy = true;
            try
            {
                Items.Clear();
                IsAdd = true;
                PreLevel = "AdmUtil";
                DataTable dt = await DS.GetDataDbAsync("SELECT id,nume,prenume,ban FROM adm_utilizatori WHERE level <='" + (USR["level"] ?? "").Replace("'", "''") + "'");
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        Items.Add(new Item { RightText = dr["id"].ToString(), Denumire = dr["nume"].ToString() + " " + dr["prenume"].ToString(), IsToggled = dr["ban"].ToString().Equals("0"), IsVisible = true, IsTextVisible = false });
                    }
                }
            }
            catch (Exception ex) { await DS.WriteLogFile(ex.ToString(), "AdmUtil"); }
            finally { IsBusy = false; }
        }
        /// <summary>
        /// Builds the fixed nomenclature menu. Its keys match GetFromNom's branches except AdmUtil,
        /// which GetUtilizatori handles. AdmUtil is not in nomenccmd, so Back from the user list
        /// goes to the root, not here.
        /// </summary>
        private void GetNome()
        {
            PreLevel = "SetNom";
            IsBusy = true;
            Title = "Nomenclatoare";
            PreLevel = "";
            IsButton = true;
            IsAdd = false;
            try
            {
                Items.Clear();
                Items.Add(new Item { RightText = "DepArt", Denumire = "Departamente", Description = "Administrarea departamentelor de articole" });
                Items.Add(new Item { RightText = "UmArt", Denumire = "Unitati de masura", Description = "Administrarea Unitatilor de masura" });
                Items.Add(new Item { RightText = "AdmUtil", Denumire = "Utilizatori", Description = "Administrarea Utilizatorilor" });
                Items.Add(new Item { RightText = "AdmLiv", Denumire = "Livratori", Description = "Administrarea Livratorilor" });
                Items.Add(new Item { RightText = "ContCont", Denumire = "Conturi contabile", Description = "Administrarea Conturilor contabile" });
                Items.Add(new Item { RightText = "NomPlata", Denumire = "Forme incasare POS", Description = "Administrarea formrlor de plata" });
                Items.Add(new Item { RightText = "NomTva", Denumire = "Cote de tva", Description = "Administrarea Cotelor de tva" });
                Items.Add(new Item { RightText = "NomCont", Denumire = "Conturi Utilizatori", Description = "Administrarea Drepturiilor Utilizatorilor" });

            }
            catch (Exception) { return; }
            finally { IsBusy = false; }
        }
        /// <summary>
        /// Builds the database maintenance menu, and ClickedItem passes its three command keys to
        /// DS.IntretinereDb. The last entry only shows the size from Database.GetDBSize. Its
        /// RightText is empty, so a tap on it opens nothing.
        /// </summary>
        private void GetDatabase()
        {
            PreLevel = "";
            IsBusy = true;
            IsButton = true;
            IsAdd = false;
            Title = "Database";
            try
            {
                Items.Clear();
                Items.Add(new Item { RightText = "ReinstalDb", Denumire = "Restaurare Baza de date", Description = "Restaurare ultima salvare disponibila conform setariilor. ATENTIE SE POT PIERDE DATE." });
                Items.Add(new Item { RightText = "BackupDb", Denumire = "Backup Baza de date", Description = "Efectuare backup baza de date." });
                Items.Add(new Item { RightText = "ResetDb", Denumire = "Reinitiaza Baza de Date", Description = "Stergerea Bazei de Date curenta si instalarea unei baze goale. ATENTIE SE POT PIERDE DATE." });
                Items.Add(new Item { RightText = "", Denumire = "Dimensiune baza de date", Description = zalteno.Services.Database.GetDBSize.ToString() });
            }
            catch (Exception) { return; }
            finally { IsBusy = false; }
        }
        /// <summary>
        /// Lists the three card payment processors, each of which opens SetariTerminal through
        /// ClickedItem. All start untoggled, so this list does not show the current choice.
        /// </summary>
        private void GetBanca()
        {
            PreLevel = "";
            IsBusy = true;
            IsButton = true;
            IsAdd = false;
            Title = "Setari Terminal Bancar";
            try
            {
                Items.Clear();
                Items.Add(new Item { RightText = "SmartPay", Denumire = "Smart Pay", Description="Plata cu cardul se va procesa prin SmartPay Transilvania" ,IsVisible=true,IsToggled=false});
                Items.Add(new Item { RightText = "DatecsPay", Denumire = "Datecs Pay", Description="Plata cu cardul se va procesa prin Datecs Pay" , IsVisible = true, IsToggled = false });
                Items.Add(new Item { RightText = "VivaWallet", Denumire = "Viva Wallet", Description="Plata cu cardul se va procesa prin Viva Wallet" , IsVisible = true, IsToggled = false });
            }
            catch (Exception) { return; }
            finally { IsBusy = false; }

        }
        /// <summary>
        /// Builds the software settings menu. Series are read for the company id in SOC and the
        /// station number nrpos in SET, and a value that does not parse puts 0 in the query. When
        /// several rows share a tip, the last one read wins. A tip with no row shows Nedefinite,
        /// and a found one shows serie and current number, e.g. "A - 15".
        /// </summary>
        private async void GetSoft()
        {
            PreLevel = "";
            IsBusy = true;
            Title = "Setari Software";
            IsButton = true;
            IsAdd = false;
            string SF = "Nedefinite";
            string SC = "Nedefinite";
            string SP = "Nedefinite";
            string SN = "Nedefinite";

            try
            {
                // Series are loaded once and read again after a series is opened for editing.
                if (Serii == null)
                {
                    Serii = new List<AdmSerii>();
                    long.TryParse(SOC["id"], out long idEmitent);
                    long.TryParse(SET["nrpos"], out long idStatie);
                    DataTable d = await DS.GetDataDbAsync(
                        "SELECT " +
                        "idserie," +
                        "serie," +
                        "curentserie," +
                        "tip " +
                        "FROM " +
                        "adm_serii " +
                        "WHERE id_emitent=" + idEmitent + " AND idstatie=" + idStatie);
                    // idserie must be an integer in every row. int.Parse throws otherwise, the
                    // catch logs it and returns, and the list is left unchanged.
                    foreach (DataRow dr in d.Rows)
                        Serii.Add(new AdmSerii
                        {
                            idserie = int.Parse(dr["idserie"].ToString()),
                            serie = dr["serie"].ToString(),
                            curentserie = dr["curentserie"].ToString(),
                            tip = dr["tip"].ToString()
                        });
                }
                foreach (AdmSerii i in Serii)
                {
                    if (i.tip.Equals("Facturi"))
                        SF = i.serie + " - " + i.curentserie;
                    if (i.tip.Equals("Chitante"))
                        SC = i.serie + " - " + i.curentserie;
                    if (i.tip.Equals("Proforme"))
                        SP = i.serie + " - " + i.curentserie;
                    if (i.tip.Equals("Niruri"))
                        SN = i.serie + " - " + i.curentserie;
                }
                Items.Clear();
                Items.Add(new Item { RightText = "SerFact", Denumire = "Serii facturi", Description = SF });
                Items.Add(new Item { RightText = "SerChit", Denumire = "Serii chitante", Description = SC });
                Items.Add(new Item { RightText = "SerProf", Denumire = "Serii proforme", Description = SP });
                Items.Add(new Item { RightText = "SerNir", Denumire = "Serii receptii", Description = SN });
                // The picker writes these two SET values through OnSelectedPiker, so the next
                // rebuild shows the new choice.
                Items.Add(new Item { RightText = "SetColArt", Denumire = "Coloane afisare articole grid", Description = SET["nrrand"] });
                Items.Add(new Item { RightText = "TipVanz", Denumire = "Interfata vanzare", Description = SET["interfata"] });
                Items.Add(new Item { RightText = "InfoSoft", Denumire = "Info software", Description = "Informatii despre software" });
            }
            // A failed load is not kept, so the next opening reads the series again.
            catch (Exception ex) { Serii = null; await DS.WriteLogFile(ex.ToString(), "SetSoft"); return; }
            finally { IsBusy = false; }
        }
        /// <summary>
        /// Shows read-only system and licence data. Every RightText is empty, so taps open nothing.
        /// A missing SET key makes the catch return silently, and the entries already added stay.
        /// </summary>
        private void GetInfoSoft()
        {
            PreLevel = "";
            IsBusy = true;
            IsButton = true;
            IsAdd = false;
            Title = "Info Software";
            try
            {
                Items.Clear();
                Items.Add(new Item { RightText = "", Denumire = "Versiune Soft", Description = SET["version"] });

                Items.Add(new Item { RightText = "", Denumire = "Versiune Baza de date", Description = SET["dbversion"] });
                Items.Add(new Item { RightText = "", Denumire = "Versiune api back end", Description = "1.0.33" });
                Items.Add(new Item { RightText = "", Denumire = "Identificator sistem", Description = SET["identif"] });
                Items.Add(new Item { RightText = "", Denumire = "Cheie Licenta", Description = SET["licenta"] });
                // Licence type and expiry come from Preferences, not SET. When no value is stored,
                // they show Demo and an empty date.
                Items.Add(new Item { RightText = "", Denumire = "Tip Licenta", Description = Preferences.Get("TipLicenta", "Demo") });
                Items.Add(new Item { RightText = "", Denumire = "Data expirare licenta", Description = Preferences.Get("DataLicenta", "") });
            }
            catch (Exception) { return; }
            finally { IsBusy = false; }
        }
        /// <summary>
        /// Builds the root menu, the fallback for any OnLevel without a builder. IsButton is set
        /// false only here. GetNome, GetDatabase, GetBanca, GetSoft, GetInfoSoft and the SetPerif
        /// branch set it true.
        /// </summary>
        private async void AddItems()
        {
            PreLevel = "";
            IsBusy = true;
            IsButton = false;
            IsAdd = false;
            Title = "Setari";
            try
            {
                Items.Clear();
                Items.Add(new Item { RightText = "SetFisc", Denumire = "Echipament Fiscal", Description = "Configurari echipament fiscal" });
                Items.Add(new Item { RightText = "SetSoc", Denumire = "Setari Firma", Description = "Configurari informatii firma" });
                Items.Add(new Item { RightText = "SetDb", Denumire = "Setari baza de date", Description = "Configurari Backup si Baza de date" });
                Items.Add(new Item { RightText = "SetServ", Denumire = "Setari Server", Description = "Transmiterea si receptionarea datelor intre terminal si servarul principal" });
                Items.Add(new Item { RightText = "SetNom", Denumire = "Nomenclatoare", Description = "Adaugare/Editare nomenclatoare" });
                Items.Add(new Item { RightText = "SetBanc", Denumire = "Terminal bancar", Description= "Setari terminalul bancar.\nPlata cu cardul se va procesa automat prin optiunea aleasa" });
                Items.Add(new Item { RightText = "SetPerif", Denumire = "Periferice", Description = "Configurari Echipament periferice" });
                Items.Add(new Item { RightText = "SetSoft", Denumire = "Software", Description = "Informatii Software" });


            }
            catch (Exception e) { await DS.WriteLogFile(e.ToString(), "ERROR"); }
            finally { IsBusy = false; }
        }
        /// <summary>
        /// Navigates to the editor that matches OnLevel, passing id as ItemId. For NomTva it opens
        /// nothing, for both row taps and the add command. Any level not listed, such as DepArt or
        /// SerFact, goes to SetariModalComun: OnLevel DepArt, id 4 and Titlu 4 give
        /// SetariModalComun?ItemId=4&amp;Commanda=DepArt&amp;Title=4. ShowLoading is cleared only
        /// after GoToAsync completes.
        /// </summary>
        private async Task GoToPage(string id)
        {
            if (OnLevel.Equals("NomTva"))
                return;
            ShowLoading = true;
            if (OnLevel.Equals("AdmUtil"))
                await Shell.Current.GoToAsync($"SetariUtilizator?ItemId={id}");
            else
            if (OnLevel.Equals("SetSoc"))
                await Shell.Current.GoToAsync($"SetariSocietate");
            else
            if (OnLevel.Equals("SetServ"))
                await Shell.Current.GoToAsync($"SetariServer");
            else
            if (OnLevel.Equals("ContCont"))
                await Shell.Current.GoToAsync($"SetariContCont?ItemId={id}");
            else
            if (OnLevel.Equals("SetFisc") || OnLevel.Equals("SetPerif"))
                await Shell.Current.GoToAsync($"SetariEchipamente?ItemId={id}&Commanda={OnLevel}");
            else
            if (OnLevel.Equals("SetBanc"))
                await Shell.Current.GoToAsync($"SetariTerminal?ItemId={id}");
            else
                await Shell.Current.GoToAsync($"SetariModalComun?ItemId={id}&Commanda={OnLevel}&Title={Titlu}");
            ShowLoading = false;
        }

        /// <summary>
        /// Fills ListCont with the options for ce and opens Picker by focusing it. TipVanz gets the
        /// three sale interfaces, and any other value gets column counts 2 to 5. ListCont is reused
        /// after its first creation, so later calls keep the same collection as ItemsSource.
        /// </summary>
        private void ShowPiker(string ce)
        {
            if (ListCont == null)
                ListCont = new ObservableCollection<string>();
            else
                ListCont.Clear();
            if (ce.Equals("TipVanz"))
            {
                Picker.Title = "Interfata Vanzare";
                ListCont.Add("FAST FOOD");
                ListCont.Add("RESTAURANT");
                ListCont.Add("MAGAZIN");
            }
            else
            {
                Picker.Title = "Numar Articole";
                ListCont.Add("2");
                ListCont.Add("3");
                ListCont.Add("4");
                ListCont.Add("5");
            }
            Picker.ItemsSource = ListCont;
            Picker.Focus();
        }

        /// <summary>
        /// Saves the picked option into SET under the key that matches OnLevel: SetColArt with
        /// index 1 stores "3" in nrrand. SET is then saved whole through DS.SetItems, even when
        /// OnLevel matches neither key. The index must fall inside the ListCont that ShowPiker
        /// filled for the same OnLevel.
        /// </summary>
        private void OnSelectedPiker()
        {
            if (SelectedPiker < 0)
                return;
            string ceva = ListCont[SelectedPiker];
            if (OnLevel.Equals("SetColArt"))
                SET["nrrand"] = ceva;
            else if (OnLevel.Equals("TipVanz"))
                SET["interfata"] = ceva;
            DS.SetItems("SET", SET);

        }

        /// <summary>
        /// Runs when the page shows, including on return from an editor. It rebuilds the current
        /// OnLevel and then clears the selection, and ClickedItem returns at once for null.
        /// </summary>
        public async void OnAppearing()
        {
            IsBusy = true;
            await LoadItem();
            SelectedItem = null;
        }
    }


}
