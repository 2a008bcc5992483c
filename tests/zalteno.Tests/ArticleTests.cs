/*
 * Drives the Articole area through the app's own screens. Each test logs in on a profile copied
 * from the finished setup, may seed rows with SQL before the page opens, then taps, types and
 * picks. It checks both the rendered screen text and the rows and picture files the app wrote. The
 * helpers read back list items, single scalar values and the article picture folder, write
 * throwaway picture and CSV files, and drive the picture panel's pan gesture on the app's loop.
 * The import tests replace the file picker's platform hook, so the next pick returns a prepared
 * CSV path instead of showing a dialog.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Host;
using Xunit;
using zalteno.Models;

namespace zalteno.Tests
{
    public class ArticleTests
    {
        /// <summary>Logs in and opens the flyout's Articole page.</summary>
        static Phone Articole(string sql = null)
        {
            // The SQL runs after the login but before the menu opens the page, so the page is
            // opened onto the seeded rows.
            var phone = TestApp.Login();
            if (sql != null) TestApp.Exec(sql);
            phone.Menu("Articole");
            return phone;
        }

        /// <summary>
        /// Keeps list nodes with a non-negative row index, and of their bound items only those of
        /// type Item, so items of other types are dropped.
        /// </summary>
        static Item[] Rows(Phone phone) =>
            phone.Nodes().Where(n => n.Kind == "list" && n.Row >= 0).Select(n => n.Item).OfType<Item>().ToArray();

        /// <summary>
        /// Returns the first column of the first row as text; a query that returns no rows makes
        /// Rows[0] throw.
        /// </summary>
        static string Scalar(string sql) => TestApp.Query(sql).Rows[0][0].ToString();

        /// <summary>
        /// Joins the four switch columns in this order, so 0101 reads as scos_vanare 0,
        /// fractionabil 1, exc_com 0, favorit 1; Scalar reads only the first row, so this is meant
        /// for tables holding a single article.
        /// </summary>
        static string Switches() => Scalar("SELECT scos_vanare||fractionabil||exc_com||favorit FROM art_catalog");

        /// <summary>
        /// The tests expect article pictures under ZalteNo/articole in the profile, named by
        /// article id, e.g. 5.png for id 5.
        /// </summary>
        static string ArticolePath(string file) => Path.Combine(TestApp.Profile, "ZalteNo", "articole", file);

        static string Poza()
        {
            // The bytes are only compared after the copy, never read as an image; the file sits in
            // the profile, so the next fresh start deletes it.
            string f = Path.Combine(TestApp.Profile, "poza.jpg");
            File.WriteAllBytes(f, new byte[] { 1, 2, 3, 4 });
            return f;
        }

        /// <summary>Drags the picture panel down by y and lets go, as the renderer reports it; where the panel rests.</summary>
        static double Drag(Phone phone, double y)
        {
            // The casts expect a Frame named BottomToolbar whose first gesture recognizer is a pan
            // controller; any other layout makes them throw.
            var panel = (Xamarin.Forms.Frame)phone.CurrentPage.FindByName("BottomToolbar");
            var pan = (Xamarin.Forms.IPanGestureController)panel.GestureRecognizers[0];
            // Start, a single pan of y and completion all go out in one loop call with gesture id
            // 1; the resting TranslationY is read in a separate loop call afterwards.
            phone.OnLoop(() => { pan.SendPanStarted(panel, 1); pan.SendPan(panel, 0, y, 1); pan.SendPanCompleted(panel, 1); });
            return phone.OnLoop(() => panel.TranslationY);
        }

        static string Csv(params string[] lines)
        {
            // Outside the profile, which a new install empties.
            string f = Path.Combine(Path.GetTempPath(), "zalteno-articole.csv");
            // Every call overwrites the same temp file, so each test's CSV replaces the one before
            // it.
            File.WriteAllLines(f, lines);
            return f;
        }

        /// <summary>
        /// Traced through the import test: field 1 becomes a PLU code, field 3 is a VAT index (2 is
        /// stored as TVA 9), field 4 is stock, field 5 is the department, field 7 is the price, and
        /// fields 12 to 14 are barcodes.
        /// </summary>
        const string Header = "plu;denumire;tva;stoc;dep;x;pret;a;b;c;d;cod1;cod2;cod3";

        /// <summary>Opens ArticolImport and picks the file; the rows read show.</summary>
        static Phone Import(string csv, string sql = null)
        {
            var phone = Articole(sql);
            phone.Tap("Import");
            // The first Import tap opens the import page, and this page's own Import button then
            // asks the picker, so the hook is replaced between the two taps.
            Xamarin.Essentials.FilePicker.PlatformPick = title => Task.FromResult(csv);
            phone.Tap("Import");
            return phone;
        }

        [Fact]
        public void ListShowsFirstDepartmentThenThePickedOne()
        {
            using var phone = TestApp.Login();
            // Department 1 comes from the setup and BAUTURI is added as id 2; Paine sits in 1 and
            // Apa in 2, so the list opens on Paine alone.
            TestApp.Exec("INSERT INTO art_dep (id,nume,idfirma,iddls) VALUES (2,'BAUTURI',1,2);" +
                "INSERT INTO art_catalog (id,denumire,pret,stocReal,UM,iddep,idfirma,iddls) VALUES (1,'Paine',3.5,2,'BUC',1,1,1),(2,'Apa',4,6,'L',2,1,2);");
            Directory.CreateDirectory(Path.GetDirectoryName(ArticolePath("1.png")));
            File.WriteAllBytes(ArticolePath("1.png"), new byte[] { 1 });
            phone.Menu("Articole");

            Assert.Contains("0: Paine | Stoc : 2.000 BUC | Pret : 3.50", phone.Screen());
            Assert.DoesNotContain("Apa", phone.Screen());
            // Paine has id 1, so its item picks up the 1.png written above.
            Assert.Equal(ArticolePath("1.png"), Rows(phone).First(r => r.Denumire == "Paine").Imagine);
            phone.Pick("list", 0);
            phone.Tap("Inapoi");
            // Opening an article and going back keeps the same department and shows Paine once,
            // not twice.
            Assert.Single(Rows(phone), r => r.Denumire == "Paine");

            // Tapping a department's name switches the list to that department's articles.
            phone.Tap("BAUTURI");
            Assert.Contains("0: Apa | Stoc : 6.000 L | Pret : 4.00", phone.Screen());
            Assert.DoesNotContain("Paine", phone.Screen());
        }

        [Fact]
        public void AddThenEditSavesCatalogAndCode()
        {
            // The doubled quotes store real apostrophes, so the save must carry a department name
            // and an account name that contain them into departament and den_cont unchanged.
            using var phone = Articole("UPDATE art_dep SET nume='D''ALE' WHERE id=1;UPDATE adm_servicii SET denumire='Marfuri d''import' WHERE id=1;");
            phone.Tap("Adauga");
            phone.Type("Denumire", "Cafea");
            phone.Type("Pret Vanzare", "7.5");
            phone.Type("Stoc", "10");
            phone.Type("Cod Bare", "5940001");
            // The picker indexes used here save TVA 9 for index 1 and KG for unit index 3, as the
            // asserts below check.
            phone.Choose("Cota Tva", 1);
            phone.Choose("Unitate masura", 3);
            // Switches 0101, then edited to 0011 and back: any two differ in one of the two patterns, so a switch
            // saved into another's column shows.
            phone.Toggle("Scos Vanzare");
            phone.Toggle("Fractionabil");
            phone.Toggle("Favorit");
            phone.Tap("Salveaza");

            Assert.Contains("0: Cafea | Stoc : 10.000 KG | Pret : 7.50", phone.Screen());
            var art = TestApp.Query("SELECT id,TVA,UM,departament,den_cont,iddls FROM art_catalog").Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("9", art["TVA"].ToString());
            Assert.Equal("0101", Switches());
            Assert.Equal("D'ALE", art["departament"].ToString());
            Assert.Equal("Marfuri d'import", art["den_cont"].ToString());
            // A new article's iddls equals its own id, and its barcode row points at that id
            // through artnr.
            Assert.Equal(art["id"].ToString(), art["iddls"].ToString());
            Assert.Equal(art["id"].ToString(), Scalar("SELECT artnr FROM art_coduri WHERE cod='5940001'"));

            phone.Pick("list", 0);
            // Reopening shows the stored price formatted with two decimals.
            Assert.Contains("[entry Pret Vanzare] 7.50", phone.Screen());
            phone.Type("Pret Vanzare", "8");
            phone.Type("Cod Bare", "5940002");
            phone.Toggle("Fractionabil");
            phone.Toggle("Exclus Comenzi");
            phone.Tap("Salveaza");

            Assert.Contains("0: Cafea | Stoc : 10.000 KG | Pret : 8.00", phone.Screen());
            // The edit updates the same row instead of adding a second article.
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM art_catalog"));
            Assert.Equal("0011", Switches());
            phone.Pick("list", 0);
            phone.Toggle("Fractionabil");
            phone.Toggle("Exclus Comenzi");
            phone.Tap("Salveaza");
            Assert.Equal("0101", Switches());
            // The barcode typed during the edit is stored for the same article id.
            Assert.Equal(art["id"].ToString(), Scalar("SELECT artnr FROM art_coduri WHERE cod='5940002'"));
        }

        [Fact]
        public void EmptyNameAndBadPriceAreRefused()
        {
            using var phone = Articole();
            phone.Tap("Adauga");
            // A price of 0 counts as incorrect, and both faults are reported in a single alert.
            phone.Type("Pret Vanzare", "0");
            phone.Tap("Salveaza");

            var alert = phone.Dialogs.Single();
            Assert.Contains("Completati denumirea articolului", alert.Message);
            Assert.Contains("Pret articol incorect", alert.Message);
            // Nothing is written when validation fails.
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM art_catalog"));
        }

        [Fact]
        public void DuplicateChecks()
        {
            // An account the list does not hold is asked for once; a barcode already used stays with its article.
            using var phone = Articole("INSERT INTO art_catalog (id,denumire,pret,stocReal,UM,TVA,departament,iddep,den_cont,idfirma,iddls) VALUES (1,'Paine',3.5,2,'BUC',19,'-',1,'MARFURI',1,1);" +
                "INSERT INTO art_coduri (artnr,tip_cod,cod,idfirma,iddls) VALUES (1,'EXTERN','5940001',1,1);");
            phone.Pick("list", 0);
            phone.Tap("Salveaza");
            var alert = phone.Dialogs.Single();
            Assert.Equal("Selectati un cont contabil \n", alert.Message);
            phone.Answer("OK");
            phone.Back();

            phone.Tap("Adauga");
            phone.Type("Denumire", "Paine Alba");
            phone.Type("Cod Bare", "5940001");
            phone.Tap("Salveaza");
            // The second article is saved, but there is still only one code row, and it still
            // points at article 1.
            Assert.Equal("2", Scalar("SELECT COUNT(*) FROM art_catalog"));
            Assert.Equal("1", Scalar("SELECT artnr FROM art_coduri WHERE cod='5940001'"));
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM art_coduri"));
        }

        [Fact]
        public void PictureFromGalleryIsSavedUnderTheArticleId()
        {
            // Id 5 is the number the picture file is expected to be named after (5.png).
            using var phone = Articole("INSERT INTO art_catalog (id,denumire,pret,stocReal,UM,TVA,departament,iddep,den_cont,idfirma,iddls) VALUES (5,'Paine',3.5,2,'BUC',19,'-',1,'Marfuri',1,5);");
            phone.Pick("list", 0);
            Xamarin.Essentials.FilePicker.PlatformPick = t => Task.FromResult(Poza());
            phone.Tap("noimage.png");
            // A short drag down lets the panel snap back open, a long one closes it.
            Assert.Equal(20, Drag(phone, 50), 3);
            Assert.Equal(210, Drag(phone, 150), 3);
            // The long drag closed the panel, so the placeholder is tapped again before a source
            // is picked.
            phone.Tap("noimage.png");
            phone.Tap("Imagine Existenta");

            // For an article that already exists, the picked file is copied under its id at once
            // and shown on the page.
            Assert.Contains("[image " + ArticolePath("5.png") + "]", phone.Screen());
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(ArticolePath("5.png")));
        }

        [Fact]
        public void PictureFromCameraOfANewArticleGoesToItsIdOnSave()
        {
            using var phone = Articole();
            phone.Tap("Adauga");
            phone.Type("Denumire", "Cafea");
            Xamarin.Essentials.FilePicker.PlatformPick = t => Task.FromResult(Poza());
            phone.Tap("noimage.png");
            phone.Tap("Imagine Noua");
            // A new article has no id until this save, so the picture is written only after the
            // insert, under the id the insert produced.
            phone.Tap("Salveaza");

            string id = Scalar("SELECT id FROM art_catalog");
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(ArticolePath(id + ".png")));
            Assert.Equal(ArticolePath(id + ".png"), Rows(phone).First(r => r.Denumire == "Cafea").Imagine);
        }

        [Fact]
        public void ImportSavesRowsAsArticlesWithCodes()
        {
            // No department is a top one (master 0), so the next file loads the lookup lists again.
            using var phone = Import(Csv(Header, "101;Paine;2;20;1;;3.5;;;;;594001;594002;"), "UPDATE art_dep SET master=1");
            // The row shows as on, with its name, its price and VAT index 2 resolved to 9.00.
            Assert.Contains("0: on | Paine | Pret: | 3.50 | Tva: | 9.00", phone.Screen());
            phone.Tap("Salveaza");

            // After saving, the import list is empty.
            Assert.Contains("[list] (empty)", phone.Screen());
            var art = TestApp.Query("SELECT id,TVA,pret,stocReal,iddep FROM art_catalog WHERE denumire='Paine'").Rows[0];
            Assert.Equal("9", art["TVA"].ToString());
            Assert.Equal("20", art["stocReal"].ToString());
            // The two EXTERN barcodes are stored first and the PLU last, in insert order.
            Assert.Equal("EXTERN 594001,EXTERN 594002,PLU 101",
                Scalar("SELECT group_concat(tip_cod||' '||cod) FROM (SELECT * FROM art_coduri WHERE artnr=" + art["id"] + " ORDER BY id)"));
            // The hook still returns the same file, so a second Import reads the row again.
            phone.Tap("Import");
            Assert.Contains("0: on | Paine | Pret: | 3.50", phone.Screen());
        }

        [Fact]
        public void DecimalCommaCultureStoresNumbersWithADot()
        {
            using var phone = Articole();
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            // Set once the app runs (the ready profile is not made in it); the main loop and the pool take it up.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ro-RO");
            try
            {
                phone.Tap("Adauga");
                phone.Type("Denumire", "Cafea");
                phone.Type("Pret Vanzare", "7.5");
                phone.Tap("Salveaza");
                phone.Tap("Import");
                Xamarin.Essentials.FilePicker.PlatformPick = title => Task.FromResult(Csv(Header, "101;Paine;2;2.5;1;;3.5;;;;;;;"));
                phone.Tap("Import");
                phone.Tap("Salveaza");
                // The article added by hand stores price 7.5, stock 0 and the default TVA 19; the
                // imported one stores 3.5, 2.5 and 9. All are written with dots, although ro-RO
                // writes commas.
                Assert.Equal("7.5/0.0/19.0,3.5/2.5/9.0", Scalar("SELECT group_concat(pret||'/'||stocReal||'/'||TVA) FROM art_catalog"));
            }
            finally
            {
                // The process-wide default culture is restored so that the later tests in this
                // process run under the original culture.
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Fact]
        public void ImportSkipsHeaderShortRowsAndDropsBadVatPriceRows()
        {
            // The first line is skipped whatever it holds.
            using var phone = Import(Csv("100;Antet;1;1;1;;2;;;;;5940;;",
                "102;Lapte;1;5;7;;6;;;;;594003",
                "103;Scurt;1;5;1;;6",
                "104;Gresit;9;5;1;;6;;;;;594004",
                "105;Gratis;1;5;1;;0;;;;;594005"));

            // Only Lapte is left: the first line is skipped, Scurt has fewer fields than the
            // layout, Gresit carries VAT index 9, and Gratis has price 0.
            var rows = phone.Nodes().Where(n => n.Kind == "list" && n.Row >= 0).Select(n => n.Item).OfType<Views.Utilitare.ArticolImp>().ToArray();
            var lapte = Assert.Single(rows);
            Assert.Equal("Lapte", lapte.Denumire);
            // VAT index 1 resolves to 19, and department 7 shows as '-'.
            Assert.Equal(19, lapte.Tva);
            Assert.Equal("-", lapte.DenDep);
        }
    }
}
