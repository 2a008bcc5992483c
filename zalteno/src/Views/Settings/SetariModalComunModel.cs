/*
 * Backs a settings modal opened through Shell navigation. The query sets ItemId, Title and
 * Commanda, and setting Commanda starts LoadItem. LoadItem reads three stored ids, then fills the
 * form either as a nomenclature record or as a document number series. The nomenclature record
 * comes from art_dep, adm_terti or adm_nomenc, or is a list of per-account flags in adm_acces; the
 * series comes from adm_serii. The bound properties hold both what the page shows and what
 * SaveCommand writes back: SaveForm checks them, inserts when ID is below 1 or updates otherwise,
 * then navigates back. ImgCommand picks a department image that a later insert can copy under the
 * new id.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using zalteno.Services;
using zalteno.ViewModels;
using zalteno.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace zalteno.Views.Settings
{
    /// <summary>
    /// Each attribute maps a Shell query parameter of the same name onto the property. Only
    /// Commanda's setter starts loading, so the record loaded depends on ItemId being set by the
    /// time LoadItem parses it.
    /// </summary>
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    [QueryProperty(nameof(Title), nameof(Title))]
    [QueryProperty(nameof(Commanda), nameof(Commanda))]
    public class SetariModalComunModel:BaseViewModel
    {
        /// <summary>
        /// Rows for the NomCont access list. They are filled only in SetNom, and SaveForm writes
        /// them back with one UPDATE per item.
        /// </summary>
        public ObservableCollection<Item> Items { get; }
        public ICommand SaveCommand { get; set; }
        public ICommand ImgCommand { get; set; }

        /// <summary>
        /// These are defaults until LoadItem replaces them with stored values. They are spliced
        /// unquoted into the series SQL.
        /// </summary>
        private string idsoc = "1";
        private string nrpos = "1";
        private string idgest = "1";
        /// <summary>
        /// Document type for series. It stays Facturi for SerFact, and LoadItem switches it for the
        /// other three series commands.
        /// </summary>
        private string tpdoc = "Facturi";
        AdmSerii SERIE = new AdmSerii();

        /// <summary>
        /// Record id parsed from ItemId; a value below 1 means a new record, so SaveForm inserts
        /// and stores the returned id here. SetSerii can overwrite it with the idserie of an
        /// existing series.
        /// </summary>
        private int ID;
        private string _itemId;
        private string _command;
        private bool _isnomenc;
        private bool _isListWiew;
        private bool _isactpos;
        private bool _isch2;
        private bool _isSer;
        private bool _isNomAct;
        private bool _isImg;
        /// <summary>
        /// LoadItem dispatches on membership in these two arrays. A command found in neither array
        /// leaves the form unfilled.
        /// </summary>
        private string[] seriiccmd = { "SerFact", "SerChit", "SerProf", "SerNir" };
        private string[] nomenccmd = { "UmArt", "NomPlata", "NomTva", "NomCont", "DepArt", "AdmLiv" };
        /// <summary>
        /// Set by OpenImage. The name temp.png marks an image picked before the department exists,
        /// which SaveForm copies under the new id after the insert.
        /// </summary>
        private string _nameImg = "";

        /// <summary>
        /// IsVal starts visible and is hidden only for DepArt. ImgDep starts at the placeholder
        /// image name until a department image is loaded.
        /// </summary>
        private bool _isVal = true;
        private bool _enabledVal = true;
        private string _valnom = "";
        private string _dennom = "";
        private string _imgDep = "noimage.png";
        private string _serEnd;
        private string _serCur;

        public SetariModalComunModel()
        {
            SaveCommand = new Command(SaveForm);
            ImgCommand = new Command(OpenImage);
            Items = new ObservableCollection<Item>();
        }

        /// <summary>
        /// Setting this property triggers the whole load. The setter bypasses SetProperty, so no
        /// change notification is raised for it.
        /// </summary>
        public string Commanda
        {
            get
            {
                return _command;
            }

            set
            {
                _command = value;
                LoadItem(value);
            }
        }

        public string ItemId
        {
            get
            {
                return _itemId;
            }
            set
            {
                SetProperty(ref _itemId, value);
            }
        }

        public bool IsNom
        {
            get => _isnomenc;
            set => SetProperty(ref _isnomenc, value);
        }

        public bool IsSer
        {
            get => _isSer;
            set => SetProperty(ref _isSer, value);
        }

        public bool IsListWiew
        {
            get => _isListWiew;
            set => SetProperty(ref _isListWiew, value);
        }

        public bool IsNomAct
        {
            get => _isNomAct;
            set => SetProperty(ref _isNomAct, value);
        }

        public bool IsActPos
        {
            get => _isactpos;
            set => SetProperty(ref _isactpos, value);
        }

        public bool Ch2
        {
            get => _isch2;
            set => SetProperty(ref _isch2, value);
        }

        public bool IsVal
        {
            get => _isVal;
            set => SetProperty(ref _isVal, value);
        }

        public bool IsImg
        {
            get => _isImg;
            set => SetProperty(ref _isImg, value);
        }

        public bool EnabledVal
        {
            get => _enabledVal;
            set => SetProperty(ref _enabledVal, value);
        }

        public string DenNom
        {
            get => _dennom;
            set => SetProperty(ref _dennom, value);
        }

        public string ValNom
        {
            get => _valnom;
            set => SetProperty(ref _valnom, value);
        }

        public string SerEnd
        {
            get => _serEnd;
            set => SetProperty(ref _serEnd, value);
        }

        public string SerCur
        {
            get => _serCur;
            set => SetProperty(ref _serCur, value);
        }

        public string ImgDep
        {
            get => _imgDep;
            set => SetProperty(ref _imgDep, value);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal; for example,
        /// O'NEIL becomes O''NEIL. Null stays null.
        /// </summary>
        private static string Esc(string s)
        {
            return s?.Replace("'", "''");
        }

        /// <summary>
        /// Wraps a value as a double-quoted SQL identifier and doubles any inner double quotes, so
        /// a"b becomes "a""b". Null gives an empty quoted name.
        /// </summary>
        private static string Col(string s)
        {
            return "\"" + (s ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Runs as async void from a property setter, so callers cannot await it and its exceptions
        /// are not caught here. The three lookups are awaited before ItemId is parsed; a missing or
        /// non-numeric ItemId leaves ID at 0.
        /// </summary>
        private async void LoadItem(string cmd)
        {
            idsoc = await DS.GetItemAsync("SOC", "id");
            nrpos = await DS.GetItemAsync("SET", "nrpos");
            idgest = await DS.GetItemAsync("SOC", "idgest");

            int.TryParse(ItemId, out ID);

            if (nomenccmd.Contains(cmd))
            {
                SetNom();
            }
            else if (seriiccmd.Contains(cmd))
            {
                // Series commands map to tpdoc: SerFact keeps Facturi, SerChit gives Chitante,
                // SerProf gives Proforme and SerNir gives Niruri.
                IsSer = true;
                if (cmd.Equals("SerChit"))
                {
                    tpdoc = "Chitante";
                }
                if (cmd.Equals("SerProf"))
                {
                    tpdoc = "Proforme";
                }
                if (cmd.Equals("SerNir"))
                {
                    tpdoc = "Niruri";
                }
                SetSerii();
            }
        }

        /// <summary>
        /// Fills the nomenclature form from one of three tables chosen by Commanda. When no row
        /// matches, the fields keep their defaults and the title becomes ADAUGA.
        /// </summary>
        private async void SetNom()
        {
            IsNom = true;
            if (Commanda.Equals("DepArt"))
            {
                DataTable dt = await DS.GetDataDbAsync("SELECT nume,disabled FROM art_dep WHERE id=" + ID);
                if(dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    DenNom = dr["nume"].ToString();
                    // art_dep stores an inverted flag: disabled 0 means the record is active, so
                    // IsNomAct is true only for the text 0.
                    IsNomAct = dr["disabled"].ToString().Equals("0");
                }
                IsImg = true;
                // Departments show an image in place of the value field.
                IsVal = false;
                ImgDep = await App.HELP.GetImage(ID+".png", "departamente");
            }
            else if (Commanda.Equals("AdmLiv"))
            {
                DataTable dt = await DS.GetDataDbAsync("SELECT nume,prefix,activ FROM adm_terti WHERE id=" + ID);
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    DenNom = dr["nume"].ToString();
                    ValNom = dr["prefix"].ToString();
                    // adm_terti uses a positive flag, so the record is active when activ equals 1.
                    // SaveForm writes the same sense back.
                    IsNomAct = dr["activ"].ToString().Equals("1");
                }
            }
            else
            {
                DataTable dt = await DS.GetDataDbAsync("SELECT denumire,valoare,disabled,is_opt FROM adm_nomenc WHERE id=" + ID);
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    DenNom = dr["denumire"].ToString();
                    ValNom = dr["valoare"].ToString();
                    IsNomAct = dr["disabled"].ToString().Equals("0");
                    IsActPos = dr["is_opt"].ToString().Equals("1");
                    // TVA and payment types keep their value read-only. A payment type also sets
                    // Ch2 unless its name is tp0.
                    if (Commanda.Equals("NomTva") || Commanda.Equals("NomPlata"))
                    {
                        if(Commanda.Equals("NomPlata") && !DenNom.Equals("tp0"))
                        {
                            Ch2 = true;
                        }
                        EnabledVal = false;
                    }
                    // For accounts, ValNom names a column of adm_acces. That column's 1 or 0 in
                    // each row becomes the matching item's toggle.
                    if (Commanda.Equals("NomCont"))
                    {
                        EnabledVal = false;
                        IsListWiew = true;
                        Items.Clear();
                        // char.Parse throws unless ValNom is exactly one character, so the access
                        // list is built only for single-character values.
                        char.Parse(ValNom);
                        // The fifth selected column, at index 4, is the one named by ValNom, which
                        // is why the loop reads dd[4].
                        var acces = await DS.GetDataDbAsync("SELECT id,nume,info,activ," + Col(ValNom) + " FROM adm_acces WHERE tip='x'");
                        foreach (DataRow dd in acces.Rows)
                        {
                            bool isav = dd[4].ToString().Equals("1");
                            Items.Add(new Item { Id = int.Parse(dd["id"].ToString()), Denumire = dd[1].ToString(), Description = dd["info"].ToString(), IsVisible = true, IsToggled = isav });
                        }
                    }
                }
            }
            // Payment types are titled by their value and all others by their name. An empty name
            // means nothing was loaded, so the page is titled ADAUGA.
            if (DenNom.Length > 0)
            {
                if (Commanda.Equals("NomPlata"))
                {
                    Title = ValNom;
                }
                else
                    Title = DenNom;
            }
            else Title = "ADAUGA";
        }

        /// <summary>
        /// Loads the first series that matches tpdoc, company and station. If one exists, its
        /// idserie becomes ID so SaveForm updates it; otherwise the range defaults to 1..999999999
        /// with current 1, and saving inserts. Errors are only logged.
        /// </summary>
        private async void SetSerii()
        {
            try
            {
                DataTable dt = await DS.GetDataDbAsync("SELECT * FROM adm_serii WHERE tip='" + tpdoc + "' AND id_emitent=" + idsoc + " AND idstatie=" + nrpos);
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    ID = int.Parse(dr["idserie"].ToString());
                    DenNom = dr["serie"].ToString();
                    ValNom = dr["startserie"].ToString();
                    SerEnd = dr["endserie"].ToString();
                    SerCur = dr["curentserie"].ToString();
                }
                else
                {
                    ValNom = "1";
                    SerEnd = "999999999";
                    SerCur = "1";
                }
            }
            catch (Exception x)
            {
                DS.WriteLogFile(x.ToString(), "EROARE GETSERII");
            }
        }

        /// <summary>
        /// Keeps the current image so it can be restored if no picture is returned. A new
        /// department (ID below 1) uses temp.png, which SaveForm later copies under the inserted
        /// id.
        /// </summary>
        private async void OpenImage()
        {
            string save = ImgDep;
            _nameImg = ItemId + ".png";
            ImgDep = null;
            if (ID < 1)
            {
                _nameImg = "temp.png";
            }
            ImgDep = await App.HELP.GetPoza(_nameImg, "departamente", false);
            if (ImgDep == null)
            {
                ImgDep = save;
            }
        }

        /// <summary>
        /// Checks the form, writes it, then goes back one page. Any failed check shows an alert and
        /// stays on the page. Any exception is caught here, logged and shown, and also leaves the page
        /// open.
        /// </summary>
        private async void SaveForm()
        {
            try
            {
                // ms collects the message of every failed check so one alert lists them all. Any
                // non-empty ms returns before any write or navigation.
                string ms = "";
                if (IsNom)
                {
                    if (string.IsNullOrEmpty(DenNom))
                    {
                        ms += "Completati Denumirea\n";
                    }
                    if (Commanda.Equals("DepArt"))
                    {
                        if (!ms.Equals(string.Empty))
                        {
                            App.Alert("Eroare", ms, "OK");
                            return;
                        }
                        if (ID < 1)
                        {
                            // The new id comes back into ID, and disabled is written as the
                            // inverse of IsNomAct. A positive id then triggers the temp image copy
                            // and sets iddls to the same id.
                            ID = await DS.InsertToDbAsync("INSERT INTO art_dep (nume,master,disabled,idfirma) VALUES ('" + Esc(DenNom.ToUpper()) + "',0," + (!IsNomAct ? 1 : 0) + "," + idsoc + ")");
                            if (ID > 0)
                            {
                                if (_nameImg.Equals("temp.png"))
                                {
                                    DependencyService.Get<IAccessFile>().CreateFile(ID + ".png", "departamente", ImgDep);
                                }
                                await DS.UpdateDbAsync("UPDATE art_dep SET iddls=" + ID + " WHERE id=" + ID);
                            }
                        }
                        else
                            await DS.UpdateDbAsync("UPDATE art_dep SET nume='" + Esc(DenNom.ToUpper()) + "',disabled=" + (!IsNomAct ? 1 : 0) + " WHERE id=" + ID);
                    }
                    else if (Commanda.Equals("AdmLiv"))
                    {
                        if (string.IsNullOrEmpty(ValNom))
                        {
                            ms += "Completati Valoarea\n";
                        }

                        if (!ms.Equals(string.Empty))
                        {
                            App.Alert("Eroare", ms, "OK");
                            return;
                        }
                        if (ID < 1)
                        {
                            ID = await DS.InsertToDbAsync("INSERT INTO adm_terti (nume,prefix,activ,idfirma) VALUES ('" + Esc(DenNom.ToUpper()) + "','" + Esc(ValNom.ToUpper()) + "'," + (IsNomAct ? 1 : 0) + "," + idsoc + ");");
                        }
                        else
                            await DS.UpdateDbAsync("UPDATE adm_terti SET nume='" + Esc(DenNom.ToUpper()) + "',prefix='" + Esc(ValNom.ToUpper()) + "',activ=" + (IsNomAct ? 1 : 0) + " WHERE id=" + ID);
                    }
                    else
                    {
                        // Account access rows are written without validation: one UPDATE per item
                        // sets the ValNom column to 1 or 0.
                        if (Commanda.Equals("NomCont"))
                        {
                            foreach (var item in Items)
                            {
                                await DS.UpdateDbAsync("UPDATE adm_acces SET " + Col(ValNom) + "=" + (item.IsToggled ? 1 : 0) + " WHERE id=" + item.Id);
                            }
                            
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(ValNom))
                            {
                                ms += "Completati Valoarea\n";
                            }

                            if (!ms.Equals(string.Empty))
                            {
                                App.Alert("Eroare", ms, "OK");
                                return;
                            }

                            // Inserts store the name and value upper-cased. Updates do the same,
                            // except that a NomPlata name keeps its case.
                            if (ID < 1)
                            {
                                ID = await DS.InsertToDbAsync("INSERT INTO adm_nomenc (denumire,valoare,disabled,is_opt,id_firma,tip) VALUES ('" + Esc(DenNom.ToUpper()) + "','" + Esc(ValNom.ToUpper()) + "'," + (!IsNomAct ? 1 : 0) +"," + (IsActPos ? 1 : 0) + "," + idsoc + ",'" + (Commanda.Equals("NomCont") ? "CONTURI" : "UM") + "');");
                            }
                            else
                                await DS.UpdateDbAsync("UPDATE adm_nomenc SET denumire='" + Esc(Commanda.Equals("NomPlata") ? DenNom : DenNom.ToUpper()) + "',valoare='" + Esc(ValNom.ToUpper()) + "',disabled=" + (!IsNomAct ? 1 : 0) + ",is_opt=" + (IsActPos ? 1 : 0) + " WHERE id=" + ID);
                        }
                        
                    }
                }
                else if (IsSer)
                {
                    // A number that fails to parse becomes 0. Each such case then fails a later
                    // check, so any unparseable field ends in an alert.
                    int sst;
                    int.TryParse(ValNom,out sst);
                    int snd;
                    int.TryParse(SerEnd, out snd);
                    int crt;
                    int.TryParse(SerCur, out crt);
                    string serie = App.HELP.ReplaceNumb(DenNom, false);
                    // The prefix returned by ReplaceNumb must be 3 to 6 characters long.
                    if (string.IsNullOrEmpty(serie) || serie.Length < 3 || serie.Length > 6)
                    {
                        ms += "Completati seria (LIERE MIN 2 MAX 6) \n";
                    }
                    if (sst < 1)
                    {
                        ms += "Seria de inceput este mai mica de 1\n";
                    }
                    if (snd <= sst)
                    {
                        ms += "Seria de sfarsit trebuie sa fie mai mare decat seria de start\n";
                    }
                    // Current must lie in [start, end). With start 1 and end 100, a current of 100
                    // is rejected and 99 is accepted.
                    if (crt >= snd || crt < sst)
                    {
                        ms += "Seria curenta trebuie este un numar intre seria start si seria sfarsit\n";
                    }
                    if (!ms.Equals(string.Empty))
                    {
                        App.Alert("Eroare", ms, "OK");
                        return;
                    }
                    if (ID < 1)
                    {
                        // tipact text by type: Facturi gives Factura Facturi, Proforme gives
                        // Factura Proforme, Chitante gives Chitanta and Niruri gives Serie Nir.
                        string tip = "Factura " + tpdoc;
                        if (tpdoc.Equals("Chitante")){
                            tip = "Chitanta";
                        }
                        else if (tpdoc.Equals("Niruri"))
                        {
                            tip = "Serie Nir";
                        }
                        // Range values are stored as the typed strings, not the parsed ints. The
                        // row is created with status 1 for the current idgest and nrpos.
                        string vals = "("+ idsoc + ",'" + Esc(serie.ToUpper()) + "'," +
                            "'"+tip+"'," +
                            "'" + Esc(ValNom) + "','" + Esc(SerEnd) + "','" + Esc(SerCur) + "'," +
                            idgest + "," + nrpos + ", 1,'"+tpdoc+"')";
                        await DS.InsertToDbAsync("INSERT INTO adm_serii (id_emitent,serie,tipact,startserie,endserie,curentserie,idgest,idstatie,status,tip) VALUES "+ vals + ";");
                    }
                    else
                    {
                        // Updates change only the prefix and the three range values; tip, station
                        // and status stay as stored.
                        await DS.UpdateDbAsync("UPDATE adm_serii SET serie='" + Esc(serie.ToUpper()) +
                            "',startserie='" + Esc(ValNom) + "',endserie='" + Esc(SerEnd) + "',curentserie='" + Esc(SerCur) + "' " +
                            "WHERE idserie=" + ID);
                    }
                }

                await Shell.Current.GoToAsync("..");
            }
            catch (Exception e)
            {
                await DS.WriteLogFile(e.ToString(), "EROARE SALVARE");
                App.Alert("Eroare", "Eroare la salvare !", "OK");
            }
        }

    }
}
