/*
 * Runs a point-of-sale screen. Construction loads settings, delivery partners, non-fiscal devices
 * and per-level button rights, then fills the open receipt and the departments into collections
 * bound to the page. Choosing a department reloads its articles. Choosing an article asks the data
 * store to add it, then rebuilds the visible lines and TotalBon. Payments go from the keypad
 * buffer SumaPlata through PlataClick into AddPlata, which lowers RestPlata and marks that payment
 * key as used; the discount key (Uid 9) goes through a modal page whose result returns by the
 * "AddComandModal" message. Voids without the needed right go through a supervisor PIN page whose
 * answer arrives as "ConfSuper", with CurentVoid holding what is pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using zalteno.Models;
using zalteno.Services;
using Xamarin.Forms;

namespace zalteno.ViewModels
{
    public class PosViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplied by the page; ShowLivratori does nothing while it is null, and OnSelectedPiker
        /// unfocuses it once a partner is chosen.
        /// </summary>
        public Picker Picker;
        bool isBusy = false;
        bool _showUser;
        bool _isPlata;
        bool _isVanzare = true;
        bool _isBon = true;
        bool _isMasa;
        /// <summary>
        /// Set from the access rights in SetData; while false, VoidArt asks for a supervisor PIN
        /// instead of a plain confirmation.
        /// </summary>
        public bool IsVoidArt = false;
        public bool IsAnulBon = false;
        public bool IsDiscTot = false;
        /// <summary>
        /// A positive value is the receipt line id waiting for the supervisor's answer, -2 is read
        /// as a pending receipt cancellation, and 0 means nothing is pending.
        /// </summary>
        public int CurentVoid = 0;
        string title = string.Empty;
        bool _btnLiv = true;
        bool _btnCantar = false;
        bool _btnNota = false;
        bool _btnRapX;
        bool _btnRapZ;
        bool _btnSume;
        bool _btnDisc;
        bool _btnSertar;
        /// <summary>
        /// Quantity and discount are kept as display strings; GetArticoleBon puts back these same
        /// defaults on every rebuild.
        /// </summary>
        string _cant = "1.000";
        string _disc = "0.00";
        int _coloane = 3;
        double _totalBon = 0;
        double _restPlata = 0;
        /// <summary>
        /// Keypad buffer that TastClick builds one key at a time; PlataClick parses it, and it is
        /// emptied after each recorded payment or rejected attempt.
        /// </summary>
        string _sumaPlata = "";
        string _txtBtnAnul = "ANULEAZA BON";
        Item _selectedDep = null;
        Item _selectedArt = null;
        Bon _selectedBon = null;
        Item _selectedPiker = null;
        /// <summary>
        /// Filled by SetData with one entry per non-fiscal device row, whatever its type.
        /// </summary>
        private List<AdmPeriferic> PERIF = new List<AdmPeriferic> { };

        /// <summary>
        /// Resolved through DependencyService on each access rather than stored in a field.
        /// </summary>
        public IDataStore DS { get => DependencyService.Get<IDataStore>(); }
        public AlerteCLass ALERT { get => DependencyService.Get<AlerteCLass>(); }
        IHelp HELP => DependencyService.Get<IHelp>();

        //statements
        public PosViewModel()
        {
            Alerte = this.ALERT.ListaAlerte;

            MeniuCommand = new Command(x => { Shell.Current.FlyoutIsPresented = true; });
            BackCommand = new Command(x => { Shell.Current.GoToAsync(".."); });
            ShowModal = new Command(x => { Shell.Current.GoToAsync("ModalComun"); });
            DeleteAlerta = new Command<int>(x => { ALERT.RemoveAlert(x); });
            // Each button passes its CommandParameter straight to a handler: a key string, a
            // payment key Uid, an option name, or a receipt line id.
            BtnTastClick = new Command<string>(TastClick);
            BtnPlataClick = new Command<int>(PlataClick);
            PosBtnOpt = new Command<string>(ExecCmdBtn);
            PosBtnVoid = new Command<int>(VoidArt);
            PosBtnInfo = new Command<int>(InfoArt);
            PosBtnModif = new Command<int>(ModifArt);

            Depart = new ObservableCollection<Item>();
            Articole = new ObservableCollection<Item>();
            ArticoleBon = new ObservableCollection<ArticoleBon>();
            PlatiBon = new ObservableCollection<Tastatura>();
            Livratori = new ObservableCollection<Item>();

            // The modal page reports which command it finished, and SetCmdModal reads the result
            // from the store.
            MessagingCenter.Subscribe<object, string>(this,"AddComandModal",(sender, ce) => {
                this.SetCmdModal(ce);
            });
            // Supervisor PIN answer. A positive CurentVoid means a line void is pending, and -2
            // means a receipt cancellation; AnulareBon clears CurentVoid only after the store
            // closes the receipt.
            MessagingCenter.Subscribe<object, bool>(this,"ConfSuper",(sender, ok) => {
                if (CurentVoid > 0)
                {
                    ConfVoid(CurentVoid, ok);
                    // Cleared whether or not the supervisor accepted, so a later PIN answer cannot
                    // void the same line again.
                    CurentVoid = 0;
                }
                if(CurentVoid == -2)
                {
                    AnulareBon(ok);
                }
            });
            // Loading is queued on the main thread, so the constructor returns before any data is
            // present.
            SetData();
        }        
        /// <summary>
        /// Loads settings, delivery partners, devices and access rights on the main thread, which
        /// the bound lists and properties belong to. Departments and the open receipt are loaded
        /// only on the first pass.
        /// </summary>
        void SetData()
        {
            // Device buttons stay hidden until the loaded data shows they apply; BtnLiv starts
            // true but is only turned back on if active partners exist.
            this.BtnLiv = false;
            this.BtnCantar = false;
            this.BtnNota = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                var usrlvl = await this.DS.GetItemAsync("USR", "level");                
                var setdata = await this.DS.GetItemsAsync("SET");
                
                // The grid column count comes from the "nrrand" setting. A missing key or a value
                // that is not an integer throws, and that stops the rest of this loading.
                this.NumarColoane = int.Parse(setdata["nrrand"]);

                var terti = await this.DS.GetDataDbAsync("SELECT id,nume FROM adm_terti WHERE activ = 1");
                // The partner list is cleared and refilled only when active rows exist; with none,
                // BtnLiv stays false and the list keeps what it had.
                if (terti.Rows.Count > 0)
                {
                    this.BtnLiv = true;
                    this.Livratori.Clear();
                    foreach (DataRow drt in terti.Rows)
                    {
                        this.Livratori.Add(new Item { Id = int.Parse(drt[0].ToString()), Denumire = drt[1].ToString() });
                    }
                }
                //APARATE
                DataTable dp = await this.DS.GetDataDbAsync("SELECT * FROM adm_echipamente WHERE isfisc = 0");
                if (dp.Rows.Count > 0)
                {
                    foreach (DataRow drp in dp.Rows)
                    {
                        var tip = drp["tip"].ToString();
                        var model = drp["model"].ToString();
                        // A CANTAR row shows the scale button and an IMPRIMANTA row of model NOTE
                        // shows the note button; every row is still stored in PERIF.
                        if (tip.Equals("CANTAR"))
                        {
                            this.BtnCantar = true;
                        }
                        if (tip.Equals("IMPRIMANTA") && model.Equals("NOTE"))
                        {
                            this.BtnNota = true;
                        }
                        // The id, viteza and portconex fields go through int.Parse, so an empty or
                        // non-numeric value throws here.
                        this.PERIF.Add(new AdmPeriferic
                        {
                            id = int.Parse(drp["id"].ToString()),
                            tip = tip,
                            model = model,
                            conex = drp["conex"].ToString(),
                            port = drp["port"].ToString(),
                            viteza = int.Parse(drp["viteza"].ToString()),
                            modlucru = drp["modlucru"].ToString(),
                            ipcasa = drp["ipcasa"].ToString(),
                            portconex = int.Parse(drp["portconex"].ToString()),
                            portblue = drp["portblue"].ToString()
                        });
                    }
                }
                //acces buttons
                if (!string.IsNullOrEmpty(usrlvl) && usrlvl.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                {
                    var BTNLIST = await this.DS.GetDataDbAsync("SELECT id,btn_id," + usrlvl + " FROM adm_acces WHERE tip='x'");
                    foreach (DataRow dr in BTNLIST.Rows)
                    {                    
                        // Column 2 is the level's own column, and only the text "1" grants the
                        // right. Rows with unknown btn_id values are ignored, and if a btn_id
                        // repeats, the last row wins.
                        bool isOk = dr[2].ToString().Equals("1");
                        var btnid = dr[1].ToString();

                        if (btnid.Equals("RapX")) this.BtnRapX = isOk;
                        if (btnid.Equals("RapZ")) this.BtnRapZ = isOk;
                        if (btnid.Equals("BtnSume")) this.BtnSume = isOk;
                        if (btnid.Equals("discountBtn")) this.BtnDisc = isOk;
                        if (btnid.Equals("BtnSertar")) this.BtnSertar = isOk;

                        if (btnid.Equals("BtnAnulare")) this.IsAnulBon = isOk;
                        if (btnid.Equals("BtnVoidArt")) this.IsVoidArt = isOk;
                        if (btnid.Equals("BtnDisc")) this.IsDiscTot = isOk;
                    }
                }
                // The receipt and the departments are loaded only while the department list is
                // still empty, and the receipt is loaded first.
                if (this.Depart.Count == 0)
                {
                    await GetFromDS();
                    await GetDepart();
                }
            });
        }
        /// <summary>
        /// ce names the modal command that finished, and its result is read from the dictionary
        /// returned by GetInfoBon. "disc" applies the discount through AddPlata on key Uid 9;
        /// "plu", "Parcare" and "AddArt" reload the receipt; any other value does nothing.
        /// </summary>
        async void SetCmdModal(string ce)
        {
            var nfo = await DS.GetInfoBon();
            if (ce.Equals("cantArt"))
            {
                this.CantArt = nfo["CantArt"];
            }
            else 
            if (ce.Equals("discArt"))
            {
                this.DiscArt = nfo["DiscArt"];
            }
            else 
            if (ce.Equals("disc"))
            {
                // The text is parsed with invariant culture, so "12.50" gives 12.5 on any phone;
                // text that fails to parse gives 0, and AddPlata still marks the discount key as
                // used.
                double.TryParse(nfo["disc"], NumberStyles.Float, CultureInfo.InvariantCulture, out var val);
                AddPlata(9, val);
            }
            else if (ce.Equals("plu")) { await GetFromDS(); }
            else if (ce.Equals("Parcare") || ce.Equals("AddArt")) { await GetFromDS(); }
        }

        //methodes
        public async Task GetFromDS()
        {
            // The total and the visible lines are reset first, so a failed load leaves an empty
            // receipt. IsBusy is always cleared, and exceptions are logged.
            IsBusy = true;
            try
            {
                this.TotalBon = 0;
                this.ArticoleBon.Clear();
                // Reloaded with excludevoid true, so voided lines are hidden here, whereas
                // OnArtSelected and ConfVoid rebuild with every line.
                this.SelectedBon = await DS.GetBonDeschis();                
                if (SelectedBon != null)
                {
                    GetArticoleBon(true);
                }
                Console.WriteLine("END GetFromDS");
                // The finally block still runs after this return, so IsBusy is cleared.
                return;
            }
            catch (Exception ex) { await DS.WriteLogFile(ex.ToString(), "BON DESCHIS"); }
            finally
            {
                IsBusy = false;
            }
        }
        public async Task GetDepart()
        {
            // The page's first appearance and the model's first pass both load the departments,
            // interleaved at their awaits: the list is filled at once, so neither adds to the other's.
            var depart = new List<Item>();
            // Only departments with disabled = 0 are listed.
            var deps = await DS.GetDataDbAsync("SELECT id,nume FROM art_dep WHERE disabled=0");
            foreach (DataRow r in deps.Rows)
            {
                var id = int.Parse(r["id"].ToString());
                // Images are looked up by id, so department 4 uses "4.png" from the "departamente"
                // folder.
                var img = await HELP.GetImage(id.ToString() + ".png","departamente");
                depart.Add(new Item
                {
                    Id = id,
                    Imagine = img,
                    Denumire = r["nume"].ToString()
                });
            }
            // The collection is cleared and refilled inside one lock on itself, so other code that
            // locks the same object never runs in between.
            lock (this.Depart)
            {
                this.Depart.Clear();
                foreach (var d in depart) this.Depart.Add(d);
            }
            // The first department is chosen only when none is selected yet; setting SelectedDep
            // triggers the article load through OnDepSelected.
            if (this.Depart.Count > 0 && this.SelectedDep == null)
            {
                this.SelectedDep = this.Depart[0];
            }
        }
        async Task GetArticol()
        {
            // The articles of the current SelectedDep are reloaded from scratch. Price is shown
            // with 2 decimals and stock with 3, and each image comes from "<id>.png" in the
            // "articole" folder.
            this.Articole.Clear();
            var arts = await DS.GetDataDbAsync("SELECT * FROM art_catalog WHERE scos_vanare=0 AND iddep=" + SelectedDep.Id.ToString());
            foreach (DataRow r in arts.Rows)
            {
                var id = int.Parse(r["id"].ToString());
                var img = await HELP.GetImage(id.ToString() + ".png", "articole");
                this.Articole.Add(new Item
                {
                    Id = id,
                    Imagine = img,
                    Denumire = r["denumire"].ToString(),
                    LeftText = this.HELP.FormatDouble(r["pret"].ToString(), 2),
                    RightText = this.HELP.FormatDouble(r["stocReal"].ToString(), 3)
                });
            }
        }
        /// <summary>
        /// "." is ignored when the buffer is empty or already has a point, so the keys ".", "5"
        /// give "5", not ".5". "C" clears the buffer, "SH" flips the visibility of every payment
        /// key, "Fact" is ignored, and any other key string is appended.
        /// </summary>
        void TastClick(string tasta)
        {
            var cSuma = this.SumaPlata;
            if (tasta.Equals("."))
            {
                if (cSuma.Contains(".") || cSuma.Length == 0) return;
                this.SumaPlata += ".";
                return;
            }
            if (tasta.Equals("C"))
            {
                this.SumaPlata = "";
                return;
            }
            if (tasta.Equals("SH"))
            {
                foreach(var t in PlatiBon)
                {
                    t.Vis = !t.Vis;
                }
                return;
            }
            if (tasta.Equals("Fact")) return;
            this.SumaPlata += tasta;
        }
        /// <summary>
        /// tp is the payment key Uid, and sel may be passed to skip the lookup. For example, with
        /// RestPlata 50, a payment of 20 leaves 30 and disables that key. Uid 9 is the discount: it
        /// lowers RestPlata but is not added to the receipt's Plati.
        /// </summary>
        void AddPlata(int tp, double val, Tastatura sel = null)
        {
            bool ok = false;
            try
            {                
                if (sel == null)
                {
                    // If no key has that Uid, sel stays null and nothing is recorded.
                    sel = this.PlatiBon.Where(arg => arg.Uid == tp).FirstOrDefault();
                }
                if (sel != null)
                {
                    RestPlata -= val;
                    sel.SetPlata = val;
                    sel.SetIsplata = true;
                    sel.Enabled = false;
                    if (tp != 9)
                    {
                        this.SelectedBon.Plati.Add(new PlatiBon { Tip = tp, Valoare = val });
                    }                    
                    ok = true;
                    SumaPlata = "";
                }
            }
            catch (Exception) { }
            // Once a real payment is recorded, the discount key is disabled, so a discount can no
            // longer follow a payment; any exception above leaves ok false and the discount key
            // untouched.
            if (ok && tp != 9)
            {
                foreach(var t in PlatiBon)
                {
                    if(t.Uid == 9)
                    {
                        t.Enabled = false;
                        break;
                    }
                }
            }
        }
        void PlataClick(int tip)
        {
            if (this.SelectedBon == null || this.TotalBon <= 0)
            {
                ALERT.CreateAlert("Total Bon 0 !", TipuriAlert.Error, "");
                SumaPlata = "";
                return;
            }
            // The keypad writes its decimal point as ".", whatever the phone's culture.
            double.TryParse(SumaPlata, NumberStyles.Float, CultureInfo.InvariantCulture, out var suma);
            // An empty buffer pays everything still owed. With a total of 80 and nothing paid, the
            // amount becomes 80; after 30 by card, RestPlata is 50 and the amount becomes 50.
            if(suma <= 0 && RestPlata == TotalBon)
            {
                suma = TotalBon;
            }
            else if(suma <= 0 && RestPlata > 0) {
                suma = RestPlata;
            }
            // The amount is rounded to cents, so 0.004 counts as 0 and is refused while something
            // is still owed.
            if(Math.Round(suma,2) <= 0 && RestPlata > 0)
            {
                ALERT.CreateAlert("Intoduceti o suma mai mare de 0 !", TipuriAlert.Error, "");
                SumaPlata = "";
                return;
            }
            var sel = this.PlatiBon.Where(arg => arg.Uid == tip).FirstOrDefault();
            if (sel != null)
            {
                // Each key can be used only once until SetTastPlati reloads the keys.
                if (sel.SetIsplata)
                {
                    string tx = "Tip plata declarata";
                    if (sel.Uid == 9) tx = "Discount acordat";
                    ALERT.CreateAlert(tx + " anterior cu valoarea de " + sel.SetPlata.ToString() + " !", TipuriAlert.Error, "");
                    SumaPlata = "";
                    return;
                }
                // The discount key records nothing here: it opens the "disc" modal, and the value
                // returns through SetCmdModal.
                if (sel.Uid == 9)
                {
                    GoToPage("disc");
                    return;
                }
                // Uids 0 and 7 skip these limits and may exceed the remainder; for example, a
                // total of 47 paid with 50 on Uid 0 leaves RestPlata at -3.
                if(sel.Uid != 0 && sel.Uid != 7)
                {
                    // Any other key is refused if the amount is more than what is still owed.
                    if(suma > RestPlata)
                    {
                        ALERT.CreateAlert("Suma de plata depaseste valoarea bonului !", TipuriAlert.Error, "");
                        SumaPlata = "";
                        return;
                    }
                    if(Math.Round(RestPlata - suma,2) < 0)
                    {
                        ALERT.CreateAlert("Suma trebuie sa fie egala cu restul de plata !", TipuriAlert.Error, "");
                        SumaPlata = "";
                        return;
                    }
                    if(Math.Round(TotalBon - (RestPlata - suma), 2) < 0)
                    {
                        ALERT.CreateAlert("Sumele Introduse acopera valoarea bonului !", TipuriAlert.Error, "");
                        SumaPlata = "";
                        return;
                    }
                }
                AddPlata(tip, suma, null);                
            }
        }
        /// <summary>
        /// Page-opening names go to GoToPage. SUMEIN, SUMEOUT, LOGOUT and the RAPX/RAPZ/SERTAR
        /// store calls also close the user panel, and "USER" toggles it. "kg" and unknown names do
        /// nothing.
        /// </summary>
        async void ExecCmdBtn(string cmd)
        {
            switch (cmd)
            {
                case "cantArt": GoToPage(cmd); break;
                case "discArt": GoToPage(cmd); break;
                case "parcare": GoToPage(cmd); break;
                case "plu": GoToPage(cmd); break;
                case "info": GoToPage(cmd); break;
                case "user": GoToPage(cmd); break;
                case "modif": GoToPage(cmd); break;
                case "CAUTA": GoToPage(cmd); break;
                case "client": GoToPage(cmd); break;
                case "SUMEOUT": GoToPage(cmd); ShowUser = false; break;
                case "SUMEIN": GoToPage(cmd); ShowUser = false; break;
                case "LOGOUT": ShowUser = false; GoToPage(cmd); break;
                case "USER": if (!this.ShowUser) { ShowUser = true; } else { ShowUser = false; } break;
                case "RAPX": case "RAPZ": case "SERTAR": await this.DS.ExecRaport(cmd, null, null, false); ShowUser = false; break;
                case "liv": ShowLivratori(); break;
                case "kg": break;
            }
        }
        public async void GoToPage(string cmd)
        {
            // These names open the shared modal page, which reads the command from the Commanda
            // query parameter. Names such as "info", "user" and "modif" match no branch, so
            // nothing happens for them.
            if (new string[] { "cantArt", "plu", "discArt", "disc", "client", "PinSuper", "SUMEIN", "SUMEOUT" }.Contains(cmd))
            {
                /*
                SE DESCHIDE PAGINA DE COMENZI SAU DE CLIENT (IN FUNCTIE DE PARAMETRUL COMMANDA)
                */
                await Shell.Current.GoToAsync($"ModalComun?Commanda={cmd}");
            }
            else if (cmd.Equals("LOGOUT"))
            {
                // The "//" prefix makes Shell navigate to an absolute route, replacing the
                // navigation stack. The logout message is sent only after that navigation
                // finishes.
                await Shell.Current.GoToAsync($"//StartPage");
                MessagingCenter.Send<object, int>(this, "UserLogout", 0);
            }
            else if (cmd.Equals("CAUTA"))
            {
                await Shell.Current.GoToAsync("PageCautare?Commanda=ARTICOLADD");
            }
            else if (cmd.Equals("parcare"))
            {
                await Shell.Current.GoToAsync("PosParcare");
            }
        }
        /// <summary>
        /// The collections are created once in the constructor and are changed only through Clear
        /// and Add, so the page bindings stay attached.
        /// </summary>
        public ObservableCollection<Item> Depart { get; }
        public ObservableCollection<Item> Articole { get; }
        public ObservableCollection<ArticoleBon> ArticoleBon { get; }
        public ObservableCollection<Tastatura> PlatiBon { get;  }
        public ObservableCollection<ModelAlerte> Alerte { get; set; }
        public ObservableCollection<Item> Livratori { get; }
        //end
        void GetArticoleBon(bool excludevoid = true)
        {
            try
            {            
                // Quantity and discount go back to their defaults on every rebuild, including
                // after each article is added.
                this.CantArt = "1.000";
                this.DiscArt = "0.00";
                this.TotalBon = 0;
                this.ArticoleBon.Clear();
                if (SelectedBon == null) return;
                // excludevoid leaves out a voided line and its void line (neither is enabled).
                foreach (var art in SelectedBon.Articole)
                {                
                    // With excludevoid false, every line is shown: the first branch takes voided
                    // lines and the second takes all the rest. Each shown line adds Valtotal minus
                    // DiscVal, so a line of 10 with a discount of 1 adds 9.
                    if (!excludevoid && art.VoidArt)
                    {
                        this.TotalBon += (art.Valtotal - art.DiscVal);
                        this.ArticoleBon.Add(art);
                    }
                    else if (!excludevoid || art.IsEnabled)
                    {
                        this.TotalBon += (art.Valtotal - art.DiscVal);
                        this.ArticoleBon.Add(art);
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// The item argument only guards against null; GetArticol reads SelectedDep, which the
        /// setter has already stored.
        /// </summary>
        async void OnDepSelected(Item item)
        {
            if (item == null) return;
            await GetArticol();
        }
        /// <summary>
        /// If the store accepts the article, the whole open receipt is fetched when none is held;
        /// otherwise only its lines are refreshed. The lines are then rebuilt with voided lines
        /// included.
        /// </summary>
        async void OnArtSelected(Item item)
        {
            if (item == null) return;
            if (await DS.AddArticolBon(item.Id))
            {
                if (SelectedBon == null)
                {
                    this.SelectedBon = await DS.GetBonDeschis();
                }
                else
                {
                    this.SelectedBon.Articole = await DS.GetArticole();
                }
                GetArticoleBon(false); 
            }
            else
            {
                ALERT.CreateAlert("Eroare la adugarea articolului !", TipuriAlert.Error, "");                
            }
            // Clearing the selection lets the same tile be tapped again; the setter skips
            // OnArtSelected for null.
            this.SelectedArt = null;
        }
        /// <summary>
        /// Without the void right, the id is stored and the PIN page is opened, and the ConfSuper
        /// answer later completes the void; with the right, a yes/no dialog decides.
        /// </summary>
        async void VoidArt(int id)
        {
            try
            {              
                if (!IsVoidArt)
                {
                    //solicita logare admin
                    this.CurentVoid = id;
                    GoToPage("PinSuper");
                    return;
                }
                ConfVoid(id, await App.AlertMsg("", "Voidati articolul ?", "DA", "NU"));
            }
            catch (Exception x)
            {
                await DS.WriteLogFile(x.ToString(), "VOID ART");
            }
        }
        /// <summary>
        /// A declined answer does nothing. On acceptance the receipt is closed through the store
        /// with code 2, and only on success are CurentVoid cleared and the receipt state reloaded.
        /// </summary>
        protected async void AnulareBon(bool accept)
        {
            if (!accept) return;
            try
            {
                if (await DS.InchideBon(2))
                {
                    this.CurentVoid = 0;                    
                    await GetFromDS();
                }
            }
            catch (Exception x)
            {
                await DS.WriteLogFile(x.ToString(), "VOID BON");
            }
        }
        async void ConfVoid(int id, bool accept)
        {
            // The lines are refreshed only when the store reports the void succeeded and a receipt
            // is held.
            if (!accept) return;

            if (await DS.VoidArticolBon(id) && SelectedBon != null)
            {
                this.SelectedBon.Articole = await DS.GetArticole();
                GetArticoleBon(false);
            }
        }
        void ModifArt(int obj)
        {
            
        }
        void InfoArt(int obj)
        {

        }
        /// <summary>
        /// Setting IsPlata switches off the other modes. RestPlata starts at the full total, and
        /// the payment keys are reloaded with their used flag and amount reset and Enabled copied
        /// from EnabledVanz.
        /// </summary>
        protected async void SetTastPlati()
        {
            PlatiBon.Clear();
            IsPlata = true;
            this.TxtBntAnul = "ANULEAZA PLATI";
            this.RestPlata = TotalBon;
            // The payments and the receipt discount go together: SelectedBon is the store's open receipt.
            await DS.AnuleazaPlatiBon();
            foreach (var t in await DS.GetTastatura())
            {
                t.SetIsplata = false;
                t.SetPlata = 0;
                t.Enabled = t.EnabledVanz;
                // Keys with a Uid below 4 and the discount key start visible, so Uid 2 is shown
                // and Uid 5 stays hidden until "SH" is pressed.
                if (t.Uid < 4 || t.Uid == 9)
                {
                    t.Vis = true;
                }
                else
                {
                    t.Vis = false;
                }
                PlatiBon.Add(t);
            }
        }
        public Bon SelectedBon
        {
            get => _selectedBon;
            set
            {
                SetProperty(ref _selectedBon, value);                
            }
        }
        /// <summary>
        /// Runs on every assignment of SelectedPiker, including null, which returns early;
        /// otherwise the chosen partner's id and name are recorded on the receipt through the
        /// store.
        /// </summary>
        async void OnSelectedPiker()
        {
            if (SelectedPiker == null) return;
            await DS.AddLivratorBon(SelectedPiker.Id, SelectedPiker.Denumire);
            Picker.Unfocus();
            ALERT.CreateAlert("Livratorul " + SelectedPiker.Denumire + " A fost adugat pe bon !", TipuriAlert.Info, "");
        }
        protected void ShowLivratori()
        {
            // The partner list is attached on each call, and focusing the picker opens its
            // selection list.
            if (Picker == null) return;
            Picker.ItemsSource = Livratori;
            Picker.Focus();
        }
        //GETTERS
        public ICommand
            MeniuCommand { get; set; }
        public ICommand
            BackCommand { get; set; }
        public ICommand
            ShowModal { get; set; }
        public ICommand
            BtnTastClick { get; set; }
        public ICommand
            BtnPlataClick { get; set; }
        public ICommand
            PosBtnVoid { get; set; }
        public ICommand
            PosBtnInfo { get; set; }
        public ICommand
            PosBtnOpt { get; set; }
        public ICommand
            PosBtnModif { get; set; }
            
        public ICommand
            DeleteAlerta { get; set; }

        //SETTERS
        public bool BtnLiv
        {
            get => _btnLiv;
            set => SetProperty(ref _btnLiv, value);
        }
        public bool BtnCantar
        {
            get => _btnCantar;
            set => SetProperty(ref _btnCantar, value);
        }
        public bool BtnNota
        {
            get => _btnNota;
            set => SetProperty(ref _btnNota, value);
        }
        public bool BtnRapX
        {
            get => _btnRapX;
            set => SetProperty(ref _btnRapX, value);
        }
        public bool BtnRapZ
        {
            get => _btnRapZ;
            set => SetProperty(ref _btnRapZ, value);
        }
        public bool BtnSume
        {
            get => _btnSume;
            set => SetProperty(ref _btnSume, value);
        }
        public bool BtnDisc
        {
            get => _btnDisc;
            set => SetProperty(ref _btnDisc, value);
        }
        public bool BtnSertar
        {
            get => _btnSertar;
            set => SetProperty(ref _btnSertar, value);
        }
        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);

        }
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }
        public bool ShowUser
        {
            get => _showUser;
            set => SetProperty(ref _showUser, value);
        }
        public bool IsPlata
        {
            get => _isPlata;
            set {
                // The four mode flags exclude each other: setting one true sets the other three
                // false. Their setters then see false and cascade no further, and setting a flag
                // false leaves the others unchanged.
                SetProperty(ref _isPlata, value);
                if (_isPlata)
                {                    
                    IsVanzare = false;
                    IsMasa = false;
                    IsBon = false;
                }
            }
        }
        public bool IsVanzare
        {
            get => _isVanzare;
            set {
                SetProperty(ref _isVanzare, value);
                if (_isVanzare)
                {
                    IsPlata = false;
                    IsMasa = false;
                    IsBon = false;
                }
            }
        }
        public bool IsBon
        {
            get => _isBon;
            set
            {
                SetProperty(ref _isBon, value);
                if (_isBon)
                {
                    IsVanzare = false;
                    IsMasa = false;
                    IsPlata = false;
                }
            }
        }
        public bool IsMasa
        {
            get => _isMasa;
            set
            {
                SetProperty(ref _isMasa, value);
                if (_isMasa)
                {
                    IsVanzare = false;
                    IsBon = false;
                    IsPlata = false;
                }
            }
        }
        public int NumarColoane
        {
            get => _coloane;
            set => SetProperty(ref _coloane, value);
        }
        public string CantArt
        {
            get => _cant;
            set => SetProperty(ref _cant, value);
        }
        public string DiscArt
        {
            get => _disc;
            set => SetProperty(ref _disc, value);
        }
        public double TotalBon
        {
            get => _totalBon;
            set => SetProperty(ref _totalBon, value);
        }
        public double RestPlata
        {
            get => _restPlata;
            set => SetProperty(ref _restPlata, value);
        }
        public string SumaPlata
        {
            get => _sumaPlata;
            set => SetProperty(ref _sumaPlata, value);
        }
        public string TxtBntAnul
        {
            get => _txtBtnAnul;
            set => SetProperty(ref _txtBtnAnul, value);
        }
        public Item SelectedDep
        {
            get => _selectedDep;
            set
            {
                // Choosing the department already selected (same Id) is ignored, so articles are
                // not reloaded; null is stored but loads nothing.
                if (_selectedDep != null && value != null && _selectedDep.Id == value.Id) return;
                SetProperty(ref _selectedDep, value);
                if (value != null) OnDepSelected(value);
            }
        }
        public Item SelectedArt
        {
            get => _selectedArt;
            set
            {
                SetProperty(ref _selectedArt, value);
                if (value != null) OnArtSelected(value);
            }
        }
        public Item SelectedPiker
        {
            get => _selectedPiker;
            set
            {
                SetProperty(ref _selectedPiker, value);
                OnSelectedPiker();
            }
        }
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            // Equal values raise no PropertyChanged and return false; otherwise onChanged runs
            // before the event fires.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        #region INotifyPropertyChanged        
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
          => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion
    }
}
