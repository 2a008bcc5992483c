/*
 * Holds the server connection settings for a settings screen and keeps them in Xamarin.Essentials
 * Preferences. The constructor loads the saved values. Changing Http, or any assignment to BtnCon,
 * runs SetPort. When Server is non-empty, SetPort first saves through SaveSet, then sets the
 * protocol's default port and swaps the scheme prefix on Server. SaveSet stores the address
 * without its scheme, checks the connection through App.CON.CheckBase, and then either shows the
 * button or raises an alert. AddComand saves directly, and SincComand hands off to
 * App.CON.CheckClient.
 */
using zalteno.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace zalteno.Views.Settings
{
    #region MODEL
    public class SetariServerModel : BaseViewModel
    {

        string _server = "";
        string _apikey = "";
        bool _http = true;
        bool _istime = true;
        bool _isuser = false;
        bool _isBtn = false;
        int _port = 80;

        public ICommand AddComand { get; }
        public ICommand SincComand { get; }
        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                SetProperty(ref _server, value);
            }
        }

        public string Api
        {
            get
            {
                return _apikey;
            }
            set
            {
                SetProperty(ref _apikey, value);

            }
        }

        public bool Http
        {
            get
            {
                return _http;
            }
            set
            {
                if (SetProperty(ref _http, value))
                {
                    // The protocol's port is set first, so SetPort saves it with the protocol.
                    Port = value ? 80 : 443;
                    SetPort();
                }
            }
        }
        public bool BtnCon
        {
            get
            {
                return _isBtn;
            }
            set
            {
                SetProperty(ref _isBtn, value);
                // SetPort runs on every assignment, even one that leaves BtnCon unchanged.
                SetPort();

            }
        }
        public int Port
        {
            get
            {
                return _port;
            }
            set
            {

                SetProperty(ref _port, value);
            }
        }
        public bool IsUser
        {
            get
            {
                return _isuser;
            }
            set
            {
                SetProperty(ref _isuser, value);
            }
        }
        public bool IsTime
        {
            get
            {
                return _istime;
            }
            set
            {
                SetProperty(ref _istime, value);
            }
        }

        //------------------------- constructor ------------------
        public SetariServerModel()
        {
            Api = Preferences.Get("SystemId", string.Empty);
            Http = Preferences.Get("ProtocolConnect", "http://").Equals("http://");

            Server = Preferences.Get("UrlConnect", string.Empty);
            Port = Preferences.Get("PortConect", 80);
            // With a saved address, SetPort calls SaveSet here, so opening the screen re-saves the
            // settings and checks the connection, which can show the alert. The stored address has
            // no scheme, so the Replace calls in SetPort leave it unchanged.
            SetPort();
            // SetPort puts the protocol's default port on screen; the saved port is shown.
            Port = Preferences.Get("PortConect", 80);

            // Both commands run on the objects that App.CON holds, not on this model's state
            // alone.
            AddComand = new Command(SaveSet);
            SincComand = new Command(async () => await SincServer());
        }
        #region 
        void SetPort()
        {
            
            // SetPort runs when Http changes, on every BtnCon change and from the constructor, so
            // an empty Server becomes just the scheme prefix and is not saved.
            if (string.IsNullOrEmpty(Server)) Server = "http://";
            else
                SaveSet();
            if (Http)
            {
                Port = 80;
                Server = Server.Replace("https://", "http://");
            }
            else
            {
                Port = 443;
                Server = Server.Replace("http://", "https://");
            }
        }
        #endregion
        #region
        void SaveSet()
        {
            if (string.IsNullOrEmpty(Server)) return;
            // A port below 80, such as 8, cancels the whole save, not only the port.
            if (Port < 80) return;
            Preferences.Set("UrlConnect", Server.Replace("http://", string.Empty).Replace("https://", string.Empty));
            Preferences.Set("PortConect", Port);
            if (Http) Preferences.Set("ProtocolConnect", "http://");
            else
                Preferences.Set("ProtocolConnect", "https://");
            // A null result from CheckBase counts as a failed connection. This method only ever
            // sets BtnCon to true and never clears it.
            if (App.CON.CheckBase() != null)
            {
                // This sets the field directly, which skips the property setter, so it does not
                // call SetPort again; the change is still notified so the button shows at once.
                _isBtn = true;
                OnPropertyChanged(nameof(BtnCon));
            }
            else
            {
                App.Alert("EROARE", "Eroare conectare la server !", "OK");
            }

        }
        #endregion
        #region
        async Task SincServer()
        {
            // SincServer contains no await, so the command's task completes as soon as CheckClient
            // returns.
            App.CON.CheckClient("SINCRONIZEAZA", string.Empty, true);
        }
        #endregion 
    }
    #endregion

}
