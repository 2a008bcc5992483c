// The fiscal printer for every area's tests: starts the device stand-in (stubs/FiscalPrinter)
// in-process on a free loopback port and points the app's fiscal device row at it, so receipts
// and reports reach a device and never the seed address.
using FiscalPrinter;
using Host;

namespace zalteno.Tests
{
    public static class FiscalFixture
    {
        /// <summary>Starts the stand-in on 127.0.0.1 and a free port (dev.Port); dev.Stop() or Dispose ends it.</summary>
        public static Device StartDevice() => Device.Start(0, Device.DefaultPassword);

        /// <summary>
        /// Points adm_echipamente id 1 (the fiscal row) at the stand-in: TREMOL over WIFI at
        /// 127.0.0.1:port with the stand-in's password. Call it after the first-run setup and
        /// before the login (the sale screen opens the device on login).
        /// </summary>
        public static void PointAppAt(int port)
        {
            TestApp.Exec("UPDATE adm_echipamente SET tip='TREMOL',conex='WIFI',ipcasa='127.0.0.1',portconex=" + port
                + ",parola='" + Device.DefaultPassword + "' WHERE id=1");
        }

        /// <summary>A new install set up, pointed at the device on port, and the administrator logged in.</summary>
        public static Phone Login(int port, bool tablet = false) => TestApp.Login(tablet, () => PointAppAt(port));
    }
}
