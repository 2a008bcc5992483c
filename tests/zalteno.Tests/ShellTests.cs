using Xunit;

namespace zalteno.Tests
{
    public class ShellTests
    {
        [Fact]
        public void MenuOpensEachPage()
        {
            using var phone = TestApp.Login();
            Assert.StartsWith("== PosBon", phone.Screen());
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
        public void LogoutShowsTheUsersAndASecondLoginWorks()
        {
            using var phone = TestApp.Login();
            phone.Tap("USER");
            phone.Tap("LOGOUT");
            Assert.Contains("[list LvUtilizatori] 0: Pop Ion", phone.Screen());
            TestApp.LogIn(phone);
            Assert.StartsWith("== PosBon", phone.Screen());
        }
    }
}
