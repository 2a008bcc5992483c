/*
 * Page that binds a new ModalComunModel and passes the text shown on a tapped radio button to that
 * model's TipDisc method.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zalteno.ViewModels;

namespace zalteno.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalComun : ContentPage
    {
        ModalComunModel _vm;
        public ModalComun()
        {
            InitializeComponent();
            // The same instance serves as binding context and handler target, so both act on one
            // model.
            this.BindingContext = _vm = new ModalComunModel();
        }

        void DiscChecked(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            _vm.TipDisc($"{rb.Content}");
        }
    }
}
