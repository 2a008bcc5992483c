/*
 * Backs the page that edits one catalog article and the CSV import of many articles. Shell sets
 * ItemId, whose setter calls SetItem; SetItem reads the company id, refills the picker lists
 * through SetData and, for a positive id, loads the article row and its first barcode into the
 * bound properties. SaveArticol checks those properties, maps the chosen department and account
 * texts back to their keys through ITM, then inserts or updates art_catalog and art_coduri and
 * navigates back. For the import, StartImport hands the file to ReadData, which parses rows on a
 * worker thread into ImportList using the keys GetNomen builds, and ImportData writes the rows
 * that are still checked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zalteno.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using zalteno.ViewModels;
using zalteno.Services;

namespace zalteno.Views.Utilitare
{
    /// <summary>
    /// Shell copies the ItemId query value into the ItemId property. ArticoleModel builds that
    /// route with the article id, so setting the property is what starts loading the page.
    /// </summary>
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    public class ArticolEditModel : BaseViewModel
    {
        /// <summary>
        /// Pairs each lookup text with its database key: LeftText holds the kind ("UM", "COTE TVA",
        /// "DEP" or "CC"), Denumire the shown text, and RightText the key that SaveArticol writes
        /// back.
        /// </summary>
        private List<Item> ITM;
        /// <summary>
        /// Maps department id to name for every department with master 0. GetNomen fills it, and
        /// ReadData looks up the CSV department column against it.
        /// </summary>
        public Dictionary<int, string> DEP = new Dictionary<int, string>();
        /// <summary>
        /// The keys are running numbers from 1, given to the COTE TVA rows in the order the query
        /// returns them; they are not database ids. A CSV tax column of 3 selects the third rate
        /// that was read.
        /// </summary>
        public Dictionary<int, double> TVA = new Dictionary<int, double>();
        /// <summary>
        /// Filled like TVA: the first UM value read gets key 1, the next gets 2, and so on.
        /// </summary>
        public Dictionary<int, string> UMA = new Dictionary<int, string>();

        /// <summary>
        /// Zero or below means a new product. After an insert it holds the new id, so a second save
        /// on the same page goes down the update path.
        /// </summary>
        private int ID = 0;
        /// <summary>
        /// idfirma stays "1" until SetItem replaces it, and it is written into SQL without quotes,
        /// so it must hold a number. _nameImg is "temp.png" when the picture was taken before the
        /// article had an id. CodInit keeps the loaded barcode, so an update writes art_coduri only
        /// when the barcode changed.
        /// </summary>
        private string _itemId, idfirma = "1", _tempImg = "", _nameImg = "", CodInit = "";
        /// <summary>
        /// "noimage.png" means no picture, and SaveArticol then skips copying a file.
        /// </summary>
        private string _imgArt = "noimage.png";
        /// <summary>
        /// The numbers are kept as text because they are bound to entries; SaveArticol parses them
        /// only when saving.
        /// </summary>
        private string _pretArt = "1.00", _stocArt = "0.000", _discArt = "0.00", _cantDisc = "0.000", _codBare = "", _denArt;
        /// <summary>
        /// Saved in scos_vanare as 1 or 0. ReadData sets it to false during an import and
        /// ImportData sets it back to true.
        /// </summary>
        private bool _isVanzare = true;
        private bool _isFract, _exCom, _isFav;
        /// <summary>
        /// -1 means nothing is selected, and SaveArticol rejects it. SetItem sets the value from
        /// IndexOf, which is also -1 when the stored text is not in the list.
        /// </summary>
        private int _selDep = -1, _selUm = -1, _selCont = -1, _selTva = -1;

        public ICommand SaveCommand { get; set; }
        public ICommand ImportCommand { get; set; }
        public string ItemId
        {
            get { return _itemId; }
            // The field is stored first because SetItem ignores its argument and parses ItemId. A
            // value that is not a number leaves ID at 0, which takes the new-article path.
            set { SetProperty(ref _itemId, value); SetItem(value); }
        }

        public bool IsVanzare
        {
            get { return _isVanzare; }
            set { SetProperty(ref _isVanzare, value); }
        }

        public bool IsFract
        {
            get { return _isFract; }
            set { SetProperty(ref _isFract, value); }
        }

        public bool ExCom
        {
            get { return _exCom; }
            set { SetProperty(ref _exCom, value); }
        }

        public bool IsFav
        {
            get { return _isFav; }
            set { SetProperty(ref _isFav, value); }
        }

        public string DenArt
        {
            get { return _denArt; }
            set { SetProperty(ref _denArt, value); }
        }

        public string PretArt
        {
            get { return _pretArt; }
            set { SetProperty(ref _pretArt, value); }
        }

        public string StocArt
        {
            get { return _stocArt; }
            set { SetProperty(ref _stocArt, value); }
        }

        public string DiscArt
        {
            get { return _discArt; }
            set { SetProperty(ref _discArt, value); }
        }

        public string CantDisc
        {
            get { return _cantDisc; }
            set { SetProperty(ref _cantDisc, value); }
        }

        public string CodBare
        {
            get { return _codBare; }
            set { SetProperty(ref _codBare, value); }
        }
        public string ImgArt
        {
            get { return _imgArt; }
            set { SetProperty(ref _imgArt, value); }
        }

        public ObservableCollection<ArticolImp> ImportList { get; set; }
        public ObservableCollection<string> DepArt { get; set; }
        public ObservableCollection<string> UmArt { get; set; }
        public ObservableCollection<string> ContCont { get; set; }
        public ObservableCollection<string> CoteTva { get; set; }

        public int SelDep
        {
            set { SetProperty(ref _selDep, value); }
            get { return _selDep; }
        }
        public int SelUm
        {
            set { SetProperty(ref _selUm, value); }
            get { return _selUm; }
        }
        public int SelCont
        {
            set { SetProperty(ref _selCont, value); }
            get { return _selCont; }
        }
        public int SelTva
        {
            set { SetProperty(ref _selTva, value); }
            get { return _selTva; }
        }

        /// <summary>
        /// Each collection is created once here; SetData clears and refills them in place, so the
        /// bindings keep the same instances.
        /// </summary>
        public ArticolEditModel()
        {
            ImportCommand = new Command<string>(StartImport);
            SaveCommand = new Command(SaveArticol);
            CoteTva = new ObservableCollection<string>();
            UmArt = new ObservableCollection<string>();
            ContCont = new ObservableCollection<string>();
            DepArt = new ObservableCollection<string>();
            ImportList = new ObservableCollection<ArticolImp>();
            ITM = new List<Item>();
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside a '...' SQL literal: Mar'ul becomes
        /// Mar''ul. Null stays null, and string concatenation then writes empty text.
        /// </summary>
        static string Esc(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Refills the four picker lists and ITM. The position of each text in its list is the
        /// index the pickers bind to, and SaveArticol uses that index to read the text back.
        /// Departments are filtered by idfirma, so SetItem sets idfirma before calling this.
        /// </summary>
        async Task SetData()
        {
            ITM.Clear();
            UmArt.Clear();
            CoteTva.Clear();
            DepArt.Clear();
            ContCont.Clear();
            // Both lookup kinds come from one query of enabled rows and are split by their tip
            // column.
            DataTable nomen = await DS.GetDataDbAsync("SELECT id,tip,valoare FROM adm_nomenc WHERE disabled=0 AND tip IN('UM','COTE TVA');");
            if (nomen.Rows.Count > 0)
            {
                foreach (DataRow n in nomen.Rows)
                {
                    string TIP = n["tip"].ToString();
                    string VAL = n["valoare"].ToString();
                    if (TIP.Equals("UM"))
                    {
                        UmArt.Add(VAL);
                    }
                    if (TIP.Equals("COTE TVA"))
                    {
                        CoteTva.Add(VAL);
                    }
                    // Every row is also put into ITM with its kind. The same text could appear
                    // under two kinds, so lookups into ITM must filter on LeftText as well.
                    ITM.Add(new Item() { LeftText = TIP, Denumire = VAL, RightText = n["id"].ToString() });
                }
            }
            DataTable departs = await DS.GetDataDbAsync($"SELECT id,nume FROM art_dep WHERE disabled=0 AND idfirma={idfirma}");
            if (departs.Rows.Count > 0)
            {
                foreach (DataRow ds in departs.Rows)
                {
                    string N = ds["nume"].ToString();
                    DepArt.Add(N);
                    ITM.Add(new Item() { LeftText = "DEP", Denumire = N, RightText = ds["id"].ToString() });
                }
            }

            DataTable contari = await DS.GetDataDbAsync($"SELECT id,denumire,cont_in FROM adm_servicii WHERE inuse=1");
            if (contari.Rows.Count > 0)
            {
                foreach (DataRow ds in contari.Rows)
                {
                    string N = ds["denumire"].ToString();
                    ContCont.Add(N);
                    // For accounts the stored key is cont_in, not id; SaveArticol writes it into
                    // cod_cont.
                    ITM.Add(new Item() { LeftText = "CC", Denumire = N, RightText = ds["cont_in"].ToString() });
                }
            }
        }

        /// <summary>
        /// The order matters: the id is parsed, the company id is read, and the lists are filled
        /// before the selections are set, so that IndexOf can find the stored texts.
        /// </summary>
        async void SetItem(string ida)
        {
            int.TryParse(ItemId, out ID);
            idfirma = await DS.GetItemAsync("SOC", "id");
            await SetData();
            if (ID > 0)
            {
                DataTable items = await DS.GetDataDbAsync($"SELECT * FROM art_catalog WHERE id={ID}");
                if (items.Rows.Count > 0)
                {
                    DataRow dr = items.Rows[0];
                    // The stored rate goes through FormatDouble before it is searched in CoteTva.
                    // It is selected only when that text equals a nomenclature value exactly; if
                    // not, SelTva stays -1 and saving asks for a rate.
                    string N = App.HELP.FormatDouble(dr["TVA"].ToString());
                    SelDep = DepArt.IndexOf(dr["departament"].ToString());
                    SelUm = UmArt.IndexOf(dr["UM"].ToString());
                    SelCont = ContCont.IndexOf(dr["den_cont"].ToString());
                    SelTva = CoteTva.IndexOf(N);
                    DenArt = dr["denumire"].ToString();
                    PretArt = App.HELP.FormatDouble(dr["pret"].ToString());
                    StocArt = App.HELP.FormatDouble(dr["stocReal"].ToString());
                    DiscArt = App.HELP.FormatDouble(dr["discount"].ToString());
                    CantDisc = App.HELP.FormatDouble(dr["cant_disc"].ToString());
                    // A flag reads true only when the stored text is exactly "1".
                    IsVanzare = dr["scos_vanare"].ToString().Equals("1");
                    IsFract = dr["fractionabil"].ToString().Equals("1");
                    ExCom = dr["exc_com"].ToString().Equals("1");
                    IsFav = dr["favorit"].ToString().Equals("1");
                    // The article's picture is looked up by the file name "<id>.png" in the
                    // articole folder.
                    ImgArt = await App.HELP.GetImage(ID + ".png", "articole");
                }
                // Only the first barcode row is shown. CodInit keeps it so that SaveArticol can
                // tell whether it was edited.
                DataTable coduri = await DS.GetDataDbAsync($"SELECT * FROM art_coduri WHERE artnr ={ID} AND idfirma={idfirma}");
                if (coduri.Rows.Count > 0)
                {
                    DataRow cr = coduri.Rows[0];
                    this.CodBare = cr["cod"].ToString();
                    this.CodInit = CodBare;
                }
            }
            else
            {
                // A new article starts with the first entry of each list selected.
                SelUm = 0;
                SelTva = 0;
                SelCont = 0;
                SelDep = 0;
            }
        }

        async void SaveArticol(object obj)
        {
            string err = "";
            int isvanz = IsVanzare ? 1 : 0;
            int fract = IsFract ? 1 : 0;
            int exc = ExCom ? 1 : 0;
            int favr = IsFav ? 1 : 0;
            double newpret, newstoc, newdisc, cantdsc;
            // Commas are turned into dots and read in the invariant culture, so both decimal marks
            // are accepted. A value that cannot be parsed becomes 0, which fails the price check and
            // is clamped to 0 for the other fields.
            double.TryParse(PretArt.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out newpret);
            double.TryParse(StocArt.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out newstoc);
            double.TryParse(DiscArt.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out newdisc);
            double.TryParse(CantDisc.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out cantdsc);

            // Every check adds its own line, so a single alert lists all the problems at once.
            if (string.IsNullOrEmpty(DenArt))
                err += "Completati denumirea articolului \n";
            if (SelTva < 0)
                err += "Selectati o cota de tva \n";
            if (SelDep < 0)
                err += "Selectati un departament \n";
            if (SelUm < 0)
                err += "Selectati o unitate de masura \n";
            if (SelCont < 0)
                err += "Selectati un cont contabil \n";
            // Example: "12,5" becomes 12.5 and passes, while "abc" parses to 0 and is reported
            // here.
            if (newpret <= 0)
                err += "Pret articol incorect \n";

            if (!err.Equals(string.Empty))
            {
                App.Alert("Eroare", err, "OK");
                return;
            }

            // Stock, discount and discount quantity are not validated; a negative value is saved
            // as 0.
            if (newstoc < 0)
                newstoc = 0;
            if (newdisc < 0)
                newdisc = 0;
            if (cantdsc < 0)
                cantdsc = 0;

            string sqlcat;
            // The four indexes were checked for -1 above, so each one selects an entry of its
            // list.
            string TVA = CoteTva[SelTva];
            string DEP = DepArt[SelDep];
            string UM = UmArt[SelUm];
            string CC = ContCont[SelCont];
            // Maps the chosen text back to its key by matching both the text and the kind in ITM.
            // If two entries match, the first one wins.
            string IDD = ITM.Where(arg => arg.Denumire.Equals(DEP) && arg.LeftText.Equals("DEP")).FirstOrDefault().RightText;
            string IDC = ITM.Where(arg => arg.Denumire.Equals(CC) && arg.LeftText.Equals("CC")).FirstOrDefault().RightText;

            // ID below 1 means the article is not in the table yet, so it is inserted.
            if (ID < 1)
            {
                // The texts are escaped; the ids and rates come from the lookup lists. Doubles are
                // written in the invariant culture, so with a dot.
                string ndc = "('" + Esc(DenArt) + "','" + Esc(UM) + "','" + Esc(DEP) + "', '" + IDD + "','" + Esc(CC) + "', '" + Esc(IDC) +
                            "','" + TVA + "','" + newpret.ToString(CultureInfo.InvariantCulture) + "','" + newstoc.ToString(CultureInfo.InvariantCulture) + "','" + newdisc.ToString(CultureInfo.InvariantCulture) + "','" + cantdsc.ToString(CultureInfo.InvariantCulture) +
                            "'," + isvanz.ToString() + ","
                            + fract.ToString() + "," + exc.ToString() + "," + favr.ToString() + "," + idfirma + ")";

                sqlcat = "INSERT INTO art_catalog (denumire,UM,departament,iddep,den_cont,cod_cont,TVA,pret,stocReal,discount,cant_disc,scos_vanare,fractionabil,exc_com,favorit,idfirma) VALUES " + ndc;
                // A positive result is treated as the new row's id and kept in ID, so a later save
                // on this page updates that row.
                ID = await DS.InsertToDbAsync(sqlcat);
                if (ID > 0)
                {
                    // The new row's iddls is set to its own id, the same as for imported articles.
                    await DS.UpdateDbAsync($"UPDATE art_catalog SET iddls={ID} WHERE id={ID}");
                    // The picture chosen before the insert is copied to the new id's file name.
                    if (_nameImg.Equals("temp.png") && ImgArt != "noimage.png")
                    {
                        DependencyService.Get<IAccessFile>().CreateFile(ID + ".png", "articole", ImgArt);
                    }
                    // An empty barcode is not written.
                    if (!CodBare.Equals(string.Empty))
                    {
                        string cod = "INSERT INTO art_coduri (artnr,tip_cod,cod,idfirma,iddls) VALUES (" + ID + ",'EXTERN','" + Esc(CodBare) + "'," + idfirma + "," + ID + ");";
                        await DS.InsertToDbAsync(cod);
                    }
                }
            }
            else
            {
                // The update rewrites every edited column but leaves idfirma and iddls unchanged.
                string sqlart = "UPDATE art_catalog SET denumire='" + Esc(DenArt) + "',UM='" + Esc(UM) + "',departament='" + Esc(DEP) + "',iddep='" + IDD + "',den_cont='" + Esc(CC) + "',cod_cont='" + Esc(IDC) +
                    "',TVA='" + TVA + "',pret='" + newpret.ToString(CultureInfo.InvariantCulture) + "',stocReal='" + newstoc.ToString(CultureInfo.InvariantCulture) + "',discount='" + newdisc.ToString(CultureInfo.InvariantCulture) + "',cant_disc='" + cantdsc.ToString(CultureInfo.InvariantCulture) +
                    "',scos_vanare=" + isvanz.ToString() + ",fractionabil=" + fract.ToString() + ",exc_com=" + exc.ToString() + ",favorit=" + favr.ToString()
                    + " WHERE id=" + ID.ToString();

                await DS.UpdateDbAsync(sqlart);
                // INSERT OR REPLACE replaces a row that conflicts on a unique key instead of
                // failing. It runs only when the text differs from the barcode that was loaded.
                if (!CodBare.Equals(CodInit))
                {
                    string sqlcod = "INSERT OR REPLACE INTO art_coduri (artnr,tip_cod,cod,idfirma,iddls) VALUES (" + ID + ",'EXTERN','" + Esc(CodBare) + "'," + idfirma + "," + ID + ");";
                    await DS.InsertToDbAsync(sqlcod);
                }
            }
            // The page goes back one level after either path; it is not reached when the checks
            // fail.
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Lets the user take or pick a picture for the article, named "&lt;id&gt;.png", or
        /// "temp.png" while there is no id yet. The current picture is kept so it can be restored
        /// when GetPoza returns null.
        /// </summary>
        public async void ShowOptImg(bool take)
        {
            _nameImg = ID.ToString() + ".png";
            if (ID < 1)
            {
                _nameImg = "temp.png";
            }
            _tempImg = ImgArt;
            ImgArt = null;

            ImgArt = await App.HELP.GetPoza(_nameImg, "articole", take);
            if (ImgArt == null)
                ImgArt = _tempImg;
        }

        /// <summary>
        /// Awaited by ReadData before the rows are checked. It runs again on each import while no
        /// department has master 0, and then sets the same keys again.
        /// </summary>
        async Task GetNomen()
        {
            // The counters start at 1, so a CSV tax value of 0, or one that does not parse, never
            // matches a key.
            int nrum = 1, nrvt = 1;
            DataTable departs = await DS.GetDataDbAsync("SELECT id,nume FROM art_dep WHERE master=0");
            foreach (DataRow dp in departs.Rows)
            {
                // The keys are overwritten, so running this again gives the same map.
                DEP[Int32.Parse(dp[0].ToString())] = dp[1].ToString();
            }

            DataTable nomen = await DS.GetDataDbAsync("SELECT denumire,valoare,tip FROM adm_nomenc WHERE tip IN ('UM','COTE TVA')");
            foreach (DataRow dr in nomen.Rows)
            {
                if (dr[2].ToString().Equals("UM"))
                {
                    UMA[nrum] = dr[1].ToString();
                    nrum++;
                }
                else
                {
                    // The rate text is parsed with a dot as the decimal mark.
                    TVA[nrvt] = Double.Parse(dr[1].ToString(), CultureInfo.InvariantCulture);
                    nrvt++;
                }
            }
        }

        /// <summary>
        /// "IMP" picks and reads a file, and "SAVE" writes the parsed rows; any other value does
        /// nothing.
        /// </summary>
        async void StartImport(string ce)
        {
            if (ce.Equals("IMP"))
            {
                var fileResult = await FilePicker.PickAsync(new PickOptions { PickerTitle = "Selectati Fisierul CSV" });
                if (fileResult != null)
                {
                    // The extension check is case-sensitive, so only a name ending in lowercase
                    // ".csv" passes.
                    if (!fileResult.FileName.EndsWith(".csv"))
                    {
                        App.Alert("EROARE", "Nu ati selectat un fisier csv !", "OK");
                        return;
                    }
                    // ReadData starts its work on a worker thread and returns at once.
                    ReadData(fileResult.FullPath);
                }
            }
            else if (ce.Equals("SAVE"))
            {
                ImportData();
            }
        }

        /// <summary>
        /// Fields are split on ';'. Columns used: 0 PLU, 1 name, 2 tax key, 3 stock, 4 department
        /// id, 6 price, and 11 to 13 barcodes. Example: a row with price "4.50", tax key 2 and
        /// department 7, where 7 is in DEP, is added with the second rate and department 7.
        /// </summary>
        void ReadData(string file)
        {
            Task.Run(async () =>
            {
                IsBusy = true;
                int line = 0;
                // These two flags stay switched for the length of the import, until ImportData
                // sets them back.
                IsVanzare = false;
                IsFract = true;
                // The properties are changed from a worker thread here; ImportList, which the list
                // shows, only on the UI thread.
                Device.BeginInvokeOnMainThread(() => ImportList.Clear());
                using (System.IO.StreamReader reader = new System.IO.StreamReader(file))
                {
                    if (reader != null)
                    {
                        IsBusy = true;
                        // The lookup maps are loaded only while DEP is empty.
                        if (DEP.Count == 0)
                            await GetNomen();
                        while (!reader.EndOfStream)
                        {
                            string[] b = reader.ReadLine().Split(';');
                            // The first line is skipped as a header, and so is any line with fewer
                            // than 12 fields. The line counter only tells the header apart.
                            if (b.Length < 12 || line == 0)
                            {
                                line++;
                                continue;
                            }

                            // Prices use the invariant culture and no comma swap is done. A price of
                            // zero or below, or one that cannot be parsed, drops the row.
                            double.TryParse(b[6], NumberStyles.Any, CultureInfo.InvariantCulture, out double pret);
                            if (pret <= 0)
                            {
                                line++;
                                continue;
                            }

                            // A tax key that is missing from TVA drops the row.
                            int.TryParse(b[2], out int cottva);
                            if (TVA.ContainsKey(cottva) == false)
                            {
                                line++;
                                continue;
                            }

                            // Unless the department id is found in DEP, the row goes to department
                            // 1 named "-". The unit is always BUC.
                            int dep = 1;
                            string DEN = "-";
                            string um = "BUC";
                            double.TryParse(b[3], NumberStyles.Any, CultureInfo.InvariantCulture, out double stoc);
                            int.TryParse(b[0], out int plu);
                            int.TryParse(b[4], out int idd);

                            if (DEP.ContainsKey(idd))
                            {
                                dep = idd;
                                DEN = DEP[idd];
                            }
                            // The values are copied into variables declared inside the loop, so
                            // each queued Add uses its own row's data.
                            double tva = TVA[cottva];
                            Device.BeginInvokeOnMainThread(() => ImportList.Add(new ArticolImp
                            {
                                Denumire = b[1],
                                Pret = pret,
                                Tva = tva,
                                Stoc = stoc,
                                Um = um,
                                IdDep = dep,
                                DenDep = DEN,
                                Plu = plu,
                                CodBare1 = b[11],
                                CodBare2 = b.Length > 12 ? b[12] : null,
                                CodBare3 = b.Length > 13 ? b[13] : null,

                            }));
                            line++;
                        }
                        IsBusy = false;
                    }
                }
                IsBusy = false;
            });
        }

        /// <summary>
        /// Writes each row of ImportList whose IsCh is set. Every row gets the fixed account
        /// Marfuri/371, zero discount and all flags 0. After each insert, iddls is set to the new
        /// id, each non-empty barcode is stored as an EXTERN code, and a positive PLU is stored as
        /// a PLU code.
        /// </summary>
        void ImportData()
        {
            Task.Run(async () =>
            {
                IsBusy = true;
                foreach (ArticolImp art in ImportList)
                {
                    if (art.IsCh)
                    {
                        string ART = "('" + Esc(art.Denumire) + "','" + art.Um + "','" + Esc(art.DenDep) + "', '" + art.IdDep +
                                 "','Marfuri', '371','" + art.Tva.ToString(CultureInfo.InvariantCulture) + "','" + art.Pret.ToString(CultureInfo.InvariantCulture) + "','" + art.Stoc.ToString(CultureInfo.InvariantCulture) +
                                 "','0','0',0,0,0,0," + idfirma + ")";

                        int idart = await DS.InsertToDbAsync("INSERT INTO art_catalog (denumire,UM,departament,iddep,den_cont,cod_cont,TVA,pret,stocReal,discount,cant_disc,scos_vanare,fractionabil,exc_com,favorit,idfirma) VALUES " + ART);
                        // If the insert gives no positive id, the row's codes are skipped.
                        if (idart > 0)
                        {
                            await DS.UpdateDbAsync($"UPDATE art_catalog SET iddls={idart} WHERE id={idart}");
                            if (!string.IsNullOrEmpty(art.CodBare1))
                            {
                                await DS.InsertToDbAsync("INSERT INTO art_coduri (artnr,tip_cod,cod,idfirma,iddls) VALUES (" + idart + ",'EXTERN','" + Esc(art.CodBare1) + "'," + idfirma + "," + idart + ");");
                            }
                            if (!string.IsNullOrEmpty(art.CodBare2))
                            {
                                await DS.InsertToDbAsync("INSERT INTO art_coduri (artnr,tip_cod,cod,idfirma,iddls) VALUES (" + idart + ",'EXTERN','" + Esc(art.CodBare2) + "'," + idfirma + "," + idart + ");");
                            }
                            if (!string.IsNullOrEmpty(art.CodBare3))
                            {
                                await DS.InsertToDbAsync("INSERT INTO art_coduri (artnr,tip_cod,cod,idfirma,iddls) VALUES (" + idart + ",'EXTERN','" + Esc(art.CodBare3) + "'," + idfirma + "," + idart + ");");
                            }
                            if (art.Plu > 0)
                            {
                                await DS.InsertToDbAsync("INSERT INTO art_coduri (artnr,tip_cod,cod,idfirma,iddls) VALUES (" + idart + ",'PLU','" + art.Plu.ToString() + "'," + idfirma + "," + idart + ");");
                            }
                        }
                    }
                }
                // The list is cleared once the loop ends, unchecked rows included, and the flags
                // go back to their defaults.
                Device.BeginInvokeOnMainThread(() => ImportList.Clear());
                IsVanzare = true;
                IsFract = false;
                IsBusy = false;
            });
        }
    }

    /// <summary>
    /// One parsed CSV row. IsCh starts true, so every row is imported unless the user unchecks it.
    /// </summary>
    public class ArticolImp
    {
        public bool IsCh { get; set; } = true;
        public string Denumire { get; set; }
        public double Pret { get; set; } = 1;
        public double Tva { get; set; }
        public double Stoc { get; set; }
        public string Um { get; set; } = "BUC";
        public int IdDep { get; set; } = 1;
        public string DenDep { get; set; } = "-";
        public int Plu { get; set; }
        public string CodBare1 { get; set; }
        public string CodBare2 { get; set; }
        public string CodBare3 { get; set; }
    }
}
