/*
 * Drives the logged-in app through a simulated phone: each test starts from TestApp.Login, acts
 * through Tap, Menu and Back, and checks the text dump from Screen, whose first line names the
 * current page. Together the tests cover the flyout entries and header, Back on the sale page, and
 * whether rights follow the user after logout.
 */
using Host;
using Xamarin.Forms;
using Xunit;
using zalteno.Services;

namespace zalteno.Tests
{
    public class ShellTests
    {
        [Fact]
        public void MenuOpensEachPage()
        {
            using var phone = TestApp.Login();
            Assert.StartsWith("== PosBon", phone.Screen());
            // Each pair is a flyout entry and text its page must show; Rapoarte is expected to
            // show the article catalog, and Vanzare comes last so the loop ends back on the sale
            // page.
            foreach (var (item, shows) in new[]
            {
                ("Articole", "Catalog Articole"), ("Clienti", "CATALOG CLIENTI"), ("Furnizori", "CATALOG FURNIZORI"),
                ("Facturi", "[label] Facturi"), ("Receptii", "[label] Receptii"), ("Inventar", "[label] Inventare"),
                ("Rapoarte", "Catalog Articole"), ("Operatiuni Fiscale", "OPERATIUNI FISCALE"), ("Vanzare", "== PosBon")
            })
            {
                phone.Menu(item);
                Assert.Contains(shows, phone.Screen());
            }
            phone.Tap("MENIU");
            phone.Tap("Setari");
            Assert.StartsWith("== SettingsPage", phone.Screen());
            Assert.Contains("Echipament Fiscal", phone.Screen());
        }

        [Fact]
        public void HeaderShowsTheUser()
        {
            using var phone = TestApp.Login();
            phone.Tap("MENIU");
            var screen = phone.Screen();
            // Cuts the dump at the flyout marker so the header check ignores the page body; a
            // missing marker makes IndexOf return -1 and Substring throw.
            var flyout = screen.Substring(screen.IndexOf("--- flyout ---"));
            Assert.Contains("[label] Pop Ion\n[label] Magazin Test SRL", flyout.Replace("\r", ""));
            Assert.Contains("[menu] Operatiuni Fiscale", flyout);
        }

        [Fact]
        public void BackFromTheSaleScreenOpensItAgain()
        {
            using var phone = TestApp.Login();
            phone.Back();
            Assert.False(phone.Closed);
            Assert.StartsWith("== PosBon", phone.Screen());
        }

        [Fact]
        public void AfterLogoutTheMenuIsClosedAndTheNextUserGetsOwnRights()
        {
            using var phone = TestApp.Login();
            // Builds the hash and two salts for a new user named op on the UI loop; pass[0],
            // pass[1] and pass[2] go into password, salt1 and salt2 of the inserted row.
            var pass = phone.OnLoop(() => DependencyService.Get<IDataStore>().CreatePass("secret9", 0, "op").Result);
            TestApp.Exec("INSERT INTO adm_utilizatori (username,password,level,nume,prenume,email,ban,salt1,salt2) VALUES ('op','"
                + pass[0] + "','a','Vasile','Ana','op@magazin.ro',0,'" + pass[1] + "','" + pass[2] + "')");
            phone.Tap("USER");
            Assert.Contains("[button] RAPORT Z", phone.Screen());
            phone.Tap("LOGOUT");

            // After logout the shell is gone, so reaching the menu fails, and the user list must
            // have no selection left over.
            Assert.Throws<PhoneException>(() => phone.Menu("Vanzare"));
            Assert.Null(phone.OnLoop(() => ((CollectionView)phone.CurrentPage.FindByName("LvUtilizatori")).SelectedItem));
            TestApp.LogIn(phone, "Vasile Ana", "secret9");
            phone.Tap("USER");
            var screen = phone.Screen();
            Assert.Contains("[button] RAPORT X", screen);
            Assert.DoesNotContain("RAPORT Z", screen);
            Assert.DoesNotContain("SERTAR", screen);
            Assert.DoesNotContain("SUME IN", screen);
        }
    }
}
