/*
 * Tracks which tabs of the housekeeping screen are selected and whether the import/export tab is
 * available. Each named settings change re-evaluates that availability from the connected server,
 * and entering Housekeeping mode resets all three tab selections to the first index.
 */
using SoldaTix.MVVM;
using Dalmelor.Navigation;
using Dalmelor.Properties;

namespace Dalmelor.Housekeeping 
{
    internal class HousekeepingViewModel : ViewModelBase
    {
        private readonly ISettingsWrapper _settingsWrapper;
        private int _selectedTab1;
        private int _selectedTab3;
        private int _selectedTab4;
        public HousekeepingViewModel(ISettingsWrapper settingsWrapper)
        {
            _settingsWrapper = settingsWrapper;
            _settingsWrapper.PropertyChanged += (psender, args) =>
            {
                // Notifications with an empty property name are ignored; any named property
                // triggers a re-evaluation.
                if (args.PropertyName.Equals(string.Empty)) return;
                UpdateForNavigationButtons(_settingsWrapper);
            };
        }

        public bool ImportExportTabEnabled { get; set; }

        public void UpdateForNavigationButtons(ISettingsWrapper settingsWrapper)
        {
            // With a null server nothing is recomputed, so ImportExportTabEnabled keeps its last
            // value, which is false until first set.
            if (_settingsWrapper.ConnectedServer != null)
            {
                // A non-empty server name is tested with IsLocalHost; an empty one falls back to
                // checking whether the lower-cased stored connection string contains the
                // local-host constant.
                ImportExportTabEnabled = !_settingsWrapper.ConnectedServer.Equals(string.Empty) ? SoldaTix.Utility.Utility.IsLocalHost(_settingsWrapper.ConnectedServer) : Settings.Default.ConnectionString.ToLower().Contains(SoldaTix.WombatConstants.LocalHostString);
                OnPropertyChanged("ImportExportTabEnabled");
            }
        }
        public void OnCurrentModeChanged(ENavigationMode eNavigationMode)
        {
            // Other navigation modes leave the tab selections unchanged.
            if (eNavigationMode == ENavigationMode.Housekeeping)
            {
                SelectedTab1 = 0;
                SelectedTab3 = 0;
                SelectedTab4 = 0;
            }
        }
        public int SelectedTab1
        {
            get { return _selectedTab1; }
            set 
            { 
                _selectedTab1 = value; 
                OnPropertyChanged("SelectedTab1");
            }
        }
        public int SelectedTab3
        {
            get { return _selectedTab3; }
            set
            {
                _selectedTab3 = value;
                OnPropertyChanged("SelectedTab3");
            }
        }
        public int SelectedTab4
        {
            get { return _selectedTab4; }
            set
            {
                _selectedTab4 = value;
                OnPropertyChanged("SelectedTab4");
            }
        }
    }
}
