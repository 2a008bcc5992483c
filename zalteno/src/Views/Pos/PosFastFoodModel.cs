/*
 * Handles the AnulezBon and InchidBon commands sent through BonCmd, and picks the action by
 * IsPlata. Cancelling either leaves payment mode or deletes the receipt, while closing either
 * finishes payment or moves on to the payment keys.
 */
using zalteno.ViewModels;
using System;
using Xamarin.Forms;

namespace zalteno.Views.Pos
{
    public class PosFastFoodModel: PosViewModel
    {
        public System.Windows.Input.ICommand BonCmd { get; set; }
        public PosFastFoodModel()
        {
            BonCmd = new Command<string>(ExecBonCmd);
        }
        async void ExecBonCmd(string cmd)
        {
            if (cmd.Equals("AnulezBon"))
            {
                // In payment mode, cancel only returns to the sale view and restores the button
                // caption; the receipt is kept.
                if (IsPlata)
                {
                    IsVanzare = true;
                    TxtBntAnul = "ANULEAZA BON";
                    return;
                }
                else
                {
                    if (!IsAnulBon)
                    {
                        // When IsAnulBon is false, the receipt is not deleted; CurentVoid is set
                        // to -2 and the PinSuper page opens instead.
                        CurentVoid = -2;
                        GoToPage("PinSuper");
                        return;
                    }
                    AnulareBon(await App.AlertMsg("", "Stergeti Bonul ?", "DA", "NU"));
                }
            }
            else if (cmd.Equals("InchidBon"))
            {
                if (IsPlata)
                {
                    // Only a successful close reloads the data and returns to the sale view; on
                    // failure the screen stays in payment mode.
                    if (await DS.InchideBon(1))
                    {
                        await GetFromDS();
                        IsVanzare = true;
                        TxtBntAnul = "ANULEAZA BON";
                    }

                    return;
                }
                else
                {
                    SetTastPlati();
                }
            }
        }
    }
}
