/*
 * Drives a point-of-sale screen through two string commands: ShowPage sets one section flag to
 * true, and BonCmd sends a code to DS.InchideBon, then on success shows IsBon and reloads through
 * GetFromDS.
 */
using zalteno.ViewModels;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace zalteno.Views.Pos
{
    public class PosBonModel: PosViewModel
    {
        public ICommand ShowPage { get; set; }
        public ICommand BonCmd { get; set; }

        public PosBonModel()
        {
            

            ShowPage = new Command<string>(TogglePage);
            BonCmd = new Command<string>(ExecBonCmd);
            IsBon = true; 
        }
        
        /// <summary>
        /// Only "AnulezBon" (code 2) and "InchidBon" (code 1) act; other strings, or a false result
        /// from InchideBon, change nothing.
        /// </summary>
        async void ExecBonCmd(string cmd)
        {
            if (cmd.Equals("AnulezBon"))
            {
                if (await DS.InchideBon(2))
                {
                    IsBon = true;
                    await GetFromDS();
                }
            }
            else
            if (cmd.Equals("InchidBon"))
            {
                if (await DS.InchideBon(1))
                {
                    IsBon = true;
                    await GetFromDS();
                }
            }
        }

        /// <summary>
        /// An unknown string sets no flag; only IsPlata also calls SetTastPlati.
        /// </summary>
        void TogglePage(string show)
        {
            if (show.Equals("IsVanzare"))
            {
                IsVanzare = true;
            }
            if (show.Equals("IsPlata"))
            {
                IsPlata = true;
                SetTastPlati();
            }
            if (show.Equals("IsBon"))
            {
                IsBon = true;
            }
            if (show.Equals("IsMasa"))
            {
                IsMasa = true;
            }
            
        }
        public async void OnAppearing()
        {
            // Loading runs only while Depart is empty, GetDepart before GetFromDS.
            if (Depart.Count==0)
            {

                await GetDepart();
                await GetFromDS();
            }
        }
    }
}
