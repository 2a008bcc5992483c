// The receipt's money (issue 12) on the phone's sale screen with the fiscal device stand-in: the
// amount the screen asks for, the device's receipt and pos_bonuri agree, and valoare + tva = total.
using System;
using System.Globalization;
using System.Linq;
using FiscalPrinter;
using Host;
using Xunit;
using static zalteno.Tests.SaleTests;

namespace zalteno.Tests
{
    /// <summary>
    /// Checks the money of a phone-layout sale against the fiscal device that FiscalFixture starts.
    /// Each test seeds three sellable articles and one withdrawn article, then sells with the
    /// SaleTests helpers. PayRest pays in cash, closes the receipt, and compares the shown rest,
    /// the device's last receipt value and the saved pos_bonuri row. xUnit builds a new instance
    /// for each test, so each test gets a fresh device, which Dispose stops. LastReceipt therefore
    /// counts only that test's receipts.
    /// </summary>
    public class ReceiptTests : IDisposable
    {
        readonly Device dev = FiscalFixture.StartDevice();

        public void Dispose() => dev.Stop();

        /// <summary>Setup, the device and a department with APA PLATA 5.50, SUC PORTOCALE 8.00 (VAT 19), Carte 25.00 (VAT 9) and a withdrawn article, then the login.</summary>
        Phone Open() => TestApp.Login(false, () =>
        {
            // The app is pointed at this test's own device port before anything is sold.
            FiscalFixture.PointAppAt(dev.Port);
            TestApp.Exec("INSERT INTO art_dep (id,nume) VALUES (2,'BAUTURI')");
            // After the department pick, the tile rows are 0 APA PLATA, 1 SUC PORTOCALE and 2
            // Carte. The article with scos_vanare 1 gets no tile, and the tests below rely on this
            // row order.
            TestApp.Exec("INSERT INTO art_catalog (id,denumire,iddep,pret,TVA,stocReal,scos_vanare) VALUES (1,'APA PLATA',2,5.5,19,100,0),(2,'SUC PORTOCALE',2,8,19,50,0),(3,'Carte',2,25,9,10,0),(4,'BERE RETRASA',2,7,19,10,1)");
        });

        /// <summary>On the payment screen: the rest shown is paid in cash and the receipt closed; the device's total and pos_bonuri agree with it.</summary>
        System.Data.DataRow PayRest(Phone phone, string rest)
        {
            // The rest shown must be the whole amount still owed. NUMERAR with nothing keyed then
            // pays exactly that amount, which is why the device value and the saved total are both
            // compared to rest.
            Assert.Contains("REST: " + rest, phone.Screen());
            phone.Tap("NUMERAR");
            phone.Tap("INCHIDE BON");
            var bon = TestApp.Query("SELECT stare,valoare,tva,total FROM pos_bonuri").Rows[0];
            Assert.Equal("1", bon["stare"].ToString());
            Assert.Equal(rest, dev.LastReceiptValue.ToString("F2", CultureInfo.InvariantCulture));
            // The saved total is read back as a double, so it is compared to two decimals rather
            // than exactly.
            Assert.Equal(double.Parse(rest, CultureInfo.InvariantCulture), Convert.ToDouble(bon["total"]), 2);
            // valoare is the net and tva the VAT, so for a rest of 27.45 the two saved parts must
            // add back to 27.45.
            Assert.Equal(Convert.ToDouble(bon["total"]), Convert.ToDouble(bon["valoare"]) + Convert.ToDouble(bon["tva"]), 2);
            return bon;
        }

        [Fact]
        public void ReceiptDiscountGoesWhenThePaymentScreenIsLeft()
        {
            using var phone = Open();
            // Rows 0 and 1 give 5.50 + 8.00 = 13.50, and 10% off would be 12.15. Leaving the
            // payment screen with BON drops the receipt discount, so the rest is back at 13.50.
            Sell(phone, 0, 1);
            phone.Tap("PLATA");
            phone.Tap("DISCOUNT");
            phone.Tap("10%");
            phone.Tap("OK");
            phone.Tap("BON");
            phone.Tap("PLATA");
            PayRest(phone, "13.50");
        }

        [Fact]
        public void VoidOfADiscountedLineTakesItsDiscountOff()
        {
            using var phone = Open();
            // DISC ART is set before the sale. Only the undiscounted 5.50 is left after voiding
            // row 0, so row 0 is the discounted Carte line and its 10% left with it. Were the
            // discount still applied, the total would not be 5.50.
            phone.Tap("DISC ART");
            phone.Tap("10%");
            phone.Tap("OK");
            Sell(phone, 2, 0);
            phone.Swipe("colectionBon", 0, "VOID");
            phone.Answer("yes");
            Assert.Contains("TOTAL: 5.50", phone.Screen());
            phone.Tap("PLATA");
            PayRest(phone, "5.50");
        }

        [Fact]
        public void NetAndVatAreSavedAfterTheReceiptDiscount()
        {
            using var phone = Open();
            // Rows 0 and 2 give 5.50 + 25.00 = 30.50, and 10% off leaves 27.45 to pay.
            Sell(phone, 0, 2);
            phone.Tap("PLATA");
            phone.Tap("DISCOUNT");
            phone.Tap("10%");
            phone.Tap("OK");
            var bon = PayRest(phone, "27.45");
            // 90 % of 5.50 x 19/119 + 25.00 x 9/109.
            Assert.Equal(2.65, Convert.ToDouble(bon["tva"]), 2);
        }

        [Fact]
        public void CloseIsRefusedWhileRestIsLeftToPay()
        {
            using var phone = Open();
            // One APA PLATA at 5.50 with 4 on card leaves 1.50. The close is refused, the receipt
            // stays at stare 0 and the device issues no receipt.
            Sell(phone, 0);
            phone.Tap("PLATA");
            Keys(phone, "4");
            phone.Tap("CARD");
            phone.Tap("INCHIDE BON");
            Assert.Contains("Rest de plata 1.50 !", phone.Screen());
            Assert.Equal("0", TestApp.Query("SELECT stare FROM pos_bonuri").Rows[0][0].ToString());
            Assert.Equal(0, dev.LastReceipt);
        }

        [Fact]
        public void CardOverTheRestIsRefusedAndCashChangeIsNotRecorded()
        {
            using var phone = Open();
            Sell(phone, 0, 1);
            phone.Tap("PLATA");
            // 20 on card is over the 13.50 owed and is refused. Then 5 on card leaves 8.50, and
            // the 20 in cash is saved only as the 8.50 it covers; the 11.50 change is not
            // recorded.
            Keys(phone, "20");
            phone.Tap("CARD");
            Assert.Contains("Suma de plata depaseste valoarea bonului", phone.Screen());
            Keys(phone, "5");
            phone.Tap("CARD");
            Keys(phone, "20");
            phone.Tap("NUMERAR");
            phone.Tap("INCHIDE BON");
            Assert.Equal("0:8.5|1:5", string.Join("|", TestApp.Query("SELECT tipplata,valoare FROM pos_bon_plati ORDER BY tipplata").Rows
                .Cast<System.Data.DataRow>().Select(r => r[0] + ":" + Convert.ToDouble(r[1]).ToString(CultureInfo.InvariantCulture))));
            // The device's last receipt number must be the nrbon saved on the receipt row.
            Assert.Equal(dev.LastReceipt.ToString(), TestApp.Query("SELECT nrbon FROM pos_bonuri").Rows[0][0].ToString());
        }

        [Fact]
        public void PluOfAWithdrawnArticleIsRefused()
        {
            using var phone = Open();
            // PLU 4 names the withdrawn article, so the lookup rejects it and the receipt stays
            // empty.
            phone.Tap("PLU");
            Keys(phone, "4");
            phone.Tap("OK");
            Assert.Contains("Articolul cu codul 4 nu exista !", phone.Screen());
            Assert.Contains("TOTAL: 0.00", phone.Screen());
        }
    }
}
