using zalteno.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Item = zalteno.Models.Item;
using System.Collections.ObjectModel;
using System.Data;

namespace zalteno.Services
{
    /// <summary>
    /// Contract for the local store behind receipts, keypad, users and reports; raw query methods
    /// take SQL text, so callers build the query themselves.
    /// </summary>
    public interface IDataStore
    {

        #region Metode comune
        /// <summary>
        /// Opreste DB
        /// </summary>
        Task StopAll();
        /// <summary>
        /// Activeaza conexiunea
        /// </summary>
        Task<bool> OpenConexion();
        /// <summary>
        /// Configureaza conexiunea
        /// </summary>
        Task SetConexion();
        /// <summary>
        /// Verifica daca exista un bon deschis
        /// </summary>
        Task CheckBonDeschis();
        /// <summary>
        /// Creaza tastatura
        /// </summary>
        Task CreateTastatura();
        /// <summary>
        /// Takes a numeric user id; password checking is done separately through GetLogin.
        /// </summary>
        Task LoginUser(int IdUser);
        /// <summary>
        /// Synchronous, unlike most members, so it can be read where no await is possible.
        /// </summary>
        int GetNrZ();
        /// <summary>
        /// Stores a key/value map under an id; GetItemsAsync and GetItemAsync read back maps stored
        /// under that id.
        /// </summary>
        void SetItems(string id, Dictionary<string, string> itm);
        Task<Dictionary<string, string>> GetItemsAsync(string id);
        Task<string> GetItemAsync(string id, string key);
        /// <summary>
        /// The disc flag defaults to true, so callers that omit it get the default behaviour.
        /// </summary>
        Task<bool> AddComandModal(string ce, string val, bool disc = true);
        /// <summary>
        /// Preia informatiile despre bonul inchis
        /// </summary>
        Task<Dictionary<string, string>> GetInfoBon();
        /// <summary>
        /// Preluare lista cu bonuri
        /// </summary>
        Task<ObservableCollection<Bon>> GetBonuri();
        /// <summary>
        /// Preluare info bon deschis
        /// </summary>
        Task<Bon> GetBonDeschis();
        /// <summary>
        /// Inchide bonul
        /// </summary>
        Task<bool> InchideBon(int st);
        /// <summary>
        /// Asociere client bon
        /// </summary>
        Task<bool> AddCLientBon(int cl, string cif);
        /// <summary>
        /// Asociere livrator bon
        /// </summary>
        Task<bool> AddLivratorBon(int id, string lv);
        /// <summary>
        /// Adaugare articol in bon
        /// </summary>
        Task<bool> AddArticolBon(int idart);
        /// <summary>
        /// Avoid articol bon
        /// </summary>
        Task<bool> VoidArticolBon(int idartbon);
        /// <summary>
        /// Sterge complet articol din bon
        /// </summary>
        Task<bool> CantArticolBon(int idartbon, double ca);
        /// <summary>
        /// Adauga detali pentru plata bon
        /// </summary>
        Task<bool> OptiuniParcre(int bon, int st);
        /// <summary>
        /// Preluat articole bon
        /// </summary>
        Task<ObservableCollection<ArticoleBon>> GetArticole();
        /// <summary>
        /// Anuleaza plata bon
        /// </summary>
        Task<bool> AnuleazaPlatiBon();
        /// <summary>
        /// Preluare buttoane tastatura
        /// </summary>
        Task<ObservableCollection<Tastatura>> GetTastatura();
        /// <summary>
        /// Adaugare suma serar modificata
        /// </summary>
        Task<bool> SumeSerar(int tp,string val);
        /// <summary>
        /// Executa raport Z
        /// </summary>
        Task<bool> ExecRaport(string tp,string st=null, string en= null, bool fu = false);
        /// <summary>
        /// Preia date din DB
        /// </summary>
        Task<DataTable> GetDataDbAsync(string q);
        /// <summary>
        /// Insert date in DB
        /// </summary>
        Task<int> InsertToDbAsync(string q);
        /// <summary>
        /// Actualizare date in DB
        /// </summary>
        Task<bool> UpdateDbAsync(string q);
        /// <summary>
        /// Actualizare date in DB, cu valorile ca parametri
        /// </summary>
        Task<bool> UpdateDbAsync(string q, Dictionary<string, string> pars);
        /// <summary>
        /// Incarca userii
        /// </summary>
        Task<bool> GetLogin(string pass, Item util);
        /// <summary>
        /// Creeaza nou parola
        /// </summary>
        Task<string[]> CreatePass(string pass, int id,string username=null);
        /// <summary>
        /// Write txt file log
        /// </summary>
        Task WriteLogFile(string txt, string tip);
        /// <summary>
        /// Intretinere BD
        /// </summary>
        Task<bool> IntretinereDb(string q);
        #endregion
    }
}
