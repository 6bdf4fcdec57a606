using System;
using System.Windows.Input;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using Dalmelor.Properties;

namespace Dalmelor.Tinter.TinterSelection
{
    /// <summary>
    /// View model class for the Tinter selection control
    /// </summary>
    public class TinterSelectionViewModel : ViewModelBase, ITinterSelectionViewModel
    {

        /// <summary>
        /// Creates a new instance of <see cref="TinterSelectionViewModel"/>
        /// </summary>
        /// <param name="settings">Wombat settings</param>
        /// <param name="tinterUtility">tinter utility</param>
        public TinterSelectionViewModel(
                ISettingsWrapper settings, 
                TinterUtility tinterUtility)
        {
            _settings = settings;
            _tinterUtility = tinterUtility;
            SelectionCancelled = false;
            
        }

        #region Implementation of ITinterSelectionViewModel

        /// <summary>
        /// Fired when view can be closed
        /// </summary>
        public virtual event NoArgs ViewClose;

        /// <summary>
        /// When true, indicates that the tinter selection was cancelled. When false, indicates
        /// the any candidate selection is selected
        /// </summary>
        public bool SelectionCancelled { get; set; }

        /// <summary>
        /// Returns true when the 1st tinter is enabled and configured
        /// </summary>
        public bool Tinter1Visible
        {
            get
            {
                // Unlike TinterUtility, the brand test only rejects "NONE" in any case and the
                // exact empty string; a null brand would throw here.
                return _settings.GetDispenserEnabledAt(0) &&
                        (!_settings.GetDispenserBrandAt(0).EqualsIgnoreCase("NONE") &&
                         !_settings.GetDispenserBrandAt(0).Equals(""));
            }
        }

        /// <summary>
        /// Returns true when the 2nd tinter is enabled and configured
        /// </summary>
        public bool Tinter2Visible
        {
            get
            {
                // Same rule as Tinter1Visible, for index 1.
                return _settings.GetDispenserEnabledAt(1) &&
                        (!_settings.GetDispenserBrandAt(1).EqualsIgnoreCase("NONE") &&
                         !_settings.GetDispenserBrandAt(1).Equals(""));
            }
        }

        /// <summary>
        /// Returns true when the 3rd tinter is enabled and configured
        /// </summary>
        public bool Tinter3Visible
        {
            get
            {
                // Same rule as Tinter1Visible, for index 2.
                return _settings.GetDispenserEnabledAt(2) &&
                        (!_settings.GetDispenserBrandAt(2).EqualsIgnoreCase("NONE") &&
                         !_settings.GetDispenserBrandAt(2).Equals(""));
            }
        }

        /// <summary>
        /// Returns true when the 4th tinter is enabled and configured
        /// </summary>
        public bool Tinter4Visible
        {
            get
            {
                // Same rule as Tinter1Visible, for index 3.
                return _settings.GetDispenserEnabledAt(3) &&
                        (!_settings.GetDispenserBrandAt(3).EqualsIgnoreCase("NONE") &&
                         !_settings.GetDispenserBrandAt(3).Equals(""));
            }
        }

        /// <summary>
        /// Contains the name of the 1st dispenser
        /// </summary>
        public string DispenserName1 { get { return GetDispenserNameFor(0); } }

        /// <summary>
        /// Contains the name of the 2nd dispenser
        /// </summary>
        public string DispenserName2 { get { return GetDispenserNameFor(1); } }

        /// <summary>
        /// Contains the name of the 3rd dispenser
        /// </summary>
        public string DispenserName3 { get { return GetDispenserNameFor(2); } }

        /// <summary>
        /// Contains the name of the 4th dispenser
        /// </summary>
        public string DispenserName4 { get { return GetDispenserNameFor(3); } }

        /// <summary>
        /// Executes the <see cref="OnCancel"/> method
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ??
                       (_cancelCommand = new RelayCommand(param => OnCancel()));
            }
        }

        /// <summary>
        /// Executes the <see cref="OnTinterSelected(int)"/> method with tinter 1
        /// </summary>
        public ICommand Tinter1Command
        {
            get
            {
                // Passes the 1-based tinter number; callers of SelectTinter receive this number,
                // not a 0-based index.
                return _tinter1Command ??
                    (_tinter1Command = new RelayCommand(param => OnTinterSelected(1)));
            }
        }

        /// <summary>
        /// Executes the <see cref="OnTinterSelected(int)"/> method with tinter 2
        /// </summary>
        public ICommand Tinter2Command
        {
            get
            {
                return _tinter2Command ??
                       (_tinter2Command = new RelayCommand(param => OnTinterSelected(2)));
            }
        }

        /// <summary>
        /// Executes the <see cref="OnTinterSelected(int)"/> method with tinter 3
        /// </summary>
        public ICommand Tinter3Command
        {
            get
            {
                return _tinter3Command ??
                       (_tinter3Command = new RelayCommand(param => OnTinterSelected(3)));
            }
        }

        /// <summary>
        /// Executes the <see cref="OnTinterSelected(int)"/> method with tinter 4
        /// </summary>
        public ICommand Tinter4Command
        {
            get
            {
                return _tinter4Command ??
                       (_tinter4Command = new RelayCommand(param => OnTinterSelected(4)));
            }
        }

        /// <summary>
        /// Indicates the selected tinter
        /// </summary>
        public int SelectedTinter
        {
            get { return _selectedTinter; }
        }

        #endregion

        /// <summary>
        /// Console Dispenser number is 1-based, dispenserIndex is 0-based
        /// </summary>
        /// <param name="dispenserIndex">0-based index value of the dispenser.</param>
        /// <returns></returns>
        private string GetDispenserNameFor(int dispenserIndex)
        {
            return _tinterUtility.GetTinterName(dispenserIndex);
        }

        /// <summary>
        /// Any selection makes SelectedTinter greater than 0, which TinterSelection reads as a
        /// positive dialog result.
        /// </summary>
        private void OnTinterSelected(int tinterNumber)
        {
            _selectedTinter = tinterNumber;
            OnViewClose();
        }

        /// <summary>
        /// Called when the user has requested to cancel the action
        /// </summary>
        private void OnCancel()
        {

            // Set before raising close so the handler, and then SelectTinter, already see the
            // cancel.
            SelectionCancelled = true;
            OnViewClose();
        }

        private void OnViewClose()
        {
            // The event may have no subscriber when the view model is used outside a shown dialog.
            if (ViewClose != null)
            {
                ViewClose();
            }
        }

        private readonly ISettingsWrapper _settings;
        private readonly TinterUtility _tinterUtility;
        private ICommand _cancelCommand;

        private ICommand _tinter1Command;
// ReSharper disable InconsistentNaming
        private ICommand _tinter2Command;
        private ICommand _tinter3Command;
        private ICommand _tinter4Command;
// ReSharper restore InconsistentNaming
        private int _selectedTinter = -1;
    }
}
