using System.Linq;
using Host;
using Xamarin.Forms;
using Xunit;
using zalteno.ViewModels;
using zalteno.Views.Common;

namespace zalteno.Tests
{
    /// <summary>Comun (Clienti, Furnizori, Facturi, Receptii, Inventar), ClientEdit and ModalComun.</summary>
    public class ListsTests
    {
        static Phone LoginWithRows()
        {
            var phone = TestApp.Login();
            TestApp.Exec("INSERT INTO cli_catalog (nume,cod,istva,adresa,oras,judet,sold) VALUES ('Alfa SRL',123,1,'Str 1','Buc','B',10.5),('Beta SRL',456,0,'Str 2','Iasi','IS',0)");
            TestApp.Exec("INSERT INTO furn_catalog (nume,cod,istva,adresa,oras,judet,sold) VALUES ('Furn SA',555,0,'Str 3','Cluj','CJ',3)");
            TestApp.Exec("INSERT INTO reg_miscari (tipop,issec,denumire,nract,dataact,tipact,valtot,status) VALUES (1,1,'Furn SA','F12','2024-03-01 10:00:00',0,119.5,1)");
            TestApp.Exec("INSERT INTO inv_inventar (dataDesc,tip,stare) VALUES ('2024-03-01 10:00:00',3,1)");
            return phone;
        }

        /// <summary>Opens ModalComun the way the sale screen does (its route with the Commanda).</summary>
        static ModalComunModel Modal(Phone phone, string cmd)
        {
            phone.OnLoop(() => { Shell.Current.GoToAsync("ModalComun?Commanda=" + cmd); });
            var page = Assert.IsType<ModalComun>(phone.CurrentPage);
            return (ModalComunModel)page.BindingContext;
        }

        static void Keys(Phone phone, params string[] keys)
        {
            foreach (var k in keys) phone.Tap(k);
        }

        [Fact]
        public void EachListShowsItsRows()
        {
            using var phone = LoginWithRows();
            phone.Menu("Clienti");
            Assert.Contains("0: Alfa SRL | Str 1, Buc, B | CIF : RO123 | SOLD : 10.50", phone.Screen());
            phone.Menu("Furnizori");
            Assert.Contains("0: Furn SA | Str 3, Cluj, CJ | CIF : 555 | SOLD : 3.00", phone.Screen());
            phone.Menu("Facturi");
            Assert.Contains("0: Furn SA | FACTURA FISCALA F12 din data :01/03/2024 | PUNCT LUCRU | VALOARE : 119.50", phone.Screen());
            phone.Menu("Receptii");
            Assert.Contains("VALOARE : 119.50", phone.Screen());
            phone.Menu("Inventar");
            Assert.Contains("0: Inventar instant | DESCHIS LA DATA : 01/03/2024", phone.Screen());
        }

        [Fact]
        public void ListLoadsTwentyRowsThenTheNextOnes()
        {
            using var phone = TestApp.Login();
            TestApp.Exec("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i+1 FROM n WHERE i<25) " +
                "INSERT INTO cli_catalog (nume,cod) SELECT printf('Client %02d',i),i FROM n");
            phone.Menu("Clienti");
            int Rows() => phone.Nodes().Count(n => n.List?.StyleId == "Lista" && n.Kind == "list" && n.Row >= 0);
            Assert.Equal(20, Rows());
            // The renderer sends this when the user scrolls near the end of the list.
            phone.OnLoop(() => phone.CurrentPage.FindByName<CollectionView>("Lista").SendRemainingItemsThresholdReached());
            Assert.Equal(25, Rows());
            Assert.Contains("24: Client 25", phone.Screen());
        }

        [Fact]
        public void SearchFindsAClient()
        {
            using var phone = LoginWithRows();
            phone.Menu("Clienti");
            phone.Tap("Cauta");
            phone.Type("Cauta", "Beta");
            var screen = phone.Screen();
            Assert.Contains("CATALOG CLIENTI", screen);
            Assert.Contains("0: Beta SRL", screen);
            Assert.DoesNotContain("Alfa SRL", screen);
        }

        [Fact]
        public void ClientAndSupplierOpenInTheirEditor()
        {
            using var phone = LoginWithRows();
            phone.Menu("Clienti");
            phone.Pick("Lista", 0);
            Assert.StartsWith("== ClientEdit ==\n[button BackCommand]\n[label] Client\n[label] Alfa SRL", phone.Screen());
            phone.Back();
            phone.Menu("Furnizori");
            phone.Tap("ADAUGA");
            Assert.StartsWith("== ClientEdit ==\n[button BackCommand]\n[label] Furnizor\n[label]", phone.Screen());
        }

        [Fact]
        public void ModalModesTakeTheirKeys()
        {
            using var phone = LoginWithRows();
            var vm = Modal(phone, "cantArt");
            Assert.Contains("[label] Cantitate", phone.Screen());
            Keys(phone, "1", ".", "5", ".");
            Assert.Equal("1.5", vm.TextTast);
            phone.Back();

            Modal(phone, "plu");
            Assert.Contains("[label] Cod Plu", phone.Screen());
            Assert.DoesNotContain("[button] .", phone.Screen());
            phone.Back();

            vm = Modal(phone, "discArt");
            phone.Tap("10%");
            Assert.Equal("10", vm.TextTast);
            Assert.True(vm.ChDisc);
            phone.Tap("Valoric off");
            Assert.False(vm.ChDisc);
            Assert.DoesNotContain("[button] 10%", phone.Screen());
            phone.Back();

            vm = Modal(phone, "client");
            Assert.Contains("[label] Cif Client", phone.Screen());
            Keys(phone, "RO", "1", "2", "3", "OK");
            // Found in the local catalog, so the maker's CIF service is not asked.
            Assert.Equal("Alfa SRL", vm.DenSoc);
            Assert.IsNotType<ModalComun>(phone.CurrentPage);
            var bon = TestApp.Query("SELECT idcli,cifcli FROM pos_bonuri").Rows[0];
            Assert.Equal("1|RO123", bon[0] + "|" + bon[1]);

            phone.Menu("Operatiuni Fiscale");
            phone.Tap("SUME IN");
            Assert.Contains("[label] Introducere sume sertar", phone.Screen());
            phone.Back();
            phone.Tap("SUME OUT");
            Assert.Contains("[label] Retragere sume sertar", phone.Screen());
        }

        [Fact]
        public void ModalChecksShowTheirAlerts()
        {
            using var phone = TestApp.Login();
            TestApp.Exec("UPDATE adm_utilizatori SET digi_pass='4321' WHERE id=3");
            Modal(phone, "cantArt");
            phone.Tap("OK");
            Assert.Equal("ALERT Eraore: Completati valoarea ! [OK]", phone.Dialogs.Single().ToString());
            phone.Answer("OK");
            phone.Back();

            Modal(phone, "SUMEOUT");
            Keys(phone, "0", "OK");
            Assert.Equal("ALERT Eraore: Completati valoarea ! [OK]", phone.Dialogs.Single().ToString());
            phone.Answer("OK");
            phone.Back();

            bool? conf = null;
            MessagingCenter.Subscribe<object, bool>(this, "ConfSuper", (s, ok) => conf = ok);
            var vm = Modal(phone, "PinSuper");
            Keys(phone, "1", "2", "3", "4", "OK");
            Assert.Equal("ALERT EROARE: Pin Gresit [OK]", phone.Dialogs.Single().ToString());
            Assert.Equal("", vm.TextTast);
            phone.Answer("OK");
            Assert.Null(conf);
            Keys(phone, "4", "3", "2", "1", "OK");
            Assert.True(conf);
            Assert.IsNotType<ModalComun>(phone.CurrentPage);
            MessagingCenter.Unsubscribe<object, bool>(this, "ConfSuper");
        }
    }
}
