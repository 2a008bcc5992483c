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
        double _val;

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

        // IsEnabled and Enabled, SetVisibility and Vis, Isplata and SetIsplata, Val and SetPlata
        // are two names for one value: the view model writes one name and the views bind the
        // other, so each setter raises both names.
        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value, nameof(Enabled), nameof(IsEnabled));
        }

        public bool IsEnabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value, nameof(Enabled), nameof(IsEnabled));
        }

        public bool Vis
        {
            get => _vis;
            set => SetProperty(ref _vis, value, nameof(Vis), nameof(SetVisibility));
        }

        public bool SetVisibility
        {
            get => _vis;
            set => SetProperty(ref _vis, value, nameof(Vis), nameof(SetVisibility));
        }

        public bool Isplata
        {
            get => _isplata;
            set => SetProperty(ref _isplata, value, nameof(Isplata), nameof(SetIsplata));
        }

        public bool SetIsplata
        {
            get => _isplata;
            set => SetProperty(ref _isplata, value, nameof(Isplata), nameof(SetIsplata));
        }

        public double Val
        {
            get => _val;
            set => SetProperty(ref _val, value, nameof(Val), nameof(SetPlata));
        }

        public double SetPlata
        {
            get => _val;
            set => SetProperty(ref _val, value, nameof(Val), nameof(SetPlata));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged for the given name, and for the alias when
        /// one is given, only when the value differs.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            string aliasName = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            OnPropertyChanged(propertyName);
            if (aliasName != null)
                OnPropertyChanged(aliasName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
