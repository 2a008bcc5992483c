/*
 * Keeps three single-row tables in memory as maps from column name to text, and passes its other
 * database calls straight to DB. Each read goes back to the database through LoadMap, which
 * replaces the matching SET, SOC or USR property with a fresh map. SetItems writes the given
 * columns and then reloads that map. LoginUser must run before the USR map is read or written,
 * because that row is picked by the stored user id, which is zero until then. Calls that DB makes
 * synchronously are returned as already completed tasks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using zalteno.Models;
using Xamarin.Forms;

namespace zalteno.Services
{
    /// <summary>
    /// The app's local store: the database, the alert list, the maps of the settings ("SET" =
    /// pos_set), the company ("SOC" = adm_societate) and the logged user ("USR" =
    /// adm_utilizatori), and the fiscal device settings.
    /// </summary>
    public partial class DataStore : IDataStore
    {
        public Database DB { get; } = new Database();
        public AlerteCLass ALERT => DependencyService.Get<AlerteCLass>();
        public Dictionary<string, string> USR { get; private set; } = new Dictionary<string, string>();
        public Dictionary<string, string> SET { get; private set; } = new Dictionary<string, string>();
        public Dictionary<string, string> SOC { get; private set; } = new Dictionary<string, string>();

        private int IdUser;

        #region Maps
        /// <summary>
        /// These are the only ids the map methods accept; any other id throws KeyNotFoundException
        /// at the table lookup.
        /// </summary>
        private static readonly Dictionary<string, string> TABLES = new Dictionary<string, string>
        {
            { "SET", "pos_set" },
            { "SOC", "adm_societate" },
            { "USR", "adm_utilizatori" },
        };

        /// <summary>
        /// USR reads and writes the logged user's row; the settings and company tables always use
        /// row id 1.
        /// </summary>
        private int MapRowId(string id) => id.Equals("USR") ? IdUser : 1;

        private async Task<Dictionary<string, string>> LoadMap(string id)
        {
            var map = new Dictionary<string, string>();
            DataTable dt = await DB.GetDataDbAsync("SELECT * FROM " + TABLES[id] + " WHERE id=" + MapRowId(id).ToString());
            // When no row or more than one row matches, the map stays empty and the property is
            // still replaced by that empty map.
            if (dt.Rows.Count == 1)
            {
                foreach (DataColumn col in dt.Columns)
                    map[col.ColumnName] = dt.Rows[0][col].ToString();
            }
            switch (id)
            {
                case "SET": SET = map; break;
                case "SOC": SOC = map; break;
                case "USR": USR = map; break;
            }
            return map;
        }

        public void SetItems(string id, Dictionary<string, string> itm)
        {
            var pars = new Dictionary<string, string>();
            var set = new List<string>();
            foreach (var kv in itm)
            {
                if (kv.Key.Equals("id"))
                    continue;
                // Each column is bound to a parameter named after itself, so {"id":"1","nume":"X"}
                // for SOC gives "UPDATE adm_societate SET nume=$nume WHERE id=$rowid" with $rowid
                // "1"; the id key is skipped so the row key is never rewritten.
                set.Add(kv.Key + "=$" + kv.Key);
                pars["$" + kv.Key] = kv.Value;
            }
            pars["$rowid"] = MapRowId(id).ToString();
            DB.UpdateDb("UPDATE " + TABLES[id] + " SET " + string.Join(",", set) + " WHERE id=$rowid", pars);
            // Blocks until the map is read back, so the property holds the stored values by the
            // time SetItems returns.
            LoadMap(id).Wait();
        }

        public async Task<Dictionary<string, string>> GetItemsAsync(string id)
        {
            // Returns a copy, so callers can edit it without changing the SET, SOC or USR
            // property.
            return new Dictionary<string, string>(await LoadMap(id));
        }

        public async Task<string> GetItemAsync(string id, string key)
        {
            var map = await LoadMap(id);
            // A key that is not a column gives an empty string; so does every key when the row was
            // not found.
            return map.TryGetValue(key, out string val) ? val : string.Empty;
        }

        public async Task LoginUser(int IdUser)
        {
            // Must be set before USR is loaded, because MapRowId reads the user's row by this id.
            this.IdUser = IdUser;
            await LoadMap("USR");
            await LoadMap("SOC");
            await LoadMap("SET");
        }
        #endregion

        #region Database
        public Task<DataTable> GetDataDbAsync(string q) => DB.GetDataDbAsync(q);

        public Task<int> InsertToDbAsync(string q) => DB.InsertToDbAsync(q);

        public Task<bool> UpdateDbAsync(string q) => DB.UpdateDbAsync(q);

        public Task<bool> UpdateDbAsync(string q, Dictionary<string, string> pars) => Task.FromResult(DB.UpdateDb(q, pars));

        public Task<bool> GetLogin(string pass, Item util) => Task.FromResult(DB.GetLogin(pass, util));

        public Task<string[]> CreatePass(string pass, int id, string username = null) => Task.FromResult(DB.CreatePass(pass, id, username));

        public Task WriteLogFile(string txt, string tip)
        {
            DB.WriteLogFile(txt, tip);
            return Task.CompletedTask;
        }

        public Task<bool> IntretinereDb(string q) => DB.IntretinereDb(q);
        #endregion
    }
}
