/*
 * Backs a fiscal-report screen. Buttons pass a command string to ExecCmdBtn, which does one of
 * three things: runs a plain report through DS, opens a modal page for the sum commands, or runs a
 * ranged report using the date or Z-number bounds bound to the view. DataChecked and ZChecked set
 * the detail flags for those ranged reports. Any choice other than "Raport Sumar" selects the
 * detailed form.
 */
using zalteno.Services;
using zalteno.ViewModels;
using System;

namespace zalteno.Views.Utilitare
{
    public class FragmentFiscalModel : BaseViewModel
    {
        public System.Windows.Input.ICommand BtnClick { get; set; }
        private DateTime _dataStart = DateTime.Today.AddDays(-1);
        private DateTime _dataEnd = DateTime.Today.AddDays(-1);
        private int _zStart = 1;
        private int _zEnd = 1;



        public DateTime DataStart { get => _dataStart; set => SetProperty(ref _dataStart, value); }
        public DateTime DataEnd { get => _dataEnd; set => SetProperty(ref _dataEnd, value); }
        public int ZStart { get => _zStart; set => SetProperty(ref _zStart, value); }
        public int ZEnd { get => _zEnd; set => SetProperty(ref _zEnd, value); }


        public FragmentFiscalModel()
        {
            BtnClick = new Xamarin.Forms.Command<string>(ExecCmdBtn);
            // Both Z bounds start one below DS.GetNrZ(). For example, 42 gives the range 41 to 41.
            ZEnd = DS.GetNrZ() - 1;
            ZStart = ZEnd;
        }
        /// <summary>
        /// These flags stay false, meaning a summary, until a Checked method runs.
        /// </summary>
        bool DetailZ = false;
        bool DetailData = false;
        public void DataChecked(string ce)
        {
            if (ce.Equals("Raport Sumar")) DetailData = false;
            else DetailData = true;
        }
        public void ZChecked(string ce)
        {
            if (ce.Equals("Raport Sumar")) DetailZ = false;
            else DetailZ = true;
        }

        async void ExecCmdBtn(string cmd)
        {
            switch (cmd)
            {
                case "RAPX":
                case "RAPZ":
                case "RAPO":
                case "RAPD":
                    // These reports pass no bounds and no detail.
                    await DS.ExecRaport(cmd, null, null, false);
                    break;
                case "SUMEIN":
                case "SUMEOUT":
                    await Xamarin.Forms.Shell.Current.GoToAsync($"ModalComun?Commanda={cmd}");
                    break;
                case "PD":
                    // In this format "/" is the current culture's date separator, and the year has
                    // two digits.
                    await DS.ExecRaport(cmd, DataStart.ToString("dd/MM/yy"), DataEnd.ToString("dd/MM/yy"), DetailData);
                    break;
                case "PZ":
                    await DS.ExecRaport(cmd, ZStart.ToString(), ZEnd.ToString(), DetailZ);
                    break;
            }
        }
    }

}
