/*
 * Drives a keypad dialog whose purpose comes from the Commanda navigation parameter: setting it
 * runs LoadItem, which sets the title and the mode flags. ButtonClick builds TextTast from key
 * presses, and "OK" then acts by mode. It registers a customer CIF, records a drawer cash amount,
 * checks a supervisor PIN, or passes the text to DS.AddComandModal. A successful OK ends with
 * BackCommand, while a failed check shows an alert and keeps the input.
 */
using System;
using System.Data;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zalteno.Models;
using zalteno.Services;
using zalteno.Views;
using Newtonsoft.Json;

namespace zalteno.ViewModels {
    /// <summary>
    /// Shell fills both properties from the navigation query, for example
    /// ?ItemId=5&amp;Commanda=plu.
    /// </summary>
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    [QueryProperty(nameof(Commanda), nameof(Commanda))]
    public class ModalComunModel : BaseViewModel {
        private string _itemId;
        private string _command;
        /// <summary>
        /// Backing value for RO, initially "."; LoadItem sets it to an empty string for plu and
        /// PinSuper and to "RO" for client.
        /// </summary>
        private string _btRo = ".";
        private string _textTast = "";
        private string _denSoc = "";
        /// <summary>
        /// Passed to AddComandModal; it is true unless TipDisc receives "Valoric".
        /// </summary>
        private bool _chDisc = true;
        private bool _isDisc;
        private bool _isCif;

        /// <summary>
        /// Set for SUMEOUT and SUMEIN, and sends OK to the drawer amount branch.
        /// </summary>
        private bool IsSume;
        private bool IsShift;
        private CifClient CLIENT { get; set; }
        public ICommand BtnTastClick { get; set; }
        public ICommand BtnDiscClick { get; set; }

        public string Commanda {
            get {
                return _command;
            }
            // Assigning Commanda configures the dialog at once; an unknown value leaves the title
            // and the flags at their defaults.
            set {
                _command = value;
                LoadItem(value);
            }
        }

        public string ItemId {
            get {
                return _itemId;
            }
            set {
                SetProperty(ref _itemId, value);
            }
        }

        public string RO { get => _btRo; set => SetProperty(ref _btRo, value); }
        public string TextTast { get => _textTast; set => SetProperty(ref _textTast, value); }
        public string DenSoc { get => _denSoc; set => SetProperty(ref _denSoc, value); }
        public bool ChDisc { get => _chDisc; set => SetProperty(ref _chDisc, value); }
        public bool IsDisc { get => _isDisc; set => SetProperty(ref _isDisc, value); }
        public bool IsCif { get => _isCif; set => SetProperty(ref _isCif, value); }

        public ModalComunModel() {
            BtnTastClick = new Command<string>(ButtonClick);
            BtnDiscClick = new Command<string>(ButtonDiscClick);
        }

        private void LoadItem(string cmd) {
            if (cmd.Equals("cantArt")) {
                Title = "Cantitate";
            }
            else if (cmd.Equals("plu")) {
                RO = "";
                Title = "Cod Plu";
            }
            else if (cmd.Equals("PinSuper")) {
                RO = "";
                Title = "Pin Supervizor";
            }
            else if (cmd.Equals("client")) {
                // CIF mode sets the RO label and sends OK to the customer lookup.
                IsCif = true;
                RO = "RO";
                Title = "Cif Client";
            }
            else if (cmd.Equals("SUMEOUT")) {
                IsSume = true;
                Title = "Retragere sume sertar";
            }
            else if (cmd.Equals("SUMEIN")) {
                IsSume = true;
                Title = "Introducere sume sertar";
            }
            else if (cmd.Equals("disc") | cmd.Equals("discArt")) {
                IsDisc = true;
                Title = "Discount";
            }
        }

        private async void ButtonClick(string obj) {
            if (obj == null) { return; }
            string txt = TextTast;
            if (obj.Equals("OK")) {
                // Empty input is rejected before any mode runs.
                if (string.IsNullOrEmpty(txt)) {
                    App.Alert("Eraore", "Completati valoarea !", "OK");
                    return;
                }
                if (IsCif) {//CIF CLIENT=adaugare CIF CLIENT IN FISA
                    int id = 0;
                    DenSoc = "";
                    // Looks up an existing customer by cod, doubling single quotes in the value
                    // from App.HELP.ReplaceNumb so they stay inside the SQL literal. Only a result
                    // of exactly one row sets id and DenSoc.
                    DataTable ds = await DS.GetDataDbAsync("SELECT id,nume FROM cli_catalog WHERE cod='" + App.HELP.ReplaceNumb(txt, true)?.Replace("'", "''") + "' LIMIT 1");
                    if (ds.Rows.Count == 1) {
                        int.TryParse((ds.Rows[0][0].ToString()), out id);
                        DenSoc = ds.Rows[0][1].ToString();
                    }
                    // The CIF is queried remotely only when no local customer matched and
                    // App.CON.IsNet() is true. The reply's data member fills CLIENT and DenSoc,
                    // and a reply that fails to parse is ignored.
                    if (id < 1 && App.CON.IsNet()) {
                        string ret = App.CON.GetCifInfo(txt);
                        if (ret != null) {
                            try {
                                CLIENT = JsonConvert.DeserializeObject<RaspunsCif>(ret).data;
                                DenSoc = CLIENT.denumire;
                            }
                            catch (Exception) { }
                        }
                    }
                    // id is still 0 for a customer not found locally, and the typed text is passed
                    // unchanged.
                    await DS.AddCLientBon(id, txt);
                    BackCommand.Execute("");
                }
                else if (IsSume) {
                    double val;
                    // Non-numeric text parses as 0 and is rejected like zero or negative amounts.
                    // The original text, not val, is what gets passed on.
                    double.TryParse(txt, out val);
                    if (val <= 0) {
                        App.Alert("Eraore", "Completati valoarea !", "OK");
                        return;
                    }
                    int tipAct = 0;
                    // tipAct is 1 for SUMEOUT and 0 for SUMEIN.
                    if (Commanda.Equals("SUMEOUT")) {
                        tipAct = 1;//iesire
                    }
                    await DS.SumeSerar(tipAct, txt);
                    BackCommand.Execute("");
                }
                else if (Commanda.Equals("PinSuper")) {//autoizare pin supervizor
                    DataTable tbl = await DS.GetDataDbAsync("SELECT id,digi_pass FROM adm_utilizatori WHERE digi_pass<>''");
                    bool ok = false;
                    // The PIN is stored hashed as the password is; one saved before that still reads as stored.
                    foreach (DataRow r in tbl.Rows)
                        if ((await DS.CreatePass(txt, Convert.ToInt32(r["id"])))[0] == r["digi_pass"].ToString() || txt == r["digi_pass"].ToString()) ok = true;
                    if (ok == false) {
                        App.Alert("EROARE", "Pin Gresit", "OK");
                        TextTast = "";
                        return;
                    }
                    // Reports success to subscribers of "ConfSuper"; a wrong PIN clears the input
                    // and sends nothing.
                    MessagingCenter.Send<object, bool>(this, "ConfSuper", ok);
                    BackCommand.Execute("");
                }
                else {
                    // Every other mode, such as cantArt, plu or disc, passes Commanda, the text
                    // and ChDisc to AddComandModal.
                    await DS.AddComandModal(Commanda, txt, ChDisc);
                    BackCommand.Execute("");
                }
            }
            else if (obj.Equals(".")) {
                // Adds a decimal point only once and never as the first character: "12" becomes
                // "12.", while "" and "12.5" stay unchanged.
                if (!txt.Contains(".") && txt.Length > 0) {
                    TextTast = txt + ".";
                }
            }
            else if (obj.Equals("RO")) {
                // "RO" can only start the input.
                if (txt.Length == 0) { TextTast = "RO"; }
            }
            else if (obj.Equals("C")) {
                // C clears the input and, in CIF mode, the shown company name.
                TextTast = ""; if (IsCif) DenSoc = "";
            }
            else {
                TextTast = txt + obj;//add text
            }
        }

        /// <summary>
        /// Replaces the whole input with the preset value instead of appending to it.
        /// </summary>
        private void ButtonDiscClick(string obj) {
            if (obj == null) { return; }
            TextTast = obj;
        }

        /// <summary>
        /// "Valoric" sets ChDisc to false; any other label sets it to true.
        /// </summary>
        public void TipDisc(string tp) {
            if (tp.Equals("Valoric")) {
                ChDisc = false;
            }
            else {
                ChDisc = true;
            }
        }
    }



}
