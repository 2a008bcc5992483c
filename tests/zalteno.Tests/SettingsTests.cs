/*
 * Tests the settings screens reached from the login through the settings route: company data,
 * users with their passwords and PINs, server connection and sync, and the nomenclature lists. It
 * also covers document series, the fiscal device row, the tablet sale layout, pictures, article
 * import, the bank terminal page, and database backup and restore. Each test opens the list with
 * OpenSettings, walks it by row text, and types and taps as a user would. It then reads the store
 * with Val and the latest alert with Alert. Where a file is needed, FilePicker.PlatformPick is set
 * to return a prepared path, and tests that need a fiscal device or a PosServer start their own.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using Xamarin.Forms;
using Xunit;

namespace zalteno.Tests
{
    /// <summary>
    /// Each test opens its own Phone. Tests that must start a second Phone, or that must outlive
    /// the phone with another object, dispose the phone by hand rather than with using.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>Logs in (after prepare, e.g. test data) and opens Settings (the flyout footer's route).</summary>
        static Phone OpenSettings(Action prepare = null)
        {
            // prepare runs as the login's setup. The route is pushed on the UI loop, and the
            // screen dump's header line proves SettingsPage is shown.
            var phone = TestApp.Login(false, prepare);
            phone.OnLoop(() => Shell.Current.GoToAsync("settings"));
            Assert.StartsWith("== SettingsPage", phone.Screen());
            return phone;
        }

        /// <summary>Taps the row of a list that shows the text.</summary>
        static void PickRow(Phone phone, string text) => phone.Pick("tblSetari", RowNode(phone, text).Row);

        /// <summary>The settings list's row whose text starts with the text.</summary>
        static Node RowNode(Phone phone, string text) =>
            phone.Nodes().First(n => n.Kind == "list" && n.List?.StyleId == "tblSetari" && n.Text != null && n.Text.StartsWith(n.Row + ": " + text));

        /// <summary>
        /// Returns the first column of the first row as text. An empty result throws, so counts are
        /// read with COUNT(*).
        /// </summary>
        static string Val(string sql) => TestApp.Query(sql).Rows[0][0].ToString();

        /// <summary>
        /// Returns the message of the most recent dialog, or null when none was shown. Several
        /// errors can arrive in one message, which is why tests check it with Contains.
        /// </summary>
        static string Alert(Phone phone) => phone.Dialogs.LastOrDefault()?.Message;

        [Fact]
        public void CompanyEditIsSaved()
        {
            using var phone = OpenSettings();
            // Only the name and bank are typed, so cui must keep its seeded value through the
            // save.
            PickRow(phone, "Setari Firma");
            Assert.Contains("[entry Denumire Societate] Magazin Test SRL", phone.Screen());
            phone.Type("Denumire Societate", "Magazin Nou SRL");
            phone.Type("Banca", "Banca Transilvania");
            phone.Tap("Salveaza");
            Assert.StartsWith("== SettingsPage", phone.Screen());
            var soc = TestApp.Query("SELECT denumire,banca,cui FROM adm_societate WHERE id=1").Rows[0];
            Assert.Equal("Magazin Nou SRL", soc["denumire"]);
            Assert.Equal("Banca Transilvania", soc["banca"]);
            Assert.Equal("RO123456", soc["cui"]);
        }

        static void FillUser(Phone phone, string user, string mail, string pass)
        {
            // Opens a blank user form and puts the same password in both fields. The PIN and
            // account type are left to the caller.
            phone.Tap("Adauga");
            phone.Type("Nume Utilizator", user);
            phone.Type("Nume", "Ionescu");
            phone.Type("Prenume", "Maria");
            phone.Type("Parola", pass);
            phone.Type("Verificare Parola", pass);
            phone.Type("Email", mail);
        }

        [Fact]
        public void UserIsAddedEditedAndLogsIn()
        {
            var phone = OpenSettings();
            PickRow(phone, "Nomenclatoare");
            PickRow(phone, "Utilizatori");
            // Account type index 2 is saved as level "a", and the typed username is stored
            // lowercased.
            FillUser(phone, "Maria", "maria@magazin.ro", "secret9");
            phone.Type("Parola PIN", "1234");
            phone.Type("Verificare PIN", "1234");
            phone.Choose("Tip Cont", 2);
            phone.Tap("Salveaza");
            Assert.Contains("Ionescu Maria", phone.Screen());
            var u = TestApp.Query("SELECT id,username,level,digi_pass,salt1 FROM adm_utilizatori WHERE email='maria@magazin.ro'").Rows[0];
            Assert.Equal("maria", u["username"]);
            Assert.Equal("a", u["level"]);
            // the PIN is kept hashed as the password is
            string pin = DependencyService.Get<Services.IDataStore>().CreatePass("1234", Convert.ToInt32(u["id"])).Result[0];
            Assert.Equal(pin, u["digi_pass"]);
            Assert.Equal(6, u["salt1"].ToString().Length);

            // the same username (any case) or e-mail is refused
            FillUser(phone, "MARIA", "alta@magazin.ro", "x1");
            phone.Tap("Salveaza");
            Assert.Contains("Nume Utilizator asignat la alt utilizator", Alert(phone));
            phone.Answer("OK");
            phone.Back();
            FillUser(phone, "alta", "maria@magazin.ro", "x1");
            phone.Tap("Salveaza");
            Assert.Contains("Adresa de email utilizata la alt utilizator", Alert(phone));
            phone.Answer("OK");
            phone.Back();
            Assert.Equal("1", Val("SELECT COUNT(*) FROM adm_utilizatori WHERE nume='Ionescu'"));

            // edit: the username stays, the name changes
            PickRow(phone, "Ionescu Maria");
            // Opening the user for editing shows the stored lowercase username, and only the first
            // name is changed.
            Assert.Contains("[entry Nume Utilizator] maria", phone.Screen());
            phone.Type("Prenume", "Elena");
            phone.Tap("Salveaza");
            Assert.Contains("Ionescu Elena", phone.Screen());
            // The edit saved without typing a PIN must keep the stored PIN hash.
            Assert.Equal(pin, Val("SELECT digi_pass FROM adm_utilizatori WHERE username='maria'"));
            // This phone is disposed before a new App instance starts. The new app then logs in
            // with the display name and the password typed earlier.
            phone.Dispose();

            // the new user logs in with her password
            using var again = Phone.Start(() => new zalteno.App());
            TestApp.LogIn(again, "Ionescu Elena", "secret9");
            Assert.IsAssignableFrom<Shell>(again.App.MainPage);
        }

        [Fact]
        public void PasswordRules()
        {
            using var phone = OpenSettings();
            PickRow(phone, "Nomenclatoare");
            PickRow(phone, "Utilizatori");
            // The passwords unu and doi differ, and the PIN 11 has no verification, so both
            // messages come in one alert and nothing is saved.
            FillUser(phone, "ana", "ana@magazin.ro", "unu");
            phone.Type("Verificare Parola", "doi");
            phone.Type("Parola PIN", "11");
            phone.Tap("Salveaza");
            Assert.Contains("Parola nu se potriveste cu verificarea", Alert(phone));
            Assert.Contains("Completati verificare Parola digitala", Alert(phone));
            phone.Answer("OK");
            // Second pass: the password fields are emptied and the PIN verification 12 does not
            // match 11, giving a different pair of messages.
            phone.Type("Parola", "");
            phone.Type("Verificare Parola", "");
            phone.Type("Verificare PIN", "12");
            phone.Tap("Salveaza");
            Assert.Contains("Completati Parola Si verificarea", Alert(phone));
            Assert.Contains("Parola digitala nu se potriveste cu verificarea", Alert(phone));
            phone.Answer("OK");
            Assert.Equal("0", Val("SELECT COUNT(*) FROM adm_utilizatori WHERE username='ana'"));

            // a user whose account type is above the login level has no type to pick
            phone.OnLoop(() => Shell.Current.GoToAsync("SetariUtilizator?ItemId=2"));
            // User 2 is opened directly by route with ItemId. Saving with no selectable account
            // type is refused, and no exception may reach phone.Errors.
            phone.Tap("Salveaza");
            Assert.Contains("Selectati tipul contului", Alert(phone));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void ServerIsSavedCheckedAndSynchronized()
        {
            // A local PosServer records each request's fields. Saving the connection must show no
            // dialog and send exactly one check, carrying identif, idapp and appVer in that order.
            using var server = PosServer.PosServer.Start();
            var phone = OpenSettings();
            PickRow(phone, "Setari Server");
            phone.Type("Port Conectare", server.Port.ToString());
            phone.Type("Adresa Server", "127.0.0.1");
            phone.Tap("Salveaza");
            Assert.Empty(phone.Dialogs);
            var check = Assert.Single(server.Received);
            Assert.Equal(new[] { "identif", "idapp", "appVer" }, check.Keys);
            // This is the first sync tap; a second comes after reopening the form. Requests
            // without cmd, such as connection checks, are filtered out, leaving exactly two
            // SINCRONIZEAZA commands.
            phone.Tap("SINCRONIZEAZA DATE");

            // reopened: the saved port shows, the connection is checked again and sync is offered
            phone.Tap("Inapoi");
            PickRow(phone, "Setari Server");
            Assert.Contains("[entry Port Conectare] " + server.Port, phone.Screen());
            Assert.Contains("[entry Adresa Server] 127.0.0.1", phone.Screen());
            phone.Tap("SINCRONIZEAZA DATE");
            Assert.Empty(phone.Errors);
            var sync = server.Received.Where(f => f.ContainsKey("cmd")).ToList();
            Assert.Equal(2, sync.Count);
            Assert.All(sync, f => Assert.Equal("SINCRONIZEAZA", f["cmd"]));

            // https is saved with its own port
            phone.Toggle("http://");
            Assert.Equal(443, Xamarin.Essentials.Preferences.Get("PortConect", 0));
            // The phone is disposed here, before the server declared with using stops at the end
            // of the method.
            phone.Dispose();
        }

        [Fact]
        public void NomenclaturesAreAddedAndEdited()
        {
            using var phone = OpenSettings();
            string pic = Path.Combine(TestApp.Profile, "poza.png");
            // A four-byte file in the profile folder is what every file pick in this test returns.
            File.WriteAllBytes(pic, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            Xamarin.Essentials.FilePicker.PlatformPick = title => System.Threading.Tasks.Task.FromResult(pic);
            PickRow(phone, "Nomenclatoare");

            // department with a picture
            PickRow(phone, "Departamente");
            phone.Tap("Adauga");
            phone.Type("Denumire", "Bauturi");
            phone.Tap("noimage.png");
            // The department name is saved uppercased. The picked picture is copied as
            // departamente/<id>.png under ZalteNo in the profile, with the id read back from
            // art_dep.
            phone.Tap("Salveaza");
            Assert.Contains("BAUTURI", phone.Screen());
            string id = Val("SELECT id FROM art_dep WHERE nume='BAUTURI'");
            Assert.True(File.Exists(Path.Combine(TestApp.Profile, "ZalteNo", "departamente", id + ".png")));
            phone.Tap("Inapoi");

            // a new unit of measure shows in the list
            PickRow(phone, "Unitati de masura");
            phone.Tap("Adauga");
            phone.Type("Denumire", "Cutie");
            phone.Type("Valoare", "cut");
            // Units of measure and delivery partners take a name and a value, and are listed
            // uppercased after saving.
            phone.Tap("Salveaza");
            Assert.Contains("CUTIE", phone.Screen());
            phone.Tap("Inapoi");

            // delivery partner
            PickRow(phone, "Livratori");
            phone.Tap("Adauga");
            phone.Type("Denumire", "Glovo");
            phone.Type("Valoare", "gl");
            phone.Tap("Salveaza");
            Assert.Contains("GLOVO", phone.Screen());
            phone.Tap("Inapoi");

            // account type (adm_servicii)
            PickRow(phone, "Conturi contabile");
            phone.Tap("Adauga");
            phone.Type("Denumire", "Marfa consignatie");
            // The account type is added with only its entry account, then reopened by its row to
            // set the exit account. Both values must end on the same adm_servicii row.
            phone.Type("Cont Intrari", "357");
            phone.Tap("Salveaza");
            PickRow(phone, "Marfa consignatie");
            phone.Type("Cont Iesiri", "607");
            phone.Tap("Salveaza");
            Assert.Equal("357 607", Val("SELECT cont_in || ' ' || cont_ie FROM adm_servicii WHERE denumire='Marfa consignatie'"));
            phone.Tap("Inapoi");

            // payment type: saving keeps its key code (tp1), so the sale keypad still finds it
            PickRow(phone, "Forme incasare POS");
            PickRow(phone, "CARD");
            // Saving CARD unchanged must leave denumire as tp1 on adm_nomenc row 191, the value
            // the sale keypad looks up.
            phone.Tap("Salveaza");
            Assert.Equal("tp1", Val("SELECT denumire FROM adm_nomenc WHERE id=191"));
            phone.Tap("Inapoi");

            // VAT rates are listed
            PickRow(phone, "Cote de tva");
            // The VAT list shows each rate's letter with its percentage to two decimals.
            Assert.Contains("COTA TVA A( 19.00 )", phone.Screen());
            phone.Tap("Inapoi");

            // account rights: the supervisor loses the first right
            PickRow(phone, "Conturi Utilizatori");
            PickRow(phone, "Supervizor");
            // Row 0 of the Supervizor rights is Raport X and starts switched on. Turning it off
            // saves w = 0 on the first tip 'x' row of adm_acces by id.
            Assert.Contains("0: on | Raport X", phone.Screen());
            phone.Toggle("Raport X");
            phone.Tap("Salveaza");
            Assert.Equal("0", Val("SELECT w FROM adm_acces WHERE tip='x' ORDER BY id LIMIT 1"));
        }

        [Fact]
        public void SeriesAreAddedAndEdited()
        {
            using var phone = OpenSettings();
            PickRow(phone, "Software");
            PickRow(phone, "Serii chitante");
            // The receipt series form opens with end number 999999999. The lowercase series typed
            // is saved as CHI, starting at 1 with tipact Chitanta.
            Assert.Contains("[entry Numar Sfarsit] 999999999", phone.Screen());
            phone.Type("Serie", "chi");
            phone.Tap("Salveaza");
            Assert.Equal("CHI 1 Chitanta", Val("SELECT serie || ' ' || curentserie || ' ' || tipact FROM adm_serii WHERE tip='Chitante'"));

            PickRow(phone, "Software");
            // The Software list then shows the series with its current number. Setting the current
            // number to 25 updates the same row rather than adding a second one.
            Assert.Contains("CHI - 1", phone.Screen());
            PickRow(phone, "Serii chitante");
            Assert.Contains("[entry Serie] CHI", phone.Screen());
            phone.Type("Numar Curent", "25");
            phone.Tap("Salveaza");
            Assert.Equal("CHI 25", Val("SELECT serie || ' ' || curentserie FROM adm_serii WHERE tip='Chitante'"));
            Assert.Equal("1", Val("SELECT COUNT(*) FROM adm_serii"));
        }

        [Fact]
        public void FiscalDeviceIsSavedToTheFiscalRow()
        {
            // prepare moves the fiscal row to id 5, so the save must find the row through isfisc
            // rather than through a fixed id.
            using var phone = OpenSettings(() => TestApp.Exec("UPDATE adm_echipamente SET id=5 WHERE isfisc=1"));
            PickRow(phone, "Echipament Fiscal");
            phone.Type("Ip Echipament", "127.0.0.5");
            phone.Tap("Salveaza");
            Assert.Equal("127.0.0.5", Val("SELECT ipcasa FROM adm_echipamente WHERE id=5"));

            // with no fiscal row, saving adds one
            TestApp.Exec("DELETE FROM adm_echipamente");
            PickRow(phone, "Echipament Fiscal");
            phone.Type("Ip Echipament", "127.0.0.6");
            phone.Tap("Salveaza");
            Assert.Equal("127.0.0.6", Val("SELECT ipcasa FROM adm_echipamente WHERE isfisc=1"));
        }

        [Fact]
        public void SeriesLettersAreThreeToSix()
        {
            using var phone = OpenSettings();
            PickRow(phone, "Software");
            PickRow(phone, "Serii facturi");
            // Two letters and seven letters each bring the same alert and save nothing. Six
            // letters are then saved uppercased.
            foreach (var serie in new[] { "ab", "abcdefg" })
            {
                phone.Type("Serie", serie);
                phone.Tap("Salveaza");
                Assert.Equal("Completati seria (LIERE MIN 2 MAX 6) \n", Alert(phone));
                phone.Answer("OK");
            }
            Assert.Equal("0", Val("SELECT COUNT(*) FROM adm_serii"));
            phone.Type("Serie", "abcdef");
            phone.Tap("Salveaza");
            Assert.Equal("ABCDEF", Val("SELECT serie FROM adm_serii"));
        }

        [Fact]
        public void RestaurantInterfaceAndColumnsShapeTheTabletSaleScreen()
        {
            // This test starts its own device, logs in on a tablet and adds one article in
            // department 1, so the PosFastFood screen opens first.
            using var dev = FiscalFixture.StartDevice();
            using var phone = TestApp.Login(tablet: true, () =>
            {
                FiscalFixture.PointAppAt(dev.Port);
                TestApp.Exec("INSERT INTO art_catalog (id,denumire,iddep,pret,TVA,stocReal,scos_vanare) VALUES (1,'APA PLATA',1,5.5,19,100,0)");
            });
            Assert.StartsWith("== PosFastFood", phone.Screen());
            phone.OnLoop(() => Shell.Current.GoToAsync("settings"));
            PickRow(phone, "Software");
            PickRow(phone, "Interfata vanzare");
            // Picker index 1 of each setting is saved in pos_set row 1 as interface RESTAURANT
            // with 3 columns.
            phone.Choose("picker", 1);
            PickRow(phone, "Coloane afisare articole grid");
            phone.Choose("picker", 1);
            Assert.Equal("RESTAURANT 3", Val("SELECT interfata || ' ' || nrrand FROM pos_set WHERE id=1"));

            // the sale screen is built anew when the menu opens it
            phone.Menu("Vanzare");
            Assert.StartsWith("== PosRestaurant", phone.Screen());
            Assert.Equal(3, phone.OnLoop(() => ((GridItemsLayout)((CollectionView)phone.CurrentPage.FindByName("articles")).ItemsLayout).Span));
            phone.Pick("departments", 0);
            Assert.Contains("APA PLATA | Pret:5.50 | Stoc:100.000", phone.Screen());
            phone.Pick("articles", 0);
            // On this screen, the first INCHIDE BON opens payment and NUMERAR pays the 5.50. The
            // second INCHIDE BON closes the receipt, which becomes device receipt 1.
            phone.Tap("INCHIDE BON");
            phone.Tap("NUMERAR");
            phone.Tap("INCHIDE BON");
            Assert.Contains("TOTAL: 0.00", phone.Screen());
            Assert.Equal("1 5.5", Val("SELECT stare || ' ' || total FROM pos_bonuri"));
            Assert.Equal(1, dev.LastReceipt);
        }

        [Fact]
        public void UserPictureShowsInTheUserListAndTheMenuHeader()
        {
            var phone = OpenSettings();
            string pic = Path.Combine(TestApp.Profile, "poza.png");
            File.WriteAllBytes(pic, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            Xamarin.Essentials.FilePicker.PlatformPick = title => System.Threading.Tasks.Task.FromResult(pic);
            PickRow(phone, "Nomenclatoare");
            PickRow(phone, "Utilizatori");
            // The user's row is picked by name, and the chosen picture is saved as users/3.png
            // under ZalteNo.
            PickRow(phone, "Pop Ion");
            phone.Tap("noimage.png");
            phone.Tap("Salveaza");
            string saved = Path.Combine(TestApp.Profile, "ZalteNo", "users", "3.png");
            Assert.True(File.Exists(saved));

            phone.Menu("Vanzare");
            phone.Tap("USER");
            // After logout, the login list's item for that user carries the saved path in Imagine.
            // After logging in again, the Shell view model's header image uses the same path.
            phone.Tap("LOGOUT");
            var row = phone.Nodes().First(n => n.List?.StyleId == "LvUtilizatori" && n.Text != null && n.Text.Contains("Pop Ion"));
            Assert.Equal(saved, ((Models.Item)row.Item).Imagine);
            TestApp.LogIn(phone);
            Assert.Equal(saved, phone.OnLoop(() => ((ViewModels.ShellViewModel)phone.App.MainPage.BindingContext).HeaderImage));
            phone.Dispose();
        }

        [Fact]
        public void DepartmentAddedInSettingsTakesImportedArticles()
        {
            using var phone = OpenSettings();
            PickRow(phone, "Nomenclatoare");
            PickRow(phone, "Departamente");
            phone.Tap("Adauga");
            phone.Type("Denumire", "Bauturi");
            phone.Tap("Salveaza");
            string dep = Val("SELECT id FROM art_dep WHERE nume='BAUTURI'");
            string csv = Path.Combine(Path.GetTempPath(), "zalteno-dep.csv");
            // The CSV holds a header line and one article whose fifth field is the new
            // department's id, and the picker returns this file.
            File.WriteAllLines(csv, new[] { "plu;denumire;tva;stoc;dep;x;pret;a;b;c;d;cod1;cod2;cod3", "201;Suc;1;5;" + dep + ";;6;;;;;594201;;" });
            Xamarin.Essentials.FilePicker.PlatformPick = title => System.Threading.Tasks.Task.FromResult(csv);

            phone.Menu("Articole");
            // Import is tapped twice, then Salveaza. The imported article must land in the
            // department just added through Settings.
            phone.Tap("Import");
            phone.Tap("Import");
            phone.Tap("Salveaza");
            Assert.Equal(dep, Val("SELECT iddep FROM art_catalog WHERE denumire='Suc'"));
        }

        [Fact]
        public void BankTerminalOpens()
        {
            using var phone = OpenSettings();
            PickRow(phone, "Terminal bancar");
            // Picking the terminal row opens SetariTerminal, and Inapoi returns to the settings
            // list.
            PickRow(phone, "Viva Wallet");
            Assert.StartsWith("== SetariTerminal", phone.Screen());
            phone.Tap("Inapoi");
            Assert.StartsWith("== SettingsPage", phone.Screen());
        }

        [Fact]
        public void DatabaseBackupRestoreResetAndInfo()
        {
            using var phone = OpenSettings();
            PickRow(phone, "Setari baza de date");
            PickRow(phone, "Backup Baza de date");
            Assert.Contains("Backup Creat cu Succes", Alert(phone));
            phone.Answer("OK");
            // Exactly one backup file must exist, named DB_, then digits, @, eight digits and .db.
            string backup = Assert.Single(Directory.GetFiles(Path.Combine(TestApp.Profile, "ZalteNo", "Backup")));
            Assert.Matches(@"DB_\d+@\d{8}\.db$", backup);

            // today's backup itself is restored: what changed since comes back
            TestApp.Exec("UPDATE adm_societate SET denumire='Schimbat SRL' WHERE id=1");
            Xamarin.Essentials.FilePicker.PlatformPick = title => System.Threading.Tasks.Task.FromResult(backup);
            PickRow(phone, "Restaurare Baza de date");
            Assert.Contains("Restaurare efectuata cu succes", Alert(phone));
            phone.Answer("OK");

            PickRow(phone, "Reinitiaza Baza de Date");
            Assert.Contains("Nu aveti drepturi", Alert(phone));
            phone.Answer("OK");
            Assert.Equal("Magazin Test SRL", Val("SELECT denumire FROM adm_societate WHERE id=1"));
            var size = RowNode(phone, "Dimensiune baza de date");
            // The size row's Description is a number with optional decimals and a unit of B, KB or
            // MB.
            Assert.Matches(@"^\d+(\.\d+)? (B|KB|MB)$", ((Models.Item)size.Item).Description);

            phone.Tap("Inapoi");
            PickRow(phone, "Software");
            PickRow(phone, "Info software");
            string Info(string name) => ((Models.Item)RowNode(phone, name).Item).Description;
            Assert.Equal(Val("SELECT version FROM pos_set"), Info("Versiune Soft"));
            Assert.Equal(Val("SELECT dbversion FROM pos_set"), Info("Versiune Baza de date"));
            // Both versions shown must match pos_set, and the licence expiry must be today plus 30
            // days as yyyy-MM-dd.
            Assert.Equal(DateTime.Now.AddDays(30).ToString("yyyy-MM-dd"), Info("Data expirare licenta"));
        }

        [Theory]
        [InlineData("backup.txt", "Nu ati selectat o baza de date !")]
        [InlineData("copie_DB_133@20240101.db", "baza de date incorecta !")]
        [InlineData("DB_100@20240101.db", "Backupul selectat este o versiune inferioara bazei curente !")]
        public void RestoreChecksThePickedFile(string name, string error)
        {
            using var phone = OpenSettings();
            string picked = Path.Combine(TestApp.Profile, name);
            // All three files hold the same text, which is no database, so the three messages
            // differ only by file name. One name has no .db ending, one does not start with DB_,
            // and one is a DB_ name judged an older version. In each case the company name must
            // stay as seeded.
            File.WriteAllText(picked, "nu este o baza de date");
            Xamarin.Essentials.FilePicker.PlatformPick = title => System.Threading.Tasks.Task.FromResult(picked);
            PickRow(phone, "Setari baza de date");
            PickRow(phone, "Restaurare Baza de date");
            Assert.Equal(error, Alert(phone));
            Assert.Equal("Magazin Test SRL", Val("SELECT denumire FROM adm_societate WHERE id=1"));
        }
    }
}
