/*
 * Declares a helper contract covering app identity, licence status, connectivity, text and number
 * formatting, email checks and picture retrieval.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace zalteno.Services
{
    public interface IHelp
    {
        /// <summary>
        /// APP ID
        /// </summary>
        string APPID { get; }
        string APPVER { get; }
        /// <summary>
        /// Read-only, while IsInit and the licence-related strings below can be set.
        /// </summary>
        bool IsLicenta { get; }
        bool IsInit { get; set; }
        string Licenta { get; set; }
        string Identificator { get; set; }
        string CifSoc { get; set; }
        string ExpLic { get; set; }
        bool IsNet();
        void SetClient(string cif, string tel, string ema);
        /// <summary>
        /// Optional parameters have defaults: num is true, nr below is 2, take is true, and cif is
        /// null.
        /// </summary>
        string ReplaceNumb(string rep, bool num = true);
        string FormatDouble(string val, int nr = 2);
        bool ValidateEmail(string email);
        string UcFirst(string s);
        string FormatData(string da, string pf, string po);
        Task<string> GetPoza(string name,string fold, bool take = true);
        Task<string> GetImage(string name, string fold);
        Task<bool> ChSerial(string lic, string cif = null);
        bool TimeLicenta();
        Task<bool> GetLicenta();
    }
}
