/*
 * Edits a company-details record stored as a string dictionary under the key "SOC". The page only
 * creates SetariSocietateModel and binds to it. The model loads the dictionary from DS on
 * construction and copies each entry into a bindable property, and every text setter writes its
 * value straight back into that dictionary. The two flags stay in fields until SaveCommand turns
 * them into "1"/"0" entries, stores the whole dictionary through DS.SetItems and leaves the page.
 */
using zalteno.Models;
using zalteno.Resources;
using zalteno.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

using Newtonsoft.Json;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetariSocietate : ContentPage
    {
        SetariSocietateModel _vm;

        public SetariSocietate()
        {
            InitializeComponent();

            // The same instance is kept in _vm and set as BindingContext, so XAML bindings read
            // and write this model's properties.
            BindingContext = _vm = new SetariSocietateModel();
        }
    }

    public class SetariSocietateModel : BaseViewModel
    {
        /// <summary>
        /// The text setters index into this dictionary, so SetSoc must have assigned it before any
        /// of them runs; its keys are the ones SaveForm stores back.
        /// </summary>
        private Dictionary<string, string> SOC;

        public ICommand SaveCommand { get; set; }

        private bool _issoc  ;
        public bool IsSoc
        {
            get => _issoc;
            set => SetProperty(ref _issoc, value);
        }

        private string _cif = "" ;
        public string Cif
        {
            get => _cif;
            set
            {
                SetProperty(ref _cif, value);
                // Writing through here keeps SOC in step with the field, so SaveForm needs no
                // separate copy step for the text fields.
                SOC["cui"] = value;

            }
        }

        private string _soc = "" ;
        public string Soc
        {
            get => _soc;
            set
            {
                SetProperty(ref _soc, value);
                SOC["denumire"] = value;

            }
        }

        private string _nrreg = "" ;
        public string Nrreg
        {
            get => _nrreg;
            set
            {
                SetProperty(ref _nrreg, value);
                SOC["nrreg"] = value;

            }
        }

        private string _jud = "" ;
        public string Jud
        {
            get => _jud;
            set
            {
                SetProperty(ref _jud, value);
                SOC["judet"] = value;

            }
        }

        private string _loc = "" ;
        public string Loc
        {
            get => _loc;
            set
            {
                SetProperty(ref _loc, value);
                SOC["oras"] = value;

            }
        }

        private string _adr = "" ;
        public string Adr
        {
            get => _adr;
            set
            {
                SetProperty(ref _adr, value);
                SOC["adresa"] = value;
            }
        }
        
        private string _tel = "" ;
        public string Tel
        {
            get => _tel;
            set
            {
                SetProperty(ref _tel, value);
                SOC["telefon"] = value;
            }
        }
        

        private string _ema = "" ;
        public string Ema
        {
            get => _ema;
            set
            {
                SetProperty(ref _ema, value);
                SOC["email"] = value;

            }
        }

        private string _ban = "" ;
        public string Ban
        {
            get => _ban;
            set
            {
                SetProperty(ref _ban, value);

                SOC["banca"] = value;

            }
        }

        private string _con = "" ;
        public string Con
        {
            get => _con;
            set
            {
                SetProperty(ref _con, value);

                SOC["cont"] = value;

            }
        }

        /// <summary>
        /// Unlike the text properties, this and IsTvaInc do not touch SOC; their values reach the
        /// dictionary only in SaveForm.
        /// </summary>
        private bool _isTva = false;
        public bool IsTva
        {
            get => _isTva;
            set => SetProperty(ref _isTva, value);
        }

        private bool _isTvaInc;
        public bool IsTvaInc
        {
            get => _isTvaInc;
            set => SetProperty(ref _isTvaInc, value);
        }

        public SetariSocietateModel()
        {
            SaveCommand = new Command(SaveForm);

            Title = "Setari Societate";

            // SetSoc is async void and not awaited, so the constructor returns before the record
            // is loaded, and the properties keep their "" and false defaults until the await
            // completes.
            SetSoc();
            
            
        }

        async void SaveForm(object obj)
        {

            // Uses the same "1"/"0" encoding that SetSoc reads back; for example, IsTva true and
            // IsTvaInc false give tva "1" and tvaincasare "0".
            int tva = IsTva ? 1 : 0;
            int tvaInc = IsTvaInc ? 1 :  0;
            
            SOC["tva"] = tva.ToString();
            SOC["tvaincasare"] = tvaInc.ToString();

            // Saves the whole dictionary, including any keys loaded but not shown on the page,
            // then sends a back-button press to leave it.
            DS.SetItems("SOC", SOC);

            Shell.Current.SendBackButtonPressed();
        }


        async void SetSoc()
        {
            SOC = await DS.GetItemsAsync("SOC");

            // Each assignment goes through its setter, which raises change notification and writes
            // the same value back into SOC; the Dictionary indexer throws KeyNotFoundException if
            // a key is absent.
            Cif = SOC["cui"];
            Soc = SOC["denumire"];
            Nrreg = SOC["nrreg"];
            Jud = SOC["judet"];
            Loc = SOC["oras"];
            Adr = SOC["adresa"];
            Tel = SOC["telefon"];
            Ema = SOC["email"];
            Ban = SOC["banca"];
            Con = SOC["cont"];

            // Only the exact string "1" counts as true; any other value, such as "0" or "", sets
            // the flag false.
            IsTva = SOC["tva"].Equals("1");
            IsTvaInc = SOC["tvaincasare"].Equals("1");
        }
    }
}
