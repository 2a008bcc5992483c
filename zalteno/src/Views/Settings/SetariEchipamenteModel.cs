/*
 * Backs a settings form for one fiscal or peripheral device stored in adm_echipamente. Shell
 * navigation sets ItemId and Commanda, and setting Commanda picks fiscal or peripheral mode
 * through LoadItem, which reads the stored row into the bound properties or fills defaults. Picker
 * indexes drive dependent state: SelEch sets default ports and whether a password is asked, and
 * SelCnx turns on one of three mutually exclusive connection flags. SaveCommand validates the
 * form, writes the row with an UPDATE when ID is positive or an INSERT otherwise, and then
 * navigates back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Input;
using zalteno.ViewModels;
using Xamarin.Forms;

namespace zalteno.Views.Settings
{
    /// <summary>
    /// Each attribute maps the Shell query parameter of the same name onto its property. ItemId
    /// must already hold its value when Commanda arrives, because setting Commanda loads the item
    /// at once.
    /// </summary>
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    [QueryProperty(nameof(Commanda), nameof(Commanda))]
    public class SetariEchipamenteModel : BaseViewModel
    {
        Dictionary<string, string> Depart = null;
        /// <summary>
        /// Order matters: LoadRow treats index 0 as DATECS and index 1 as TREMOL when it fills a
        /// zero port.
        /// </summary>
        private ObservableCollection<string> _echip = new ObservableCollection<string>() {"DATECS","TREMOL","CUSTOM","SAM4S" };
        private bool _isWifi = true;
        public ICommand SaveCommand { get; set; }
        private string _itemId;
        /// <summary>
        /// Id of the row being edited; 0 or less means there is no stored row, so saving inserts
        /// one.
        /// </summary>
        int ID;
        /// <summary>
        /// Picker indexes start at -1, meaning nothing is selected.
        /// </summary>
        private int _selech = -1;
        private int _selcnx = -1;
        private int _selserial= -1;
        private int _vitserial = -1;
        private int _selblue = -1;
        private int _tipprtfisc = -1;
        private string _command;
        private string _portfisc = "3999";
        private string _ipfisc = "";
        private string _passfisc = "";
        private bool _isPerif;
        private bool _isfisc;
        private bool _isBlue;
        private bool _isSerial;
        private bool _isPassword;

        public SetariEchipamenteModel()
        {
            SaveCommand = new Command(SaveForm);
        }

        public string Commanda {
            get => _command;
            // Loading runs on every set, using the new value; a value other than SetFisc or
            // SetPerif loads nothing.
            set { _command = value; LoadItem(value); }
        }
        public string ItemId
        {
            get { return _itemId; }
            set { SetProperty(ref _itemId,value); }
        }

        public bool IsFisc { get => _isfisc; set => SetProperty(ref _isfisc, value); }
        public bool IsPerif { get => _isPerif; set => SetProperty(ref _isPerif, value); }

        public int SelEch
        {
            get => _selech;
            set
            {
                // The guard runs SetEchOpt only on a real change of type, so re-picking the same
                // type applies no defaults.
                if(_selech == value) return;
                SetProperty(ref _selech, value);
                SetEchOpt(value);
            }
        }
        public ObservableCollection<string> TipEch
        {
            get => _echip;
            set { SetProperty(ref _echip, value); }
        }

        public bool IsWifi {
            get { return _isWifi; }
            // Turning one flag on clears the other two, while turning one off sets no other flag,
            // so all three can be false. The equality guard stops the nested setters from running
            // again when they already hold the value.
            set {
                if (_isWifi == value)
                    return;
                SetProperty(ref _isWifi, value);
                if( value )
                {
                    IsSerial = false;
                    IsBlue = false;
                }
            }
        }
        public bool IsBlue
        {
            get { return _isBlue; }
            set
            {
                if (_isBlue == value)
                    return;
                SetProperty(ref _isBlue, value);
                if (value)
                {
                    IsWifi = false;
                    IsSerial = false;
                }
            }
        }
        public bool IsSerial
        {
            get { return _isSerial; }
            set
            {
                if (_isSerial == value)
                    return;
                SetProperty(ref _isSerial, value);
                if (value)
                {
                    IsWifi = false;
                    IsBlue = false;
                }
            }
        }
        public bool IsPassword { get => _isPassword;
            set => SetProperty(ref _isPassword, value);
        }
        public int SelCnx
        {
            get => _selcnx;
            set
            {
                if (_selcnx == value)
                    return;
                SetProperty(ref _selcnx, value);
                // Index values follow the order of TipCnx: 0 WIFI, 1 BLUETHOOT, 2 SERIAL. Any
                // other value changes no connection flag.
                if (value == 0) IsWifi = true;
                else if (value == 1) IsBlue = true;
                else if (value ==2) IsSerial = true;
            }
        }
        public ObservableCollection<string> TipCnx
        {
            // Returns a new collection on each read; LoadRow and SaveForm look entries up by
            // content or by index, so only the fixed order counts.
            get => new ObservableCollection<string>() { "WIFI", "BLUETHOOT", "SERIAL" };
        }
        public string IpFisc
        {
            get => _ipfisc;
            set { SetProperty(ref _ipfisc, value); }
        }
        public string PortFisc
        {
            get => _portfisc;
            set { SetProperty(ref _portfisc, value); }
        }
        public string PassFisc
        {
            get => _passfisc;
            set { SetProperty(ref _passfisc, value); }
        }

        public int SelSer
        {
            get => _selserial;
            set { SetProperty(ref _selserial, value); }
        }
        public ObservableCollection<string> PrtSer
        {
            get => new ObservableCollection<string>();
        }
        public int SelVit
        {
            get => _vitserial;
            set { SetProperty(ref _vitserial, value); }
        }
        public ObservableCollection<string> VitSer
        {
            // For example, SelVit 3 means 115200 baud, which both default paths pick.
            get => new ObservableCollection<string>() { "9600", "19200", "57600", "115200" };
        }
        public int SelBlue
        {
            get => _selblue;
            set { SetProperty(ref _selblue, value); }
        }
        public ObservableCollection<string> PrtBlue
        {
            get => new ObservableCollection<string>();
        }
        public int SelPrtFisc
        {
            get => _tipprtfisc;
            set { SetProperty(ref _tipprtfisc, value); }
        }
        public ObservableCollection<string> TipPrtFisc
        {
            // SelPrtFisc holds an index into this list and is stored as modprint.
            get => new ObservableCollection<string>() { "LINIE CU LINIE", "LA SFARSIT DE BON"};
        }
        /// <summary>
        /// Needs Commanda to be set before it runs. In fiscal mode the port only changes when it is
        /// empty or still holds the other brand's default: switching DATECS to TREMOL turns 3999
        /// into 8000, while a port such as 4000 stays. CUSTOM and SAM4S leave the port and password
        /// flag as they are. In peripheral mode no password is asked and an empty port becomes
        /// 9100.
        /// </summary>
        private void SetEchOpt(int val)
        {
            if (Commanda.Equals("SetFisc"))
            {
                if (TipEch[val].Equals("DATECS"))
                {
                    if (string.IsNullOrEmpty(PortFisc) || PortFisc.Equals("8000")) PortFisc = "3999";
                    IsPassword = false;
                }
                else if (TipEch[val].Equals("TREMOL"))
                {
                    if (string.IsNullOrEmpty(PortFisc) || PortFisc.Equals("3999")) PortFisc = "8000";
                    IsPassword = true;
                }
            }
            else
            {
                IsPassword = false;
                if (string.IsNullOrEmpty(PortFisc)) PortFisc = "9100";
            }
        }
        private void LoadItem(string cmd)
        {
            if (cmd.Equals("SetFisc"))
            {
                IsFisc = true;
                Title = "Echipament Fiscal";
                SetFisc();
            }
            else if (cmd.Equals("SetPerif"))
            {
                IsPerif = true;
                Title = "Echipament Periferic";
                SetPerif();
            }
        }
        private async void SetFisc()
        {
            this.ID = 0;
            Title = "Echipament Fiscal";
            // Only the first fiscal row is read; saving updates that row, or inserts the fiscal
            // row when there is none.
            var dt = await DS.GetDataDbAsync("SELECT * FROM adm_echipamente WHERE isfisc=1 LIMIT 1");
            if (dt.Rows.Count == 1)
            {
                this.ID = int.Parse(dt.Rows[0]["id"].ToString());
                LoadRow(dt.Rows[0]);
            }
            else
            {
                // Defaults when no fiscal row is stored: DATECS, port 3999, WiFi, 115200 baud at
                // index 3, and the first print mode.
                SelEch = 0;
                PortFisc = "3999";
                SelCnx = 0;
                SelVit = VitSer.IndexOf("115200");
                SelPrtFisc = 0;
            }
        }
        /// <summary>
        /// Shows a stored adm_echipamente row (fiscal or peripheral) in the form.
        /// </summary>
        private void LoadRow(DataRow dr)
        {
            {
                string port = dr["port"].ToString();
                string portBlue = dr["portblue"].ToString();
                string baud = dr["viteza"].ToString();
                string access = dr["conex"].ToString();
                // SelEch is set before PortFisc, so the stored port replaces whatever SetEchOpt
                // put there.
                SelEch = TipEch.IndexOf(dr["tip"].ToString());
                SelCnx = TipCnx.IndexOf(access);
                IpFisc = dr["ipcasa"].ToString();
                PortFisc = dr["portconex"].ToString();
                // A stored port of 0 falls back to the brand default; for example, a TREMOL row at
                // index 1 shows 8000.
                if (int.Parse(PortFisc) == 0)
                {
                    if (SelEch == 0) PortFisc = "3999";
                    else if (SelEch == 1) PortFisc = "8000";
                }
                if (!string.IsNullOrEmpty(port))
                {
                    // The serial and Bluetooth indexes are looked up only when their list has
                    // entries; otherwise they keep their current value.
                    if (PrtSer.Count > 0)
                        SelSer = PrtSer.IndexOf(port);
                }
                // A row saved with the list's former 56200 shows the 57600 it was meant to be.
                SelVit = VitSer.IndexOf(baud.Equals("56200") ? "57600" : baud);
                if (!string.IsNullOrEmpty(portBlue))
                {
                    if(PrtBlue.Count > 0)
                        SelBlue = PrtBlue.IndexOf(portBlue);
                }
                SelPrtFisc = int.Parse(dr["modprint"].ToString());
                PassFisc = dr["parola"].ToString();
                // Sets the flag from the stored text again, so that any value SelCnx did not
                // match, including empty, shows as serial.
                if (access.Equals("WIFI")) IsWifi = true;
                else if (access.Equals("BLUETHOOT")) IsBlue = true;
                else IsSerial = true;
            }
        }
        private async void SetPerif()
        {
            // A missing or non-numeric ItemId leaves ID at 0, which opens the form for a new
            // peripheral.
            int.TryParse(ItemId, out ID);
            Title = "Echipament Periferic";
            // Departments load only once per view model; Dictionary.Add throws if an id repeats.
            if (Depart == null)
            {
                Depart = new Dictionary<string, string>();
                DataTable dx = await DS.GetDataDbAsync("SELECT id,nume FROM art_dep WHERE disabled=0 AND iscat=0");
                foreach (DataRow da in dx.Rows)
                    Depart.Add(da["id"].ToString(), da["nume"].ToString());
            }
            // A new peripheral (ID below 1) finds no row and gets the defaults.
            var dt = await DS.GetDataDbAsync("SELECT * FROM adm_echipamente WHERE isfisc=0 AND id=" + ID.ToString());
            if (dt.Rows.Count <= 0)
            {
                SelEch = 0;
                PortFisc = "9100";
                SelCnx = 0;
                SelVit = VitSer.IndexOf("115200");
                SelPrtFisc = 0;
            }
            else
            {
                LoadRow(dt.Rows[0]);
            }
        }
        /// <summary>
        /// Doubles single quotes for SQL string literals, so a'b becomes a''b; null stays null and
        /// interpolates as empty.
        /// </summary>
        private static string Esc(string value) => value?.Replace("'", "''");
        /// <summary>
        /// Needs a selected type, connection and speed, because their indexes are used directly.
        /// Each failed check appends its message to err, so one alert shows every problem and
        /// nothing is written.
        /// </summary>
        private async void SaveForm(object obj)
        {
            string err = "";
            string Tip=TipEch[SelEch];
            string cnx = TipCnx[SelCnx];
            string ser = "";
            string blue = "";
            string mode = "";
            // A non-numeric or empty port parses to 0 and then gets the mode default below.
            int.TryParse(PortFisc, out int port);
            int.TryParse(VitSer[SelVit], out int baud);
            if (IsWifi)
            {
                // Only counts four dot-separated parts; the parts themselves are not checked.
                if (string.IsNullOrEmpty(IpFisc) || IpFisc.Split('.').Length != 4)
                {
                    err += "Eroare Adresa ip";
                }
                if(string.IsNullOrEmpty(PortFisc))
                {
                    err += "Introduceti un port comunicatie";
                }
            }
            if (IsSerial)
            {
                if (SelSer < 0)
                {
                    err += "Selectati un portserial !";
                }
                else
                {
                    ser = PrtSer[SelSer];
                }
            }
            if (IsBlue)
            {
                if (SelBlue < 0)
                {
                    err += "Selectati un echipament bluethouth !";
                }
                else
                {
                    blue = PrtBlue[SelBlue];
                }
            }
            if (Tip.Equals("TREMOL"))
            {
                if (string.IsNullOrEmpty(PassFisc))
                    err += "Introduceti parola !";
            }
            if (!err.Equals(""))
            {
                App.Alert("EROARE", err, "OK");
                return;
            }
            if (Commanda.Equals("SetFisc"))
            {
                // Fiscal fallback is 3999 for DATECS and 8000 for any other type.
                if (port <= 0)
                {
                    if(Tip.Equals("DATECS"))
                        port = 3999;
                    else
                        port = 8000;
                }
            }
            else if (Commanda.Equals("SetPerif"))
            {
                if (port <= 0)
                {
                    port = 9100;
                }
            }
            // Tip and cnx come from the fixed lists and go in unescaped, while typed text goes
            // through Esc.
            if (ID > 0)
            {
                await DS.UpdateDbAsync("UPDATE adm_echipamente SET " +
                    $"tip='{Tip}',conex='{cnx}',port='{Esc(ser)}',viteza='{baud}'," +
                    $"modprint='{SelPrtFisc}',modlucru='{mode}'," +
                    $"ipcasa='{Esc(IpFisc)}'," +
                    $"parola='{Esc(PassFisc)}'," +
                    $"portconex='{port}'," +
                    $"portblue='{Esc(blue)}'" +
                    $" WHERE id={ID}");
            }
            else
            {
                // baud and port go in unquoted as integers. isfisc is 1 only for the fiscal row.
                string vals = $"('{Tip}','{cnx}','{Esc(ser)}',{baud},{(IsFisc ? 1 : 0)},{SelPrtFisc},'{mode}','{Esc(IpFisc)}','{Esc(PassFisc)}',{port},'{Esc(blue)}')";
                 // ID takes the value the insert returns, so a later save from this form updates
                 // the row when that value is positive.
                 ID = await DS.InsertToDbAsync("INSERT INTO adm_echipamente (tip,conex,port,viteza,isfisc,modprint,modlucru,ipcasa,parola,portconex,portblue) VALUES " + vals);
            }
            if (Commanda.Equals("SetFisc"))
            {
                // Only a fiscal save calls SetConexion, and it does so after the row is written.
                await DS.SetConexion();
            }
            // Navigates back one page once the save is done.
            await Shell.Current.GoToAsync("..");
        }
    }
}
