/*
 * Gives page models change notification through SetProperty, which raises PropertyChanged only
 * when a value actually changes. It also gives shared access to the data store, the helpers and
 * the header menu and back commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using zalteno.Services;
using Xamarin.Forms;

namespace zalteno.ViewModels
{
    /// <summary>
    /// Base of the page models: property change notification, the data store and helpers, the
    /// title and busy flag, and the menu and back commands of the page headers.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved through DependencyService on every access rather than kept in the model.
        /// </summary>
        public IDataStore DS => DependencyService.Get<IDataStore>();
        public IHelp HELP => DependencyService.Get<IHelp>();

        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        public ICommand MeniuCommand { get; } = new Command(x => { Shell.Current.FlyoutIsPresented = true; });
        /// <summary>
        /// Goes one navigation level back; the returned task is not awaited.
        /// </summary>
        public ICommand BackCommand { get; } = new Command(x => { Shell.Current.GoToAsync(".."); });

        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            // An equal value returns false and raises no event, so setting the same value twice
            // notifies only once.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            // onChanged runs after the field has the new value and before PropertyChanged
            // listeners are told.
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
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
