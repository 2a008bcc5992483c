/*
 * Runs a first-run setup wizard. GetData loads the company record, one user's name and the VAT
 * rate nomenclature into bindable properties. A prev/next command moves a page counter from 1 to
 * 4, and the counter picks which of the Step1 to Step3 panels is shown. Reaching page 2 may fill
 * company fields from a CIF lookup, page 3 validates and writes the company and the rates, and
 * page 4 validates and writes the user before replacing the main page. A validation failure steps
 * the counter back so the same page is checked again on the next press.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using zalteno.Models;
using zalteno.Views;
using System.Data;
using Newtonsoft.Json;

namespace zalteno.Views.Home
{
    class IntierePageModel : zalteno.ViewModels.BaseViewModel
    {
        /// <summary>
        /// Wizard position from 1 to 4, changed only by GoToNext; pages 1 to 3 show Step1 to Step3,
        /// and page 4 leaves the wizard on success.
        /// </summary>
        int page = 1;
        /// <summary>
        /// Set whenever Cif is assigned null or empty, and cleared only after a successful lookup
        /// in SetClient; while true, reaching page 2 runs the lookup.
        /// </summary>
        bool ChCif = false;
        int IsSoc = 0;

        string _cif = "";
        string _soc = "";
        string _nrreg = "";
        string _jud = "";
        string _loc = "";
        string _adr = "";
        string _tel = "";
        string _ema = "";
        string _ban = "";
        string _con = "";
        bool _isTva = false;
        bool _isTvaInc = false;
        string _tva = "";
        string _tvb = "";
        string _tvc = "";
        string _tvd = "";
        string _tve = "";
        string _una = "";
        string _upr = "";
        string _upa = "";
        string _upv = "";

        /// <summary>
        /// A non-empty value does not clear ChCif, so a CIF typed after clearing the field still
        /// triggers the lookup on page 2.
        /// </summary>
        public string Cif { get => _cif; set { if (string.IsNullOrEmpty(value)) ChCif = true; SetProperty(ref _cif, value); } }
        public string Soc { get => _soc; set => SetProperty(ref _soc, value); }
        public string Nrreg { get => _nrreg; set => SetProperty(ref _nrreg, value); }
        public string Jud { get => _jud; set => SetProperty(ref _jud, value); }
        public string Loc { get => _loc; set => SetProperty(ref _loc, value); }
        public string Adr { get => _adr; set => SetProperty(ref _adr, value); }
        public string Tel { get => _tel; set => SetProperty(ref _tel, value); }
        public string Ema { get => _ema; set => SetProperty(ref _ema, value); }
        public string Ban { get => _ban; set => SetProperty(ref _ban, value); }
        public string Con { get => _con; set => SetProperty(ref _con, value); }
        public bool IsTva { get => _isTva; set => SetProperty(ref _isTva, value); }
        public bool IsTvaInc { get => _isTvaInc; set => SetProperty(ref _isTvaInc, value); }
        /// <summary>
        /// Tva to Tve hold the rates of the nomenclature rows named A to E.
        /// </summary>
        public string Tva { get => _tva; set => SetProperty(ref _tva, value); }
        public string Tvb { get => _tvb; set => SetProperty(ref _tvb, value); }
        public string Tvc { get => _tvc; set => SetProperty(ref _tvc, value); }
        public string Tvd { get => _tvd; set => SetProperty(ref _tvd, value); }
        public string Tve { get => _tve; set => SetProperty(ref _tve, value); }
        /// <summary>
        /// Una and Upr hold the user's names; Upa and Upv hold the password and its confirmation,
        /// which must match on page 4.
        /// </summary>
        public string Una { get => _una; set => SetProperty(ref _una, value); }
        public string Upr { get => _upr; set => SetProperty(ref _upr, value); }
        public string Upa { get => _upa; set => SetProperty(ref _upa, value); }
        public string Upv { get => _upv; set => SetProperty(ref _upv, value); }

        public ICommand NextCommand { get; set; }

        private bool _prev = false;
        /// <summary>
        /// False only on page 1.
        /// </summary>
        public bool PrevBtn { get { return _prev; } set { SetProperty(ref _prev, value); } }

        private bool _st1 = true;
        public bool Step1 { get { return _st1; } set { SetProperty(ref _st1, value); } }

        private bool _st2 = false;
        public bool Step2 { get { return _st2; } set { SetProperty(ref _st2, value); } }

        private bool _st3 = false;
        public bool Step3 { get { return _st3; } set { SetProperty(ref _st3, value); } }

        /// <summary>
        /// Reads "Finalizeaza" while page 3 is shown and "Continua" otherwise.
        /// </summary>
        private string _next = "Continua";
        public string NextBtn { get { return _next; } set { SetProperty(ref _next, value); } }

        public IntierePageModel()
        {
            NextCommand = new Command<string>(GoToNext);
            // GetData is async void, so the constructor returns before the queries finish, and the
            // properties fill in later through their change notifications.
            GetData();
        }

        /// <summary>
        /// Doubles single quotes so a value fits inside a quoted SQL literal, e.g. "O'Neil" becomes
        /// "O''Neil"; null stays null.
        /// </summary>
        private static string Esc(string value) => value?.Replace("'", "''");

        private async void GetData()
        {
            // Only exactly one row is used; zero or several rows leave the defaults. An empty cui
            // sets ChCif through the Cif setter, so the first visit to page 2 tries the lookup.
            DataTable DtSoc = await DS.GetDataDbAsync("SELECT * FROM adm_societate WHERE id =1");
            if (DtSoc.Rows.Count == 1)
            {
                IsSoc = 1;
                DataRow row = DtSoc.Rows[0];
                Cif = row["cui"].ToString();
                Soc = row["denumire"].ToString();
                Nrreg = row["nrreg"].ToString();
                Jud = row["judet"].ToString();
                Loc = row["oras"].ToString();
                Adr = row["adresa"].ToString();
                Tel = row["telefon"].ToString();
                Ema = row["email"].ToString();
                Ban = row["banca"].ToString();
                Con = row["cont"].ToString();
                // A flag reads as true only when its value prints as "1".
                IsTva = row["tva"].ToString().Equals("1");
                IsTvaInc = row["tvaincasare"].ToString().Equals("1");
            }

            // User id 3 is the same row that page 4 writes.
            DataTable DtUser = await DS.GetDataDbAsync("SELECT nume,prenume FROM adm_utilizatori WHERE id=3");
            if (DtUser.Rows.Count == 1)
            {
                DataRow row = DtUser.Rows[0];
                Una = row["nume"].ToString();
                Upr = row["prenume"].ToString();
            }

            DataTable DtTva = await DS.GetDataDbAsync("SELECT * FROM adm_nomenc WHERE tip='COTE TVA'");
            if (DtTva.Rows.Count > 0)
            {
                foreach (DataRow row in DtTva.Rows)
                {
                    // Each row fills at most one rate by its name. A later row with the same name
                    // overwrites an earlier one, and names outside A to E are ignored.
                    if (row["denumire"].Equals("A"))
                        Tva = row["valoare"].ToString();
                    if (row["denumire"].Equals("B"))
                        Tvb = row["valoare"].ToString();
                    if (row["denumire"].Equals("C"))
                        Tvc = row["valoare"].ToString();
                    if (row["denumire"].Equals("D"))
                        Tvd = row["valoare"].ToString();
                    if (row["denumire"].Equals("E"))
                        Tve = row["valoare"].ToString();
                }
            }
        }

        private void SetClient()
        {
            // With no pending CIF change or no connection, the fields stay as they are.
            if (!ChCif) return;
            if (!App.CON.IsNet())
                return;
            string RawJson = App.CON.GetCifInfo(Cif);
            if (RawJson != null)
            {
                try
                {
                    // If parsing or reading the result throws, the fields keep their values and
                    // ChCif stays true, so the next visit to page 2 tries again.
                    zalteno.Models.RaspunsCif Result = JsonConvert.DeserializeObject<zalteno.Models.RaspunsCif>(RawJson);
                    if (!Result.eroare)
                    {
                        // Email, bank and account are not set here and keep what the user entered.
                        Cif = Result.data.cif;
                        Soc = Result.data.denumire;
                        Nrreg = Result.data.nr_reg_com;
                        Jud = Result.data.judet;
                        Loc = Result.data.oras;
                        Adr = Result.data.adresa;
                        Tel = Result.data.telefon;
                        IsTva = Result.data.tva.Equals("1");
                        IsTvaInc = Result.data.tva_inc.Equals("1");
                        // Must come after the Cif assignment above, which sets ChCif again when
                        // the returned CIF is empty.
                        ChCif = false;
                    }
                    else
                        App.Alert("EROARE", Result.data.ToString(), "OK");
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Example: from page 2, "next" makes page 3 and the label "Finalizeaza", then validates.
        /// If that fails, page goes back to 2 and the label back to "Continua". From page 3, "prev"
        /// returns to page 2 without validating.
        /// </summary>
        private async void GoToNext(string cmd)
        {
            // Both buttons are reset on every call and then narrowed below, for page 1 by prev and
            // for page 3 by next.
            PrevBtn = true;
            NextBtn = "Continua";
            // A cmd other than "prev" or "next" leaves page unchanged but still reruns the branch
            // for the current page, including the writes on page 3.
            if (cmd.Equals("prev"))
            {
                if (page > 1)
                    page--;
                else
                    return;

                if (page == 1)
                    PrevBtn = false;
            }

            if (cmd.Equals("next"))
            {
                // Page 4 is the upper bound; a further "next" returns before anything changes.
                if (page < 4)
                    page++;
                else
                    return;

                if (page == 3)
                    NextBtn = "Finalizeaza";
            }

            // All panels are hidden first, so at most one is visible; on page 4 none is while the
            // user is saved.
            Step1 = false;
            Step2 = false;
            Step3 = false;
            if (page == 1)
            {
                Step1 = true;
            }
            else if (page == 2)
            {
                if (ChCif) SetClient();
                Step2 = true;
            }
            else if (page == 3)
            {
                string Err = "";
                // The company name needs at least 3 characters, and the CIF 3 to 13 characters,
                // e.g. "RO12" passes and "12" fails.
                if (string.IsNullOrEmpty(Soc) || Soc.Length < 3)
                    Err += "Completati Numele Societatii !\n";
                if (string.IsNullOrEmpty(Cif) || Cif.Length < 3 || Cif.Length > 13)
                    Err += "Completati CIF !\n";
                if (string.IsNullOrEmpty(Nrreg))
                    Err += "Completati NR Reg Com !\n";
                if (string.IsNullOrEmpty(Jud))
                    Err += "Completati Judetul !\n";
                if (string.IsNullOrEmpty(Loc))
                    Err += "Completati Localitatea !\n";
                if (string.IsNullOrEmpty(Adr))
                    Err += "Completati Adresa !\n";
                // Only the length is checked: exactly 10 characters, e.g. "0722123456".
                if (string.IsNullOrEmpty(Tel))
                    Err += "Completati numarul de telefon !\n";
                else if (Tel.Length != 10)
                    Err += "Numarul de telfon nu are 10 cifre !\n";
                if (string.IsNullOrEmpty(Ema))
                    Err += "Completati adresa de email !\n";
                else if (!HELP.ValidateEmail(Ema))
                    Err += "Adresa de email incorecta !\n";
                // The rates are required only when IsTva is set, but all five are written below
                // either way.
                if (IsTva)
                {
                    if (string.IsNullOrEmpty(Tva))
                        Err += "Completati Cota TVA A !\n";
                    if (string.IsNullOrEmpty(Tvb))
                        Err += "Completati Cota TVA B !\n";
                    if (string.IsNullOrEmpty(Tvc))
                        Err += "Completati Cota TVA C !\n";
                    if (string.IsNullOrEmpty(Tvd))
                        Err += "Completati Cota TVA D !\n";
                    if (string.IsNullOrEmpty(Tve))
                        Err += "Completati Cota TVA E !\n";
                }

                // Messages accumulate, so one alert lists every missing field.
                if (!Err.Equals(""))
                {
                    Step2 = true;
                    Step3 = false;
                    // Undo the increment so the next "next" validates page 3 again; step 2 shows
                    // "Continua" again.
                    page--;
                    NextBtn = "Continua";
                    App.Alert("EROARE", Err, "OK");
                    return;
                }

                /*Save to DB*/
                await DS.UpdateDbAsync("UPDATE adm_societate SET denumire='" + Esc(Soc) + "',cui='" + Esc(Cif) + "',nrreg='" + Esc(Nrreg) + "',judet='" + Esc(Jud) + "',oras='" + Esc(Loc) +
                                       "',adresa='" + Esc(Adr) + "',telefon='" + Esc(Tel) + "',email='" + Esc(Ema) + "',banca='" + Esc(Ban) + "',cont='" + Esc(Con) + "',tva=" + (IsTva ? 1 : 0).ToString() +
                                       ",tvaincasare=" + (IsTvaInc ? 1 : 0).ToString() + " WHERE id=1");
                // Tva to Tve are written to ids 201 to 205 in that order, whereas GetData found
                // them by the names A to E.
                await DS.UpdateDbAsync("UPDATE adm_nomenc SET valoare='" + Esc(Tva) + "' WHERE id=201");
                await DS.UpdateDbAsync("UPDATE adm_nomenc SET valoare='" + Esc(Tvb) + "' WHERE id=202");
                await DS.UpdateDbAsync("UPDATE adm_nomenc SET valoare='" + Esc(Tvc) + "' WHERE id=203");
                await DS.UpdateDbAsync("UPDATE adm_nomenc SET valoare='" + Esc(Tvd) + "' WHERE id=204");
                await DS.UpdateDbAsync("UPDATE adm_nomenc SET valoare='" + Esc(Tve) + "' WHERE id=205");

                // Step3 is shown only after every write has completed.
                Step3 = true;
            }
            else if (page == 4)
            {
                string Err = "";

                if (string.IsNullOrEmpty(Una))
                    Err += "Completati Nume Utilizator !\n";
                if (string.IsNullOrEmpty(Upr))
                    Err += "Completati Prenume Utilizator !\n";
                if (string.IsNullOrEmpty(Upa))
                    Err += "Completati Parola Utilizator !\n";
                if (string.IsNullOrEmpty(Upv))
                    Err += "Completati Confirmare Parola !\n";
                // Two empty strings match, so with both fields empty only the missing-field
                // messages appear.
                if (!Upa.Equals(Upv))
                    Err += "Parola nu se potriveste cu confirmarea !\n";

                if (!Err.Equals(""))
                {
                    Step3 = true;
                    // Undoes the increment so the wizard stays on page 3 with the "Finalizeaza"
                    // label, and the next press validates page 4 again.
                    page--;
                    NextBtn = "Finalizeaza";
                    App.Alert("EROARE", Err, "OK");
                    return;
                }

                // Called with user id 3; elements 0, 1 and 2 are stored below as password, salt1
                // and salt2.
                string[] PassDB = await DS.CreatePass(Upa, 3, null);
                // A null first element returns to page 3 without an alert and writes nothing.
                if (PassDB[0] == null)
                {
                    Step3 = true;
                    page--;
                    NextBtn = "Finalizeaza";
                    return;
                }

                /*Save to DB*/
                await DS.UpdateDbAsync("UPDATE adm_utilizatori SET nume='" + Esc(Una) + "',prenume='" + Esc(Upr) + "',password='" + Esc(PassDB[0]) + "', email='" + Esc(Ema) + "',telefon='" + Esc(Tel) + "',salt1='" + Esc(PassDB[1]) + "',salt2='" + Esc(PassDB[2]) + "' WHERE id=3");

                // Set only after the user row has been written. The wizard is then swapped out as
                // the root page rather than pushed onto a stack.
                Preferences.Set("isFirst", false);
                Application.Current.MainPage = new StartPage();
            }
        }
    }
}
