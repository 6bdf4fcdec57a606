/*
 * Tells the setup view which sections may be shown and which tab is selected. Visibility comes
 * from ISetupModel; it is read once in the constructor and again whenever InitVisibleOptions is
 * called. The selected tab is reset to the first one whenever navigation enters housekeeping mode.
 */
using SoldaTix.MVVM;

namespace Dalmelor.Housekeeping
{
    /// <summary>
    /// SetupViewModel - Manages interaction with the view
    /// </summary>
    public class SetupViewModel : ViewModelBase
    {
        private readonly ISetupModel _model;
        /// <summary>
        /// These setters are private and raise no notification themselves, so InitVisibleOptions
        /// raises the notifications after setting all three.
        /// </summary>
        public bool ColorMatchVisible { get; private set; }
        public bool ColorHarmonyVisible { get; private set; }
        public bool InstrumentsVisible { get; private set; }
        /// <summary>
        /// Index of the selected tab, where 0 is the first.
        /// </summary>
        private int _selectedTab2;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="model"></param>
        public SetupViewModel(ISetupModel model)
        {
            _model = model;

            InitVisibleOptions();
        }

        /// <summary>
        /// Instantiate the options visibility.
        /// </summary>
        public void InitVisibleOptions()
        {
            ColorMatchVisible = _model.IsColorMatchAllowed();
            ColorHarmonyVisible = _model.IsColorHarmonyAllowed();
            InstrumentsVisible = _model.IsInstrumentsAllowed();


            OnPropertyChanged("ColorMatchVisible");
            OnPropertyChanged("ColorHarmonyVisible");
            OnPropertyChanged("InstrumentsVisible");

        }

        /// <summary>
        /// Other modes leave the selected tab unchanged.
        /// </summary>
        public void OnCurrentModeChanged(Dalmelor.Navigation.ENavigationMode eNavigationMode)
        {
            if (eNavigationMode == Dalmelor.Navigation.ENavigationMode.Housekeeping)
            {
                SelectedTab2 = 0;
            }
        }

        #region Properties

        public int SelectedTab2
        {
            get
            {
                return _selectedTab2;
            }
            set
            {
                _selectedTab2 = value;
                OnPropertyChanged("SelectedTab2");
            }
        }
        #endregion



    }
}
