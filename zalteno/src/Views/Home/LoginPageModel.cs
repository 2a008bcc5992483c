/*
 * View model for a login screen. On construction a background task loads the POS settings, the
 * company name and CIF, a map from account level codes to level names, and the users whose ban
 * flag is 0, then lists those users for selection. Choosing a user hides the list and shows that
 * user's name and level, and GoBack clears the choice and shows the list again. Autentif passes
 * Password and the selected item to DS.GetLogin. On success it sends the user's id as the
 * "UserLogat" message, and otherwise it shows an alert.
 */
using zalteno.Models;
using zalteno.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace zalteno.Views.Home
{
    public class LoginPageModel : BaseViewModel
    {
        public Command GoBack { get; }
        public Command Autentif { get; }
        /// <summary>
        /// Starts true so the user list is visible before anyone is chosen.
        /// </summary>
        private bool _showList = true;

        /// <summary>
        /// Each item holds the full name in Denumire, the level name in Description, the avatar in
        /// Imagine and the password column in RightText.
        /// </summary>
        public ObservableCollection<Item> Utilizatori { get; set; }

        private Item _selected;
        private string _username = "";
        private string _level = "";
        private string _password = "";
        /// <summary>
        /// These defaults stay on screen when the pos_set row with id 1 is not found.
        /// </summary>
        private string _nrPos = "POS 001";
        private string _tipPos = "INDEPENDENT";
        private string _versiune = "Versiune 1.0.0";
        private string _client = "";
        private string _identificator = "";
        private string _licentaKey = "";
        /// <summary>
        /// Maps the valoare column of adm_nomenc to its display name. While it is null,
        /// GetUtilizatori queries the settings, company and levels before loading users.
        /// </summary>
        private Dictionary<string, string> Levels;
        private bool _showUser;
        private bool IsLicenta;

        public Item SelectedItem
        {
            get { return _selected; }

            set
            {
                // The value is stored before OnItemSelected runs, so that method reads the new
                // selection.
                SetProperty(ref _selected, value);

                OnItemSelected(value);
            }
        }

        public bool ShowUser
        {
            get { return _showUser; }
            set { SetProperty(ref _showUser, value); }
        }

        public bool ShowList
        {
            get { return _showList; }
            set { SetProperty(ref _showList, value); }
        }

        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public string Level
        {
            get { return _level; }
            set { SetProperty(ref _level, value); }
        }

        public string Licenta { get { return App.HELP.ExpLic; } }
        public string LicentaKey { get { return _licentaKey; } set { SetProperty(ref _licentaKey, value); } }

        public string IdenTificator { get { return _identificator; } set { SetProperty(ref _identificator, value); } }

        public string NrPos { get { return _nrPos; } set { SetProperty(ref _nrPos, value); } }

        public string TipPos { get { return _tipPos; } set { SetProperty(ref _tipPos, value); } }

        public string Versiune { get { return _versiune; } set { SetProperty(ref _versiune, value); } }

        public string Client { get { return _client; } set { SetProperty(ref _client, value); } }

        public LoginPageModel()
        {
            Utilizatori = new ObservableCollection<Item>();
            GoBack = new Command(ShowDiv);
            // Autentificare is async void, so the command returns before the login check finishes.
            Autentif = new Command(e => Autentificare(e));
            IsLicenta = App.HELP.IsLicenta;

            GetUtilizatori();
        }

        private void GetUtilizatori()
        {
            // Set on the calling thread before the task starts, so the busy state shows at once.
            IsBusy = true;

            Task.Run(async () =>
            {
                if (Levels == null)
                {
                    DataTable setari = await DS.GetDataDbAsync("SELECT modlucru,nrpos,identif,licenta,version FROM pos_set WHERE id=1");

                    // Only an exact single-row result is used. Zero or several rows leave the
                    // defaults in place.
                    if (setari.Rows.Count == 1)
                    {
                        // PadLeft only widens to three characters, so nrpos 7 gives "POS 007",
                        // while 1234 stays "POS 1234".
                        NrPos = "POS " + setari.Rows[0]["nrpos"].ToString().PadLeft(3, '0');
                        TipPos = setari.Rows[0]["modlucru"].ToString();
                        Versiune = "Versiune : " + setari.Rows[0]["version"].ToString();
                        IdenTificator = setari.Rows[0]["identif"].ToString();
                        LicentaKey = setari.Rows[0]["licenta"].ToString();
                    }
                    DataTable societate = await DS.GetDataDbAsync("SELECT denumire,cui FROM adm_societate WHERE id=1");

                    if (societate.Rows.Count == 1)
                    {
                        // The name and the CIF go on two separate lines.
                        Client = societate.Rows[0]["denumire"].ToString() + "\nCIF: " + societate.Rows[0]["cui"].ToString();
                    }
                    // A role value listed twice in adm_nomenc keeps its last name.
                    Levels = new Dictionary<string, string>();
                    DataTable niveluri = await DS.GetDataDbAsync("SELECT denumire,valoare FROM adm_nomenc WHERE tip='CONTURI' AND disabled=0");

                    foreach (DataRow item in niveluri.Rows)
                    {
                        // Only an exact, case-sensitive "Program" is renamed. The change is made
                        // in the row, so the new name is what gets stored in Levels.
                        if (item["denumire"].ToString().Equals("Program"))
                        {
                            item["denumire"] = "Super Admin";
                        }
                        Levels[item["valoare"].ToString()] = item["denumire"].ToString();
                    }
                }

                try
                {
                    // Utilizatori is bound: it is cleared and filled on the main thread.
                    Device.BeginInvokeOnMainThread(() => Utilizatori.Clear());
                    DataTable users = await DS.GetDataDbAsync("SELECT id,username,nume,prenume,password,level,avatar FROM adm_utilizatori WHERE ban=0");

                    foreach (DataRow item in users.Rows)
                    {
                        string nivel = item["level"].ToString();
                        string avatar = item["avatar"].ToString();
                        if (string.IsNullOrEmpty(avatar))
                        {
                            avatar = "user_default.png";
                        }

                        // Users whose level code has no entry in Levels are left out of the list.
                        if (Levels.ContainsKey(nivel))
                        {
                            nivel = Levels[nivel];

                            // A non-numeric id makes Int32.Parse throw, the catch below logs
                            // it, and the list ends with the users added before that row.
                            Item i = new Item
                            {
                                Id = Int32.Parse(item["id"].ToString()),
                                Denumire = item["nume"].ToString() + " " + item["prenume"].ToString(),
                                Description = nivel,
                                Imagine = avatar,
                                RightText = item["password"].ToString()
                            };

                            // i is a new local on each pass, so each queued action adds its own
                            // item.
                            Device.BeginInvokeOnMainThread(() => Utilizatori.Add(i));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is written to the log under the "UTILIZATORI" category, and
                    // the list keeps whatever was already queued.
                    await DS.WriteLogFile(ex.ToString(), "UTILIZATORI");
                }
                finally
                {
                    IsBusy = false;
                }

                // IsBusy is cleared again from the main thread, after the finally block has
                // already cleared it on the background thread.
                Device.BeginInvokeOnMainThread(() => IsBusy = false);
            });
        }

        private void ShowDiv()
        {
            ShowUser = false;
            ShowList = true;
            // OnItemSelected returns early on null, so Username and Level keep the previous user's
            // values until the next choice.
            SelectedItem = null;
        }

        private async void Autentificare(object obj)
        {
            // Uses the values currently bound to the password field and the list selection.
            bool isAuth = await DS.GetLogin(Password, SelectedItem);

            if (isAuth)
            {
                // Sent with this view model as sender. Only subscribers to "UserLogat" with the
                // object and int types receive the id.
                MessagingCenter.Send<object, int>(this, "UserLogat", SelectedItem.Id);
            }
            else
            {
                App.Alert("Eroare", "Parola Incorecta !", "OK");
            }
        }

        private void OnItemSelected(Item item)
        {
            if (item == null)
            {
                return;
            }

            // Description holds the level name that GetUtilizatori looked up, not the raw level
            // code.
            Level = item.Description;
            Username = item.Denumire;
            ShowList = false;
            ShowUser = true;
        }
    }
}
