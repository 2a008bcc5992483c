/*
 * Footer for the Shell flyout that binds to itself and, when tapped, closes the flyout if it is
 * open and then navigates to the "settings" route.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutFooterTemplate : Grid
    {
        public FlyoutFooterTemplate()
        {
            // XAML bindings resolve against this control's own properties.
            BindingContext = this;
            InitializeComponent();
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The flyout is closed before navigating.
            if (Shell.Current.FlyoutIsPresented)
                Shell.Current.FlyoutIsPresented = false;

            await Shell.Current.GoToAsync("settings");
        }
    }
}
