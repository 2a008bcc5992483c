using System;
using Xamarin.Forms;
using Microsoft.Data.Sqlite;
using Xamarin.Essentials;
using System.Net.Http;
using Newtonsoft.Json;
using zalteno.Services;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Home
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            try
            {
                using (var handler = new HttpClientHandler())
                {
                    using (var httpClientHandler = handler)
                    {
                        using (var client = new HttpClient(httpClientHandler))
                        {
                            // Any network state other than None counts as online, including Local
                            // and Unknown. When offline, the table is not checked and loginID
                            // keeps its XAML value.
                            if (!Connectivity.NetworkAccess.ToString().Equals("None"))
                            {

                                // The key is the pair (userid, username), so one userid may appear
                                // under several usernames.
                                var cmd = "CREATE TABLE IF NOT EXISTS [user] ([userid] nvarchar(13) NOT NULL, [gender] nvarchar(4) NOT NULL, [firstname] nvarchar(20) NOT NULL, [lastname] nvarchar(30) NOT NULL, [phone] nvarchar(10), [email] nvarchar(30), [address] nvarchar(100), [postcode] nvarchar(5), [username] nvarchar(10) NOT NULL, PRIMARY KEY(userid,username));";
                                // The table is created only when this check does not return true.
                                if (SQLite.CheckTableExist(Constant.sqlitedir + Constant.sqlitedbname, "user", "userid") != true)
                                {
                                    var result = SQLite.StatementCreateTable(Constant.sqlitedir+Constant.sqlitedbname, cmd);
                                }

                                loginID.Text = "user01";
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure here stops the page from being built, and only the message text is
                // carried forward.
                throw new Exception(ex.Message.ToString());
            }
        }

        async void login(object sender, EventArgs e)
        {
            HomePage hpage = new HomePage();
            // Each press pushes a new HomePage onto the stack, so repeated presses stack several
            // copies.
            await Navigation.PushAsync(hpage, true);
        }
    }
    
}
