using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace zalteno.Services
{
    /// <summary>
    /// The app's helpers: identity, licence state, connectivity, text and date formatting, and
    /// the pictures kept under the app's folders.
    /// </summary>
    public class Help : IHelp
    {
        private bool _serialOk;
        private string _tel = string.Empty;
        private string _ema = string.Empty;

        public string APPID => "zalteno";
        public string APPVER => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// A verified key, or the trial / licence date not yet passed.
        /// </summary>
        public bool IsLicenta => _serialOk || TimeLicenta();
        public bool IsInit { get; set; }
        public string Licenta
        {
            get => Preferences.Get("LicenseKey", string.Empty);
            set => Preferences.Set("LicenseKey", value ?? string.Empty);
        }
        public string Identificator
        {
            get
            {
                if (string.IsNullOrEmpty(Preferences.Get("SystemId", string.Empty)))
                    Preferences.Set("SystemId", Guid.NewGuid().ToString("N"));
                return Preferences.Get("SystemId", string.Empty);
            }
            set => Preferences.Set("SystemId", value ?? string.Empty);
        }
        public string CifSoc { get; set; } = string.Empty;
        public string ExpLic { get; set; } = string.Empty;

        public bool IsNet() => App.CON.IsNet();

        public void SetClient(string cif, string tel, string ema)
        {
            CifSoc = cif;
            _tel = tel;
            _ema = ema;
        }

        /// <summary>
        /// num keeps only the digits (a CIF without its "RO"); otherwise the digits are removed.
        /// </summary>
        public string ReplaceNumb(string rep, bool num = true)
        {
            if (rep == null)
                return null;
            return new string(rep.Where(c => char.IsDigit(c) == num).ToArray()).Trim();
        }

        public string FormatDouble(string val, int nr = 2)
        {
            double.TryParse((val ?? "").Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double d);
            return d.ToString("F" + nr.ToString(), CultureInfo.InvariantCulture);
        }

        public bool ValidateEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public string UcFirst(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            return char.ToUpper(s[0]) + s.Substring(1);
        }

        public string FormatData(string da, string pf, string po)
        {
            if (DateTime.TryParseExact(da, pf, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
                return dt.ToString(po, CultureInfo.InvariantCulture);
            return da;
        }

        /// <summary>
        /// Takes (take true) or picks a photo and keeps it as fold/name; null when none was chosen.
        /// </summary>
        public async Task<string> GetPoza(string name, string fold, bool take = true)
        {
            FileResult foto = take ? await MediaPicker.CapturePhotoAsync() : await MediaPicker.PickPhotoAsync();
            if (foto == null)
                return null;
            return DependencyService.Get<IAccessFile>().CreateFile(name, fold, foto.FullPath);
        }

        public Task<string> GetImage(string name, string fold)
        {
            string path = DependencyService.Get<IAccessFile>().GetAbsPath(fold, name);
            return Task.FromResult(path != null && File.Exists(path) ? path : "noimage.png");
        }

        /// <summary>
        /// The vendor's key scheme is not in the app, so no key can be verified here: every key is
        /// refused and the licence rests on its date.
        /// </summary>
        public Task<bool> ChSerial(string lic, string cif = null)
        {
            _serialOk = false;
            ExpLic = string.IsNullOrEmpty(lic) ? "Lipsa cheie licenta !" : "Cheie licenta invalida !";
            return Task.FromResult(false);
        }

        /// <summary>
        /// True while today is on or before the licence date (the 30-day trial of a new install);
        /// ExpLic tells the days left or that the time is over.
        /// </summary>
        public bool TimeLicenta()
        {
            if (!DateTime.TryParseExact(Preferences.Get("DataLicenta", string.Empty), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime end))
            {
                ExpLic = "Lipsa licenta !";
                return false;
            }
            int zile = (end.Date - DateTime.Today).Days;
            if (zile < 0)
            {
                ExpLic = "Licenta a expirat la data de " + end.ToString("dd/MM/yyyy") + " !";
                return false;
            }
            ExpLic = "mai aveti " + zile.ToString() + " de zile pana la expirarea licentei";
            return true;
        }

        public async Task<bool> GetLicenta()
        {
            if (await App.CON.GetLicenta(CifSoc, _tel, _ema))
                return true;
            ExpLic = "Licenta nu a putut fi obtinuta online !";
            return false;
        }
    }
}
