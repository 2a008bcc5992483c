/*
 * Page code that creates its view model on first appearance and passes the text of each checked
 * radio button to it.
 */
using zalteno.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Utilitare
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FragmentFiscal : ContentPage
    {
        private FragmentFiscalModel _vm = null;
        public FragmentFiscal()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Creating the view model only once keeps its state when the page appears again.
            if (_vm == null)
                BindingContext = _vm = new FragmentFiscalModel();
        }
        void DataChecked(object sender, EventArgs e)
        {
            var radio = sender as RadioButton;
            // Sends the radio's Content as text, so the view model gets the shown label.
            _vm.DataChecked(radio.Content.ToString());
        }

        void ZChecked(object sender, EventArgs e)
        {
            var radio = sender as RadioButton;
            _vm.ZChecked(radio.Content.ToString());
        }
    }
}
