/*
 * Checks the shared list pages and the client editor. Each test logs in and seeds rows straight
 * into the client, supplier, movement and inventory tables, then opens pages from the flyout menu.
 * It compares the rendered rows, loading the next rows on scroll, search filtering and the
 * editor's header.
 */
using System.Linq;
using Host;
using Xunit;

namespace zalteno.Tests
{
    /// <summary>Comun (Clienti, Furnizori, Facturi, Receptii, Inventar) and ClientEdit.</summary>
    public class ListsTests
    {
        static Phone LoginWithRows()
        {
            var phone = TestApp.Login();
            TestApp.Exec("INSERT INTO cli_catalog (nume,cod,istva,adresa,oras,judet,sold) VALUES ('Alfa SRL',123,1,'Str 1','Buc','B',10.5),('Beta SRL',456,0,'Str 2','Iasi','IS',0)");
            TestApp.Exec("INSERT INTO furn_catalog (nume,cod,istva,adresa,oras,judet,sold) VALUES ('Furn SA',555,0,'Str 3','Cluj','CJ',3)");
            // The assertions map these rows: tipop 1 with tipact 0 shows under Facturi as FACTURA
            // FISCALA, and tipop 2 with tipact 2 shows under Receptii as AVIZ INSOTIRE; issec 1
            // shows PUNCT LUCRU and issec 0 shows SEDIU CENTRAL.
            TestApp.Exec("INSERT INTO reg_miscari (tipop,issec,denumire,nract,dataact,tipact,valtot,status) VALUES (1,1,'Furn SA','F12','2024-03-01 10:00:00',0,119.5,1),(2,0,'Furn SA','R7','2024-03-02 10:00:00',2,50,1)");
            TestApp.Exec("INSERT INTO inv_inventar (dataDesc,tip,stare) VALUES ('2024-03-01 10:00:00',3,1)");
            return phone;
        }

        [Fact]
        public void EachListShowsItsRows()
        {
            using var phone = LoginWithRows();
            phone.Menu("Clienti");
            // The client with istva 1 shows its code with RO in front (123 becomes RO123), while
            // the supplier with istva 0 shows 555 as stored.
            Assert.Contains("0: Alfa SRL | Str 1, Buc, B | CIF : RO123 | SOLD : 10.50", phone.Screen());
            phone.Menu("Furnizori");
            Assert.Contains("0: Furn SA | Str 3, Cluj, CJ | CIF : 555 | SOLD : 3.00", phone.Screen());
            phone.Menu("Facturi");
            // The ISO dates stored above show as dd/MM/yyyy, and each page lists only its own kind
            // of movement.
            Assert.Contains("0: Furn SA | FACTURA FISCALA F12 din data :01/03/2024 | PUNCT LUCRU | VALOARE : 119.50", phone.Screen());
            Assert.DoesNotContain("R7", phone.Screen());
            phone.Menu("Receptii");
            Assert.Contains("0: Furn SA | AVIZ INSOTIRE R7 din data :02/03/2024 | SEDIU CENTRAL | VALOARE : 50.00", phone.Screen());
            Assert.DoesNotContain("F12", phone.Screen());
            phone.Menu("Inventar");
            Assert.Contains("0: Inventar instant | DESCHIS LA DATA : 01/03/2024", phone.Screen());
        }

        [Fact]
        public void ListLoadsTwentyRowsThenTheNextOnes()
        {
            using var phone = TestApp.Login();
            // The recursive CTE inserts 25 clients named Client 01 to Client 25, with codes 1 to
            // 25.
            TestApp.Exec("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i+1 FROM n WHERE i<25) " +
                "INSERT INTO cli_catalog (nume,cod) SELECT printf('Client %02d',i),i FROM n");
            phone.Menu("Clienti");
            int Rows() => phone.Nodes().Count(n => n.List?.StyleId == "Lista" && n.Kind == "list" && n.Row >= 0);
            // The first load shows 20 rows; the scroll loads the remaining 5, the last of them at
            // row 24.
            Assert.Equal(20, Rows());
            phone.Scroll("Lista");
            Assert.Equal(25, Rows());
            Assert.Contains("24: Client 25", phone.Screen());
        }

        [Fact]
        public void SearchFindsAClient()
        {
            using var phone = LoginWithRows();
            phone.Menu("Clienti");
            phone.Tap("Cauta");
            // Typing filters the rows while the page title stays.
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
            // Clients and suppliers share the editor, told apart by its Client or Furnizor label;
            // ADAUGA opens it with an empty name.
            Assert.StartsWith("== ClientEdit ==\n[button BackCommand]\n[label] Furnizor\n[label]", phone.Screen());
        }
    }
}
