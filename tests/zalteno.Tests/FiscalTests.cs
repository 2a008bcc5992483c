/*
 * Exercises the app's fiscal printer path against an in-process device on a loopback port. Most
 * tests start the device first and then log in with the app's fiscal row pointed at its port, so
 * the sale screen opens the device during the login. The checks go both ways: what the device
 * recorded (frames, printed text, drawer, Z and receipt counters), and what the app stored or
 * holds in the DataStore and the alert service, both fetched through DependencyService. Calls into
 * DataStore that talk to the device run through phone.OnLoop. The last test builds an alert
 * service on its own, with no app.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xamarin.Forms;
using Xunit;
using zalteno.Services;

namespace zalteno.Tests
{
    public class FiscalTests
    {
        /// <summary>
        /// Fetched on each use rather than kept in a field, so each test reads what its own running
        /// app has registered.
        /// </summary>
        static DataStore DS => (DataStore)DependencyService.Get<IDataStore>();
        static AlerteCLass ALERT => DependencyService.Get<AlerteCLass>();

        [Fact]
        public void SettingsPointTheAppAtTheDevice()
        {
            using var dev = FiscalFixture.StartDevice();
            using var phone = TestApp.Login();
            phone.Tap("MENIU");
            phone.Tap("Setari");
            // Row 0 of the settings table opens the fiscal device editor, and type index 1 is
            // expected to save TREMOL.
            phone.Pick("tblSetari", 0);
            phone.Choose("Tip Echipament", 1);
            phone.Type("Ip Echipament", "127.0.0.1");
            phone.Type("Port Echip", dev.Port.ToString());
            phone.Type("Parola Echipament", FiscalPrinter.Device.DefaultPassword);
            phone.Tap("Salveaza");
            var r = TestApp.Query("SELECT tip,conex,ipcasa,portconex,parola FROM adm_echipamente WHERE isfisc=1").Rows[0];
            // The connection is never set here, yet WIFI is expected; the stored password is the
            // device default, 0000.
            Assert.Equal("TREMOL|WIFI|127.0.0.1|" + dev.Port + "|0000", string.Join("|", r.ItemArray));
            // The save also updates DS.ECH, the device row held in memory, without a new login.
            Assert.Equal("TREMOL", DS.ECH.tip);
            Assert.Equal(dev.Port, DS.ECH.portconex);
        }

        [Fact]
        public void PeripheralIsAddedAndEdited()
        {
            using var phone = TestApp.Login();
            phone.Tap("MENIU");
            phone.Tap("Setari");
            // Row 6 opens the peripheral list; the new row is expected with isfisc 0 and type
            // DATECS, which this test never chooses.
            phone.Pick("tblSetari", 6);
            phone.Tap("Adauga");
            phone.Type("Ip Echipament", "127.0.0.1");
            phone.Tap("Salveaza");
            // Back on the peripheral list.
            phone.Pick("tblSetari", 0);
            // The editor shows the stored row.
            Assert.Contains("[entry Ip Echipament] 127.0.0.1", phone.Screen());
            phone.Type("Port Echip", "9105");
            phone.Tap("Salveaza");
            var r = TestApp.Query("SELECT tip,ipcasa,portconex FROM adm_echipamente WHERE isfisc=0").Rows;
            // Editing changes the one stored peripheral instead of adding another.
            Assert.Equal(1, r.Count);
            Assert.Equal("DATECS|127.0.0.1|9105", string.Join("|", r[0].ItemArray));
        }

        [Fact]
        public void DeviceOpensAndPaymentKeysExist()
        {
            using var dev = FiscalFixture.StartDevice();
            // This is set before the login, because the device is opened and its rates are read
            // during the login.
            dev.VatRates[0] = 21;
            using var phone = FiscalFixture.Login(dev.Port);
            Assert.StartsWith("== PosBon", phone.Screen());
            Assert.NotNull(DS.PRINTER);
            // The serial number comes from the device, which shows the printer object is
            // connected.
            Assert.Equal("4000100001", DS.PRINTER.SerieFiscala);
            // The device's payment names become the keys (the seed's tp7 is "AVANS IN NUMERAR").
            var keys = DS.GetTastatura().Result;
            Assert.Equal("AVANS", keys.Single(k => k.Uid == 7).Den);
            Assert.Equal("DISCOUNT", keys.Single(k => k.Uid == 9).Den);
            // The device's VAT rates replace the stored ones.
            Assert.Equal("21.00", TestApp.Query("SELECT valoare FROM adm_nomenc WHERE tip='COTE TVA' AND denumire='A'").Rows[0][0]);
        }

        [Fact]
        public void FramesCarryLengthSequenceAndChecksum()
        {
            using var dev = FiscalFixture.StartDevice();
            using var phone = FiscalFixture.Login(dev.Port);
            // Command 96 with sequence 33: LEN 0x23, CS 0x23^0x21^0x60 = 0x62 sent as '6' '2'.
            Assert.Equal(new byte[] { 0x02, 0x23, 0x21, 0x60, 0x36, 0x32, 0x0A }, dev.Frames[0]);
            // Every frame the device received passed its length and checksum checks.
            Assert.Equal(0, dev.BadFrames);
            // A nibble above 9 goes out as ':'..'?', never as a hex letter.
            Assert.Contains(dev.Frames, f => f[f.Length - 3] > '9' || f[f.Length - 2] > '9');
        }

        [Fact]
        public void ReportsReachTheDeviceAndZIsRecorded()
        {
            using var dev = FiscalFixture.StartDevice();
            using var phone = FiscalFixture.Login(dev.Port);
            phone.Menu("Operatiuni Fiscale");
            phone.Tap("RAPORT X");
            // RAPORT X leaves the Z counter at 0; only RAPORT Z advances it.
            Assert.Equal(0, dev.LastZ);
            phone.Tap("RAPORT DEPARTAMENTE");
            phone.Tap("RAPORT OPERATORI");
            phone.Tap("RAPORT Z");
            Assert.Contains(dev.Printed, p => p.Contains("RAPORT X"));
            Assert.Contains(dev.Printed, p => p.Contains("RAPORT DEPARTAMENTE"));
            Assert.Contains(dev.Printed, p => p.Contains("RAPORT OPERATORI"));
            // The periodic reports by a date range and by a Z number range list the Z just made.
            string Day(int d) => DateTime.Today.AddDays(d).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            // The date range uses the labels that end in a colon, and the Z number range uses the
            // same labels without one.
            phone.Type("DE LA:", Day(-1));
            phone.Type("PANA LA:", Day(0));
            phone.Tap("EXECUTA");
            // The device prints the dates with dashes, so the dd/MM/yyyy input is looked for as
            // dd-MM-yyyy.
            Assert.Contains(dev.Printed, p => p.Contains("RAPORT PERIODIC SUMAR " + Day(-1).Replace('/', '-') + " - " + Day(0).Replace('/', '-')) && p.Contains("Z 1 "));
            phone.Type("DE LA", "1");
            phone.Type("PANA LA", "3");
            phone.Tap("EXECUTA#2");
            Assert.Contains(dev.Printed, p => p.Contains("RAPORT PERIODIC SUMAR Z 1-3") && p.Contains("Z 1 "));
            Assert.Equal(1, dev.LastZ);
            var z = TestApp.Query("SELECT nrz,idop,idfirma FROM pos_inchideri").Rows;
            Assert.Equal(1, z.Count);
            // The Z row stores Z number 1, idop 3 and firm 1; GetNrZ then gives the next number,
            // 2.
            Assert.Equal("1|3|1", string.Join("|", z[0].ItemArray));
            Assert.Equal(2, DS.GetNrZ());
        }

        [Fact]
        public void CashInAndOutOfTheDrawer()
        {
            using var dev = FiscalFixture.StartDevice();
            using var phone = FiscalFixture.Login(dev.Port);
            phone.Menu("Operatiuni Fiscale");
            phone.Tap("SUME IN");
            SaleTests.Keys(phone, "50");
            phone.Tap("OK");
            Assert.Equal(50, dev.Drawer);
            // The 50 typed on the keypad reaches the device's drawer and prints with two decimals.
            Assert.Contains(dev.Printed, p => p.Contains("INTRODUCERE NUMERAR") && p.Contains("SUMA 50.00"));

            phone.Tap("SUME OUT");
            // OK with an empty value, and then with 0, brings up the same alert, and the drawer is
            // left alone each time.
            phone.Tap("OK");
            Assert.Equal("ALERT Eraore: Completati valoarea ! [OK]", phone.Dialogs.Single().ToString());
            phone.Answer("OK");
            phone.Tap("0");
            phone.Tap("OK");
            Assert.Equal("ALERT Eraore: Completati valoarea ! [OK]", phone.Dialogs.Single().ToString());
            phone.Answer("OK");
            SaleTests.Keys(phone, "C20");
            phone.Tap("OK");
            // Taking out 20 brings the drawer down from 50 to 30.
            Assert.Equal(30, dev.Drawer);
            Assert.Contains(dev.Printed, p => p.Contains("EXTRAGERE NUMERAR") && p.Contains("SUMA 20.00"));
        }

        [Fact]
        public void PaperOutAndZRequiredCodesRaiseTheirAlerts()
        {
            using var dev = FiscalFixture.StartDevice();
            using var phone = FiscalFixture.Login(dev.Port);
            // The error states are switched on only after the login, so opening the device
            // succeeds first.
            dev.PaperOut = true;
            // The X report returns false, and the paper flag is set on the alert service.
            Assert.False(phone.OnLoop(() => DS.ExecRaport("RAPX").Result));
            Assert.True(ALERT.SetHartieFinis);
            dev.PaperOut = false;
            dev.ZRequired = true;
            // A cash-in while a Z is required fails, lists the 24-hour alert and leaves the drawer
            // at 0.
            Assert.False(phone.OnLoop(() => DS.SumeSerar(0, "10").Result));
            Assert.True(ALERT.SetZTime);
            Assert.Contains(ALERT.ListaAlerte, a => a.MesajAlerta.StartsWith("Mai mult de 24 de ore"));
            Assert.Equal(0, dev.Drawer);
        }

        [Fact]
        public void RefusedConnectionStillOpensTheSaleScreen()
        {
            // A port is taken from a listener and then freed, so nothing listens there and the
            // app's connection is refused.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            using var phone = FiscalFixture.Login(port);
            Assert.StartsWith("== PosBon", phone.Screen());
            // There is no printer object, yet the sale screen still opens and shows the connect
            // error with the address and port.
            Assert.Null(DS.PRINTER);
            Assert.Contains("Nu se poate conecta la 127.0.0.1:" + port, phone.Screen());
        }

        [Fact]
        public void RefusedPasswordIsReportedAsNoAnswer()
        {
            // The device expects a password other than the one the app's row holds, so opening it
            // fails and is reported as no answer.
            using var dev = FiscalPrinter.Device.Start(0, "1234");
            using var phone = FiscalFixture.Login(dev.Port);
            Assert.Null(DS.PRINTER);
            Assert.Contains("Echipamentul fiscal nu raspunde !", phone.Screen());
        }

        [Fact]
        public void ZWithCentsIsStoredUnderADecimalComma()
        {
            using var dev = FiscalFixture.StartDevice();
            using var phone = FiscalFixture.Login(dev.Port);
            var c = CultureInfo.DefaultThreadCurrentCulture;
            // The culture is changed only after the login and restored in finally, so other tests
            // keep theirs.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ro-RO");
            try
            {
                Assert.True(phone.OnLoop(() => DS.SumeSerar(0, "12.50").Result));
                phone.OnLoop(() => DS.ExecRaport("RAPZ").Result);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = c;
            }
            Assert.Equal(1, dev.LastZ);
            // The cash-in of 12.50 ends up in the Z row's sumeV and must read back as 12.5,
            // although ro-RO formats it as 12,50.
            Assert.Equal(12.5, Convert.ToDouble(TestApp.Query("SELECT sumeV FROM pos_inchideri").Rows[0][0]));
        }

        [Fact]
        public void RestPaidInCashClosesWithTheReceiptNumber()
        {
            using var dev = FiscalFixture.StartDevice();
            using var phone = FiscalFixture.Login(dev.Port);
            // Opening, one item of 5, the subtotal and the payment run in one loop call, and after
            // it the device and the app both report receipt 1.
            phone.OnLoop(() =>
            {
                DS.PRINTER.DeschideBon(new Models.Bon());
                DS.PRINTER.AdaugaArticol(new Models.ArticoleBon { DenumireArt = "APA", UmArt = "BUC", PretArt = 5, CantArt = 1, TvaArt = 19 });
                DS.PRINTER.Subtotal(0, 0, 1);
                DS.PRINTER.AddPlata(0, 0);
            });
            Assert.Equal(1, dev.LastReceipt);
            Assert.Equal("1", DS.PRINTER.NRBON);
        }

        [Fact]
        public void AlertCodeStaysAnErrorAndARepeatIsListedOnce()
        {
            // Built directly, outside any app, so the alert list holds only what this test adds.
            var a = new AlerteCLass();
            // After SetRC with this code, ErrComExec is set, and it stays set after the alerts
            // below are created.
            a.SetRC("2050", "Hartie");
            Assert.True(a.ErrComExec);
            a.CreateAlert("Rest de plata 5.00 !", TipuriAlert.Error);
            a.CreateAlert("Rest de plata 5.00 !", TipuriAlert.Error);
            // The second identical error message is not added again.
            Assert.Single(a.ListaAlerte, x => x.MesajAlerta == "Rest de plata 5.00 !");
        }
    }
}
