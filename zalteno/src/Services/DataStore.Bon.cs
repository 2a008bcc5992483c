/*
 * Keeps the open sale receipt both in memory and in the pos_bonuri, pos_bon_art and pos_bon_plati
 * tables, and handles its lines, discounts, parking and fiscal closing. GetBonDeschis loads the
 * open receipt once into BON. The other methods reuse that same instance and reread its Articole
 * from pos_bon_art after they change lines. ResetBon drops the instance, so the next call reads
 * the database again. The next-article quantity and discount, and the receipt discount, live only
 * in fields: AddArticolBon consumes the first two, and BonFiscal uses the receipt discount.
 * Closing runs InchideBon then BonFiscal, which prints through PRINTER and only afterwards writes
 * the totals and payments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using zalteno.Models;
using Xamarin.Forms;

namespace zalteno.Services
{
    /// <summary>
    /// The receipt. The open receipt (pos_bonuri stare 0) is kept here as one Bon instance, the same
    /// one the sale page holds, so the payments the page posts on its Plati are the ones closed.
    /// stare: 0 open, 1 closed on the fiscal device, 2 cancelled, 3 parked (InchideBon(st) and
    /// OptiuniParcre(bon, st) write st). A voided line stays (isvoid 2) and a negative copy of it
    /// follows (isvoid 1), as the fiscal receipt prints them.
    /// </summary>
    public partial class DataStore
    {
        /// <summary>
        /// The open receipt, shared by reference with every caller of GetBonDeschis or
        /// GetOrCreateBon; while it is null, the next GetBonDeschis queries the database again.
        /// </summary>
        private Bon BON;
        // Quantity and discount given on the modal page for the next article added.
        private double CantNext = 1;
        private double DiscNext = 0;
        /// <summary>
        /// 1 makes DiscNext a percent of the line value, and any other value makes it an amount;
        /// unlike CantNext and DiscNext, it is not reset after an article is added, so it carries
        /// over.
        /// </summary>
        private int TipDiscNext = 1;
        // Receipt discount: as given (percent when TipDiscBon is 1) and its value.
        private double DiscBon = 0;
        private int TipDiscBon = 0;
        /// <summary>
        /// The amount BonFiscal takes off the total; a percent is turned into an amount when it is
        /// given, e.g. 10% of an open total of 45.00 gives 4.50.
        /// </summary>
        private double DiscBonVal = 0;

        private IHelp HELP => DependencyService.Get<IHelp>();

        /// <summary>
        /// Null and DBNull both give an empty string, and numbers are written with a dot whatever
        /// the device culture.
        /// </summary>
        private static string Str(object o) => Convert.ToString(o, CultureInfo.InvariantCulture);

        /// <summary>
        /// Rounds, then formats with exactly n decimals and a dot, e.g. Nr(3.14159) gives "3.14"
        /// and Nr(2, 3) gives "2.000".
        /// </summary>
        private static string Nr(double d, int n = 2) => Math.Round(d, n).ToString("F" + n.ToString(), CultureInfo.InvariantCulture);

        private static double Dbl(object o)
        {
            // A comma is read as the decimal sign, so "12,5" becomes 12.5; text that doesn't
            // parse, including a NULL column, gives 0 instead of throwing.
            double.TryParse(Str(o).Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double d);
            return d;
        }

        private static int Int(object o)
        {
            // Parsed with the current culture; empty, fractional or unparsable text gives 0.
            int.TryParse(Str(o), out int i);
            return i;
        }

        /// <summary>
        /// Parameters from pairs: P("$id", 3, "$nume", "x").
        /// </summary>
        private static Dictionary<string, string> P(params object[] kv)
        {
            var pars = new Dictionary<string, string>();
            // Keys and values alternate, so kv needs an even length; a repeated key keeps its last
            // value, and every value is turned to text by Str.
            for (int i = 0; i < kv.Length; i += 2)
                pars[(string)kv[i]] = Str(kv[i + 1]);
            return pars;
        }

        private static ArticoleBon ArtBon(DataRow r)
        {
            var cant = Dbl(r["cant"]);
            var disc = Dbl(r["discount"]);
            var discval = Dbl(r["disc_val"]);
            var tipdisc = Int(r["tipdisc"]);
            var isvoid = Int(r["isvoid"]);
            // isvoid 0 is a live line (enabled), 1 is the negative copy a void adds (VoidArt), and
            // 2 is the voided original, which is neither; IsDisc follows the stored discount
            // amount, not its type.
            return new ArticoleBon
            {
                IdArtBon = Int(r["id"]),
                DenumireArt = Str(r["denumire"]),
                UmArt = Str(r["um"]),
                ImgArt = Str(r["imgart"]),
                PretArt = Dbl(r["pretvanzare"]),
                CantArt = cant,
                TvaArt = Dbl(r["tva"]),
                TipDiscArt = tipdisc,
                DiscArt = disc,
                DiscVal = discval,
                Valtotal = Dbl(r["valtotal"]),
                VoidArt = isvoid == 1,
                IsPrint = Int(r["isprint"]) == 1,
                IsDisc = discval != 0,
                IsEnabled = isvoid == 0,
                InfoTxt = Nr(cant, 3) + " " + Str(r["um"]) + " x " + Nr(Dbl(r["pretvanzare"])),
                TotalTxt = Nr(Dbl(r["valtotal"])),
                ExtraTxtInf = "Discount " + (tipdisc == 1 ? Nr(disc) + "%" : ""),
                ExtraTxtTot = Nr(-discval)
            };
        }

        private ObservableCollection<ArticoleBon> GetLinii(int idbon)
        {
            var list = new ObservableCollection<ArticoleBon>();
            // Ordering by id keeps insertion order, so each negative copy made by a void comes
            // after the line it cancels.
            foreach (DataRow r in DB.GetDataDb("SELECT * FROM pos_bon_art WHERE idbon=$idbon ORDER BY id", P("$idbon", idbon)).Rows)
                list.Add(ArtBon(r));
            return list;
        }

        private Bon LoadBon(DataRow r)
        {
            // databon is written by this class as "yyyy-MM-dd HH:mm:ss"; a value that doesn't
            // parse leaves DateTime.MinValue.
            DateTime.TryParse(Str(r["databon"]), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dat);
            var bon = new Bon
            {
                IdBon = Int(r["id"]),
                DataBon = dat,
                Status = Int(r["stare"]),
                NrZ = Int(r["nrz"]),
                NrBon = Int(r["nrbon"]),
                CifClient = Str(r["cifcli"]),
                IdLivrator = Int(r["idliv"]),
                Livrator = Str(r["livrator"])
            };
            bon.Articole = GetLinii(bon.IdBon);
            foreach (DataRow p in DB.GetDataDb("SELECT tipplata,valoare FROM pos_bon_plati WHERE idbon=$idbon", P("$idbon", bon.IdBon)).Rows)
                bon.Plati.Add(new PlatiBon { Tip = Int(p[0]), Valoare = Dbl(p[1]) });
            return bon;
        }

        private List<Bon> LoadBonuri(string where, Dictionary<string, string> pars)
        {
            var list = new List<Bon>();
            // where is spliced into the SQL text as is, while values go through pars; the LEFT
            // JOIN keeps receipts without a delivery person, whose livrator then reads as empty.
            foreach (DataRow r in DB.GetDataDb("SELECT b.*,t.nume AS livrator FROM pos_bonuri b LEFT JOIN adm_terti t ON t.id=b.idliv WHERE " + where + " ORDER BY b.id", pars).Rows)
                list.Add(LoadBon(r));
            return list;
        }

        /// <summary>
        /// The open receipt, created when there is none.
        /// </summary>
        private async Task<Bon> GetOrCreateBon()
        {
            // Reuses the cached or stored open receipt, so repeated calls don't create extra rows.
            var bon = await GetBonDeschis();
            if (bon != null)
                return bon;
            // Missing settings fall back to "1" for both the till number and the operator id.
            SET.TryGetValue("nrpos", out string nrpos);
            USR.TryGetValue("id", out string idop);
            var dat = DateTime.Now;
            int id = DB.InsertToDb("INSERT INTO pos_bonuri (nrpos,databon,idop,stare) VALUES ($nrpos,$databon,$idop,0)",
                P("$nrpos", nrpos ?? "1", "$databon", dat.ToString("yyyy-MM-dd HH:mm:ss"), "$idop", idop ?? "1"));
            // An id below 1 is taken as a failed insert, and BON stays null.
            if (id < 1)
                return null;
            BON = new Bon { IdBon = id, DataBon = dat };
            return BON;
        }

        /// <summary>
        /// Line value, its value without VAT and the discount value.
        /// </summary>
        private static (double valtotal, double valftva, double discval) ValoriLinie(double pret, double tva, double cant, int tipdisc, double disc)
        {
            // Example: price 12.10, VAT 21 and quantity 2 give valtotal 24.20 and valftva 24.20 /
            // 1.21 = 20.00; a 10 discount with tipdisc 1 gives discval 2.42, while any other
            // tipdisc takes disc as the amount itself.
            var valtotal = Math.Round(pret * cant, 2);
            var valftva = Math.Round(valtotal / (1 + tva / 100), 2);
            var discval = tipdisc == 1 ? Math.Round(valtotal * disc / 100, 2) : disc;
            return (valtotal, valftva, discval);
        }

        /// <summary>
        /// Each line counts its value less its discount; a voided line and its negative copy cancel
        /// out (24.20 - 2.42 plus -24.20 + 2.42 gives 0), so voided lines drop out of the total.
        /// </summary>
        private double TotalBonDeschis() => BON == null ? 0 : Math.Round(BON.Articole.Sum(a => a.Valtotal - a.DiscVal), 2);

        /// <summary>
        /// Runs after the open receipt is closed, cancelled, parked or swapped; the next-article
        /// values are kept.
        /// </summary>
        private void ResetBon()
        {
            BON = null;
            DiscBon = 0;
            TipDiscBon = 0;
            DiscBonVal = 0;
        }

        public Task<Bon> GetBonDeschis()
        {
            // With several open rows, the one with the highest id is taken, since LoadBonuri
            // orders by id.
            if (BON == null)
                BON = LoadBonuri("b.stare=0", new Dictionary<string, string>()).LastOrDefault();
            return Task.FromResult(BON);
        }

        public Task<ObservableCollection<Bon>> GetBonuri()
        {
            // Parked receipts (stare 3), each loaded as a new Bon with its lines and payments,
            // apart from BON.
            return Task.FromResult(new ObservableCollection<Bon>(LoadBonuri("b.stare=3", new Dictionary<string, string>())));
        }

        public async Task<ObservableCollection<ArticoleBon>> GetArticole()
        {
            var bon = await GetBonDeschis();
            if (bon == null)
                return new ObservableCollection<ArticoleBon>();
            // Rereads the lines into the shared Bon, so the page sees the stored state.
            bon.Articole = GetLinii(bon.IdBon);
            return bon.Articole;
        }

        /// <summary>
        /// Adds a sellable article (scos_vanare=0) at its catalogue price with VAT, with the quantity
        /// and discount given beforehand on the modal page.
        /// </summary>
        public async Task<bool> AddArticolBon(int idart)
        {
            // The article must exist and be on sale; otherwise nothing is created, not even an
            // empty receipt.
            DataTable dt = DB.GetDataDb("SELECT * FROM art_catalog WHERE scos_vanare=0 AND id=$id", P("$id", idart));
            if (dt.Rows.Count != 1)
                return false;
            var bon = await GetOrCreateBon();
            if (bon == null)
                return false;
            var r = dt.Rows[0];
            // The catalogue price includes VAT; pretfaratva below strips it, e.g. 12.10 at 21
            // gives 10.00.
            double pret = Dbl(r["pret"]), tva = Dbl(r["TVA"]);
            var v = ValoriLinie(pret, tva, CantNext, TipDiscNext, DiscNext);
            var img = await HELP.GetImage(idart.ToString() + ".png", "articole");
            // pret_catalog gets the same $pret as pretvanzare; disc_proc gives the discount as a
            // percent of the line value (2.42 of 24.20 gives 10.00), or 0 when the line value is
            // zero.
            int id = DB.InsertToDb("INSERT INTO pos_bon_art (idbon,idart,denumire,codart,um,pretfaratva,pretvanzare,cant,tva,valftva,valtva,valtotal,tipdisc,discount,disc_val,disc_proc,pret_catalog,iddep,imgart) " +
                "VALUES ($idbon,$idart,$denumire,$codart,$um,$pretfaratva,$pret,$cant,$tva,$valftva,$valtva,$valtotal,$tipdisc,$discount,$disc_val,$disc_proc,$pret,$iddep,$imgart)",
                P("$idbon", bon.IdBon, "$idart", idart, "$denumire", r["denumire"], "$codart", r["cod_ext"], "$um", r["UM"],
                  "$pretfaratva", Math.Round(pret / (1 + tva / 100), 2), "$pret", pret, "$cant", CantNext, "$tva", tva,
                  "$valftva", v.valftva, "$valtva", Math.Round(v.valtotal - v.valftva, 2), "$valtotal", v.valtotal,
                  "$tipdisc", TipDiscNext, "$discount", DiscNext, "$disc_val", v.discval,
                  "$disc_proc", v.valtotal == 0 ? 0 : Math.Round(v.discval * 100 / v.valtotal, 2), "$iddep", r["iddep"], "$imgart", img));
            // The next-article quantity and discount are used once and cleared even when the
            // insert fails.
            CantNext = 1;
            DiscNext = 0;
            if (id < 1)
                return false;
            bon.Articole = GetLinii(bon.IdBon);
            return true;
        }

        /// <summary>
        /// Voids a line of the open receipt: the line stays (isvoid 2) and its negative copy
        /// (isvoid 1) is added, so the receipt's total drops by the line's value.
        /// </summary>
        public async Task<bool> VoidArticolBon(int idartbon)
        {
            var bon = await GetBonDeschis();
            if (bon == null)
                return false;
            var pars = P("$id", idartbon, "$idbon", bon.IdBon);
            // The copy must be inserted before the original is marked, because the SELECT only
            // picks a line still at isvoid 0; this also makes a second void of the same line
            // insert nothing and return false.
            int id = DB.InsertToDb("INSERT INTO pos_bon_art (idbon,idart,denumire,codart,um,pretfaratva,pretvanzare,cant,tva,valftva,valtva,valtotal,tipdisc,discount,disc_val,disc_proc,pret_catalog,isvoid,iddep,imgart) " +
                "SELECT idbon,idart,denumire,codart,um,pretfaratva,pretvanzare,-cant,tva,-valftva,-valtva,-valtotal,tipdisc,discount,-disc_val,disc_proc,pret_catalog,1,iddep,imgart FROM pos_bon_art WHERE id=$id AND idbon=$idbon AND isvoid=0", pars);
            if (id < 1)
                return false;
            DB.UpdateDb("UPDATE pos_bon_art SET isvoid=2 WHERE id=$id AND idbon=$idbon", pars);
            bon.Articole = GetLinii(bon.IdBon);
            return true;
        }

        /// <summary>
        /// Sets a line's quantity; 0 or less takes the line off the receipt.
        /// </summary>
        public async Task<bool> CantArticolBon(int idartbon, double ca)
        {
            var bon = await GetBonDeschis();
            if (bon == null)
                return false;
            var pars = P("$id", idartbon, "$idbon", bon.IdBon);
            // Only live lines (isvoid 0) of the open receipt can change; a voided original or a
            // negative copy gives false.
            DataTable dt = DB.GetDataDb("SELECT * FROM pos_bon_art WHERE id=$id AND idbon=$idbon AND isvoid=0", pars);
            if (dt.Rows.Count != 1)
                return false;
            bool ok;
            if (ca <= 0)
            {
                // The row is deleted outright, unlike VoidArticolBon, which keeps both rows.
                ok = DB.UpdateDb("DELETE FROM pos_bon_art WHERE id=$id AND idbon=$idbon", pars);
            }
            else
            {
                var r = dt.Rows[0];
                // Values are rebuilt from the stored price, VAT and discount: a percent discount
                // scales with quantity (10% gives 2.42 on 2 x 12.10 and 3.63 on 3 x), while an
                // amount stays the same.
                var v = ValoriLinie(Dbl(r["pretvanzare"]), Dbl(r["tva"]), ca, Int(r["tipdisc"]), Dbl(r["discount"]));
                pars["$cant"] = Str(ca);
                pars["$valftva"] = Str(v.valftva);
                pars["$valtva"] = Str(Math.Round(v.valtotal - v.valftva, 2));
                pars["$valtotal"] = Str(v.valtotal);
                pars["$disc_val"] = Str(v.discval);
                ok = DB.UpdateDb("UPDATE pos_bon_art SET cant=$cant,valftva=$valftva,valtva=$valtva,valtotal=$valtotal,disc_val=$disc_val WHERE id=$id AND idbon=$idbon", pars);
            }
            // The lines are reread even when the change failed, so the page shows what the table
            // holds.
            bon.Articole = GetLinii(bon.IdBon);
            return ok;
        }

        /// <summary>
        /// Takes what the modal page gave: "cantArt" quantity and "discArt" discount of the next
        /// article, "disc" the receipt discount, "plu" an article code to add (disc: percent when
        /// true, value when false). The sale page is told by the "AddComandModal" message and reads
        /// the values back through GetInfoBon.
        /// </summary>
        public async Task<bool> AddComandModal(string ce, string val, bool disc = true)
        {
            // Null or unparsable text reads as 0; the raw val is still used as the code for "plu".
            double.TryParse((val ?? "").Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double v);
            switch (ce)
            {
                case "cantArt":
                    // A zero or negative quantity is ignored, so the previous one stays.
                    if (v > 0) CantNext = v;
                    break;
                case "discArt":
                    DiscNext = v;
                    TipDiscNext = disc ? 1 : 0;
                    break;
                case "disc":
                    DiscBon = v;
                    TipDiscBon = disc ? 1 : 0;
                    // A percent is turned into an amount from the open total at this moment, e.g.
                    // 10 on 45.00 gives 4.50; lines changed afterwards leave it as it is.
                    DiscBonVal = disc ? Math.Round(TotalBonDeschis() * v / 100, 2) : v;
                    break;
                case "plu":
                    // The code may be the catalogue id, its external code or a code in art_coduri;
                    // only articles on sale count, and at most one match is taken.
                    DataTable dt = DB.GetDataDb("SELECT id FROM art_catalog WHERE scos_vanare=0 AND (id=$cod OR cod_ext=$cod OR id IN (SELECT artnr FROM art_coduri WHERE cod=$cod)) LIMIT 1", P("$cod", val));
                    // A missing article and a failed add give the same alert, and no message is
                    // sent.
                    if (dt.Rows.Count != 1 || !await AddArticolBon(Int(dt.Rows[0][0])))
                    {
                        ALERT.CreateAlert("Articolul cu codul " + val + " nu exista !", TipuriAlert.Error, "");
                        return false;
                    }
                    break;
                default:
                    return false;
            }
            // Sent only on success, with the case name, so listeners can tell which value changed.
            MessagingCenter.Send<object, string>(this, "AddComandModal", ce);
            return true;
        }

        public Task<Dictionary<string, string>> GetInfoBon()
        {
            // Quantity has three decimals and the discounts two; "disc" is the amount DiscBonVal,
            // not the percent given.
            return Task.FromResult(new Dictionary<string, string>
            {
                { "CantArt", Nr(CantNext, 3) },
                { "DiscArt", Nr(DiscNext) },
                { "disc", Nr(DiscBonVal) }
            });
        }

        public async Task<bool> AddCLientBon(int cl, string cif)
        {
            var bon = await GetOrCreateBon();
            // Creates the open receipt first if needed, so a client can be set before any article;
            // the in-memory Bon changes only after the database update succeeds.
            if (bon == null || !DB.UpdateDb("UPDATE pos_bonuri SET idcli=$idcli,cifcli=$cif WHERE id=$id", P("$idcli", cl, "$cif", cif, "$id", bon.IdBon)))
                return false;
            bon.CifClient = cif;
            return true;
        }

        public async Task<bool> AddLivratorBon(int id, string lv)
        {
            var bon = await GetOrCreateBon();
            // The delivery person's name is kept in memory here; LoadBon reads it back through the
            // join.
            if (bon == null || !DB.UpdateDb("UPDATE pos_bonuri SET idliv=$idliv WHERE id=$id", P("$idliv", id, "$id", bon.IdBon)))
                return false;
            bon.IdLivrator = id;
            bon.Livrator = lv;
            return true;
        }

        /// <summary>
        /// st 1 closes the open receipt with the fiscal receipt on the device, 2 cancels it, 3
        /// parks it.
        /// </summary>
        public async Task<bool> InchideBon(int st)
        {
            var bon = await GetBonDeschis();
            if (bon == null)
            {
                ALERT.CreateAlert("Nu exista bon deschis !", TipuriAlert.Error, "");
                return false;
            }
            // For st 1, BonFiscal writes stare 1 together with the totals; other states are
            // written directly.
            if (st == 1)
            {
                if (!await BonFiscal(bon))
                    return false;
            }
            else if (!DB.UpdateDb("UPDATE pos_bonuri SET stare=$st WHERE id=$id", P("$st", st, "$id", bon.IdBon)))
            {
                return false;
            }
            // Reached only on success, so a failed close leaves the receipt open and cached.
            ResetBon();
            return true;
        }

        /// <summary>
        /// Prints the fiscal receipt: open, lines, subtotal with the receipt discount, payments
        /// (none posted: the rest in cash), close; then records the receipt closed with its
        /// payments. Cash over the rest is change: the cash payment is recorded without it.
        /// </summary>
        private async Task<bool> BonFiscal(Bon bon)
        {
            bon.Articole = GetLinii(bon.IdBon);
            // Needs at least one live line; a receipt made only of voided lines and their copies
            // is not printed.
            if (!bon.Articole.Any(a => a.IsEnabled))
            {
                ALERT.CreateAlert("Bonul nu are articole !", TipuriAlert.Error, "");
                return false;
            }
            var total = TotalBonDeschis();
            // What is still owed: the total less the receipt discount less the payments posted on
            // the page; a negative value means overpaid.
            var rest = Math.Round(total - DiscBonVal - bon.Plati.Sum(p => p.Valoare), 2);
            // With no payment posted, the whole rest becomes one cash payment (type 0), so the
            // receipt closes without asking.
            if (bon.Plati.Count == 0)
            {
                bon.Plati.Add(new PlatiBon { Tip = 0, Valoare = rest });
                rest = 0;
            }
            // Underpayment stops here before anything is sent to the device; overpayment goes on
            // and becomes change below.
            if (rest > 0)
            {
                ALERT.CreateAlert("Rest de plata " + Nr(rest) + " !", TipuriAlert.Error, "");
                return false;
            }
            // Device calls run on a worker thread; an empty array means a failure before closing,
            // and a failing article also cancels the fiscal receipt already opened.
            var fiscal = await Task.Run(() =>
            {
                if (PRINTER == null || !PRINTER.IsPortOpen)
                {
                    ALERT.CreateAlert("Echipamentul fiscal nu este conectat !", TipuriAlert.Error, "");
                    return new string[] { };
                }
                PRINTER.DeschideBon(bon);
                if (PRINTER.ErrConExec)
                    return new string[] { };
                foreach (var a in bon.Articole)
                {
                    PRINTER.AdaugaArticol(a);
                    if (PRINTER.ErrConExec)
                    {
                        PRINTER.AnuleazaBonFiscal();
                        return new string[] { };
                    }
                }
                // The device gets the discount as it was given (type and value), while the
                // database gets DiscBonVal.
                PRINTER.Subtotal(TipDiscBon, DiscBon, 1);
                foreach (var p in bon.Plati)
                    PRINTER.AddPlata(p.Tip, p.Valoare);
                return PRINTER.InchideBonFiscal();
            });
            // The first value is stored as the Z number and the second as the receipt number.
            if (fiscal.Length < 2)
                return false;
            bon.NrZ = Int(fiscal[0]);
            bon.NrBon = Int(fiscal[1]);
            // VAT of each line after its discount and its share of the receipt discount.
            var totaldisc = Math.Round(total - DiscBonVal, 2);
            // Example: lines of 60.00 at 21 and 40.00 at 9 with a 10.00 receipt discount give
            // totaldisc 90.00 and shares of 54.00 and 36.00; VAT is 54 x 21/121 + 36 x 9/109 =
            // 12.34, so valoare is 77.66.
            var tva = total == 0 ? 0 : Math.Round(bon.Articole.Sum(a => (a.Valtotal - a.DiscVal) * totaldisc / total * a.TvaArt / (100 + a.TvaArt)), 2);
            USR.TryGetValue("id", out string idop);
            // The date and operator are written again at closing, replacing those set when the
            // receipt was created.
            DB.UpdateDb("UPDATE pos_bonuri SET nrz=$nrz,nrbon=$nrbon,valoare=$valoare,tva=$tva,total=$total,tipdisc=$tipdisc,discount=$discount,discv=$discv,discp=$discp,databon=$databon,idop=$idop,stare=1 WHERE id=$id",
                P("$nrz", bon.NrZ, "$nrbon", bon.NrBon, "$valoare", Math.Round(totaldisc - tva, 2), "$tva", tva, "$total", totaldisc,
                  "$tipdisc", TipDiscBon, "$discount", DiscBon, "$discv", DiscBonVal, "$discp", total == 0 ? 0 : Math.Round(DiscBonVal * 100 / total, 2),
                  "$databon", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "$idop", idop ?? "1", "$id", bon.IdBon));
            // Every line of the receipt is marked printed, voided ones included.
            DB.UpdateDb("UPDATE pos_bon_art SET isprint=1 WHERE idbon=$idbon", P("$idbon", bon.IdBon));
            // Overpayment is taken back as change from payments of type 0 or 7, newest first.
            // Example: total 45.00 paid with card 20.00 then cash 30.00 gives rest -5.00, so the
            // cash is recorded as 25.00 and the card as 20.00.
            var rest_cash = -rest;
            foreach (var p in bon.Plati.AsEnumerable().Reverse())
            {
                var val = p.Valoare;
                if (rest_cash > 0 && (p.Tip == 0 || p.Tip == 7))
                {
                    // Change never exceeds the payment itself; whatever one payment can't absorb
                    // moves on to the next earlier one.
                    var ch = Math.Min(rest_cash, val);
                    val -= ch;
                    rest_cash -= ch;
                }
                DB.InsertToDb("INSERT INTO pos_bon_plati (idbon,tipplata,valoare) VALUES ($idbon,$tip,$val)", P("$idbon", bon.IdBon, "$tip", p.Tip, "$val", Math.Round(val, 2)));
            }
            return true;
        }

        /// <summary>
        /// A parked receipt: st 0 reopens it (the receipt open now is parked in its place), 2
        /// deletes it (cancelled).
        /// </summary>
        public async Task<bool> OptiuniParcre(int bon, int st)
        {
            // The receipt open now is parked first, so only one stays open; ResetBon afterwards
            // makes GetBonDeschis load the reopened one.
            if (st == 0)
            {
                var open = await GetBonDeschis();
                if (open != null && !DB.UpdateDb("UPDATE pos_bonuri SET stare=3 WHERE id=$id", P("$id", open.IdBon)))
                    return false;
            }
            // stare=3 in the condition means only a parked receipt can be reopened or cancelled;
            // st 2 leaves the open receipt and BON as they are.
            if (!DB.UpdateDb("UPDATE pos_bonuri SET stare=$st WHERE id=$id AND stare=3", P("$st", st, "$id", bon)))
                return false;
            if (st == 0)
                ResetBon();
            return true;
        }

        /// <summary>
        /// Drops the payments and the receipt discount posted on the open receipt.
        /// </summary>
        public async Task<bool> AnuleazaPlatiBon()
        {
            var bon = await GetBonDeschis();
            if (bon == null)
                return false;
            // Payments and the receipt discount fields are cleared in memory only; nothing is
            // written to the database here.
            bon.Plati.Clear();
            DiscBon = 0;
            TipDiscBon = 0;
            DiscBonVal = 0;
            return true;
        }

        /// <summary>
        /// At device setup: a fiscal receipt the device still holds open is settled (cancelled, or
        /// closed), and the receipt open in the database is taken up again.
        /// </summary>
        public async Task CheckBonDeschis()
        {
            // Only runs when the device is connected; ResetBon then drops any cached receipt, so
            // the open one is reread from the database.
            if (PRINTER != null && PRINTER.IsPortOpen && PRINTER.IsBonDeschis())
                PRINTER.InchideFortat();
            ResetBon();
            await GetBonDeschis();
        }
    }
}
