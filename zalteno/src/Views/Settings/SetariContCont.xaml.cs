/*
 * Adds or edits one row of the adm_servicii table, chosen by a navigation query value. Shell sets
 * ItemId, and its setter starts LoadItem. For a positive id, LoadItem reads that row into the text
 * and flag properties that the page binds to; for any other id it titles the page for a new entry.
 * SaveCommand runs SaveForm, which checks the name and turns each flag into 1 or 0. It then builds
 * an INSERT when the id is not positive and an UPDATE otherwise, and goes back one page only after
 * the write succeeds.
 */
using System;
using System.Data;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetariContCont : ContentPage
    {
        SetariContContModel _vm;
        public SetariContCont()
        {
            InitializeComponent ();
          
            // Every XAML binding on this page, including the Save and Back commands, resolves
            // against this model.
            BindingContext = _vm = new SetariContContModel();
        }
    }

    /// <summary>
    /// Shell copies a query parameter named ItemId into the ItemId property, so navigating with
    /// ItemId=5 in the route loads row 5.
    /// </summary>
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    public class SetariContContModel : ViewModels.BaseViewModel
    {
        public ICommand SaveCommand { get; set; }
        private string _itemId;
        public string ItemId
        {
            get
            {
                return _itemId;
            }
            set
            {
                SetProperty(ref _itemId, value);
                // LoadItem runs on every assignment, even when SetProperty finds the value
                // unchanged. Because it is async void, the setter returns before the row is read.
                LoadItem(value);
            }
        }

        /// <summary>
        /// The text fields start as empty strings, so saving a new entry writes empty account
        /// columns unless the user fills them.
        /// </summary>
        private string _contIn = "";
        private string _contIe = "";
        private string _contCh = "";
        private string _contDi = "";
        private string _contNe = "";
        private string _denNom = "";
        public string DenNom
        {
          get
          {
            return _denNom;
          }
          set
          {
            SetProperty(ref _denNom, value);
          }
        }
        public string ContIn
        {
          get
          {
            return _contIn;
          }
          set
          {
            SetProperty(ref _contIn, value);
          }
        }
        public string ContIe
        {
          get
          {
            return _contIe;
          }
          set
          {
            SetProperty(ref _contIe, value);
          }
        }
        public string ContCh
        {
          get
          {
            return _contCh;
          }
          set
          {
            SetProperty(ref _contCh, value);
          }
        }
        public string ContDi
        {
          get
          {
            return _contDi;
          }
          set
          {
            SetProperty(ref _contDi, value);
          }
        }
        public string ContNe
        {
          get
          {
            return _contNe;
          }
          set
          {
            SetProperty(ref _contNe, value);
          }
        }
        private bool _isApr = false;
        public bool IsApr
        {
          get
          {
            return _isApr;
          }
          set
          {
            SetProperty(ref _isApr, value);
          }
        }
        private bool _isCons = false;
        public bool IsCons
        {
          get
          {
            return _isCons;
          }
          set
          {
            SetProperty(ref _isCons, value);
          }
        }
        private bool _isVand = false;
        public bool IsVand
        {
          get
          {
            return _isVand;
          }
          set
          {
            SetProperty(ref _isVand, value);
          }
        }
        private bool _isProd = false;
        public bool IsProd
        {
          get
          {
            return _isProd;
          }
          set
          {
            SetProperty(ref _isProd, value);
          }
        }
        private bool _isStoc = false;
        public bool IsStoc
        {
          get
          {
            return _isStoc;
          }
          set
          {
            SetProperty(ref _isStoc, value);
          }
        }
        private bool _isInv = false;
        public bool IsInv
        {
            get
            {
              return _isInv;
            }
            set
            {
              SetProperty(ref _isInv, value);
            }
        }
        private bool _isNomAct = false;
        public bool IsNomAct
        {
            get
            {
              return _isNomAct;
            }
            set
            {
              SetProperty(ref _isNomAct, value);
            }
        }
        public SetariContContModel()
        {
          SaveCommand = new Command(SaveForm);
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// a'b becomes a''b; null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }
        async void LoadItem(string val)
        {
            // TryParse leaves 0 for null, empty or non-numeric text, so a value such as "abc" ends
            // up in the else branch and the page is titled for a new entry.
            int itemId = 0; int.TryParse(val, out itemId);
            if (itemId > 0)
            {
               // The id is an int here, so only digits are concatenated into the query.
               DataTable tbl = await DS.GetDataDbAsync("SELECT * FROM adm_servicii WHERE id="+itemId.ToString()+"" );
               // With zero rows, or more than one, the properties keep their current values and
               // the title is not changed.
               if (tbl.Rows.Count == 1)
               {
                  DataRow dr = tbl.Rows[0];
                  DenNom = dr["denumire"].ToString();
                  ContIn = dr["cont_in"].ToString();
                  ContIe = dr["cont_ie"].ToString();
                  ContCh = dr["cont_che"].ToString();
                  ContDi = dr["cont_dif"].ToString();
                  ContNe = dr["cont_neex"].ToString();
                  // A database NULL becomes an empty string through ToString, so a missing flag
                  // reads as false; only the exact text "1" counts as true.
                  IsNomAct = dr["inuse"].ToString().Equals("1") ? true : false;
                  IsApr = dr["aprov"].ToString().Equals("1") ? true : false;
                  IsCons = dr["consum"].ToString().Equals("1") ? true : false;
                  IsVand = dr["vandab"].ToString().Equals("1") ? true : false;
                  IsProd = dr["produs"].ToString().Equals("1") ? true : false;
                  IsStoc = dr["nestocat"].ToString().Equals("1") ? true : false;
                  IsInv = dr["forinv"].ToString().Equals("1") ? true : false;
                  Title = DenNom;
               }
            }
            else
            {
                Title = "ADAUGA";
            }
        }
        private async void SaveForm(object obj)
        {
            try
            {
                // The same parsing as in LoadItem decides between insert and update, so an unset
                // or invalid ItemId always inserts.
                int itemId = 0; int.TryParse(ItemId, out itemId);
                // The empty check runs first so Length is never read on null; a name such as "AB"
                // (length 2) is rejected and nothing is written.
                if (string.IsNullOrEmpty(DenNom) || DenNom.Length < 3)
                {
                   App.Alert("Eroare", "Completati Denumirea Contului \n", "OK");
                   return;
                }
                // Flags are written as 1 or 0, matching the "1" test LoadItem uses when reading
                // them back.
                int daNomAct = IsNomAct == true ? 1 : 0;
                int daApr = IsApr == true ? 1 : 0;
                int daCons = IsCons == true ? 1 : 0;
                int daVand = IsVand == true ? 1 : 0;
                int daProd = IsProd == true ? 1 : 0;
                int daStoc = IsStoc == true ? 1 : 0;
                int daInv = IsInv == true ? 1 : 0;
                if (itemId < 1)
                {
                    string sql = "INSERT INTO adm_servicii (denumire,cont_in,cont_ie,cont_che,cont_dif,cont_neex,inuse,aprov,consum,vandab,produs,nestocat,forinv) VALUES ";
                    // Text columns are quoted and passed through SqlText, while the flag columns
                    // go in as bare integers.
                    sql += "('" + SqlText(DenNom) + "','" + SqlText(ContIn) + "','" + SqlText(ContIe) + "','" + SqlText(ContCh) + "','" + SqlText(ContDi) + "','" + SqlText(ContNe) + "'," + daNomAct.ToString() + "," + daApr.ToString() + "," + daCons.ToString() + "," + daVand.ToString() + "," + daProd.ToString() + "," + daStoc.ToString() + "," + daInv.ToString() + ");";
                    // Database errors are logged by the data layer and show here as no new id.
                    if (await DS.InsertToDbAsync(sql) < 1) { App.Alert("Eroare", "Eroare la salvarea contului !", "OK"); return; }
                }
                else
                {
                   string sql = "UPDATE adm_servicii SET denumire='"+SqlText(DenNom)+"',cont_in='"+SqlText(ContIn)+"',cont_ie='"+SqlText(ContIe)+"',cont_che='"+SqlText(ContCh)+"',cont_dif='"+SqlText(ContDi)+"',cont_neex='"+SqlText(ContNe)+"',inuse="+daNomAct.ToString()+",aprov="+daApr.ToString()+",consum="+daCons.ToString()+",vandab="+daVand.ToString()+",produs="+daProd.ToString()+",nestocat="+daStoc.ToString()+",forinv="+daInv.ToString()+" WHERE id="+itemId.ToString();
                   // On a false result the alert is shown and the page stays open with the user's
                   // edits intact.
                   if (!await DS.UpdateDbAsync(sql)) { App.Alert("Eroare", "Eroare la salvarea contului !", "OK"); return; }
                }
                // ".." pops back to the previous page, which is reached only when the insert or
                // update reported success.
                await Shell.Current.GoToAsync("..");
            }
            catch (Exception ex)
            {
                // Any exception, including one from navigation, is only written to the log under
                // this label; no alert is shown and the page stays where it is.
                await DS.WriteLogFile(ex.ToString(), "EROARE SQL adm_servicii");
            }
        }
    }
}
