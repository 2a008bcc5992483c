/*
 * Shows the bons whose Status is 3 and offers commands to park the current bon, reopen a listed
 * one or delete one through DS. A successful command sends "AddComandModal" with "Parcare" and
 * navigates back one page. The constructor starts GetParcate without awaiting it, so the list
 * fills after construction.
 */
using zalteno.Models;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace zalteno.Views.Pos
{
    public class PosParcareModel : ViewModels.BaseViewModel
    {
        public ICommand ParkBon { get; set; }
        public ICommand ReOpen { get; set; }
        public ICommand DelBon { get; set; }

        public ObservableCollection<Bon> Bonuri { get; }

        public PosParcareModel()
        {
            Bonuri = new ObservableCollection<Bon>();
            // The parameter becomes cmd, so only the string "ParkBon" parks; any other value
            // matches no case and does nothing.
            ParkBon = new Command<string>((x) => GoBackWithAlert(0, x));
            ReOpen = new Command<int>((x) => GoBackWithAlert(x, "ReOpen"));
            DelBon = new Command<int>((x) => GoBackWithAlert(x, "DelBon"));

            GetParcate();
        }

        async void GetParcate()
        {
            Bonuri.Clear();
            foreach (var bon in await DS.GetBonuri())
            {
                if (bon.Status == 3) Bonuri.Add(bon);
            }
        }

        async void GoBackWithAlert(int id, string cmd)
        {
            var ok = false;
            switch (cmd)
            {
                case "ParkBon":
                    ok = await DS.InchideBon(3);
                    break;
                case "ReOpen":
                    ok = await DS.OptiuniParcre(id, 0);
                    break;
                case "DelBon":
                    ok = await DS.OptiuniParcre(id, 2);
                    break;
            }

            // A false result keeps the page open and sends nothing.
            if (ok)
            {
                MessagingCenter.Send<object, string>(this, "AddComandModal", "Parcare");

                await Shell.Current.GoToAsync("..");
            }
        }
    }
}
