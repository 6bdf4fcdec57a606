/*
 * Holds the busy overlay's state for WPF binding. Each property setter raises PropertyChanged so a
 * bound view updates, and the setters are private, so only SetBusyIndicatorVisible changes them.
 * The Cancel command only raises CancelClicked and leaves IsBusy alone, so the indicator stays
 * shown until SetBusyIndicatorVisible(false) is called.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using SoldaTix.MVVM;

namespace SoldaTix.BusyIndicator
{
    /// <summary>
    /// The state behind a BusyUserControl: whether it is shown, its text, and whether it offers a
    /// Cancel button (which raises CancelClicked).
    /// </summary>
    public class BusyIndicatorViewModel : IBusyIndicator, INotifyPropertyChanged
    {
        private bool _isBusy;
        private string _description;
        private bool _isCancelable;

        public event CancelCommandEventHandler CancelClicked;

        public event PropertyChangedEventHandler PropertyChanged;

        public BusyIndicatorViewModel()
        {
            // The null-conditional call means pressing Cancel with no subscriber does nothing.
            CancelCommand = new RelayCommand(parameter => CancelClicked?.Invoke(this, EventArgs.Empty));
        }

        public ICommand CancelCommand { get; private set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); }
        }

        public string Description
        {
            get { return _description; }
            private set { _description = value; OnPropertyChanged(nameof(Description)); }
        }

        public bool IsCancelable
        {
            get { return _isCancelable; }
            private set { _isCancelable = value; OnPropertyChanged(nameof(IsCancelable)); }
        }

        public void SetBusyIndicatorVisible(bool isVisible)
        {
            // Showing or hiding through this overload also clears Description and sets
            // IsCancelable to false, since the empty text and the default are passed on.
            SetBusyIndicatorVisible(isVisible, string.Empty);
        }

        public void SetBusyIndicatorVisible(bool isVisible, string description, bool isCancelable = false)
        {
            Description = description;
            IsCancelable = isCancelable;
            // IsBusy is set last, so the text and the Cancel button are already updated by the
            // time a view reacts to the busy change.
            IsBusy = isVisible;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
