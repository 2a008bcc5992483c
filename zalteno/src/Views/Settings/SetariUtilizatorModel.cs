/*
 * Backs a form for creating or editing one user account. Shell navigation sets ItemId, and its
 * setter starts LoadItem. LoadItem fills ListCont and LVL from the CONTURI nomenclature rows and,
 * for an id of 1 or more, loads that user's row into the bound properties. SaveForm validates the
 * form, then inserts or updates the row, and afterwards writes the digital password and avatar
 * separately. UTIL carries the id, level and ban value between these steps, and OpenImage hands
 * the chosen picture to SaveForm through _avatar, so SaveForm relies on LoadItem having filled LVL
 * and ListCont first.
 */
using zalteno.Models;
using zalteno.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows.Input;
using Xamarin.Forms;
using zalteno.Services;

namespace zalteno.Views.Settings
{
    /// <summary>
    /// Shell fills ItemId from the "ItemId" query parameter when navigating here, and that setter
    /// is what triggers loading.
    /// </summary>
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    public class SetariUtilizatorModel : BaseViewModel
    {
        /// <summary>
        /// UTIL.id below 1 means a new user; SaveForm branches on it and sets level and ban on it
        /// before building the SQL.
        /// </summary>
        private AdmUtilizator UTIL = new AdmUtilizator();
        /// <summary>
        /// Maps each account type name (denumire) to its level value (valoare), so SaveForm can
        /// turn the name selected in ListCont back into the level stored in the row.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> LVL = new System.Collections.Generic.Dictionary<string, string>();
        /// <summary>
        /// Replaced in LoadItem by the current login's level; account types are compared by char
        /// code, so a login level of 'c' lists types 'a', 'b' and 'c' but not 'd'.
        /// </summary>
        private char loginlevel = 'a';

        private string _itemId;
        public string ItemId
        {
            get
            {
                return _itemId;
            }
            set
            {
                SetProperty(ref _itemId, value);
                // LoadItem is async void, so the setter returns at once and the other properties
                // fill in later through their change notifications.
                LoadItem(value);
            }
        }

        /// <summary>
        /// Inverse of the ban column: a stored ban of "0" loads as active, and SaveForm writes 0
        /// when active and 1 otherwise.
        /// </summary>
        private bool _activ = true;
        public bool IsAct
        {
            get { return _activ; }
            set { SetProperty(ref _activ, value); }
        }

        /// <summary>
        /// Cleared only after an existing user's row has loaded.
        /// </summary>
        private bool _isNew = true;
        public bool IsNew
        {
            get { return _isNew; }
            set { SetProperty(ref _isNew, value); }
        }

        private string _usernume = ""; //NUMELE UTILIZATORULUI / RECEPTIA...
        public string Username
        {
            get { return _usernume; }
            set { SetProperty(ref _usernume, value); }
        }

        private string _imgusr;
        public string ImgUsr
        {
            get { return _imgusr; }
            set { SetProperty(ref _imgusr, value); }
        }

        private string _pass = ""; //PAROLA UTILIZATORULUI
        public string Pass
        {
            get { return _pass; }
            set { SetProperty(ref _pass, value); }
        }

        private string _chpass = ""; //VERIFICARE PAROLA UTILIZATORULUI
        public string ChPass
        {
            get { return _chpass; }
            set { SetProperty(ref _chpass, value); }
        }

        private string _digipass = ""; //PAROLA DIGITALA
        public string DigiPass
        {
            get { return _digipass; }
            set { SetProperty(ref _digipass, value); }
        }

        private string _chdigipass = ""; //VERIFICARE PAROLA DIGITALA
        public string ChDigiPass
        {
            get { return _chdigipass; }
            set { SetProperty(ref _chdigipass, value); }
        }

        private string _nume = ""; //NUMELE PROPRIU-ZIS
        public string Nume
        {
            get { return _nume; }
            set { SetProperty(ref _nume, value); UTIL.nume = value; }
        }
        
        private string _prnume = ""; //PRENUMELE 
        public string Prenume
        {
            get { return _prnume; }
            set { SetProperty(ref _prnume, value); UTIL.prenume = value; }
        }

        private string _seCi = ""; //SERIE CARTE IDENTITATE
        public string SerCi
        {
            get { return _seCi; }
            set { SetProperty(ref _seCi, value); UTIL.act_serie = value; }
        }

        private string _nrCi = ""; //NR CARTE IDENTITATE
        public string NrCi
        {
            get { return _nrCi; }
            set { SetProperty(ref _nrCi, value); UTIL.act_nr = value; }
        }

        private string _elibCi = ""; //ELIBERAT CARTE IDENTITATE
        public string ElibCi
        {
            get { return _elibCi; }
            set { SetProperty(ref _elibCi, value); UTIL.act_elib = value; }
        }

        private string _dataCi = ""; //DATA CARTE IDENTITATE
        public string DataCi
        {
            get { return _dataCi; }
            set { SetProperty(ref _dataCi, value); UTIL.act_data = value; }
        }

        private string _tel = ""; //TELEFON
        public string Tel
        {
            get { return _tel; }
            set { SetProperty(ref _tel, value); UTIL.telefon = value; }
        }

        private string _ema = ""; //EMAIL
        public string Ema
        {
            get { return _ema; }
            set { SetProperty(ref _ema, value); }
        }

        /// <summary>
        /// Holds only the account type names the current login may assign; SelCont is an index into
        /// it.
        /// </summary>
        public ObservableCollection<string> ListCont { get; set; }

        /// <summary>
        /// -1 makes SaveForm report a missing account type; IndexOf also returns -1 when the user's
        /// own level is above the login's and so is not listed.
        /// </summary>
        private int _selCont = -1;
        public int SelCont
        {
            get { return _selCont; }
            set { SetProperty(ref _selCont, value); }
        }

        public ICommand SaveCommand { get; set; }
        public ICommand ImgCommand { get; set; }

        /// <summary>
        /// Stays null until a picture is picked, and only then does SaveForm write the avatar
        /// column.
        /// </summary>
        private string _avatar; //POZA ALEASA, SALVATA LA UTILIZATOR

        public SetariUtilizatorModel()
        {
            SaveCommand = new Command(SaveForm);
            ImgCommand = new Command(OpenImage);
            Title = "Utilizator";
            ListCont = new ObservableCollection<string>();
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null becomes an empty string.
        /// </summary>
        private static string Sql(string val)
        {
            return val == null ? "" : val.Replace("'", "''");
        }

        async void LoadItem(string val)
        {
            // Read before the list is built because the filter below compares against it;
            // char.Parse needs a one-character string.
            loginlevel = char.Parse(await DS.GetItemAsync("USR", "level"));
            // A null or non-numeric ItemId leaves id at 0 and is handled as a new user.
            int id; int.TryParse(val, out id);

            try
            {
                ListCont.Clear();
                DataTable dtcon = await DS.GetDataDbAsync("SELECT * FROM adm_nomenc WHERE tip='CONTURI'");
                foreach (DataRow rc in dtcon.Rows)
                {
                    LVL.Add(rc["denumire"].ToString(), rc["valoare"].ToString());
                    // Every type goes into LVL, but only those at or below the login level are
                    // offered; each valoare must be a single character.
                    if(char.Parse(rc["valoare"].ToString()) <= loginlevel) { ListCont.Add(rc["denumire"].ToString()); }
                }
                // A new user gets the first listed type preselected and nothing else loaded.
                if (id < 1) { SelCont = 0; return; }
                // The join supplies the level's name, so the selection can be matched by name in
                // ListCont.
                DataTable dt = await DS.GetDataDbAsync("SELECT a.*,b.denumire AS lvlname FROM adm_utilizatori a INNER JOIN adm_nomenc b ON (a.level=b.valoare) AND (b.tip='CONTURI') WHERE a.id=" + id.ToString());
                // With no single matching row, UTIL.id stays below 1 and IsNew stays true.
                if (dt.Rows.Count == 1)
                { 
                    DataRow r = dt.Rows[0];
                    // Setting UTIL.id here is what sends SaveForm down the update branch.
                    UTIL.id = id; IsAct = r["ban"].ToString().Equals("0");
                    Username = r["username"].ToString();
                    Nume = r["nume"].ToString(); Prenume = r["prenume"].ToString();
                    SerCi = r["act_serie"].ToString(); NrCi = r["act_nr"].ToString();
                    ElibCi = r["act_elib"].ToString(); DataCi = r["act_data"].ToString();
                    Tel = r["telefon"].ToString(); Ema= r["email"].ToString();
                    SelCont = ListCont.IndexOf(r["lvlname"].ToString());
                    ImgUsr = await App.HELP.GetImage(val + ".png", "users"); IsNew = false; 
                }
            }
            catch (Exception e)
            {
                // The full exception text goes to the log file.
                DS.WriteLogFile(e.ToString(), "EROARE DB");
                // An existing user that failed to load is not edited: saving the empty form would add a new user.
                if (id > 0) { App.Alert("EROARE ", "Eroare la citirea utilizatorului !"); await Shell.Current.GoToAsync(".."); }
            }
        }


        /// <summary>
        /// Picks the user's picture into users/{id}.png; a new user has no id yet, so it goes to
        /// temp.png until the save. A cancelled pick keeps the previous picture.
        /// </summary>
        private async void OpenImage()
        {
            string img = await App.HELP.GetPoza(UTIL.id < 1 ? "temp.png" : UTIL.id + ".png", "users", false);
            if (img == null)
                return;
            // Cleared first so the bound image refreshes even when the file name is the same.
            ImgUsr = null;
            // _avatar remembers the pick so SaveForm can store it.
            ImgUsr = _avatar = img;
        }

        private async void SaveForm()
        {
            // quer ends up as either the VALUES tuple for an insert or extra SET assignments for
            // an update; pswd and digipswd record whether those fields were filled.
            string quer = string.Empty; bool pswd = false; bool digipswd = false;
            // Messages accumulate here, and any non-empty text is shown in one alert and stops the
            // save.
            string errors = ""; UTIL.ban = IsAct ? 0 : 1;
            if (SelCont < 0) { errors += "Selectati tipul contului \n"; } else UTIL.level=LVL[ListCont[SelCont]];

            if (string.IsNullOrEmpty(Nume)) { errors += "Completati numele \n"; }
            if (string.IsNullOrEmpty(Prenume)) { errors += "Completati prenumele \n"; }
            if (string.IsNullOrEmpty(Prenume)) { errors += "Completati prenumele \n"; }
            if (string.IsNullOrEmpty(Ema)) { errors += "Completati adresa email \n"; }
            // A filled password needs a filled, matching verification.
            if (!string.IsNullOrEmpty(Pass)) { pswd = true; if (string.IsNullOrEmpty(ChPass)) { errors += "Completati verificare Parola \n"; } }
            if (!string.IsNullOrEmpty(DigiPass)) { digipswd = true; if (string.IsNullOrEmpty(ChDigiPass)) { errors += "Completati verificare Parola digitala\n"; } }
            if (pswd && !Pass.Equals(ChPass)) { errors += "Parola nu se potriveste cu verificarea \n"; }
            if (digipswd && !DigiPass.Equals(ChDigiPass)) { errors += "Parola digitala nu se potriveste cu verificarea \n"; }

            // Only a new user must supply a username and password.
            if (UTIL.id < 1) 
            {
                if (string.IsNullOrEmpty(Username)) { errors += "Completati Nume Utilizator \n"; }
                if (!pswd) { errors += "Completati Parola Si verificarea \n"; }
                if (errors.Length > 0) { App.Alert("EROARE ", errors); return; }
                Username = Username.ToLower();
                //VERIFICA DUPLICAT USERNAME
                DataTable dtdup = await DS.GetDataDbAsync("SELECT id,username,email FROM adm_utilizatori WHERE username='" + Sql(Username) + "' OR email='" + Sql(Ema) + "' LIMIT 1");
                if (dtdup.Rows.Count==1) 
                { 
                    DataRow rdup = dtdup.Rows[0];
                    if (Username.Equals(rdup["username"].ToString())) { errors += "Nume Utilizator asignat la alt utilizator \n"; }
                    if (Ema.Equals(rdup["email"].ToString())) { errors += "Adresa de email utilizata la alt utilizator \n"; }
                }
                if (errors.Length > 0) { App.Alert("EROARE ", errors); return; }

                // Id 0 is passed because the row does not exist yet; the three results fill
                // password, salt1 and salt2.
                string[] crPass = await DS.CreatePass(Pass, 0, Username);
                if (crPass.Length != 3) { App.Alert("EROARE ", "Eroare la crearea parolei !"); return; }
                quer = "('" + Sql(Username) + "','" + crPass[0] + "','','" + UTIL.level + "','"+Sql(App.HELP.UcFirst(Nume))+"','"+Sql(App.HELP.UcFirst(Prenume)) + "','" + Sql(SerCi.ToUpper()) + "','" + Sql(NrCi) + "','" + Sql(ElibCi) + "','" + Sql(DataCi) + "','" + Sql(Tel) + "','" + Sql(Ema) + "'," + UTIL.ban +
                    ",'','" + crPass[1]+ "','" + crPass[2] + "')";
                // The returned id is what the PIN and avatar updates below write against.
                UTIL.id = await DS.InsertToDbAsync("INSERT INTO adm_utilizatori (username,password,acces,level,nume,prenume,act_serie,act_nr,act_elib,act_data,telefon,email,ban,digi_pass,salt1,salt2) VALUES " + quer + ";");
            }
            else
            {
                // Validation errors stop the update before any write.
                if (errors.Length > 0) { App.Alert("EROARE ", errors); return; }
                // Without a new password, quer stays empty and the stored password and salts are
                // kept.
                if(pswd)
                {
                    string[] crPass = await DS.CreatePass(Pass, UTIL.id, Username);
                    if (crPass.Length != 3) { App.Alert("EROARE ", "Eroare la crearea parolei !"); return; }
                    // Appended after the ban assignment in the SET list.
                    quer += ",password='" + crPass[0] + "',salt1='" + crPass[1] + "',salt2='" + crPass[2] + "'";
                }

                // Username is not part of the update, so an existing user's username is never
                // changed here.
                await DS.UpdateDbAsync("UPDATE adm_utilizatori SET level='" + UTIL.level + "',nume='" + Sql(App.HELP.UcFirst(Nume)) + "',prenume='" + Sql(App.HELP.UcFirst(Prenume)) + "',act_serie='" + Sql(SerCi.ToUpper()) + "',act_nr='" + Sql(NrCi) + "',act_elib='" + Sql(ElibCi) + "',act_data='" + Sql(DataCi) + "',telefon='" + Sql(Tel) + "',email='" + Sql(Ema) + "',ban=" + UTIL.ban + quer + " WHERE id=" + UTIL.id);
            }
            if (digipswd)
            {
                // The PIN is hashed as the password is, with the user's salts; a PIN left empty keeps the stored one.
                string[] crDigi = await DS.CreatePass(DigiPass, UTIL.id);
                // Only the first value of the result is stored.
                await DS.UpdateDbAsync("UPDATE adm_utilizatori SET digi_pass=$digi WHERE id=$id",
                    new System.Collections.Generic.Dictionary<string, string> { { "$digi", crDigi[0] }, { "$id", UTIL.id.ToString() } });
            }
            // By now UTIL.id holds the inserted or existing id, so the picture can be tied to it.
            if (_avatar != null)
            {
                // The picture is what the user list and the menu header show (avatar).
                if (_avatar.EndsWith("temp.png"))
                    _avatar = DependencyService.Get<IAccessFile>().CreateFile(UTIL.id + ".png", "users", _avatar);
                await DS.UpdateDbAsync("UPDATE adm_utilizatori SET avatar=$avatar WHERE id=$id",
                    new System.Collections.Generic.Dictionary<string, string> { { "$avatar", _avatar }, { "$id", UTIL.id.ToString() } });
            }

            // Returns to the previous page only after every write has been awaited.
            await Shell.Current.GoToAsync("..");
        }
    }
}
