/*
 * Drives the start screen: it loads terminal settings from pos_set, company details and the list
 * of active users from the database, checks the licence through HELP, and logs a chosen user in by
 * password. Four panels (user list, password entry, licence, PIN pad) are switched by boolean
 * properties whose setters turn the other three off whenever one is turned on. OnAppearing does
 * the loading on a background task, and the view's commands reach ShowDiv and PinSet through a
 * string parameter. After a successful login the panels, selection and password are reset so the
 * screen is ready for the next user.
 */
using System;
using zalteno.Models;
using System.Data;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace zalteno.ViewModels
{
    public class StartPageModel : BaseViewModel
    {
        private Item _selected;
        private bool _showList = true;
        private bool _showUser;
        private bool _showLicenta;
        /// <summary>
        /// Starts true and is set false in one place only: OnAppearing, when the licence check
        /// finds no valid licence.
        /// </summary>
        private bool _isBlock = true;
        private bool _isLicenta;
        private bool _showPinPad;
        private bool UsePinPad = Preferences.Get("UsePinPad",true);
        private bool _pinPad1 = true;
        private bool _pinPad2 = true;
        private bool _pinPad3 = true;
        private bool _pinPad4 = true;
        private string _pinpass = "";

        public ICommand GoBack { get; }
        public ICommand PinClick { get; }

        public System.Collections.ObjectModel.ObservableCollection<Item> Utilizatori { get; set; }

        /// <summary>
        /// Every assignment also runs OnItemSelected, so the null written after a login or Back
        /// reaches it and returns there without changing the panels.
        /// </summary>
        public Item SelectedItem
        {
            get => _selected;
            set
            {
                SetProperty(ref _selected, value);
                OnItemSelected(value);
            }
        }

        public bool IsBlock
        {
            get => _isBlock;
            set
            {
                SetProperty(ref _isBlock, value);
            }
        }
        public bool IsLicenta
        {
            get => _isLicenta;
            set
            {
                SetProperty(ref _isLicenta, value);
            }
        }

        /// <summary>
        /// Each Show* setter turns the other three off only when it is set to true. Turning a panel
        /// off changes nothing else, so the nested setter calls stop after one level instead of
        /// recursing.
        /// </summary>
        public bool ShowPinPad
        {
            get => _showPinPad;
            set
            {
                SetProperty(ref _showPinPad, value);
                if (_showPinPad)
                {
                    ShowList = false;
                    ShowUser = false;
                    ShowLicenta = false;
                }
            }
        }

        public bool ShowUser
        {
            get => _showUser;
            set
            {
                SetProperty(ref _showUser, value);
                if (_showUser)
                {
                    ShowList = false;
                    ShowPinPad = false;
                    ShowLicenta = false;
                }
            }
        }

        public bool ShowList
        {
            get => _showList;
            set
            {
                SetProperty(ref _showList, value);
                if (_showList)
                {
                    ShowUser = false;
                    ShowPinPad = false;
                    ShowLicenta = false;
                }
            }
        }

        public bool ShowLicenta
        {
            get => _showLicenta;
            set
            {
                SetProperty(ref _showLicenta, value);
                if (_showLicenta)
                {
                    ShowUser = false;
                    ShowList = false;
                    ShowPinPad = false;
                }
            }
        }

        public bool PinPad1
        {
            get => _pinPad1;
            set { SetProperty(ref _pinPad1, value); }
        }

        public bool PinPad2
        {
            get => _pinPad2;
            set { SetProperty(ref _pinPad2, value); }
        }

        public bool PinPad3
        {
            get => _pinPad3;
            set { SetProperty(ref _pinPad3, value); }
        }

        public bool PinPad4
        {
            get => _pinPad4;
            set { SetProperty(ref _pinPad4, value); }
        }

        /// <summary>
        /// Each added character hides one more indicator; for example, a length of 2 sets PinPad1
        /// and PinPad2 false. Shortening or clearing the text never shows them again; PinReSet does
        /// that.
        /// </summary>
        private string Pinpass
        {
            get => _pinpass;
            set
            {
                SetProperty(ref _pinpass, value);
                // Dispersed the circle
                if (_pinpass.Length >= 1) { PinPad1 = false; }
                if (_pinpass.Length >= 2) { PinPad2 = false; }
                if (_pinpass.Length >= 3) { PinPad3 = false; }
                if (_pinpass.Length == 4) { PinPad4 = false; }
            }
        }

        private string _username = "";
        public string Username
        {
            get => _username;
            set
            {
                SetProperty(ref _username, value);
            }
        }

        private string _password = "";
        public string Password
        {
            get => _password;
            set
            {
                SetProperty(ref _password, value);
            }
        }


        private string _level = "";
        public string Level
        {
            get => _level;
            set { SetProperty(ref _level, value); }
        }

        private string _expLic = "";
        public string Licenta
        {
            get => _expLic;
            set { SetProperty(ref _expLic, value); }
        }

        public string LicentaKey { get => _licentaKey; set { SetProperty(ref _licentaKey,value);} }
        
        
        /// <summary>
        /// The getter reads the SystemId preference, not _identificator. The setter only updates
        /// the field, so the value assigned here is not what is read back.
        /// </summary>
        public string IdenTificator
        {
            get => Preferences.Get("SystemId", string.Empty);
            set
            {
                SetProperty(ref _identificator, value);
            }
        }

        private string _nrPos = "POS 001";
        public string NrPos
        {
            get => _nrPos;
            set { SetProperty(ref _nrPos, value); }
        }

        private string _tipPos = "INDEPENDENT";
        public string TipPos
        {
            get => _tipPos;
            set { SetProperty(ref _tipPos, value); }
        }

        private string _versiune = "Versiune 1.0.0";
        public string Versiune
        {
            get => _versiune;
            set { SetProperty(ref _versiune, value); }
        }

        private string _client = "";
        public string Client
        {
            get => _client;
            set { SetProperty(ref _client, value); }
        }

        public StartPageModel()
        {
            Utilizatori = new System.Collections.ObjectModel.ObservableCollection<Item>();
            GoBack = new Command<string>(ShowDiv);
            PinClick = new Command<string>(PinSet);
            // Opens on the PIN pad when the UsePinPad preference is set (the default here is
            // false), which also hides the user list shown by default.
            ShowPinPad=Preferences.Get("UsePinPad",false);
        }

        private string _identificator = "";
        private string _licentaKey = "";

        /// <summary>
        /// For a user row, Level gets the level name joined in by the user query and Username the
        /// full name, and then the password panel opens.
        /// </summary>
        private void OnItemSelected(Item item)
        {
            if (item == null)
                return;
            // INCHIDE CELELALTE DIVURI PENTRU ACCESUL IN LISTA UTILIZATORI
            Level = item.Description;
            Username = item.Denumire;
            ShowUser = true;
        }

        /// <summary>
        /// Only a row with id=1 is used, and only when exactly one comes back; otherwise the field
        /// defaults stay.
        /// </summary>
        private async Task CheckStart()
        {
            // CITIRE SETARI POS
            DataTable dt = await DS.GetDataDbAsync("SELECT modlucru,nrpos,identif,licenta,version FROM pos_set WHERE id=1");
            if (dt.Rows.Count == 1)
            {
                // Pads the number to three digits: nrpos 7 gives "POS 007" and 12 gives "POS 012".
                NrPos = "POS " + dt.Rows[0]["nrpos"].ToString().PadLeft(3, '0');
                TipPos = dt.Rows[0]["modlucru"].ToString();
                Versiune = "Versiune : " + dt.Rows[0]["version"].ToString();
                IdenTificator = dt.Rows[0]["identif"].ToString();
                LicentaKey = dt.Rows[0]["licenta"].ToString();
                HELP.Licenta = LicentaKey;
            }

            // CITIRE SETARI CLIENT
            DataTable dc = await DS.GetDataDbAsync("SELECT denumire,cui,telefon,email FROM adm_societate WHERE id=1");
            if (dc.Rows.Count == 1)
            {
                // Puts the company name and its CIF on two lines.
                Client = dc.Rows[0]["denumire"].ToString() + "\nCIF: " + dc.Rows[0]["cui"].ToString();
                HELP.SetClient(dc.Rows[0]["cui"].ToString(), dc.Rows[0]["telefon"].ToString(), dc.Rows[0]["email"].ToString());
            }
        }

        public void OnAppearing()
        {
            // On first launch (preference isFirst true or unset) the setup flow opens instead and
            // nothing is loaded.
            bool isFirstTime = Preferences.Get("isFirst",true);
            if(isFirstTime)
            {
                App.GoToInit();
                return;
            }
            IsBusy = true;
            // Database work runs off the UI thread; the bound list is changed on the main thread.
            Task.Run(async () =>
            {
                try
                {
                    await CheckStart();

                    // Queued before any Add, so each appearance rebuilds the list instead of
                    // appending to it.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Utilizatori.Clear());
                    // Lists only users with ban=0, with the level name taken from nomenclature
                    // rows of type CONTURI, ordered by level, then by nume.
                    DataTable dt = await DS.GetDataDbAsync(
                    "SELECT a.id,a.username,a.nume,a.prenume,a.password,b.denumire AS level,a.avatar " +
                    "FROM adm_utilizatori a INNER JOIN adm_nomenc b ON (a.level=b.valoare) AND (b.tip='CONTURI') " +
                    "WHERE a.ban=0 ORDER BY a.level ASC,a.nume ASC");

                    foreach (DataRow dr in dt.Rows)
                    {
                        string img = dr["avatar"].ToString();
                        if (string.IsNullOrEmpty(img))
                            img = "user_default.png";
                        
                        // Declared inside the loop, so each queued Add captures its own item.
                        // int.Parse throws on a non-numeric id; that ends the loop and goes to the
                        // log, and the users read so far stay in the list.
                        Item utilizator = new Item
                        {
                            Id = int.Parse(dr["id"].ToString()),
                            Denumire = dr["nume"].ToString() + " " + dr["prenume"],
                            Description = dr["level"].ToString(),
                            Imagine = img,
                            RightText = dr["password"].ToString()
                        };

                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Utilizatori.Add(utilizator));
                    }
                    await HELP.ChSerial(LicentaKey);
                    // A failed time check sets IsLicenta. With no valid licence, IsBlock is
                    // cleared and the licence panel replaces the user list.
                    if (!HELP.TimeLicenta())
                    {
                        IsLicenta = true;
                    }

                    Licenta = HELP.ExpLic;

                    if (!HELP.IsLicenta)
                    {
                        IsBlock = false;
                        ShowLicenta = true;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged under UTILIZATORI, and the licence steps after the
                    // failing one are skipped.
                    await DS.WriteLogFile(ex.ToString(), "UTILIZATORI");
                }
                finally
                {
                    IsBusy = false;
                }

                // IsBusy is cleared a second time through the main thread, after the finally block
                // has already cleared it.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    IsBusy = false;
                });
            });
        }

        /// <summary>
        /// Handles view commands keyed by parameter: Auth, Back, Licenta, Online and Local. Any
        /// other value does nothing, and ce must be non-null because Equals is called on it.
        /// </summary>
        private async void ShowDiv(string ce)
        {
            if (ce.Equals("Auth"))
            {
                // On a correct password the selection is used first for the UserLogat message
                // (the user is loaded before the sale screen is built for it) and the
                // navigation, then cleared with the password.
                if (await DS.GetLogin(Password, SelectedItem))
                {
                    // Read before StartProgram, so it tells whether the shell already existed
                    // before this login; only then is the navigation below needed.
                    bool shellShown = App.IsProgram;
                    if (!shellShown)
                        App.StartProgram();

                    MessagingCenter.Send<object, int>(this, "UserLogat", SelectedItem.Id);
                    if (shellShown)
                    {
                        // The sale screen left by the last user is closed, so MainRoute builds it
                        // anew for this one.
                        await Shell.Current.GoToAsync("//MainRoute");
                        await Shell.Current.Navigation.PopToRootAsync(false);
                    }
                    
                    ShowList = true;
                    SelectedItem = null;
                    Password = "";
                }
                else
                {
                    // A wrong password clears the entry field but keeps the selected user, so the
                    // password panel stays open for another try.
                    Password = "";
                    App.Alert("Eroare", "Parola Incorecta !");
                }
            }
            else if (ce.Equals("Back"))
            {
                // Reads the preference again, so a change made since construction takes effect.
                // With the PIN pad on, its setter has already hidden the other panels and only the
                // PIN entry is cleared.
                ShowPinPad = Preferences.Get("UsePinPad", false);
                if (!ShowPinPad)
                {
                    ShowList = true;
                    SelectedItem = null;
                    Password = "";
                }
                else
                {
                    PinReSet();
                }
            }
            else if (ce.Equals("Licenta"))
            {
                ShowLicenta = true;
            }
            else if (ce.Equals("Online"))
            {
                if (!HELP.IsNet())
                {
                    App.Alert("Eroare", "Lipsa Acces internet !");
                    return;
                }
                // CheckLicenta runs on its own task, so this branch returns at once.
                CheckLicenta();
            }
            else if (ce.Equals("Local"))
            {
                IsBusy = true;
                // On success the identifier, key and expiry text are copied from HELP, saved to
                // pos_set, and the screen returns as Back does. On failure the ExpLic text is
                // shown as the error.
                if (await HELP.ChSerial(LicentaKey))
                {
                    IdenTificator = HELP.Identificator;
                    LicentaKey = HELP.Licenta;
                    Licenta = HELP.ExpLic;
                    await DS.UpdateDbAsync($"UPDATE pos_set SET identif='{SqlText(IdenTificator)}',licenta='{SqlText(LicentaKey)}'");
                    ShowDiv("Back");
                }
                else
                {
                    Licenta = HELP.ExpLic;
                    App.Alert("Eroare", Licenta);
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays one SQL string literal; for example, ab'c
        /// becomes ab''c. Null stays null, and null interpolates as empty text, giving licenta=''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Requests the licence online on a background task; on success it saves the result and
        /// applies Back. HELP's values are then copied whether or not the request succeeded, and
        /// the licence panel reopens if there is still no licence. Exceptions are discarded, and
        /// IsBusy is reset in every case.
        /// </summary>
        private void CheckLicenta()
        {
            IsBusy = true;
            Task.Run(async () =>
            {
                try
                {
                    if (await HELP.GetLicenta())
                    {
                        await DS.UpdateDbAsync($"UPDATE pos_set SET identif='{SqlText(HELP.Identificator)}',licenta='{SqlText(HELP.Licenta)}'");
                        ShowDiv("Back");
                    }

                    IdenTificator = HELP.Identificator;
                    LicentaKey = HELP.Licenta;
                    if (!HELP.TimeLicenta())
                        IsLicenta = true;

                    Licenta = HELP.ExpLic;
                    if (!HELP.IsLicenta)
                        ShowLicenta = true;
                }
                catch (Exception)
                {
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        // Start All PIN Methods
        private void PinSet(string nr)
        {
            // "C" clears the entry, and any other value is appended. Entering 1, 2, 3 hides three
            // indicators; the fourth digit hides the last one, and the reset at length 4 then
            // empties Pinpass and shows all four again.
            if (nr.Equals("C"))
            {
                PinReSet();
            }
            else
            {
                Pinpass += nr;
            }
            if (Pinpass.Length == 4)
            {
                PinReSet();
            }
        }

        private void PinReSet()
        {
            // Cleared first because the setter hides nothing at length 0; the indicators are then
            // shown again one by one.
            Pinpass = "";
            PinPad1 = true;
            PinPad2 = true;
            PinPad3 = true;
            PinPad4 = true;
        }

        // End All PIN Methods
    }
}
