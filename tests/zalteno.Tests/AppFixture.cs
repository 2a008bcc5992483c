// Starts the real app on the stand-in phone (stubs/Host) on a fresh profile, and walks the
// first-run setup and the login the way a user does, for the tests of each area. The setup is
// walked once per test process; the other tests start from a copy of the profile it left.
using System;
using System.Data;
using System.IO;
using Host;
using Microsoft.Data.Sqlite;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace zalteno.Tests
{
    public static class TestApp
    {
        public const string AdminPass = "parola1";

        /// <summary>The one profile folder of the test process (the database path is fixed at first use).</summary>
        public static readonly string Profile = Directory.CreateTempSubdirectory("zalteno-tests").FullName;

        static TestApp()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Profile);
        }

        /// <summary>A new install: empties the profile folder and starts the app.</summary>
        public static Phone Start(bool tablet = false)
        {
            Empty();
            return Phone.Start(() => new zalteno.App(), tablet);
        }

        static void Empty()
        {
            // The previous app's pooled connections would keep the deleted database open.
            SqliteConnection.ClearAllPools();
            foreach (var f in Directory.GetFiles(Profile)) File.Delete(f);
            foreach (var d in Directory.GetDirectories(Profile)) Directory.Delete(d, true);
        }

        /// <summary>A new install walked through the first-run setup: the user list shows
        /// (unless confirm, the password typed again, differs). With vat rates A..E, a VAT payer.</summary>
        public static Phone Walk(bool tablet = false, string confirm = AdminPass, params string[] vat)
        {
            var phone = Start(tablet);
            phone.Type("CIF", "RO123456");
            phone.Tap("Continua");
            phone.Type("Denumire Societate", "Magazin Test SRL");
            phone.Type("NR.Reg.Com", "J40/1/2020");
            phone.Type("Judet", "Ilfov");
            phone.Type("Localitate", "Otopeni");
            phone.Type("Adresa", "Str. Mare 1");
            phone.Type("Telefon", "0722000000");
            phone.Type("Email", "test@magazin.ro");
            if (vat.Length > 0) phone.Toggle("platitor de tva");
            for (int i = 0; i < vat.Length; i++) phone.Type("TVA " + (char)('A' + i), vat[i]);
            phone.Tap("Continua");
            phone.Type("Nume", "Pop");
            phone.Type("Prenume", "Ion");
            phone.Type("Parola", AdminPass);
            phone.Type("Verificare parola", confirm);
            phone.Tap("Finalizeaza");
            return phone;
        }

        /// <summary>A copy of the profile as Walk leaves it, made once per test process.</summary>
        static string ready;

        /// <summary>The app set up as Walk does, started from the ready copy of the profile: the user list shows.</summary>
        public static Phone Setup(bool tablet = false)
        {
            if (ready == null)
            {
                Walk().Dispose();
                SqliteConnection.ClearAllPools();
                var copy = Directory.CreateTempSubdirectory("zalteno-ready").FullName;
                Copy(Profile, copy);
                ready = copy;
            }
            Empty();
            Copy(ready, Profile);
            return Phone.Start(() => new zalteno.App(), tablet);
        }

        static void Copy(string from, string to)
        {
            foreach (var d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(Path.Combine(to, Path.GetRelativePath(from, d)));
            foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(f, Path.Combine(to, Path.GetRelativePath(from, f)));
        }

        /// <summary>Setup, then (after prepare, e.g. test data) the administrator logs in: the shell shows.</summary>
        public static Phone Login(bool tablet = false, Action prepare = null)
        {
            var phone = Setup(tablet);
            prepare?.Invoke();
            LogIn(phone);
            return phone;
        }

        /// <summary>Picks the user on the user list and types the password.</summary>
        public static void LogIn(Phone phone, string user = "Pop Ion", string pass = AdminPass)
        {
            phone.Pick("LvUtilizatori", Row(phone, user));
            phone.Type("Parola", pass);
            phone.Tap("INTRA");
        }

        /// <summary>Index of the user list's row that shows the text.</summary>
        public static int Row(Phone phone, string text)
        {
            foreach (var n in phone.Nodes())
                if (n.List != null && n.List.StyleId == "LvUtilizatori" && n.Text != null && n.Text.Contains(text))
                    return n.Row;
            throw new PhoneException("no row " + text);
        }

        public static string DbPath => Path.Combine(Profile, "dlsposmobile.db");

        /// <summary>Reads the app's database.</summary>
        public static DataTable Query(string sql)
        {
            using var con = new SqliteConnection("Data Source=" + DbPath);
            con.Open();
            using var cmd = new SqliteCommand(sql, con);
            var dt = new DataTable();
            dt.Load(cmd.ExecuteReader());
            return dt;
        }

        /// <summary>Changes the app's database (data a test puts in beforehand).</summary>
        public static void Exec(string sql)
        {
            using var con = new SqliteConnection("Data Source=" + DbPath);
            con.Open();
            using var cmd = new SqliteCommand(sql, con);
            cmd.ExecuteNonQuery();
        }
    }
}
