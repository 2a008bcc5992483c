// The sale screens (issue 7): PosBon on a phone, PosFastFood on a tablet, PosParcare, driven
// from the login as a user does, with the fiscal device stand-in behind them.
using System;
using System.Globalization;
using System.Linq;
using FiscalPrinter;
using Host;
using Xunit;
using zalteno.ViewModels;

namespace zalteno.Tests
{
    /// <summary>
    /// Drives the sale screens through the UI from the login, on both the phone layout and the
    /// tablet layout. It checks screen text, pos_bonuri, pos_bon_plati and the fiscal device
    /// started for each test. Open seeds a department with two sellable articles and one withdrawn
    /// article, then runs any extra SQL. Sell, ToPayment and Keys hide the differences between the
    /// two layouts; Sell and Keys are reused by ReceiptTests. Model reads the page's view model on
    /// the UI loop and Stare lists receipt states, so tests can check state the screen does not
    /// show.
    /// </summary>
    public class SaleTests : IDisposable
    {
        readonly Device dev = FiscalFixture.StartDevice();

        public void Dispose() => dev.Stop();

        /// <summary>Setup, the device and a department with two sellable articles and one withdrawn, then the login: the sale screen shows.</summary>
        Phone Open(bool tablet = false, params string[] sql)
        {
            // The callback seeds the store and points the app at this test's device. The extra
            // statements run after the seed rows, so they can change them, such as taking away a
            // right or setting a PIN.
            return TestApp.Login(tablet, () =>
            {
                FiscalFixture.PointAppAt(dev.Port);
                TestApp.Exec("INSERT INTO art_dep (id,nume) VALUES (2,'BAUTURI')");
                TestApp.Exec("INSERT INTO art_catalog (id,denumire,iddep,pret,TVA,stocReal,scos_vanare) VALUES (1,'APA PLATA',2,5.5,19,100,0),(2,'SUC PORTOCALE',2,8,19,50,0),(3,'BERE RETRASA',2,7,19,10,1)");
                foreach (var q in sql) TestApp.Exec(q);
            });
        }

        /// <summary>Picks the department and taps the articles (rows of the article tiles).</summary>
        internal static void Sell(Phone phone, params int[] rows)
        {
            // The phone layout must first switch to the sale view, then come back with BON to show
            // the receipt. The tablet shows tiles and receipt together, with its tiles in
            // cvFastFood, so it needs neither tap.
            if (!phone.Tablet) phone.Tap("VANZARE");
            // Department row 1 is the one these tests find the seeded articles under.
            phone.Pick("departments", 1);
            foreach (var r in rows) phone.Pick(phone.Tablet ? "cvFastFood" : "articles", r);
            if (!phone.Tablet) phone.Tap("BON");
        }

        /// <summary>
        /// Payment opens from INCHIDE BON on the tablet and from PLATA on the phone.
        /// </summary>
        static void ToPayment(Phone phone) => phone.Tap(phone.Tablet ? "INCHIDE BON" : "PLATA");

        internal static void Keys(Phone phone, string keys)
        {
            // Each character is tapped as its own key. So "2.5" taps 2, the point key and 5, and
            // "1234" taps four keys.
            foreach (var k in keys) phone.Tap(k.ToString());
        }

        /// <summary>
        /// BindingContext is read on the UI loop. The cast holds only while the current page's
        /// context is a PosViewModel.
        /// </summary>
        static PosViewModel Model(Phone phone) => phone.OnLoop(() => (PosViewModel)phone.CurrentPage.BindingContext);

        /// <summary>
        /// Gives the states of all receipts in id order, joined by commas, such as "2,3,0". A where
        /// argument is placed before ORDER BY, so it must be a complete WHERE clause or empty.
        /// </summary>
        static string Stare(string where = "") => string.Join(",", TestApp.Query("SELECT stare FROM pos_bonuri " + where + " ORDER BY id").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()));

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DepartmentArticlesPayAndCloseOnTheDevice(bool tablet)
        {
            using var phone = Open(tablet);
            // The withdrawn article must not be among the department's tiles. On the phone, BON
            // returns to the receipt, and Sell then switches to the sale view again.
            if (!tablet) phone.Tap("VANZARE");
            phone.Pick("departments", 1);
            Assert.Contains("APA PLATA", phone.Screen());
            Assert.DoesNotContain("BERE RETRASA", phone.Screen());
            if (!tablet) phone.Tap("BON");
            Sell(phone, 0, 1);
            Assert.Contains("SUC PORTOCALE | 8.00", phone.Screen());
            Assert.Contains("TOTAL: 13.50", phone.Screen());

            // 13.50 is owed, and 5 on card plus 20 in cash pay 25.00. The rest therefore shows
            // -11.50, the change due.
            ToPayment(phone);
            Keys(phone, "5");
            phone.Tap("CARD");
            Keys(phone, "20");
            phone.Tap("NUMERAR");
            Assert.Contains("REST: -11.50", phone.Screen());
            phone.Tap("INCHIDE BON");

            // After closing, an empty receipt is shown. The closed one has stare 1, one payment
            // row per tender, and device receipt number 1, with no error caught on the phone.
            Assert.Contains("TOTAL: 0.00", phone.Screen());
            var bon = TestApp.Query("SELECT stare,total FROM pos_bonuri").Rows[0];
            Assert.Equal("1", bon["stare"].ToString());
            Assert.Equal(13.5, Convert.ToDouble(bon["total"]));
            Assert.Equal(2, TestApp.Query("SELECT id FROM pos_bon_plati").Rows.Count);
            Assert.Equal(1, dev.LastReceipt);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void SearchAddsTheArticle()
        {
            using var phone = Open();
            // The search result is picked by its text, not by a fixed index, and picking it adds
            // the article at its price.
            phone.Tap("CAUTA");
            phone.Type("Cauta", "SUC");
            var row = phone.Nodes().First(n => n.Kind == "list" && n.Text != null && n.Text.Contains("SUC PORTOCALE"));
            phone.Pick("list", row.Row);
            Assert.Contains("SUC PORTOCALE | 8.00", phone.Screen());
            Assert.Contains("TOTAL: 8.00", phone.Screen());
        }

        [Fact]
        public void QuantityDiscountAndPluFromTheModal()
        {
            using var phone = Open();
            // CANT 3 and DISC ART 10% apply to the next article tapped: 3 x 5.50 = 16.50, less 10%
            // is 14.85.
            phone.Tap("CANT");
            Keys(phone, "3");
            phone.Tap("OK");
            phone.Tap("DISC ART");
            phone.Tap("10%");
            phone.Tap("OK");
            Sell(phone, 0);
            Assert.Contains("3.000 BUC x 5.50", phone.Screen());
            Assert.Contains("TOTAL: 14.85", phone.Screen());

            // The PLU line gets neither the quantity nor the discount: 14.85 + 8.00 = 22.85.
            phone.Tap("PLU");
            Keys(phone, "2");
            phone.Tap("OK");
            Assert.Contains("SUC PORTOCALE", phone.Screen());
            Assert.Contains("TOTAL: 22.85", phone.Screen());
        }

        [Fact]
        public void VoidWithTheRightAfterAYes()
        {
            using var phone = Open(tablet: true);
            Sell(phone, 0, 1);
            phone.Swipe("colectionBon", 0, "VOID");
            // Answering no keeps both lines at 13.50. Answering yes voids row 0, APA PLATA,
            // leaving 8.00.
            phone.Answer("no");
            Assert.Contains("TOTAL: 13.50", phone.Screen());
            phone.Swipe("colectionBon", 0, "VOID");
            phone.Answer("yes");
            Assert.Contains("TOTAL: 8.00", phone.Screen());
        }

        [Fact]
        public void VoidWithoutTheRightNeedsTheSupervisorPin()
        {
            // The first statement sets x to 0 on the BtnVoidArt rows of adm_acces. The second sets
            // the stored PIN hash of user 2, which the supervisor PIN is checked against.
            using var phone = Open(false, "UPDATE adm_acces SET x=0 WHERE btn_id='BtnVoidArt'", "UPDATE adm_utilizatori SET digi_pass='NDA0NDJjMWE4ZDBiYzA3M2Q1MjAyZDI2MTZmYTRkM2Y=' WHERE id=2");
            Sell(phone, 0, 1);
            // Voiding row 1, SUC PORTOCALE, asks for the supervisor PIN. A wrong PIN shows an
            // alert and keeps the line, and the right PIN voids it, leaving 5.50.
            phone.Swipe("colectionBon", 1, "VOID");
            Assert.Contains("Pin Supervizor", phone.Screen());
            Keys(phone, "98");
            phone.Tap("OK");
            Assert.Contains("Pin Gresit", phone.Screen());
            phone.Answer("OK");
            Keys(phone, "1234");
            phone.Tap("OK");
            Assert.Contains("TOTAL: 5.50", phone.Screen());
            // The pending void is cleared, so a later supervisor answer voids nothing more.
            Assert.Equal(0, Model(phone).CurentVoid);
            // Reloaded from the store (a PLU), the voided line and its void line are left out.
            phone.Tap("PLU");
            // PLU 1 adds another APA PLATA: 5.50 + 5.50 = 11.00, with no SUC PORTOCALE line
            // brought back.
            Keys(phone, "1");
            phone.Tap("OK");
            Assert.DoesNotContain("SUC PORTOCALE", phone.Screen());
            Assert.Contains("TOTAL: 11.00", phone.Screen());
        }

        [Fact]
        public void PaymentAndDiscountReadTheirPointInACommaCulture()
        {
            // The default culture for new threads is saved and set to ro-RO, so amounts show with
            // a comma. The finally block restores it so that other tests are not affected.
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ro-RO");
            try
            {
                using var phone = Open();
                Sell(phone, 1);
                ToPayment(phone);
                phone.Tap("DISCOUNT");
                phone.Tap("10%");
                phone.Tap("OK");
                // SUC PORTOCALE at 8.00 less 10% shows as 7,20. The keyed 2.5 is still read with
                // its point as two and a half, leaving 4,70.
                Assert.Contains("REST: 7,20", phone.Screen());
                Keys(phone, "2.5");
                phone.Tap("CARD");
                Assert.Contains("REST: 4,70", phone.Screen());
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Fact]
        public void ClientByCifAndDeliveryPartner()
        {
            // The client is added to cli_catalog under code 123, and one delivery partner goes
            // into adm_terti. The test expects both rows to get id 1.
            using var phone = Open(false, "INSERT INTO adm_terti (nume) VALUES ('GLOVO')", "INSERT INTO cli_catalog (nume,cod,istva) VALUES ('Alfa SRL',123,1)");
            Sell(phone, 0);
            phone.Tap("CLIENT");
            // RO and the keyed 123 are saved together as the CIF RO123.
            phone.Tap("RO");
            Keys(phone, "123");
            phone.Tap("OK");
            phone.Tap("LIVRATOR");
            // Choosing the first entry of the Livrator list saves its id on the current receipt
            // and shows a confirmation.
            phone.Choose("Livrator", 0);
            var bon = TestApp.Query("SELECT idcli,cifcli,idliv FROM pos_bonuri").Rows[0];
            // Found in the local catalog, so the maker's CIF service is not asked.
            Assert.Equal("1", bon["idcli"].ToString());
            Assert.Equal("RO123", bon["cifcli"].ToString());
            Assert.Equal("1", bon["idliv"].ToString());
            Assert.Contains("Livratorul GLOVO A fost adugat pe bon !", phone.Screen());
        }

        [Fact]
        public void ReceiptDiscountLowersTheRest()
        {
            using var phone = Open();
            Sell(phone, 1);
            ToPayment(phone);
            phone.Tap("DISCOUNT");
            phone.Tap("10%");
            phone.Tap("OK");
            // With no amount keyed, NUMERAR pays the whole 7.20 rest, bringing it to 0.00.
            Assert.Contains("REST: 7.20", phone.Screen());
            phone.Tap("NUMERAR");
            Assert.Contains("REST: 0.00", phone.Screen());
            phone.Tap("INCHIDE BON");
            Assert.Equal("1", Stare());
            Assert.Equal(1, dev.LastReceipt);
        }

        [Fact]
        public void CancelParkReopenAndDelete()
        {
            using var phone = Open(tablet: true);
            Sell(phone, 0);
            // ANULEAZA BON confirmed with DA cancels the first receipt, giving stare 2.
            phone.Tap("ANULEAZA BON");
            phone.Answer("DA");
            Assert.Equal("2", Stare());

            // The 8.00 receipt is parked, then the 5.50 receipt. Each park leaves the screen with
            // an empty receipt.
            Sell(phone, 1);
            phone.Tap("PARCARE");
            phone.Tap("PARCHEAZA BON CURENT");
            Assert.Contains("TOTAL: 0.00", phone.Screen());
            Sell(phone, 0);
            phone.Tap("PARCARE");
            phone.Tap("PARCHEAZA BON CURENT");
            phone.Tap("PARCARE");
            // After the reopen, the 5.50 receipt is current again, so the states read cancelled,
            // parked, open.
            phone.Tap("REDESCHIDE#2");
            Assert.Contains("TOTAL: 5.50", phone.Screen());
            Assert.Equal("2,3,0", Stare());
            phone.Tap("PARCARE");
            // STERGE moves the still-parked receipt to stare 2, while the open receipt stays at 0.
            phone.Tap("STERGE");
            Assert.Equal("2,2,0", Stare());
        }

        [Fact]
        public void ReportAndDrawerButtons()
        {
            using var phone = Open();
            phone.Tap("USER");
            // SERTAR opens the device's cash drawer. RAPORT X prints an X report without counting
            // a Z, and RAPORT Z then moves LastZ to 1.
            phone.Tap("SERTAR");
            Assert.True(dev.DrawerOpened);
            phone.Tap("USER");
            phone.Tap("RAPORT X");
            Assert.Equal(0, dev.LastZ);
            Assert.Contains(dev.Printed, p => p.Contains("RAPORT X"));
            phone.Tap("USER");
            phone.Tap("RAPORT Z");
            Assert.Equal(1, dev.LastZ);
        }
    }
}
