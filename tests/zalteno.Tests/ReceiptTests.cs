using System;
using System.Linq;
using System.Threading.Tasks;
using Device = FiscalPrinter.Device;
using Host;
using Xamarin.Forms;
using Xunit;
using zalteno.Models;
using zalteno.Services;
using zalteno.ViewModels;
using zalteno.Views.Pos;

namespace zalteno.Tests
{
    /// <summary>
    /// The receipt (DataStore.Bon): the sale screen's model and the data store as the app joins
    /// them, with the fiscal device stand-in.
    /// </summary>
    public class ReceiptTests : IDisposable
    {
        readonly Device dev = FiscalFixture.StartDevice();
        readonly Phone phone;
        readonly PosBonModel m;
        readonly IDataStore DS;

        public ReceiptTests()
        {
            phone = TestApp.Login(false, () =>
            {
                FiscalFixture.PointAppAt(dev.Port);
                TestApp.Exec("INSERT INTO art_dep (id,nume,disabled) VALUES (2,'BAUTURI',0)");
                TestApp.Exec("INSERT INTO art_catalog (id,denumire,UM,iddep,TVA,pret,stocReal,scos_vanare) VALUES (1,'Cafea','BUC',2,19,10,100,0),(2,'Ceai','BUC',2,9,7.5,100,0),(3,'Retras','BUC',2,19,5,100,1)");
            });
            for (int i = 0; i < 50 && !(phone.CurrentPage is PosBon); i++) phone.RunUntilIdle();
            m = phone.OnLoop(() => (PosBonModel)phone.CurrentPage.BindingContext);
            DS = phone.OnLoop(() => DependencyService.Get<IDataStore>());
        }

        public void Dispose()
        {
            phone.Dispose();
            dev.Dispose();
        }

        T Run<T>(Func<Task<T>> f)
        {
            var t = phone.OnLoop(f);
            for (int i = 0; i < 100 && !t.IsCompleted; i++) phone.RunUntilIdle();
            return t.Result;
        }

        CollectionView Tile(string name) => ((Page)phone.CurrentPage).FindByName<CollectionView>(name);

        /// <summary>Taps the article's tile in its department (BAUTURI), as the sale screen does.</summary>
        void Sell(int id)
        {
            phone.OnLoop(() => { Tile("departments").SelectedItem = m.Depart.Single(d => d.Id == 2); });
            phone.OnLoop(() => { Tile("articles").SelectedItem = m.Articole.Single(a => a.Id == id); });
        }

        void Pay(int key, string suma) => phone.OnLoop(() => { m.SumaPlata = suma; m.BtnPlataClick.Execute(key); });

        static string Scalar(string sql) => TestApp.Query(sql).Rows[0][0].ToString();

        string Alerts => string.Join("|", phone.OnLoop(() => m.Alerte.Select(a => a.MesajAlerta).ToList()));

        [Fact]
        public void ArticlesWithQuantityAndDiscountGiveLinesAndTotal()
        {
            Run(() => DS.AddComandModal("discArt", "10", true));
            Assert.Equal("10.00", m.DiscArt);
            Sell(1);
            Run(() => DS.AddComandModal("cantArt", "2"));
            Assert.Equal("2.000", m.CantArt);
            Sell(2);
            Assert.DoesNotContain(m.Articole, a => a.Id == 3);

            Assert.Equal(2, m.ArticoleBon.Count);
            Assert.Equal("-1.00", m.ArticoleBon[0].ExtraTxtTot);
            Assert.Equal("2.000 BUC x 7.50", m.ArticoleBon[1].InfoTxt);
            Assert.Equal(24, m.TotalBon, 2);
            Assert.Same(m.SelectedBon, Run(() => DS.GetBonDeschis()));

            Run(() => DS.AddComandModal("plu", "1"));
            Assert.Equal(34, m.TotalBon, 2);
            Assert.False(Run(() => DS.AddComandModal("plu", "3")));
        }

        [Fact]
        public void CloseWithDiscountCardAndCashPrintsAndRecordsTheReceipt()
        {
            Sell(1);
            Sell(2);
            phone.OnLoop(() => m.ShowPage.Execute("IsPlata"));
            Run(() => DS.AddComandModal("disc", "1.5", false));
            Assert.Equal(16, m.RestPlata, 2);
            Pay(1, "20");
            Assert.Contains("Suma de plata depaseste valoarea bonului", Alerts);
            Pay(1, "6");
            Pay(0, "20");
            Assert.Equal(-10, m.RestPlata, 2);

            phone.OnLoop(() => m.BonCmd.Execute("InchidBon"));
            for (int i = 0; i < 20 && m.ArticoleBon.Count > 0; i++) phone.RunUntilIdle();

            var bon = TestApp.Query("SELECT stare,total,discv,nrbon FROM pos_bonuri").Rows[0];
            Assert.Equal("1", bon["stare"].ToString());
            Assert.Equal(16.0, Convert.ToDouble(bon["total"]), 2);
            Assert.Equal(1.5, Convert.ToDouble(bon["discv"]), 2);
            Assert.Equal(dev.LastReceipt.ToString(), bon["nrbon"].ToString());
            Assert.Equal("0:10|1:6", string.Join("|", TestApp.Query("SELECT tipplata,valoare FROM pos_bon_plati ORDER BY tipplata").Rows
                .Cast<System.Data.DataRow>().Select(r => r[0] + ":" + Convert.ToDouble(r[1]))));
            Assert.Contains(dev.Printed, p => p.Contains("Cafea") && p.Contains("Ceai"));
            Assert.Empty(m.ArticoleBon);
            Assert.Null(Run(() => DS.GetBonDeschis()));
        }

        [Fact]
        public void CloseIsRefusedWhileRestIsLeftToPay()
        {
            Sell(1);
            phone.OnLoop(() => m.ShowPage.Execute("IsPlata"));
            Pay(1, "4");

            Assert.False(Run(() => DS.InchideBon(1)));
            Assert.Contains("Rest de plata 6.00", Alerts);
            Assert.Equal("0", Scalar("SELECT stare FROM pos_bonuri"));
            Assert.Equal(0, dev.LastReceipt);
        }
    }
}
