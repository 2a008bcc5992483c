/*
 * Runs the start-up flow against a fresh store: the first-run setup, its validation alerts, the
 * password checks and the trial licence gate. TestApp.Start opens a new install, Walk fills the
 * setup steps with optional overrides, Setup completes them and Login goes on into the shell.
 * Database state is then read back with TestApp.Query and preferences with Preferences.
 */
using System;
using System.Linq;
using Host;
using Microsoft.Data.Sqlite;
using Xamarin.Essentials;
using Xamarin.Forms;
using zalteno.Models;
using zalteno.Services;
using Xunit;

namespace zalteno.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewInstallShowsFirstRunSetup()
        {
            using var phone = TestApp.Start();
            Assert.StartsWith("== IntierePage", phone.Screen());
            Assert.Contains("[entry CIF]", phone.Screen());
        }

        [Fact]
        public void SetupSavesAVatPayerAndShowsUserList()
        {
            // The five rates given here must come back in adm_nomenc ids 201 to 205 in the same
            // order.
            using var phone = TestApp.Walk(vat: new[] { "21", "11", "6", "0", "1" });
            Assert.Contains("Pop Ion | Admin", phone.Screen());
            var soc = TestApp.Query("SELECT denumire,tva FROM adm_societate WHERE id=1").Rows[0];
            Assert.Equal("Magazin Test SRL|1", soc[0] + "|" + soc[1]);
            Assert.Equal("21,11,6,0,1", string.Join(",", TestApp.Query("SELECT valoare FROM adm_nomenc WHERE id BETWEEN 201 AND 205 AND tip='COTE TVA' ORDER BY id").Rows.Cast<System.Data.DataRow>().Select(r => r[0])));
            // Id 3 is the account whose name the setup replaces; PasswordMismatchIsRefused expects
            // it to stay Admin when setup is refused.
            Assert.Equal("Pop", TestApp.Query("SELECT nume FROM adm_utilizatori WHERE id=3").Rows[0][0]);
            Assert.False(Preferences.Get("isFirst", true));
            // The built-in accounts have a password of this install, not the seed's.
            Assert.Equal(0, TestApp.Query("SELECT id FROM adm_utilizatori WHERE password IN ('MTk5Nzg0MDc4YmVhNjQ4OWYzZTZkNmY4MjU2MGNjMDE=','N2Q2NDE2M2YwYjE1MmM5OGU2NzEyMmIzMDNjYjM1Nzc=')").Rows.Count);
        }

        [Fact]
        public void SetupChecksShowTheirAlerts()
        {
            using var phone = TestApp.Start();
            phone.Tap("Continua");
            phone.Type("Email", "test@magazin");
            // The second Continua submits step 2 with no company name and an email without a
            // domain suffix, so both alerts show at once.
            phone.Tap("Continua");
            Assert.Contains("Completati Numele Societatii !", phone.Screen());
            Assert.Contains("Adresa de email incorecta !", phone.Screen());
            // Answer dismisses the alert; the page must keep what was typed.
            phone.Answer("OK");
            // Step 2 stays, with its own button label.
            Assert.Contains("[label] Continua", phone.Screen());
            Assert.Contains("[entry Email] test@magazin", phone.Screen());
        }

        [Fact]
        public void PasswordMismatchIsRefused()
        {
            using var phone = TestApp.Walk(confirm: "parola2");
            Assert.Contains("Parola nu se potriveste cu confirmarea !", phone.Screen());
            Assert.Equal("Admin", TestApp.Query("SELECT nume FROM adm_utilizatori WHERE id=3").Rows[0][0]);
        }

        [Fact]
        public void RightPasswordStartsTheProgram()
        {
            using var phone = TestApp.Login();
            // MainPage is read through OnLoop so it is taken on the app's UI loop.
            Assert.IsType<AppShell>(phone.OnLoop(() => phone.App.MainPage));
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            using var phone = TestApp.Setup();
            TestApp.LogIn(phone, pass: "gresit");
            Assert.Contains("Parola Incorecta !", phone.Screen());
            Assert.IsNotType<AppShell>(phone.OnLoop(() => phone.App.MainPage));
        }

        [Fact]
        public void GateClosesAfterTrialDate()
        {
            TestApp.Setup().Dispose();
            // Setup is disposed first so the install exists, then the licence date is set to
            // yesterday before a new App starts and reads it.
            Preferences.Set("DataLicenta", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
            using var phone = Phone.Start(() => new zalteno.App());
            Assert.Contains("Licenta a expirat", phone.Screen());
            Assert.DoesNotContain("[list LvUtilizatori]", phone.Screen());
        }

        [Fact]
        public void PasswordHashUsesTheUserSalts()
        {
            using var phone = TestApp.Setup();
            var ds = DependencyService.Get<IDataStore>();
            var row = TestApp.Query("SELECT password,salt1,salt2 FROM adm_utilizatori WHERE id=3").Rows[0];
            // Passing id 3 makes CreatePass reuse that user's stored salts, so the hash and both
            // salts must equal the row.
            string[] pass = ds.CreatePass(TestApp.AdminPass, 3).Result;
            Assert.Equal(new[] { row["password"], row["salt1"], row["salt2"] }, pass);
            // A new user gets new salts, so the same password hashes differently.
            string[] other = ds.CreatePass(TestApp.AdminPass, 0, "admin").Result;
            Assert.NotEqual(pass[0], other[0]);
            // GetLogin checks the password against the hash in RightText for user Id, so only the
            // matching password passes.
            var user = new Item { Id = 3, RightText = pass[0] };
            Assert.True(ds.GetLogin(TestApp.AdminPass, user).Result);
            Assert.False(ds.GetLogin("parola2", user).Result);
        }

        [Fact]
        public void TrialTellsDaysLeft()
        {
            using var phone = TestApp.Start();
            // A fresh install starts a 30-day trial.
            Assert.True(App.HELP.TimeLicenta());
            Assert.Equal("mai aveti 30 de zile pana la expirarea licentei", App.HELP.ExpLic);
            // A licence date of today still counts as valid with 0 days left, while yesterday
            // closes the gate.
            Preferences.Set("DataLicenta", DateTime.Today.ToString("yyyy-MM-dd"));
            Assert.True(App.HELP.IsLicenta);
            Assert.Equal("mai aveti 0 de zile pana la expirarea licentei", App.HELP.ExpLic);
            Preferences.Set("DataLicenta", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
            Assert.False(App.HELP.IsLicenta);
        }
    }
}
