using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using zalteno.Fiscal;
using zalteno.Models;

namespace zalteno.Services
{
    /// <summary>
    /// The fiscal device: its settings (the adm_echipamente row with isfisc=1), the printer
    /// driver, the payment keys, the reports and the cash in/out.
    /// </summary>
    public partial class DataStore
    {
        public FiscEchip ECH { get; set; } = new FiscEchip();
        /// <summary>The driver of the fiscal device; null while none is open.</summary>
        public TremolPrinter PRINTER { get; private set; }
        private ObservableCollection<Tastatura> TASTATURA;

        public async Task SetConexion()
        {
            await LoadMap("SET");
            await LoadMap("SOC");
            var ech = new FiscEchip();
            DataTable dt = await DB.GetDataDbAsync("SELECT * FROM adm_echipamente WHERE isfisc=1 LIMIT 1");
            if (dt.Rows.Count == 1)
            {
                DataRow dr = dt.Rows[0];
                ech.id = Convert.ToInt32(dr["id"]);
                ech.tip = dr["tip"].ToString();
                ech.model = dr["model"].ToString();
                ech.conex = dr["conex"].ToString();
                ech.port = dr["port"].ToString();
                int.TryParse(dr["viteza"].ToString(), out int viteza);
                ech.viteza = viteza;
                ech.modlucru = dr["modlucru"].ToString();
                ech.ipcasa = dr["ipcasa"].ToString();
                int.TryParse(dr["portconex"].ToString(), out int portconex);
                ech.portconex = portconex;
                ech.portblue = dr["portblue"].ToString();
                ech.parola = dr["parola"].ToString();
            }
            ECH = ech;
        }

        public async Task<bool> OpenConexion()
        {
            await StopAll();
            if (!"TREMOL".Equals(ECH.tip))
            {
                ALERT.CreateAlert("Echipamentul fiscal " + ECH.tip + " nu are driver in aplicatie !", TipuriAlert.Danger);
                return false;
            }
            TremolPrinter prt = null;
            try
            {
                prt = new TremolPrinter(this);
                if (await prt.InitCasa())
                {
                    PRINTER = prt;
                    return true;
                }
                ALERT.CreateAlert("Echipamentul fiscal nu raspunde !", TipuriAlert.Danger);
            }
            catch (Exception ex)
            {
                ALERT.CreateAlert("Erore Conectare la echipamentul fiscal !\n" + ex.Message, TipuriAlert.Danger);
            }
            prt?.CloseConect();
            return false;
        }

        public Task StopAll()
        {
            PRINTER?.CloseConect();
            PRINTER = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The payment keys: the TIPPLATIPOS rows of adm_nomenc (tp0..tp8 carry the device's
        /// payment names once InitCasa has read them); the key's Uid is the N of tpN.
        /// </summary>
        public async Task CreateTastatura()
        {
            var tast = new ObservableCollection<Tastatura>();
            DataTable dt = await DB.GetDataDbAsync("SELECT denumire,valoare,is_opt FROM adm_nomenc WHERE tip='TIPPLATIPOS' AND disabled=0 ORDER BY id");
            foreach (DataRow dr in dt.Rows)
            {
                if (!int.TryParse(dr["denumire"].ToString().Replace("tp", ""), out int uid))
                {
                    continue;
                }
                var en = dr["is_opt"].ToString().Equals("1");
                tast.Add(new Tastatura { Uid = uid, Den = dr["valoare"].ToString(), EnabledVanz = en, Enabled = en, Vis = true });
            }
            TASTATURA = tast;
        }

        public async Task<ObservableCollection<Tastatura>> GetTastatura()
        {
            if (TASTATURA == null)
            {
                await CreateTastatura();
            }
            return TASTATURA;
        }

        private bool CheckPrinter()
        {
            if (PRINTER == null || !PRINTER.IsPortOpen)
            {
                ALERT.CreateAlert("Echipamentul fiscal nu este conectat !", TipuriAlert.Danger);
                return false;
            }
            return true;
        }

        /// <summary>
        /// tp: "SERTAR" opens the drawer; "PD" (dates st..en) and "PZ" (Z numbers st..en) are the
        /// periodic reports, fu the detailed one; the rest go to ExecRap by their last letter
        /// (X, O operators, D departments, else the Z report, recorded in pos_inchideri).
        /// </summary>
        public Task<bool> ExecRaport(string tp, string st = null, string en = null, bool fu = false)
        {
            if (!CheckPrinter())
            {
                return Task.FromResult(false);
            }
            if (tp.Equals("SERTAR"))
            {
                PRINTER.DeschideSertar();
            }
            else if (tp.Equals("PD") || tp.Equals("PZ"))
            {
                PRINTER.ExecRapAdv(tp, st, en, fu);
            }
            else
            {
                PRINTER.ExecRap(tp);
            }
            return Task.FromResult(!PRINTER.ErrConExec);
        }

        /// <summary>
        /// tp 0 puts the amount in the drawer, 1 takes it out.
        /// </summary>
        public Task<bool> SumeSerar(int tp, string val)
        {
            if (!CheckPrinter())
            {
                return Task.FromResult(false);
            }
            PRINTER.SumeSertar(tp, val);
            return Task.FromResult(!PRINTER.ErrConExec);
        }

        /// <summary>
        /// The number the next Z report gets: the device's, or without a device the last one
        /// recorded in pos_inchideri plus one.
        /// </summary>
        public int GetNrZ()
        {
            if (PRINTER != null)
            {
                int.TryParse(PRINTER.NRZ, out int nrz);
                return nrz;
            }
            DataTable dt = DB.GetDataDb("SELECT IFNULL(MAX(nrz),0) AS nrz FROM pos_inchideri");
            return dt.Rows.Count == 1 ? Convert.ToInt32(dt.Rows[0]["nrz"]) + 1 : 1;
        }
    }
}
