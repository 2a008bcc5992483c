/*
 * Keeps an observable list of alerts for the UI and raises property-change notifications.
 * CreateAlert builds a ModelAlerte whose icon and background depend on the alert type, skips
 * duplicates by key, and gives each alert a sequential Uid. Success and Info alerts remove
 * themselves on a timer. SetRC records a result code and raises a Danger alert for any nonzero
 * code, but CreateAlert turns certain codes into the SetHartieFinis or SetZTime flags instead. The
 * setters of those flags add or remove their own keyed Error alerts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace zalteno.Services
{
    public class AlerteCLass : INotifyPropertyChanged
    {
        /// <summary>
        /// Every Add or Remove on this collection raises collection-changed events for bound views.
        /// </summary>
        public ObservableCollection<ModelAlerte> ListaAlerte { get; set; } = new ObservableCollection<ModelAlerte>();

        /// <summary>
        /// Source of each new alert's Uid; it increments after every creation attempt and is never
        /// reset.
        /// </summary>
        private int CountAlerte;

        /// <summary>
        /// Starts at -1, so ErrComExec is true until SetRC stores a code of 0.
        /// </summary>
        public Tuple<int, string> RC { get; set; } = new Tuple<int, string>(-1, "Eroare necunoscuta");
   
        private bool IshartieGata;
        private bool IsZTime;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool ErrComExec
        {
            get
            {
                // Any nonzero code counts as an error, including the -1 that CreateAlert stores
                // after diverting a code.
                return RC.Item1 != 0;
            }
        }

        public bool SetHartieFinis
        {
            get { return IshartieGata; }
            set
            {
                // Setting the same value again does nothing, so the alert is added or removed only
                // once per real change.
                if (!object.Equals(value, IshartieGata))
                {
                    if(value)
                        CreateAlert("Lipsa hartie in echipamentul fiscal !",TipuriAlert.Error,"IshartieGata");
                    else
                        RemoveAlert("IshartieGata");

                    SetProperty(ref IshartieGata, value);
                    OnPropertyChanged("SetHartieFinis");
                    
                }
            }
        }

        public bool SetZTime
        {
            get { return IsZTime; }
            set
            {
                if (!object.Equals(value, IsZTime))
                {
                    if (value)
                        CreateAlert("Mai mult de 24 de ore de la ultimul Raport Z\nEfectuati Raportul Z !", TipuriAlert.Error, "alertaz");
                    else
                    {
                        // The removal is posted to the main thread, so it runs after this setter
                        // has already stored false.
                        Application.Current.Dispatcher.BeginInvokeOnMainThread(()=>{ 
                            RemoveAlert("alertaz");
                        });
                    }
                    SetProperty(ref IsZTime, value);
                    OnPropertyChanged("SetZTime");
                }
            }
        }

        private string AlerteFiscale = "";

        public string SetAlerteFisc
        {
            get { return AlerteFiscale; }
            set {
                SetProperty(ref AlerteFiscale, value,"SetAlerteFisc");
                OnPropertyChanged("SetAlerteFisc");
            }
        }

        public AlerteCLass()
        {
            
        }

        /// <summary>
        /// The key in what is used both for duplicate detection and for RemoveAlert(string); an
        /// empty message is ignored.
        /// </summary>
        public void CreateAlert(string mesaj, TipuriAlert tip, string what = "")
        {
            if (mesaj.Equals(""))
                return;
            //Show popup pt alerta codurile respective
            if (RC.Item1 == 2050 || RC.Item1 == 1065)
            {
                // RC is reset before setting the flag because the flag's setter calls CreateAlert
                // again, which would otherwise see the same code and recurse. RC becomes -1 (still
                // an error) with an empty message, so SetRC raises no alert.
                SetRC("-1", "");
                SetHartieFinis = true;
                return;
            }

            if (RC.Item1 == 1544)
            {
                SetRC("-1", "");
                SetZTime = true;
                return;
            }

            try
            {
                if (ListaAlerte != null && ListaAlerte.Count > 0)
                {
                    // Matches on the key, falling back to the message when what is empty; an
                    // exception here is swallowed and creation goes ahead.
                    var alertaDejaCreata = ListaAlerte.Where(arg => arg.UseAlerta.Equals(string.IsNullOrEmpty(what) ? mesaj : what)).FirstOrDefault();

                    if (alertaDejaCreata != null)
                        return;
                }

            }
            catch (Exception e)
            {

            }



            // Without a key the message is the key, as in the duplicate check above.
            if (string.IsNullOrEmpty(what))
                what = mesaj;

            ModelAlerte alerta = new ModelAlerte();
            // Only Error sets AlertClose to false, and a type with no case keeps ModelAlerte's
            // defaults for icon and background.
            switch (tip)
            {
                case TipuriAlert.Succes:
                    alerta.IconAlerta = "" + char.ConvertFromUtf32(0xf058);
                    alerta.BackAlerta = "SeaGreen";
                    break;
                case TipuriAlert.Error:
                    alerta.IconAlerta = "" + char.ConvertFromUtf32(0xf057);
                    alerta.BackAlerta = "DarkRed";
                    alerta.AlertClose = false;
                    break;
                case TipuriAlert.Danger:
                    alerta.IconAlerta = "" + char.ConvertFromUtf32(0xf057);
                    alerta.BackAlerta = "DarkRed";
                    break;
                case TipuriAlert.Warning:
                    alerta.IconAlerta = "" + char.ConvertFromUtf32(0xf06a);
                    alerta.BackAlerta = "OrangeRed";
                    break;
                case TipuriAlert.Info:
                    alerta.IconAlerta = "" + char.ConvertFromUtf32(0xf05a);
                    alerta.BackAlerta = "RoyalBlue";
                    break;
            }

            alerta.MesajAlerta = mesaj;
            alerta.UseAlerta = what;
            alerta.Uid = CountAlerte;
            try
            {
                // If Add throws, it is retried on the main thread. If that also fails, the alert
                // is lost, but the counter still advances.
                ListaAlerte.Add(alerta);
            }
            catch(Exception e)
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() => {
                        ListaAlerte.Add(alerta);
                    });
                }
                catch (Exception ex)
                {
                }
            }

            CountAlerte++;

            // Success alerts vanish after 2 seconds and Info alerts after 5; Error, Danger and
            // Warning alerts stay until removed.
            if (tip == TipuriAlert.Succes)
                Delay(alerta, 2);
            else if (tip == TipuriAlert.Info)
                Delay(alerta, 5);

        }

        public void Delay(ModelAlerte alerta, int sec)
        {
            // Returning false makes the timer fire only once; Remove does nothing if the alert is
            // already gone.
            Device.StartTimer(TimeSpan.FromSeconds(sec), () =>
            {
                if (ListaAlerte != null && ListaAlerte.Count > 0)
                    ListaAlerte.Remove(alerta);
                return false;
            });
        }

        void RemoveAlert(ModelAlerte alerta)
        {
        }

        public void RemoveAlert(int uid)
        {
            try
            {
            if (ListaAlerte == null || ListaAlerte.Count == 0)
                return;

                // The break is required because removing inside a foreach makes the enumerator
                // invalid for the next step.
                foreach (var alert in ListaAlerte)
                {
                    if(alert.Uid == uid)
                    {
                        ListaAlerte.Remove(alert);
                        break;
                    }
                }
            }
            catch(Exception e)
            {
                // On any exception the whole lookup is retried on the main thread.
                Device.BeginInvokeOnMainThread(() => {
                    RemoveAlert(uid);
                });
            }

        }

        public void SetRC(string cod, string mesaj)
        {
            int res;
            // If TryParse fails, res stays 0, so a non-numeric code counts as success and raises
            // no alert.
            Int32.TryParse(cod, out res);
            RC = new Tuple<int, string>(res, mesaj);

            // The Danger alert is keyed by its message, so the same error text shows only once
            // while it is listed.
            if(res != 0)
                this.CreateAlert(mesaj, TipuriAlert.Danger);
        }

        public void RemoveAlert(string what)
        {
            try
            {
            if (ListaAlerte == null || ListaAlerte.Count == 0)
                return;

            foreach (var alert in ListaAlerte)
            {
                if (alert.UseAlerta.Equals(what))
                {
                    ListaAlerte.Remove(alert);
                        break;
                }
            }
            }
            catch (Exception e)
            {
                // This works like the Uid overload, except that the retry goes through
                // Application.Current.Dispatcher.
                Application.Current.Dispatcher.BeginInvokeOnMainThread(() => {
                    RemoveAlert(what);
                });
            }

        }
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            // Returns false without notifying when the value is unchanged; onChanged runs before
            // PropertyChanged.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot cause a null invoke.
            var changed = PropertyChanged;
            if (changed == null)
                return;
            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
