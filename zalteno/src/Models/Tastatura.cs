/*
 * Holds one payment key whose properties raise PropertyChanged through SetProperty, so bound
 * keypad buttons refresh when a key is enabled, shown or given an amount. Each setter writes its
 * backing field only when the value differs, and the event carries the property name supplied by
 * CallerMemberName.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace zalteno.Models
{
    /// <summary>
    /// A payment key of the sales keypad; the bound state changes while the receipt is paid.
    /// </summary>
    public class Tastatura : INotifyPropertyChanged
    {
        int _uid;
        string _den;
        bool _enabledVanz;
        bool _enabled;
        bool _vis;
        bool _isplata;
        double _plata;

        public int Uid
        {
            get => _uid;
            set => SetProperty(ref _uid, value);
        }

        public string Den
        {
            get => _den;
            set => SetProperty(ref _den, value);
        }

        public bool EnabledVanz
        {
            get => _enabledVanz;
            set => SetProperty(ref _enabledVanz, value);
        }

        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        public bool Vis
        {
            get => _vis;
            set => SetProperty(ref _vis, value);
        }

        public bool SetIsplata
        {
            get => _isplata;
            set => SetProperty(ref _isplata, value);
        }

        public double SetPlata
        {
            get => _plata;
            set => SetProperty(ref _plata, value);
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            // Equal values return false without raising the event; for SetPlata, 0.0 set again
            // does nothing, while any different double, even one off by rounding, notifies.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscriber the null-conditional call does nothing, and the event is raised
            // on the calling thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
