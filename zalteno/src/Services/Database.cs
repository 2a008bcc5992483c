/*
 * Creates, upgrades and queries the app's local SQLite database file, and backs it up and restores
 * it. The constructor picks the file path for the platform. It then starts an unawaited sequence:
 * if the file is missing, every table, seed row and index is created; next, the stored schema
 * version is read; last, the file size is measured. Each query method opens its own connection
 * from the stored connection string, runs the statement and closes the connection. Errors raised
 * while a statement runs are written to a daily log file instead of being thrown, and the method
 * returns false, 0 or the table as loaded. Passwords are hashed by CreatePass and checked by
 * GetLogin, and IntretinereDb routes maintenance requests to the backup and restore routines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using zalteno.Models;
using Xamarin.Forms;

namespace zalteno.Services
{
    /// <summary>
    /// The path, schema version and size fields are static, so every instance shares them and each
    /// new instance rewrites them when it starts up.
    /// </summary>
    public class Database

    {
        public SqliteConnection connection;
        /// <summary>
        /// Location of the database file under the roaming ApplicationData folder. The constructor
        /// moves it to LocalApplicationData on UWP, and the file-existence check, the size
        /// measurement, backup and restore all read this value.
        /// </summary>
        static string PATHDB = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dlsposmobile.db");
        /// <summary>
        /// Assembly version as a string. It is written into pos_set.version when a fresh database
        /// is seeded.
        /// </summary>
        static string VERSION = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Schema version held in memory. It is 132 for a fresh file, is replaced by
        /// pos_set.dbversion in UpgradeDb, and is stepped to 133 there when it reads 132. Backup
        /// file names embed it, and restore compares against it.
        /// </summary>
        static int DBVERSION = 132;
        /// <summary>
        /// Stays at "1 B" until SetDbSize has measured the file.
        /// </summary>
        static string DBSIZE = "1 B";
        /// <summary>
        /// Connection string that every query method opens a new SqliteConnection from. It must
        /// name the same file as PATHDB, which is why the constructor rewrites both together.
        /// </summary>
        private string dbloc = "Data Source=" + System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dlsposmobile.db");
        /// <summary>
        /// Because ChekStart is not awaited, a read made right after construction can still return
        /// 132 before UpgradeDb has run.
        /// </summary>
        public static int GetDBVersion { get => DBVERSION; }
        /// <summary>
        /// Returns "1 B" until the startup sequence reaches SetDbSize.
        /// </summary>
        public static string GetDBSize { get => DBSIZE; }

        /// <summary>
        /// The constructor returns as soon as ChekStart reaches its first await. Table creation,
        /// upgrade and size measurement finish later on their own, so code that queries straight
        /// after `new Database()` can run before the tables exist.
        /// </summary>
        public Database()
        {
            // On UWP, PATHDB and dbloc are changed together. Existence checks, size, backup and
            // restore use PATHDB, while queries use dbloc, so changing only one would split them
            // across two files.
            if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
            {
                PATHDB = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "dlsposmobile.db");
                dbloc = "Data Source=" + PATHDB;
            }
            ChekStart();
        }

        /// <summary>
        /// Startup order matters. Creation must come first so that UpgradeDb finds the pos_set row
        /// to read. The size is measured last so that it reflects the created or existing file.
        /// </summary>
        private async void ChekStart()
        {
            // The existence check runs before any connection is opened. Opening a
            // Microsoft.Data.Sqlite connection in its default mode creates an empty file, and that
            // empty file would then skip creation.
            if (!File.Exists(PATHDB))
            {
                // Runs only for a file that does not exist yet. An existing file, even one missing
                // tables, is never re-created here.
                await this.CreateDb();
            }
            // Runs on every start, for both a freshly created file and an existing one.
            await this.UpgradeDb();
            SetDbSize();
        }

        /// <summary>
        /// Builds a fresh database in a fixed order: tables, then seed rows, then new passwords for
        /// the three built-in accounts, then indexes. Each statement goes through ExecQueryInstall
        /// on its own connection, so a failing statement is logged and the ones after it still run.
        /// </summary>
        private async Task CreateDb()
        {
            // The preference is set to today's date plus 30 days, written as yyyy-MM-dd. That
            // format sorts and compares correctly as plain text.
            string Key = "DataLicenta";
            System.DateTime di = System.DateTime.Now;
            di = di.AddDays(30);
            Preferences.Set(Key, di.ToString("yyyy-MM-dd"));

            // The TEXT(n) and INTEGER(n) sizes throughout these statements are type names to
            // SQLite and do not limit stored length. In adm_acces, ordine is UNIQUE, so two access
            // rows cannot share a position value. The seed rows build it as parent id times 100
            // plus a position, for example master 309 with position 1 giving 30901.
            string adm_acces = "CREATE TABLE adm_acces ( id INTEGER PRIMARY KEY AUTOINCREMENT, nume TEXT(250), info TEXT(250), poza TEXT,tip TEXT(1) DEFAULT 'a',level INTEGER(1) DEFAULT 1,ordine INTEGER UNIQUE ,master INTEGER,btn_id TEXT(30),activ INTEGER(1) DEFAULT 1,a INTEGER(1) DEFAULT 0,w INTEGER(1) DEFAULT 0,x INTEGER(1) DEFAULT 1,y INTEGER(1) DEFAULT 1,z INTEGER(1) DEFAULT 1);";
            // adm_nomenc holds typed lookup lists, where tip groups the rows (UM, CONTURI,
            // TIPPLATIPOS, COTE TVA and others in the seeds). The seeds for this table use INSERT
            // OR REPLACE, so running them again overwrites rows with the same id instead of
            // failing.
            string adm_nomenc = "CREATE TABLE adm_nomenc ( id INTEGER PRIMARY KEY AUTOINCREMENT,denumire TEXT(100),valoare TEXT(100),tip TEXT(40),selectat INTEGER(1) DEFAULT 0,id_firma INTEGER(5) DEFAULT 1,is_opt INTEGER(1) DEFAULT 0,disabled INTEGER(1) DEFAULT 0,culoare TEXT(7));";
            string adm_gestiune = "CREATE TABLE adm_gestiune ( id INTEGER PRIMARY KEY AUTOINCREMENT,denumire TEXT(100),id_firma INTEGER(5) DEFAULT 1,status INTEGER(1) DEFAULT 1,tip INTEGER(1) DEFAULT 0);";
            string adm_locatii = "CREATE TABLE adm_locatii ( id INTEGER PRIMARY KEY AUTOINCREMENT,denumire TEXT(100),adresa TEXT(150),idfirma INTEGER(5) DEFAULT 1,idgest INTEGER(9) DEFAULT 1,inactiva INTEGER(1) DEFAULT 0);";
            string adm_printers = "CREATE TABLE adm_printers ( id INTEGER PRIMARY KEY AUTOINCREMENT,tip TEXT(50),model TEXT(30),conex TEXT(150),paper TEXT(100),inuse INTEGER(1) DEFAULT 1,isfiscal INTEGER(1) DEFAULT 0);";
            // A new adm_serii row defaults to the range 1 to 999999999 with its current number at
            // 1.
            string adm_serii = "CREATE TABLE adm_serii ( idserie INTEGER PRIMARY KEY AUTOINCREMENT,id_emitent INTEGER(5) DEFAULT 1,serie TEXT(6),tipact TEXT(20),startserie INTEGER(9) DEFAULT 1,endserie INTEGER(9) DEFAULT 999999999,curentserie INTEGER(9) DEFAULT 1,idgest INTEGER(9) DEFAULT 1,idstatie INTEGER(9) DEFAULT 1,status INTEGER(1) DEFAULT 1,is_fisc INTEGER(1) DEFAULT 1,tip TEXT(20) DEFAULT 'Facturi');";
            string adm_servicii = "CREATE TABLE adm_servicii ( id INTEGER PRIMARY KEY AUTOINCREMENT,denumire TEXT(50),cont_in TEXT(20),cont_dif TEXT(20),cont_che TEXT(20),cont_ie TEXT(20),cont_neex TEXT(20),aprov INTEGER(1) DEFAULT 0,consum INTEGER(1) DEFAULT 0,vandab INTEGER(1) DEFAULT 0,produs INTEGER(1) DEFAULT 0,nestocat INTEGER(1) DEFAULT 0,forinv INTEGER(1) DEFAULT 0,inuse INTEGER(1) DEFAULT 1);";
            // Only id, tva and tvaincasare are seeded for row 1, so the other columns take their
            // defaults, for example capital 200, idgest 1 and numegest 'DEPOZIT'. GetInfoGen reads
            // this row.
            string adm_societate = "CREATE TABLE adm_societate ( id INTEGER PRIMARY KEY AUTOINCREMENT,denumire TEXT(150),cui TEXT(13),nrreg TEXT(40),tva INTEGER(1) DEFAULT 0,tvaincasare INTEGER(1) DEFAULT 0,cont TEXT(50),banca TEXT(100),capital DOUBLE DEFAULT 200,judet TEXT(40),oras TEXT(60),adresa TEXT(250),telefon TEXT(10),email TEXT(80),reprezentant TEXT(60),functia TEXT(40),sermf TEXT(5),idgest INTEGER(9) DEFAULT 1,numegest TEXT(40) DEFAULT 'DEPOZIT');";
            // username and email are NOT NULL UNIQUE, so inserting a second account with either
            // value already in use fails. salt1 and salt2 hold the six-character salts that
            // CreatePass reads back, and password holds its Base64 digest.
            string adm_utilizatori = "CREATE TABLE adm_utilizatori ( id INTEGER PRIMARY KEY AUTOINCREMENT,username TEXT(60) NOT NULL UNIQUE,nume TEXT(50),prenume TEXT(50),password TEXT(150),acces TEXT,email TEXT(100) NOT NULL UNIQUE,level TEXT(1) DEFAULT 'a',ban INTEGER(1) DEFAULT 0,data_nasterii TEXT(10),sex TEXT(15) DEFAULT 'Barbat',telefon TEXT(10),avatar TEXT(100),act_serie TEXT(4),act_nr TEXT(8),act_elib TEXT(40),act_data TEXT(10),act_cnp TEXT(13),digi_pass TEXT(40),salt1 TEXT(10),salt2 TEXT(10),idanaf TEXT(4));";
            string adm_options = "CREATE TABLE adm_options ( id INTEGER PRIMARY KEY AUTOINCREMENT,rundemo INTEGER(1) DEFAULT 0,runservice INTEGER(1) DEFAULT 0,userid INTEGER(1) DEFAULT 0,userlevel TEXT(1) DEFAULT 'a',levelname TEXT(60) DEFAULT 'Operator',levelid INTEGER(1) DEFAULT 0);";
            string adm_terti = "CREATE TABLE adm_terti ( id INTEGER PRIMARY KEY AUTOINCREMENT,nume TEXT(50) DEFAULT '',prefix TEXT(5) DEFAULT '',activ INTEGER(1) DEFAULT 1,idfirma INTEGER DEFAULT 1);";
            // Holds a single settings row, id 1, which UpgradeDb reads for dbversion and
            // GetInfoGen reads for licenta. The dbversion default of 132 matches the starting
            // value of DBVERSION.
            string pos_set = "CREATE TABLE pos_set ( id INTEGER PRIMARY KEY AUTOINCREMENT,nrpos INTEGER(9) DEFAULT 1,modlucru TEXT(50) DEFAULT 'INDEPENDENT',skin TEXT(20) DEFAULT 'MODERN',interfata TEXT(30) DEFAULT 'FAST FOOD',tipinter TEXT(30) DEFAULT 'COMENZI',exitpc INTEGER(1) DEFAULT 0,locdb TEXT(250),locback TEXT(250),showdet INTEGER(1) DEFAULT 1,showpic INTEGER(1) DEFAULT 1,showstoc INTEGER(1) DEFAULT 1,isdisplay INTEGER(1) DEFAULT 0,timpindisp INTEGER(4) DEFAULT 30,timpslidedis INTEGER(4) DEFAULT 20,identif TEXT(32) DEFAULT '',licenta TEXT(24) DEFAULT '',remotedb TEXT(100) DEFAULT '',lastupdate TEXT(24) DEFAULT '2010-01-01 00:00:00',version TEXT(24) DEFAULT '1.0.32',dbversion INTEGER(9) DEFAULT 132,offisc INTEGER(1) DEFAULT 0,nrlinii INTEGER(2) DEFAULT 4,nrrand INTEGER(2) DEFAULT 4,nrdep INTEGER(29) DEFAULT 7);";
            // When an integer-like string such as the seed's '3999' is written to an INTEGER
            // column like portconex, SQLite stores it as an integer by type affinity.
            string adm_echipamente = "CREATE TABLE adm_echipamente ( id INTEGER PRIMARY KEY AUTOINCREMENT,tip TEXT(30),model TEXT(30),conex TEXT(20) DEFAULT 'WIFI',port TEXT(10) DEFAULT '',viteza INTEGER(6) DEFAULT 115200,isfisc INTEGER(1) DEFAULT 0,modprint INTEGER(1) DEFAULT 0,modlucru TEXT DEFAULT '',ipcasa TEXT(100) DEFAULT '',parola TEXT(10) DEFAULT '',portconex INTEGER(6) DEFAULT 9100,portblue TEXT(60) DEFAULT '');";
            // nume is NOT NULL UNIQUE and cod is UNIQUE with a default of 0, so each client needs
            // its own name and its own cod. Two rows left at the default cod collide. ArrKeys
            // later adds a unique index on (iddls, idfirma).
            string cli_catalog = "CREATE TABLE cli_catalog ( id INTEGER PRIMARY KEY AUTOINCREMENT,nume TEXT(150) NOT NULL UNIQUE,status INTEGER(1) DEFAULT 0,tipcli TEXT(5) DEFAULT 'SC',cod INTEGER(13) UNIQUE DEFAULT 0,NrReg TEXT(25) DEFAULT '',adresa TEXT(100) DEFAULT '',oras TEXT(40) DEFAULT '',judet TEXT(40) DEFAULT '',tara TEXT(2) DEFAULT 'RO',lat DOUBLE DEFAULT 0,lng DOUBLE DEFAULT 0,codpostal INTEGER(6) DEFAULT 0,telefon TEXT(10) DEFAULT '',email TEXT(100) DEFAULT '',discount DOUBLE DEFAULT 0,codcli TEXT(128) DEFAULT '',cont TEXT(50) DEFAULT '',banca TEXT(100) DEFAULT '',agent INTEGER(9) DEFAULT 3,reprezentant TEXT(70) DEFAULT '',functie TEXT(50) DEFAULT '',obs TEXT,tva INTEGER(1) DEFAULT 0,istva INTEGER(1) DEFAULT 0,ismaster INTEGER(1) DEFAULT 0,id_ext TEXT(20) DEFAULT '',sold DOUBLE DEFAULT 0,isdist INTEGER(1) DEFAULT 0,identifanaf TEXT(4) DEFAULT '',idfirma INTEGER(5) DEFAULT 1,iddls INTEGER);";
            string cli_sec = "CREATE TABLE cli_sec ( id INTEGER PRIMARY KEY AUTOINCREMENT,idcl INTEGER,adresa TEXT(100) DEFAULT '',oras TEXT(40) DEFAULT '',judet TEXT(40) DEFAULT '',lat DOUBLE DEFAULT 0,lng DOUBLE DEFAULT 0,reprezentant TEXT(70) DEFAULT '',functie TEXT(50) DEFAULT '',telefon TEXT(10) DEFAULT '',email TEXT(100) DEFAULT '',cont TEXT(50) DEFAULT '',banca TEXT(100) DEFAULT '',discount DOUBLE DEFAULT 0,obs TEXT,agent INTEGER(9) DEFAULT 3,status INTEGER(1) DEFAULT 0,idfirma INTEGER(5) DEFAULT 1,iddls INTEGER);";
            // The supplier catalogue applies the same nume and cod uniqueness rules as
            // cli_catalog.
            string furn_catalog = "CREATE TABLE furn_catalog ( id INTEGER PRIMARY KEY AUTOINCREMENT,nume TEXT(150) NOT NULL UNIQUE,oras TEXT(40) DEFAULT '',judet TEXT(40) DEFAULT '',tara TEXT(2) DEFAULT 'RO',telefon TEXT(10) DEFAULT '',email TEXT(100) DEFAULT '',cod INTEGER(13) UNIQUE DEFAULT 0,NrReg TEXT(25) DEFAULT '',cont TEXT(50) DEFAULT '',banca TEXT(100) DEFAULT '',adresa TEXT(100) DEFAULT '',obs TEXT,inactiv INTEGER(1) DEFAULT 0,istva INTEGER(1) DEFAULT 0,istvainc INTEGER(1) DEFAULT 0,id_ext TEXT(20) DEFAULT '',sold DOUBLE DEFAULT 0,isdist INTEGER(1) DEFAULT 0,lat DOUBLE DEFAULT 0,lng DOUBLE DEFAULT 0,idfirma INTEGER(5) DEFAULT 1,iddls INTEGER);";
            string dep_def = "CREATE TABLE dep_def ( id INTEGER PRIMARY KEY AUTOINCREMENT,denumire TEXT(100),rand INTEGER,coloana INTEGER,pozitie INTEGER,alias TEXT(50) DEFAULT '',idfirma INTEGER(5) DEFAULT 1,iddls INTEGER);";
            string dep_item = "CREATE TABLE dep_item ( id INTEGER PRIMARY KEY AUTOINCREMENT,idart INTEGER,idraft INTEGER,cant DOUBLE,idfirma INTEGER(5) DEFAULT 1,iddls INTEGER);";
            string inv_inventar = "CREATE TABLE inv_inventar ( id INTEGER PRIMARY KEY AUTOINCREMENT,dataDesc TEXT(20) DEFAULT '',dataInch TEXT(20) DEFAULT '',tip INTEGER(1) DEFAULT 0,coloana INTEGER,vS DOUBLE,cS DOUBLE,nrold INTEGER,idoper INTEGER DEFAULT 3,tipmag INTEGER,firma INTEGER(6) DEFAULT 1,gest INTEGER DEFAULT 1,posinv INTEGER,look_dep TEXT DEFAULT '',look_cat TEXT(100) DEFAULT '',vsi DOUBLE,csi DOUBLE,stare INTEGER(1) DEFAULT 0,numeop TEXT(100) DEFAULT '',ordordonator TEXT(100) DEFAULT '',fun_ord TEXT(100) DEFAULT '',gestionar TEXT(100) DEFAULT '',presedinte TEXT(100) DEFAULT '',secretar TEXT(100) DEFAULT '',membrii TEXT(100) DEFAULT '',isdirty INTEGER(1) DEFAULT 0,dateIns TEXT(20) DEFAULT '',dateUpd TEXT(20) DEFAULT '',idfirma INTEGER(5) DEFAULT 1,iddls INTEGER);";
            string inv_items = "CREATE TABLE inv_items ( id INTEGER PRIMARY KEY AUTOINCREMENT,idinv INTEGER,idart INTEGER,den TEXT(128) DEFAULT '',pret DOUBLE,um TEXT(3) DEFAULT 'BUC',tva DOUBLE,exp INTEGER,stoc DOUBLE,stocinv DOUBLE,iddep INTEGER,dep TEXT(20) DEFAULT '',isdirty INTEGER,pretach DOUBLE,pretachtva DOUBLE,created_at TEXT(20) DEFAULT '',updated_at TEXT(20) DEFAULT '',idfirma INTEGER(5) DEFAULT 1,iddls INTEGER);";
            string art_atribute = "CREATE TABLE art_atribute ( id INTEGER PRIMARY KEY AUTOINCREMENT,nume TEXT(100) DEFAULT '',master INTEGER,level INTEGER,dateIns TEXT(20) DEFAULT '',dateUpd TEXT(20) DEFAULT '',idfirma INTEGER(5) DEFAULT 1,iddls INTEGER);";
            string art_catalog = "CREATE TABLE art_catalog ( id INTEGER PRIMARY KEY AUTOINCREMENT,denumire TEXT(128) DEFAULT '',descriere TEXT,UM TEXT(3) DEFAULT 'BUC',UM_alt TEXT(3) DEFAULT 'BUC',cantUmAlt DOUBLE,use_um_alt INTEGER(1) DEFAULT 0,UM_apr TEXT(3) DEFAULT 'BUC',cantApr DOUBLE,stocReal DOUBLE,adaos DOUBLE,departament TEXT(50) DEFAULT '-',iddep INTEGER DEFAULT 1,TVA DOUBLE,pret_ach DOUBLE,pret DOUBLE,pret_nou DOUBLE,moneda TEXT(3) DEFAULT 'RON',vandabil INTEGER(1) DEFAULT 1,discount DOUBLE,cant_disc DOUBLE,scos_vanare INTEGER(1) DEFAULT 1,fractionabil INTEGER(1) DEFAULT 0,lastfurn INTEGER,exc_com INTEGER(1) DEFAULT 0,exc_disc INTEGER(1) DEFAULT 0,cod_cont TEXT(10) DEFAULT '371',den_cont TEXT(40) DEFAULT 'MARFURI',cod_ext TEXT(20) DEFAULT '',garantie INTEGER(5) DEFAULT 0,timbru_verde INTEGER(1) DEFAULT 0,val_timbru DOUBLE,timbruinpret INTEGER(1) DEFAULT 1,isfisc INTEGER(1) DEFAULT 0,anafinf TEXT DEFAULT '',idreteta INTEGER,alias INTEGER,isambal INTEGER(1) DEFAULT 0,distrId INTEGER,idlocatie INTEGER,weight DOUBLE,netweight DOUBLE,favorit INTEGER(1) DEFAULT 0,idfirma INTEGER(5) DEFAULT 0,iddls INTEGER);";
            // cod is NOT NULL UNIQUE on its own, which is stricter than the (cod, idfirma) unique
            // index added in ArrKeys. A code can therefore appear only once across all idfirma
            // values.
            string art_coduri = "CREATE TABLE art_coduri ( id INTEGER PRIMARY KEY AUTOINCREMENT,artnr INTEGER,tip_cod TEXT(20) DEFAULT 'EAN13',cod TEXT(128) NOT NULL UNIQUE DEFAULT '',dateIns TEXT(20) DEFAULT '',dateUpd TEXT(20) DEFAULT '',idfirma INTEGER(5) DEFAULT 1,iddls INTEGER);";
            // The single seeded department has iddls 1 and idfirma 1, which satisfies the unique
            // (iddls, idfirma) index that is created after seeding.
            string art_dep = "CREATE TABLE art_dep ( id INTEGER PRIMARY KEY AUTOINCREMENT,nume TEXT(30) DEFAULT '',master INTEGER,nivel INTEGER(3) DEFAULT 0,protect INTEGER(1) DEFAULT 0,disabled INTEGER(1) DEFAULT 0,iscat INTEGER(1) DEFAULT 0,tip INTEGER(1) DEFAULT 0,dateIns TEXT(20) DEFAULT '',dateUpd TEXT(20) DEFAULT '',idfirma INTEGER(5) DEFAULT 1,iddls INTEGER);";
            string art_pret_sec = "CREATE TABLE art_pret_sec ( id INTEGER PRIMARY KEY AUTOINCREMENT,idart INTEGER,idnom INTEGER,idcont INTEGER,denzona TEXT(50) DEFAULT '',pret DOUBLE,tva DOUBLE,prettva DOUBLE,isactiv INTEGER(1) DEFAULT 1,dateIns TEXT(20) DEFAULT '',dateUpd TEXT(20) DEFAULT '',idfirma INTEGER(5) DEFAULT 1,iddls INTEGER);";
            string art_pret_neg = "CREATE TABLE art_pret_neg ( id INTEGER PRIMARY KEY AUTOINCREMENT,idart INTEGER,idfurn INTEGER,pret DOUBLE,cantitate DOUBLE,datastart TEXT(20) DEFAULT '',dataend TEXT(20) DEFAULT '',tipop INTEGER(1) DEFAULT 0,dateIns TEXT(20) DEFAULT '',dateUpd TEXT(20) DEFAULT '',idfirma INTEGER(5) DEFAULT 1,iddls INTEGER);";
            string art_serii = "CREATE TABLE art_serii ( id INTEGER PRIMARY KEY AUTOINCREMENT,dateIns TEXT(20) DEFAULT '',serie TEXT(100) DEFAULT '',idart INTEGER,idrec INTEGER,idra INTEGER,folosit INTEGER(1) DEFAULT 0,tipuse INTEGER(2) DEFAULT 0,iduse INTEGER,idcli INTEGER,tipins INTEGER(1) DEFAULT 0,dateUpd TEXT(20) DEFAULT '',idfirma INTEGER(5) DEFAULT 1,iddls INTEGER);";
            string pos_bonuri = "CREATE TABLE pos_bonuri ( id INTEGER PRIMARY KEY AUTOINCREMENT,nrpos INTEGER,nrz INTEGER(4) DEFAULT 0,nrbon INTEGER(5) DEFAULT 0,valoare DOUBLE,tva DOUBLE,total DOUBLE,tipdisc INTEGER,discount DOUBLE,discv DOUBLE,discp DOUBLE,databon TEXT(20) DEFAULT '',nui TEXT(20) DEFAULT '',idgest INTEGER DEFAULT 1,idop INTEGER DEFAULT 1,stare INTEGER(1) DEFAULT 0,descarcat INTEGER(1) DEFAULT 0,cifcli TEXT(13) DEFAULT '',idcli INTEGER,idliv INTEGER,iddls INTEGER);";
            string pos_bon_art = "CREATE TABLE pos_bon_art ( id INTEGER PRIMARY KEY AUTOINCREMENT,idbon INTEGER,idart INTEGER,denumire TEXT(128) DEFAULT '',codart TEXT(128) DEFAULT '',um TEXT(3) DEFAULT 'BUC',pretfaratva DOUBLE,pretvanzare DOUBLE,cant DOUBLE,tva DOUBLE,valftva DOUBLE,valtva DOUBLE,valtotal DOUBLE,valuta INTEGER,tipdisc INTEGER(1) DEFAULT 0,discount DOUBLE,disc_val DOUBLE,disc_proc DOUBLE,pret_catalog DOUBLE,idgest INTEGER,isvoid INTEGER(1) DEFAULT 0,iddep INTEGER,isprint INTEGER(1) DEFAULT 0,imgart TEXT(100) DEFAULT '',info TEXT(255) DEFAULT '',iddls INTEGER);";
            string pos_bon_plati = "CREATE TABLE pos_bon_plati ( id INTEGER PRIMARY KEY AUTOINCREMENT,idbon INTEGER,tipplata INTEGER(2) DEFAULT 0,valoare DOUBLE,iddls INTEGER);";
            string pos_inchideri = "CREATE TABLE pos_inchideri ( id INTEGER PRIMARY KEY AUTOINCREMENT,nrpos INTEGER,nrz INTEGER(4) DEFAULT 0,c1 DOUBLE,c2 DOUBLE,c3 DOUBLE,c4 DOUBLE,c5 DOUBLE,c6 DOUBLE,c7 DOUBLE,dat TEXT(20) DEFAULT '',void INTEGER,voidv DOUBLE,cif INTEGER,cifv DOUBLE,bon INTEGER,bonv DOUBLE,tp0 DOUBLE,tp1 DOUBLE,tp2 DOUBLE,tp3 DOUBLE,tp4 DOUBLE,tp5 DOUBLE,tp6 DOUBLE,tp7 DOUBLE,tp8 DOUBLE,sumeC INTEGER,sumeV DOUBLE,idop INTEGER,isok INTEGER(1),issend INTEGER(1),descarcat INTEGER(1),nrdisc INTEGER,valdisc DOUBLE,dateIns TEXT(20) DEFAULT '',dateUpd TEXT(20) DEFAULT '',idfirma INTEGER DEFAULT 1,iddls INTEGER);";
            string pos_mese = "CREATE TABLE pos_mese ( id INTEGER PRIMARY KEY AUTOINCREMENT,nume TEXT(20) DEFAULT '',capacitate INTEGER(2) DEFAULT 4,stare INTEGER(1) DEFAULT 0,idbon INTEGER,oraocupare TEXT(20) DEFAULT '',ospatar INTEGER,dateIns TEXT(20) DEFAULT '',dateUpd TEXT(20) DEFAULT '',idfirma INTEGER DEFAULT 1,iddls INTEGER);";
            string pos_mese_osp = "CREATE TABLE pos_mese_osp ( id INTEGER PRIMARY KEY AUTOINCREMENT,idmasa INTEGER,idop INTEGER);";
            string reg_casa = "CREATE TABLE reg_casa ( id INTEGER PRIMARY KEY AUTOINCREMENT,data TEXT(20) DEFAULT '',iddoc INTEGER,nrdoc TEXT(30) DEFAULT '',idfor INTEGER,issec INTEGER,numefor TEXT(128) DEFAULT '',suma DOUBLE,idutil INTEGER,valuta TEXT(3) DEFAULT 'RON',suma_val DOUBLE,curs_val DOUBLE,exp TEXT(255) DEFAULT '',cod_c TEXT(16) DEFAULT '',cod_d TEXT(16) DEFAULT '',tip INTEGER(2) DEFAULT 1,scadent TEXT(20) DEFAULT '',dobanda DOUBLE,anulat INTEGER(1),idgest INTEGER,idcont INTEGER,isstorno INTEGER(1),dateIns TEXT(20) DEFAULT '',dateUpd TEXT(20) DEFAULT '',idfirma INTEGER DEFAULT 1,iddls INTEGER);";
            string reg_miscari = "CREATE TABLE reg_miscari ( id INTEGER PRIMARY KEY AUTOINCREMENT,data TEXT(20) DEFAULT '',tipop INTEGER(2) DEFAULT 1,idfurn INTEGER,issec INTEGER,denumire TEXT(128) DEFAULT '',nract TEXT(30) DEFAULT '',dataact TEXT(20) DEFAULT '',scadenta TEXT(20) DEFAULT '',idop INTEGER DEFAULT 3,tipact INTEGER(2) DEFAULT 1,istva INTEGER(1) DEFAULT 0,istvainc INTEGER(1) DEFAULT 0,valtva DOUBLE,valact DOUBLE,valtot DOUBLE,tipplata TEXT(11) DEFAULT '5311',tipdisc INTEGER(1) DEFAULT 0,discount DOUBLE,procdisc DOUBLE,valdisc DOUBLE,achitat DOUBLE,status INTEGER(1) DEFAULT 1,idfirma INTEGER DEFAULT 1,idgest INTEGER DEFAULT 1,obs TEXT(255) DEFAULT '',isstorno INTEGER(1) DEFAULT 0,aviz INTEGER DEFAULT 0,dataaviz TEXT(20) DEFAULT '',nrnir INTEGER DEFAULT 0,inffact TEXT,isblocat INTEGER(1) DEFAULT 0,isbon INTEGER DEFAULT 0,idfrom INTEGER DEFAULT 0,dateIns TEXT(20) DEFAULT '',dateUpd TEXT(20) DEFAULT '',sendmobil INTEGER(1) DEFAULT 0,listmobile INTEGER(1) DEFAULT 0,iddls INTEGER);";
            string reg_miscari_itm = "CREATE TABLE reg_miscari_itm ( id INTEGER PRIMARY KEY AUTOINCREMENT,idrec INTEGER,cantdoc DOUBLE,cantfizica DOUBLE,pretach DOUBLE,pretachtva DOUBLE,pretvanz DOUBLE,valoare DOUBLE,valtva DOUBLE,valtot DOUBLE,pret_nou DOUBLE,actpret INTEGER(1) DEFAULT 0,denart TEXT(128) DEFAULT '',tvart DOUBLE,umart TEXT(3) DEFAULT 'BUC',tipdisc INTEGER(1) DEFAULT 0,discount DOUBLE,procdisc DOUBLE,valdisc DOUBLE,idgest INTEGER DEFAULT 1,isbloc INTEGER(1) DEFAULT 0,isstorno INTEGER(1) DEFAULT 0,istaxa INTEGER(1) DEFAULT 0,valtaxa DOUBLE,codcont TEXT(10) DEFAULT '371',idfirma INTEGER DEFAULT 1,iddls INTEGER);";
            string retete_reteta = "CREATE TABLE retete_reteta ( id INTEGER PRIMARY KEY AUTOINCREMENT,denumire TEXT(128) DEFAULT '',detalii TEXT(255) DEFAULT '',idart INTEGER,pretfinal DOUBLE,timpprep DOUBLE,cantitatea DOUBLE,tip INTEGER(1) DEFAULT 1,descarcare INTEGER(1) DEFAULT 0,maxsel INTEGER(2) DEFAULT 1,isauto INTEGER(1) DEFAULT 1,issent INTEGER(1) DEFAULT 0,idfirma INTEGER DEFAULT 1,iddls INTEGER);";
            string retete_art = "CREATE TABLE retete_art ( id INTEGER PRIMARY KEY AUTOINCREMENT,idreteta INTEGER,idart INTEGER,cantart DOUBLE,umart TEXT(20) DEFAULT 'BUC',pierdere DOUBLE,idfirma INTEGER DEFAULT 1,iddls INTEGER);";
            // idbon is NOT NULL UNIQUE, so each receipt id can have at most one card transaction
            // row. A second insert for the same idbon fails.
            string card_tranzactii = "CREATE TABLE card_tranzactii ( id INTEGER PRIMARY KEY AUTOINCREMENT,idbon INTEGER NOT NULL UNIQUE DEFAULT 0,suma DOUBLE,idtran TEXT(50) DEFAULT '',trans_result INTEGER(5) DEFAULT 0,trans_error INTEGER(5) DEFAULT 0,trans_data TEXT DEFAULT '');";

            // Seed rows use explicit ids so other code can rely on fixed rows: users 1 to 3, row 1
            // of pos_set, adm_options, adm_societate, adm_gestiune and adm_locatii, and department
            // 1. Apart from adm_nomenc they use plain INSERT, so a duplicate id fails and is
            // logged. In the adm_acces rows, master points at the parent id, level gives the
            // depth, and ordine follows the parent×100+position rule. The pos_set row embeds
            // VERSION and DBVERSION, which is still 132 here because UpgradeDb has not yet run.
            string[] ArrInsert =
              {
                    // Utilizatori
                    "INSERT INTO adm_utilizatori (id,nume,prenume,level,avatar,password,username,salt1,salt2,ban,email,act_cnp) VALUES (3,'Admin','Admin','x','','ZmI2OTM4ZTg1YjE1NjA4ZTlkZDhjMzc4OGI1NTg2YzA=','admin','M1go1U','c01oRr','0','admin@pos.example','1234567890123');",
                    "INSERT INTO adm_utilizatori (id,nume,prenume,level,avatar,password,username,salt1,salt2,ban,email,act_cnp) VALUES (1,'Serivice','Program','y','','MTk5Nzg0MDc4YmVhNjQ4OWYzZTZkNmY4MjU2MGNjMDE=','service','tOzA1I','EYVSmI','0','suport@pos.example','1234567890124');",
                    "INSERT INTO adm_utilizatori (id,nume,prenume,level,avatar,password,username,salt1,salt2,ban,email,act_cnp) VALUES (2,'Andrei','Marin','z','','N2Q2NDE2M2YwYjE1MmM5OGU2NzEyMmIzMDNjYjM1Nzc=','superadmin','lYe1N2','NGG1Mi','0','andrei.marin@pos.example','1234567890125');",
                    // Departamente
                    "INSERT INTO art_dep (id,nume,master,disabled,idfirma,iddls) VALUES ('1','-',0,0,1,1)",
                    // Servicii
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (1, 'Marfuri', '371', '378', '607', '707', '4428', 1, 0, 1, 0, 0, 1, 1);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (2, 'Materii prime', '301', '308', '601', '', '', 1, 1, 0, 0, 0, 1, 1);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (3, 'Materiale auxiliare', '3021', '', '6021', '', '', 1, 1, 0, 0, 0, 1, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (4, 'Produse finite', '345', '348', '711', '7015', '', 0, 0, 1, 1, 0, 1, 1);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (5, 'Ambalaje', '381', '388', '608', '708', '', 1, 0, 1, 1, 0, 1, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (6, 'Obiecte de inventar', '303', '', '603', '', '', 1, 0, 0, 0, 0, 1, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (7, 'Produse reziduale', '346', '348', '711', '703', '', 0, 0, 1, 1, 0, 1, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (8, 'Semifabricate', '341', '348', '711', '702', '', 0, 1, 1, 1, 0, 1, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (9, 'Amenajari provizorii', '323', '', '603', '', '', 1, 0, 0, 0, 0, 0, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (10, 'Mat. spre prelucrare', '8032', '', '999', '', '', 1, 0, 0, 0, 0, 1, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (11, 'Mat. in pastrare/consig.', '8033', '', '999', '', '', 1, 0, 0, 0, 0, 1, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (12, 'Discount financiar intrari', '767', '', '', '', '', 1, 0, 0, 0, 1, 0, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (13, 'Discount financiar iesiri', '667', '', '', '667', '', 0, 0, 1, 0, 1, 0, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (14, 'Combustibili ', '3022', '', '6022', '', '', 1, 1, 0, 0, 0, 1, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (15, 'Piese de schimb', '3024', '', '6024', '', '', 1, 1, 0, 0, 0, 1, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (16, 'Alte mat. consumabile', '3028', '', '6028', '', '', 1, 1, 0, 0, 0, 1, 1);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (17, 'Servicii vandute', '704', '', '', '704', '', 0, 0, 1, 0, 1, 1, 1);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (18, 'Discount comercial intrari', '609', '', '', '', '', 1, 0, 0, 0, 1, 0, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (19, 'Discount comercial iesiri', '709', '', '', '709', '', 0, 0, 1, 0, 1, 0, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (20, 'Avansuri', '4091', '', '', '419', '', 1, 0, 1, 0, 0, 1, 0);",
                    "INSERT INTO adm_servicii (id,denumire,cont_in,cont_dif,cont_che,cont_ie,cont_neex,aprov,consum,vandab,produs,nestocat,forinv,inuse) VALUES (99, 'Alte Cheltuieli', '600', '', '600', '', '', 1, 0, 0, 0, 0, 1, 0);",
                    // acces
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (309, 'GENERAL', 'Aces la setarile generale', 'F013', 'a', 1, 2001, 0, 'gen', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (310, 'PERIFERICE', 'Aces la setarile echipamentelor periferice', 'F24E', 'a', 1, 2002, 0, 'per', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (311, 'RAPOARTE', 'Aces la optiuniile de raportare', 'F03A', 'a', 1, 2003, 0, 'rap', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (312, 'NOMENCLATOARE', 'Aces la nomenclatoare', 'F022', 'a', 1, 2004, 0, 'nom', 1, 1, 1, 1, 0, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (313, 'SERVICE', 'Aces la functiile de servisare', 'F0AD', 'a', 1, 2005, 0, 'serv', 1, 1, 1, 1, 0, 0);",
                    // configurare
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (314, 'GENERAL', 'Aces la configurarea intrefetei de vanzare', 'GENERAL', 'a', 2, 30901, 309, 'gen', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (316, 'BAZA DE DATE', 'Aces la setariile bazei de date', 'GENERAL', 'a', 2, 30902, 309, 'db', 1, 1, 1, 1, 0, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (317, 'OPTIUNI', 'Aces la optiunile de vanzare', 'GENERAL', 'a', 2, 30903, 309, 'opt', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (318, 'LICENTA', 'Aces la setarile licentei', 'GENERAL', 'a', 2, 30904, 309, 'lic', 1, 1, 1, 1, 0, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (319, 'SOCIETATE', 'Aces la setarile societatii', 'GENERAL', 'a', 2, 30905, 309, 'soc', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (320, 'FISCAL', 'Aces la setarile echipamentului fiscal', 'GENERAL', 'a', 2, 31001, 310, 'pfis', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (321, 'CANTAR', 'Aces la setarile cantarului', 'GENERAL', 'a', 2, 31002, 310, 'pcan', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (322, 'SCANER', 'Aces la setarile scanerelor', 'GENERAL', 'a', 2, 31003, 310, 'psca', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (323, 'POS BANCAR', 'Aces la setarile pos-ului bancar', 'GENERAL', 'a', 2, 31004, 310, 'banca', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (324, 'IMPRIMANTE', 'Aces la setarile imprimantelor', 'GENERAL', 'a', 2, 31005, 310, 'pimp', 1, 1, 1, 1, 1, 0);",
                    //// rapoarte
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (325, 'FISCALE', 'Aces la rapoartele fiscala', 'GENERAL', 'a', 2, 31101, 311, 'rfisc', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (326, 'VANZARI', 'Aces la raportele de vanzari', 'GENERAL', 'a', 2, 31102, 311, 'rvan', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (327, 'ARTICOLE', 'Aces la raportele de vnzari articole', 'GENERAL', 'a', 2, 31103, 311, 'rart', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (328, 'DEPARTAMENTE', 'Aces la raportele de vanzari pe dapartamente', 'GENERAL', 'a', 2, 31104, 311, 'rdep', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (329, 'OPERATORI', 'Aces la raportele de vanzari pe operatori', 'GENERAL', 'a', 2, 31105, 311, 'rope', 1, 1, 1, 1, 1, 0);",
                    // nomenclatoare
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (330, 'ARTICOLE', 'Aces la nomenclatorul de articole', 'GENERAL', 'a', 2, 31201, 312, 'nart', 1, 1, 1, 1, 0, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (331, 'CLIENTI', 'Aces la nomenclatorul de clienti', 'GENERAL', 'a', 2, 31202, 312, 'ncli', 1, 1, 1, 1, 0, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (332, 'UTILIZATORI', 'Aces la nomenclatorul de utilizatori', 'GENERAL', 'a', 2, 31203, 312, 'nuti', 1, 1, 1, 1, 0, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (333, 'DEPARTAMENTE', 'Aces la nomenclatorul departamental', 'GENERAL', 'a', 2, 31204, 312, 'ndep', 1, 1, 1, 1, 0, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (334, 'UM', 'Aces la nomenclatorul de unitati de masura', 'GENERAL', 'a', 2, 31205, 312, 'num', 1, 1, 1, 1, 0, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (335, 'TERTI', 'Aces la nomenclatorul de livratori', 'GENERAL', 'a', 2, 31206, 312, 'terti', 1, 1, 1, 1, 0, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (336, 'TIP PLATI', 'Aces la setarile platilor acceptate', 'GENERAL', 'a', 2, 31207, 312, 'npla', 1, 1, 1, 1, 0, 0);",
                    //// service
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (337, 'IMPORT', 'Aces la modulul de import', 'GENERAL', 'a', 2, 31301, 313, 'simp', 1, 1, 1, 1, 0, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (338, 'EXPORT', 'Aces la modulul de export', 'GENERAL', 'a', 2, 31302, 313, 'sexp', 1, 1, 1, 1, 0, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (339, 'INTRETINERE', 'Aces la modulul de intretinere', 'GENERAL', 'a', 2, 31303, 313, 'sint', 1, 1, 1, 0, 0, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (340, 'CONTURI', 'Aces la setarile conturiilor de utilizatori', 'GENERAL', 'a', 2, 31304, 313, 'sico', 1, 1, 1, 1, 0, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (343, 'Raport X', 'Permite emiterea de Rapoarte Informative (Raport X)', 'F03A', 'x', 3, 33901, 339, 'RapX', 1, 1, 1, 1, 1, 1);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (344, 'Raport Z', 'Permite emiterea de Rapoarte Fiscale (Raport Z)', 'F03A', 'x', 3, 33902, 339, 'RapZ', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (345, 'Sume Sertar', 'Permite manipularea sumelor din sertar (Sume Sertar)', 'F03A', 'x', 3, 33903, 339, 'BtnSume', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (346, 'Copie Bon', 'Permite Emitere duplicat Bon (Copie Bon)', 'F03A', 'x', 3, 33904, 339, 'btnCopieBon', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (347, 'Void Selectat', 'Permite voidare articol Bon (Void Selectat)', 'F03A', 'x', 3, 33905, 339, 'BtnVoidArt', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (348, 'Discount Articol', 'Permite acordarea de discounturi la articol', 'F03A', 'x', 3, 33906, 339, 'discountBtn', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (349, 'Discount Total', 'Permite acordarea de discounturi la total', 'F03A', 'x', 3, 33907, 339, 'BtnDisc', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (350, 'Unire Mesa', 'Permite unirea de mese', 'F03A', 'x', 3, 33908, 339, 'joinBtn', 1, 1, 1, 1, 1, 1);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (351, 'Transfer Mesa', 'Permite transferul de mese', 'F03A', 'x', 3, 33909, 339, 'traBtn', 1, 1, 1, 1, 1, 1);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (352, 'Mesa Protocol', 'Permite deschidere masa protocol', 'F03A', 'x', 3, 33910, 339, 'protBtn', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (353, 'Anulare Bon', 'Permite anularea bonurilor', 'F03A', 'x', 3, 33911, 339, 'BtnAnulare', 1, 1, 1, 1, 1, 0);",
                    "INSERT INTO adm_acces (id, nume, info, poza, tip, level, ordine, master, btn_id, activ, z, y, x, w, a) VALUES (354, 'Deschidere Sertar', 'Permite deschiderea sertarului', 'F03A', 'x', 3, 33912, 339, 'BtnSertar', 1, 1, 1, 1, 1, 0);",
                    // nomenclatoare
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (5,'POS','3','APP',0);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (9,'Program','z','CONTURI',0);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (10,'Bucata','BUC','UM',0);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (11,'Litru','L','UM',0);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (12,'Metru','M','UM',0);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (13,'Kilogram','KG','UM',0);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (15,'Suport Program','y','CONTURI',0);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (16,'Admin','x','CONTURI',0);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (17,'Supervizor','w','CONTURI',0);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (18,'Operator','a','CONTURI',0);",
                    "INSERT OR REPLACE INTO adm_nomenc (id, denumire, valoare, tip, selectat, id_firma, is_opt) VALUES (110, 'CANTAR', 'CANTAR', 'TIPPERIFERICE', 0, 0, 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id, denumire, valoare, tip, selectat, id_firma, is_opt) VALUES (111, 'SCANER', 'SCANER', 'TIPPERIFERICE', 0, 0, 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id, denumire, valoare, tip, selectat, id_firma, is_opt) VALUES (112, 'IMPRIMANTA', 'IMPRIMANTA', 'TIPPERIFERICE', 1, 0, 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id, denumire, valoare, tip, selectat, id_firma, is_opt) VALUES (113, 'FACTURI', 'FACTURI', 'TIPIMPRIMANTE', 0, 0, 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id, denumire, valoare, tip, selectat, id_firma, is_opt) VALUES (114, 'NOTE', 'NOTE', 'TIPIMPRIMANTE', 0, 0, 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id, denumire, valoare, tip, selectat, id_firma, is_opt) VALUES (115, 'COMANDA', 'COMANDA', 'TIPIMPRIMANTE', 1, 0, 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id, denumire, valoare, tip, selectat, id_firma, is_opt) VALUES (116, 'SECTIE', 'SECTIE', 'TIPIMPRIMANTE', 0, 0, 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (190, 'tp0', 'NUMERAR', 'TIPPLATIPOS', 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (191, 'tp1', 'CARD', 'TIPPLATIPOS', 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (192, 'tp2', 'CREDIT', 'TIPPLATIPOS', 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (193, 'tp3', 'TICHETE MASA', 'TIPPLATIPOS', 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (194, 'tp4', 'TICHETE VALORICE', 'TIPPLATIPOS', 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (195, 'tp5', 'VOUCHER', 'TIPPLATIPOS', 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (196, 'tp6', 'PLATA MODERNA', 'TIPPLATIPOS', 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (197, 'tp7', 'AVANS IN NUMERAR', 'TIPPLATIPOS', 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (198, 'tp8', 'ALTE PLATI', 'TIPPLATIPOS', 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (199, 'tp9', 'DISCOUNT', 'TIPPLATIPOS', 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (200, 'tp10', 'DISCOUNT', 'TIPPLATIPOS', 1);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (201,'A','19.00','COTE TVA',0);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (202,'B','9.00','COTE TVA',0);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (203,'C','5.00','COTE TVA',0);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (204,'D','0.00','COTE TVA',0);",
                    "INSERT OR REPLACE INTO adm_nomenc (id,denumire,valoare,tip,is_opt) VALUES (205,'E','0.00','COTE TVA',0);",
                    "INSERT INTO adm_options (id,rundemo,runservice) VALUES (1,0,0);",
                    "INSERT INTO adm_gestiune (id,denumire,id_firma,status,tip) VALUES (1,'DEPOZIT',1,1,0);",
                    "INSERT INTO adm_locatii (id,denumire,adresa,idfirma,idgest,inactiva) VALUES (1,'Sediu Central','',1,1,0);",
                    "INSERT INTO adm_societate (id,tva,tvaincasare) VALUES (1,0,0);",
                    "INSERT INTO pos_set (id,version,dbversion) VALUES ('1','"+VERSION+"',"+DBVERSION.ToString()+");",
                    "INSERT INTO adm_echipamente (id,tip,conex,ipcasa,portconex,isfisc) VALUES ('1','DATECS','WIFI','192.168.100.252','3999',1)",

                 };

            // Indexes are built after the seed rows, so any seed data that broke a unique index
            // would make that CREATE fail and be logged rather than stop the install. SQLite
            // treats NULLs as distinct in unique indexes, so rows whose iddls is left NULL never
            // collide on (iddls, idfirma).
            string[] ArrKeys =
            {
                // inex art catalog
                "CREATE INDEX iddls_art_index ON art_catalog (iddls);",
                "CREATE INDEX idfirma_art_index ON art_catalog (idfirma);",
                "CREATE UNIQUE INDEX unique_idart_id ON art_catalog (iddls,idfirma); ",
                // inex art dep
                "CREATE INDEX iddls_dep_index ON art_dep (iddls);",
                "CREATE INDEX idfirma_dep_index ON art_dep (idfirma);",
                "CREATE UNIQUE INDEX unique_dep_id ON art_dep (iddls,idfirma); ",
                // inex art coduri
                "CREATE INDEX iddls_cod_index ON art_coduri (cod);",
                "CREATE INDEX idfirma_cod_index ON art_coduri (idfirma);",
                "CREATE UNIQUE INDEX unique_codart_id ON art_coduri (cod,idfirma); ",
                // inex cli
                "CREATE INDEX iddls_cli_index ON cli_catalog (iddls);",
                "CREATE INDEX idfirma_cli_index ON cli_catalog (idfirma);",
                "CREATE UNIQUE INDEX unique_cli_id ON cli_catalog (iddls,idfirma); ",
                // inex mese
                "CREATE INDEX idzaltenom_index ON pos_mese (iddls);",
                "CREATE INDEX idfirma_posm_index ON pos_mese (idfirma);",
                "CREATE UNIQUE INDEX unique_posm_id ON pos_mese (iddls,idfirma); ",
                // inex clisec
                "CREATE INDEX idfirma_clisec_index ON cli_sec (idfirma);",
                "CREATE INDEX iddls_clisec_index ON cli_sec (iddls);",
                "CREATE UNIQUE INDEX unique_clisec_id ON cli_sec (idfirma,iddls); "
            };
            // None of the CREATE TABLE statements declares REFERENCES, so their order is not bound
            // by foreign keys. All tables must exist before the seed inserts that follow.
            await ExecQueryInstall(adm_acces);
            await ExecQueryInstall(adm_nomenc);
            await ExecQueryInstall(adm_gestiune);
            await ExecQueryInstall(adm_locatii);
            await ExecQueryInstall(adm_printers);
            await ExecQueryInstall(adm_serii);
            await ExecQueryInstall(adm_servicii);
            await ExecQueryInstall(adm_societate);
            await ExecQueryInstall(adm_utilizatori);
            await ExecQueryInstall(adm_options);
            await ExecQueryInstall(adm_options);
            await ExecQueryInstall(adm_terti);
            await ExecQueryInstall(pos_set);
            await ExecQueryInstall(adm_echipamente);
            await ExecQueryInstall(cli_catalog);
            await ExecQueryInstall(cli_sec);
            await ExecQueryInstall(furn_catalog);
            await ExecQueryInstall(dep_def);
            await ExecQueryInstall(dep_item);
            await ExecQueryInstall(inv_inventar);
            await ExecQueryInstall(inv_items);
            await ExecQueryInstall(art_atribute);
            await ExecQueryInstall(art_catalog);
            await ExecQueryInstall(art_coduri);
            await ExecQueryInstall(art_dep);
            await ExecQueryInstall(art_pret_sec);
            await ExecQueryInstall(art_pret_neg);
            await ExecQueryInstall(art_serii);
            await ExecQueryInstall(pos_bonuri);
            await ExecQueryInstall(pos_bon_art);
            await ExecQueryInstall(pos_bon_plati);
            await ExecQueryInstall(pos_inchideri);
            await ExecQueryInstall(pos_mese);
            await ExecQueryInstall(pos_mese_osp);
            await ExecQueryInstall(reg_casa);
            await ExecQueryInstall(reg_miscari);
            await ExecQueryInstall(reg_miscari_itm);
            await ExecQueryInstall(retete_reteta);
            await ExecQueryInstall(retete_art);
            await ExecQueryInstall(card_tranzactii);

            // Seeds run only after every CREATE TABLE has been attempted. A seed for a table whose
            // creation failed is simply logged as another failure.
            foreach (string q in ArrInsert)
            {
                await ExecQueryInstall(q);
            }
            // The built-in accounts get a password of this install alone; the first-run setup sets the admin's.
            foreach (int id in new[] { 1, 2, 3 })
                UpdateDb("UPDATE adm_utilizatori SET password=$pass WHERE id=$id", new Dictionary<string, string> { { "$pass", CreatePass(RandomString(16), id)[0] }, { "$id", id.ToString() } });

            // Indexes come last, once the data and the password updates are in place.
            foreach (string q in ArrKeys)
            {
                await ExecQueryInstall(q);
            }


        }
        /// <summary>
        /// Brings the schema up to date in steps keyed on the version stored in pos_set row 1. If
        /// that row is missing, DBVERSION keeps its current value. The step for 132 runs its
        /// statement list and then records 133 in the static field, which backup names and the
        /// restore check read.
        /// </summary>
        private async Task UpgradeDb()
        {
            // Reads through the async helper. A failed query comes back as an empty table, and the
            // check on the next line then leaves DBVERSION unchanged.
            DataTable tblver = await GetDataDbAsync("SELECT dbversion FROM pos_set WHERE id=1");
            if (tblver.Rows.Count == 1)
            {
                // int.TryParse sets its out value to 0 when parsing fails. A NULL or non-numeric
                // dbversion therefore makes DBVERSION 0, and no upgrade step matches.
                int.TryParse(tblver.Rows[0][0].ToString(), out DBVERSION);
            }
            // Each step checks for one exact version. A database already at 133 or above skips it.
            if (DBVERSION == 132)
            {
                string[] AddTable =
                {

                   };

                foreach (string q in AddTable)
                {
                    await ExecQueryInstall(q);
                }
                DBVERSION = 133;
            }
        }

        /// <summary>
        /// Runs one statement for install and upgrade work and never throws from execution:
        /// failures are logged as "EROARE DB INSERT" and the caller goes on. Nothing is returned,
        /// so the caller cannot tell success from failure.
        /// </summary>
        private async Task ExecQueryInstall(string q)
        {
            using (var connection = new SqliteConnection(dbloc))
            {
                // Adds a ';' when the statement lacks one. For example, the art_dep seed, which
                // ends in ')', becomes "...VALUES ('1','-',0,0,1,1);".
                if (!q.EndsWith(";"))
                    q += ";";
                try
                {
                    // A new connection is always closed at this point, so the check always leads
                    // to Open. Open runs inside the try, so an unopenable file is logged like any
                    // other failure.
                    if (ConnectionState.Open != connection.State)
                        connection.Open();
                    SqliteCommand cmd = new SqliteCommand(q, connection);
                    await cmd.ExecuteNonQueryAsync();
                }
                catch (Exception ex)
                {
                    WriteLogFile(ex.ToString(), "EROARE DB INSERT");
                }
                connection.Close();
                connection.Dispose();
            }
        }

        /// <summary>
        /// Copies the live file into the "Backup" area through the platform IAccessFile service.
        /// The name is built as DB_, the schema version, @ and the eight-digit yyyyMMdd date, plus
        /// ".db". For version 133 it starts "DB_133@". RestoreDb parses this layout, and a second
        /// backup on the same day with the same version gets the same name.
        /// </summary>
        private void SaveDb()
        {
            try
            {

                // This name has one '_' and one '@', which lets RestoreDb take the version back by
                // splitting on them.
                string Savefile = "DB_" + DBVERSION.ToString() + "@" + DateTime.Now.ToString("yyyyMMdd") + ".db";

                // A null path: the storage failed and the user was alerted.
                if (DependencyService.Get<IAccessFile>().CreateFile(Savefile, "Backup",PATHDB) != null)
                    App.Alert("SUCCES", " Backup Creat cu Succes", "OK");
            }catch(Exception ex)
            {
                // Any exception during the copy is logged under "EROARE BACKUP DB" and reported to
                // the user as a failed backup.
                WriteLogFile(ex.ToString(), "EROARE BACKUP DB");
                App.Alert("EROARE", " Backup esuat !", "OK");
            }
        }

        /// <summary>
        /// Lets the user pick a backup file and writes its bytes over the live database, after
        /// first saving the current file as a backup. The chosen file must end in ".db", split on
        /// '_' into exactly two parts, and carry a version no lower than DBVERSION. It runs as
        /// async void, so callers return before the picker closes.
        /// </summary>
        private async void RestoreDb()
        {
            try
            {

            // FilePicker.PickAsync returns null when the user cancels, which the check below
            // handles by doing nothing.
            var result = await FilePicker.PickAsync(new PickOptions
                {
                    PickerTitle = "Selectati un Backup"
                });

 
                if (result != null)
                {
                    // EndsWith here is case-sensitive, so a file ending in ".DB" is rejected.
                    if (!result.FileName.EndsWith(".db"))
                    {
                        App.Alert("EROARE", "Nu ati selectat o baza de date !", "OK");
                        return;
                    }
                    string[] filename = result.FileName.Split('_');
                    if(filename.Length!=2)
                    {
                        App.Alert("EROARE", "baza de date incorecta !", "OK");
                        return;
                    }
                    int bkver;
                    // The text before '@' in the second part becomes the version, so "133@..."
                    // gives 133. If it does not parse, TryParse yields 0, and the check below then
                    // rejects the file whenever DBVERSION is positive.
                    int.TryParse(filename[1].Split('@')[0],out bkver);
                    // A backup at the same or a higher version is accepted. For example, with
                    // DBVERSION 133, files marked 133 or 134 pass and 132 is refused.
                    if(bkver<DBVERSION)
                    {
                        App.Alert("EROARE", "Backupul selectat este o versiune inferioara bazei curente !", "OK");
                        return;
                    }

                    // Read before the current database is saved: today's backup has the same name.
                    byte[] chosen = System.IO.File.ReadAllBytes(result.FullPath);
                    // The current database is saved before it is overwritten, so the replaced
                    // state can be recovered from the Backup area.
                    DependencyService.Get<IAccessFile>().CreateFile("DB_"+DBVERSION.ToString() + "@" + DateTime.Now.ToString("yyyyMMdd") + ".db", "Backup",PATHDB);

                    // Replaces the whole live file with the chosen bytes. DBVERSION and DBSIZE
                    // keep their old values until the next startup reruns UpgradeDb and SetDbSize.
                    System.IO.File.WriteAllBytes(PATHDB, chosen);
                    
                    App.Alert("SUCCES", " Restaurare efectuata cu succes !", "OK");

                }
            }
            catch (Exception ex)
            {
                // The picker, file access and overwrite failures are only logged on this path. The
                // user gets no alert for them.
                WriteLogFile(ex.ToString(), "Eroare Restore Db");
            }

        }

        /// <summary>
        /// Turns the file length into a short text size by dividing by 1024 until the value is
        /// below 1024 or the unit reaches TB. For example, 1,572,864 bytes becomes 1536 KB and then
        /// 1.5 MB, giving "1.5 MB", while 500 bytes stays "500 B". FileInfo.Length throws if the
        /// file does not exist.
        /// </summary>
        private void SetDbSize()
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            double len = new FileInfo(PATHDB).Length;
            int order = 0;
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }

            // The "0.##" format keeps at most two decimals and drops trailing zeros, so 2.0 shows
            // as "2" and 1.456 as "1.46".
            DBSIZE = String.Format("{0:0.##} {1}", len, sizes[order]);
        }

        /// <summary>
        /// Joins the items with commas and no spaces. For example, {3, 7, 9} gives "3,7,9", and an
        /// empty sequence gives an empty string.
        /// </summary>
        private string list<T>(IEnumerable<T> enumerable)
        {
            var collection = new List<T>(enumerable);
            string asString = string.Join<T>(",", collection.ToArray());
            return asString;
        }

        /// <summary>
        /// The columns of fields with a $column placeholder each: run the statement with the same
        /// fields as its parameters (UpdateDb/InsertToDb/GetDataDb with pars).
        /// </summary>
        public string ToValues(Dictionary<string, string> fields, bool insert = true)
        {
            // Keys go into the SQL text exactly as written, as column names and as placeholder
            // names, and only the values are bound later. Each key must therefore be a valid
            // column name, and the same dictionary must be passed as the parameters.
            string fld = "";
            // Both lists are built in one pass, so columns and placeholders stay in the same
            // order. For example, {nume:"x", cod:"5"} gives " (nume,cod) VALUES ($nume,$cod);",
            // ready to follow "INSERT INTO table".
            if (insert)
            {
                string valx = "";
                foreach (var de in fields)
                {
                    fld += de.Key + ",";
                    valx += "$" + de.Key + ",";
                }
                return " (" + fld.TrimEnd(',') + ") VALUES (" + valx.TrimEnd(',') + ");";
            }
            else
            {
                // Update form: the same dictionary gives "nume=$nume,cod=$cod", which belongs
                // after SET. An empty dictionary gives "", and in insert form it gives " () VALUES
                // ();", which SQLite rejects.
                foreach (var de in fields)
                {
                    fld += de.Key + "=$" + de.Key + ",";
                }
                return fld.TrimEnd(',');
            }

        }

        /// <summary>
        /// Runs a complete SQL string with nothing bound. It returns true when execution succeeds
        /// and false after logging an execution error. Open is outside the try, so a failure to
        /// open the file reaches the caller as an exception.
        /// </summary>
        public bool UpdateDb(string quer)
        {
            using (var connection = new SqliteConnection(dbloc))
            {

                if (ConnectionState.Open != connection.State)
                    connection.Open();

                try
                {
                    // The return inside the try still leaves the using block, so the connection is
                    // disposed on success too.
                    SqliteCommand cmd = new SqliteCommand(quer, connection);
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {

                    WriteLogFile(ex.ToString(), "EROARE DB INSERT");
                }

                connection.Close();
                connection.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Runs a statement whose values come as parameters ($name -> value).
        /// </summary>
        public bool UpdateDb(string quer, Dictionary<string, string> pars)
        {
            using (var connection = new SqliteConnection(dbloc))
            {
                // Opening happens outside the try, so a missing or locked file throws to the
                // caller. A null pars fails inside the try and returns false.
                connection.Open();
                try
                {
                    SqliteCommand cmd = new SqliteCommand(quer, connection);
                    foreach (var p in pars)
                        cmd.Parameters.AddWithValue(p.Key, p.Value);
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    WriteLogFile(ex.ToString(), "EROARE DB INSERT");
                }
            }
            return false;
        }

        /// <summary>
        /// Inserts with its values as parameters ($name -> value); returns the new row's id, 0 when
        /// nothing was inserted.
        /// </summary>
        public int InsertToDb(string quer, Dictionary<string, string> pars)
        {
            using (var connection = new SqliteConnection(dbloc))
            {
                connection.Open();
                try
                {
                    // A trailing ';' is trimmed so the appended SELECT follows exactly one
                    // separator. changes() reports the rows affected by the last INSERT, UPDATE or
                    // DELETE, and last_insert_rowid() gives its row id. A row id above
                    // int.MaxValue makes Convert.ToInt32 throw, which is logged and gives 0.
                    SqliteCommand cmd = new SqliteCommand(quer.TrimEnd(';') + ";SELECT CASE WHEN changes() > 0 THEN last_insert_rowid() ELSE 0 END;", connection);
                    foreach (var p in pars)
                        cmd.Parameters.AddWithValue(p.Key, p.Value);
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
                catch (Exception ex)
                {
                    WriteLogFile(ex.ToString(), "EROARE DB INSERT");
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads with its values as parameters ($name -> value).
        /// </summary>
        public DataTable GetDataDb(string quer, Dictionary<string, string> pars)
        {
            DataTable dataTable = new DataTable();
            using (var connection = new SqliteConnection(dbloc))
            {
                connection.Open();
                try
                {
                    SqliteCommand cmd = new SqliteCommand(quer, connection);
                    foreach (var p in pars)
                        cmd.Parameters.AddWithValue(p.Key, p.Value);
                    dataTable.Load(cmd.ExecuteReader());
                }
                catch (Exception ex)
                {
                    WriteLogFile(ex.ToString(), "EROARE DB GET");
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Raw-SQL insert that returns the new row's id. last_insert_rowid() is tracked per
        /// connection and this connection is new, so a statement that inserts nothing returns 0. An
        /// execution error is logged and also gives 0.
        /// </summary>
        public int InsertToDb(string quer)
        {
            int r_id = 0;
            using (var connection = new SqliteConnection(dbloc))
            {
                if (!quer.EndsWith(";")) quer += ";";
                if (ConnectionState.Open != connection.State)
                    connection.Open();

                try
                {
                    // For example, "INSERT INTO t (a) VALUES (1)" is sent as "INSERT INTO t (a)
                    // VALUES (1);SELECT last_insert_rowid();". If the text holds several inserts,
                    // the id is that of the last one.
                    SqliteCommand cmd = new SqliteCommand(quer + "SELECT last_insert_rowid();", connection);
                    r_id = Convert.ToInt32(cmd.ExecuteScalar());

                }
                catch (Exception ex)
                {

                    WriteLogFile(ex.ToString(), "EROARE DB INSERT");
                }

                connection.Close();
                connection.Dispose();
            }
            return r_id;
        }

        /// <summary>
        /// Raw-SQL counterpart of the parameterised GetDataDb, with the same empty-table result on
        /// error. Only the query text reaches the database, so any values must already be in the
        /// string.
        /// </summary>
        public DataTable GetDataDb(string quer)
        {
            DataTable dataTable = new DataTable();
            using (var connection = new SqliteConnection(dbloc))
            {
                if (ConnectionState.Open != connection.State)
                    connection.Open();
                try
                {
                    SqliteCommand cmd = connection.CreateCommand();
                    cmd.CommandText = quer;
                    dataTable.Load(cmd.ExecuteReader());
                }
                catch (Exception ex)
                {

                    WriteLogFile(ex.ToString(), "EROARE DB GET");
                }

                connection.Close();
                connection.Dispose();
            }
            return dataTable;
        }

        /// <summary>
        /// Same contract as UpdateDb(string), but execution is awaited. The query text and any
        /// error are also written to the console. On success the connection is closed inside the
        /// try before returning true.
        /// </summary>
        public async Task<bool> UpdateDbAsync(string quer)
        {
            Console.WriteLine("UpdateDbAsync = " + quer);
            using (var connection = new SqliteConnection(dbloc))
            {
                if (ConnectionState.Open != connection.State)
                    connection.Open();
                try
                {
                    SqliteCommand cmd = new SqliteCommand(quer, connection);
                    await cmd.ExecuteNonQueryAsync();
                    connection.Close();
                    connection.Dispose();
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("\"EROARE DB UpdateDbAsync = " + ex.ToString());
                    WriteLogFile(ex.ToString(), "EROARE DB INSERT");
                }

                connection.Close();
                connection.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Awaited version of InsertToDb(string). It appends ';' when missing and then SELECT
        /// last_insert_rowid(), returning 0 when nothing was inserted or the statement failed.
        /// </summary>
        public async Task<int> InsertToDbAsync(string quer)
        {
            int r_id = 0;
            using (var connection = new SqliteConnection(dbloc))
            {
                if (!quer.EndsWith(";")) quer += ";";
                if (ConnectionState.Open != connection.State)
                    connection.Open();


                try
                {
                    SqliteCommand cmd = new SqliteCommand(quer + "SELECT last_insert_rowid();", connection);
                    r_id = Convert.ToInt32(await cmd.ExecuteScalarAsync());
                }
                catch (Exception ex)
                {

                    WriteLogFile(ex.ToString(), "EROARE DB INSERT");
                }


                connection.Close();
                connection.Dispose();
            }
            return r_id;
        }
        /// <summary>
        /// Awaited version of GetDataDb(string), used by UpgradeDb to read pos_set. Only opening
        /// the reader is awaited, and DataTable.Load then reads the rows synchronously.
        /// </summary>
        public async Task<DataTable> GetDataDbAsync(string quer)
        {
            DataTable dataTable = new DataTable();
            using (var connection = new SqliteConnection(dbloc))
            {
                if (ConnectionState.Open != connection.State)
                    connection.Open();

                try
                {
                    SqliteCommand cmd = connection.CreateCommand();
                    cmd.CommandText = quer;
                    dataTable.Load(await cmd.ExecuteReaderAsync());
                }
                catch (Exception ex)
                {

                    WriteLogFile(ex.ToString(), "EROARE DB GET");
                }

                connection.Close();
                connection.Dispose();
            }
            return dataTable;
        }

 
        /// <summary>
        /// Gathers up to five values (id, cui, telefon and email from adm_societate row 1, plus
        /// licenta from pos_set row 1) into one dictionary keyed by column name. A missing row just
        /// leaves its keys out. A NULL column reads as an empty string because DBNull.ToString()
        /// returns "".
        /// </summary>
        public async Task<Dictionary<string, string>> GetInfoGen()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            using (var connection = new SqliteConnection(dbloc))
            {
                if (ConnectionState.Open != connection.State)
                    connection.Open();
                try
                {
                    // Both reads run on one connection. The filter id=1 on a primary key returns
                    // at most one row, so each column name is added once.
                    SqliteCommand cmds = new SqliteCommand("SELECT id,cui,telefon,email FROM adm_societate WHERE id=1", connection);
                    SqliteDataReader drs = await cmds.ExecuteReaderAsync();
                    while (drs.Read())
                    {
                        int count = drs.FieldCount;
                        for (short i = 0; i < count; i++)
                        {
                            // dict.Add throws on a key that already exists. Such an error would be
                            // caught below, logged, and the partly filled dictionary returned.
                            dict.Add(drs.GetName(i), drs.GetValue(i).ToString());
                        }
                    }

                    // The variables are reused for the second read. licenta is the only column
                    // taken from pos_set.
                    cmds = new SqliteCommand("SELECT licenta FROM pos_set WHERE id=1", connection);
                    drs = await cmds.ExecuteReaderAsync();
                    while (drs.Read())
                    {
                        int count = drs.FieldCount;
                        for (short i = 0; i < count; i++)
                        {
                            dict.Add(drs.GetName(i), drs.GetValue(i).ToString());
                        }
                    }

                }
                catch (Exception ex)
                {

                    WriteLogFile(ex.ToString(), "EROARE DB GET");
                }

                connection.Close();
                connection.Dispose();
            }
            return dict;
        }

        /// <summary>
        /// Draws cryptographically random bytes and maps each one onto the 61-character alphabet by
        /// remainder. For example, a byte of 200 gives 200 % 61 = 17, which is 'R'. A negative
        /// length is clamped to 0 and gives an empty string.
        /// </summary>
        private string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnoprstuvwxyz0123456789";
            byte[] data = new byte[Math.Max(length, 0)];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(data);
            }
            return new string(data.Select(b => chars[b % chars.Length]).ToArray());
        }

        /// <summary>
        /// Returns the MD5 digest of the UTF-8 bytes as 32 lowercase hex characters. CreatePass
        /// relies on that fixed length when it splits the digest into 16-character halves.
        /// </summary>
        private string Md5pass(string x)
        {
            using (MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider())
            {
                // Convert the input string to a byte array and compute the hash.
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(x));

                // Create a new Stringbuilder to collect the bytes
                // and create a string.
                StringBuilder sBuilder = new StringBuilder();

                // Loop through each byte of the hashed data 
                // and format each one as a hexadecimal string.
                for (int i = 0; i < data.Length; i++)
                {
                    // "x2" writes every byte as exactly two lowercase digits with a leading zero,
                    // for example 10 as "0a", so the result is always 32 characters.
                    sBuilder.Append(data[i].ToString("x2"));
                }

                // Return the hexadecimal string.
                return sBuilder.ToString();
            }
        }

        /// <summary>
        /// Returns three strings: the stored digest, salt1 and salt2. For a new account (id of 0 or
        /// less), two fresh six-character salts are drawn and the given username is used. For an
        /// existing id whose row is found, the username and salts stored in that row replace the
        /// arguments, so the digest matches the one saved for that account.
        /// </summary>
        public string[] CreatePass(string pass, int id, string username = null)
        {
            string[] vals = new string[3];
            vals[1] = RandomString(6);
            vals[2] = RandomString(6);
            string HashedPass = Md5pass(pass);

            if (id > 0)
            {
                // Looks the account up by id. When no row or more than one row comes back, the
                // fresh salts and the username argument are kept.
                DataTable tbldata = GetDataDb("SELECT username,salt1,salt2 FROM adm_utilizatori WHERE id=" + id.ToString());
                if (tbldata.Rows.Count == 1)
                {
                    DataRow item = tbldata.Rows[0];
                    username = item["username"].ToString();
                    vals[1] = item["salt1"].ToString();
                    vals[2] = item["salt2"].ToString();
                }
            }

            // Without a username, the user is alerted and vals[0] stays null. GetLogin reads that
            // null as a failed login. An empty username is not null and goes on to be hashed.
            if (username == null)
            {
                App.Alert("Eroare", "Lipsa Nume Utilizator", "OK");
                return vals;
            }

            // The inner string is salt1, then the second half of the password's MD5 hex, then
            // salt2, then the first half, then the username. That string is MD5-hashed again, and
            // the 32 hex characters are Base64-encoded into 44 characters ending in one '='.
            // Changing the salts or the username therefore changes the result.
            vals[0] = Convert.ToBase64String(Encoding.UTF8.GetBytes(Md5pass(vals[1] + HashedPass.Substring(16) + vals[2] + HashedPass.Remove(16, 16) + username)));

            return vals;
        }

        /// <summary>
        /// Rebuilds the digest from the typed password and the stored salts and username for
        /// util.Id. It succeeds only when util.RightText equals that digest exactly; string.Equals
        /// here is ordinal and case-sensitive. A null util throws before any query runs.
        /// </summary>
        public bool GetLogin(string pass, Item util)
        {
            string[] vals = CreatePass(pass, util.Id);
            if (vals[0] == null)
                return false;
            return util.RightText.Equals(vals[0]);
        }




        /// <summary>
        /// Appends one line per call to a per-day file named log- followed by the dd-MM-yy date and
        /// ".txt" in the "loguri" folder, creating it through IAccessFile with a header line first.
        /// Each entry is long date;long time;text;label;. Exception texts contain line breaks, so
        /// one entry can span several lines. Every exception is swallowed, so the catch blocks that
        /// call this can never be made to throw by logging.
        /// </summary>
        public void WriteLogFile(string txt, string tip)
        {
            // The date is taken once, so the file name and header use the same day even if the
            // clock passes midnight during the call.
            string fls = DateTime.Now.ToString("dd-MM-yy");
            try
            { 
                string absPath = DependencyService.Get<IAccessFile>().GetAbsPath("loguri", "log-" + fls + ".txt");
                // The absolute path comes from the platform service so that the existence check
                // and the append point at the same file the service creates.
                if (!File.Exists(absPath))
                {
                    DependencyService.Get<IAccessFile>().CreateTxt("log-" + fls + ".txt", "loguri", "LOG " + fls + "\r\n");
                }


                using (StreamWriter sw = File.AppendText(absPath))
                {
                    sw.Write(DateTime.Now.ToLongDateString() + ";" + DateTime.Now.ToLongTimeString() + ";" + txt + ";" + tip + ";\r\n");
                }
            }catch(Exception)
            {
            }

        }

        /// <summary>
        /// Dispatches a maintenance request by its exact, case-sensitive name: "BackupDb" backs up
        /// synchronously, "ReinstalDb" starts a restore without waiting for it, "ResetDb" is
        /// refused with an alert, and any other value does nothing. The result is true in all of
        /// these cases, so it does not report whether the work succeeded. A null ce throws.
        /// </summary>
        public async Task<bool> IntretinereDb(string ce)
        {
            if (ce.Equals("BackupDb"))
            {
                SaveDb();
            }
            else if (ce.Equals("ReinstalDb"))
            {
                // RestoreDb is async void, so this returns true while the file picker is still
                // open.
                RestoreDb();
            }
            else if (ce.Equals("ResetDb"))
            {

                // The reset request only produces a refusal alert; no database work is done for
                // it.
                App.Alert("EROARE", "Nu aveti drepturi pentru reinitializarea bazei de date !", "OK");
            }

            return true;
        }



    }
}
