/*
 * Runs point-of-sale startup and then opens the sale page. StartDevice does setup on a background
 * task and appends each stage to Title. Setup configures the connection and opens the fiscal
 * device link; only when that link opens does it check receipts, build the payment keyboard and
 * set IsInitiere. Whether setup succeeds or throws, routes are registered and GoToVanzare
 * navigates on the main thread.
 */
using zalteno.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace zalteno.Views.Pos
{
    public class MainRouteModel : BaseViewModel
    {
        bool _isdevice;
        public bool IsDevice
        {
            get { return _isdevice; }
            set { SetProperty(ref _isdevice, value); }
        }

        bool _isInitiere;
        public bool IsInitiere
        {
            get { return _isInitiere; }
            set { SetProperty(ref _isInitiere, value); }
        }

        public void StartDevice()
        {
            Title = "Loading .....";
            IsBusy = true;
            // After a successful setup, a later call skips all device work and navigates straight
            // away.
            if (IsInitiere)
            {
                IsBusy = false;
                GoToVanzare();
                return;
            }
            Task.Run(async () =>
            {
                try
                {
                    Title += "\nConfigurare program";
                    await DS.SetConexion();
                    Title += "\nDeschidere Conexiune Echipament Fiscal";
                    IsDevice = await DS.OpenConexion();

                    // When OpenConexion returns false, IsInitiere stays false, so the next
                    // StartDevice repeats the full setup.
                    if (IsDevice)
                    {
                        Title += "\nVerificare Bonuri";
                        await DS.CheckBonDeschis();
                        Title += "\nVerificare Forme Plata";
                        await DS.CreateTastatura();
                        IsInitiere = true;
                    }
                }
                catch (Exception ex)
                {
                    // The error is only logged, and execution still falls through to navigation.
                    await DS.WriteLogFile(ex.ToString(), "EROARE INITIERE");
                }
                // This lambda runs inside Task.Run, so the Shell work is posted back to the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    AppShell.RegisterPos();
                    GoToVanzare();
                });
            });
        }

        private async void GoToVanzare()
        {
            Title += "\nInitiere Pagina";
            // Phones get the PosBon layout; every other idiom gets PosRestaurant when the sale
            // interface (Setari) is RESTAURANT, else PosFastFood.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                await Shell.Current.GoToAsync("PosBon");
            }
            else if (await DS.GetItemAsync("SET", "interfata") == "RESTAURANT")
            {
                await Shell.Current.GoToAsync("PosRestaurant");
            }
            else
            {
                await Shell.Current.GoToAsync("PosFastFood");
            }
        }
    }
}
