/*
 * Turns the installed-options model's licensing answers into display text and flags for the view,
 * and runs the update-license command. InitView reads everything once, in the constructor. After
 * that only the Reload event runs, and it refreshes just UpdateLicenseVisible, so the package
 * level and option flags keep the values first read. The properties are auto-properties, so every
 * change is announced with an explicit OnPropertyChanged call.
 */
using System;
using System.Windows.Input;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using Activation;
using Dalmelor.Properties;

namespace Dalmelor.Housekeeping.About.InstalledOptions
{
    public class InstalledOptionsViewModel : ViewModelBase
    {
        private readonly IInstalledOptionsModel _model;
        private readonly IMessageShower _shower;
        private ICommand _updateLicenseCommand;

        public string InstalledPackageLevel { get; set; }
        public bool CompetitiveInstrumentsEnabled { get; private set; }
        public bool CapsureConnectionEnabled { get; private set; }

        public bool UpdateLicenseVisible { get; private set; }

        #region Overriden ICommand Methods

        public ICommand UpdateLicenseCommand
        {
            // The command is created on first read and then reused, so bindings always see the
            // same instance.
            get { return _updateLicenseCommand ?? (_updateLicenseCommand = new RelayCommand(param => OnUpdateLicense())); }
        }

        #endregion

        public InstalledOptionsViewModel(IInstalledOptionsModel model, IMessageShower shower)
        {
            _model = model;
            _shower = shower;
            InitView();
            // Subscribed after InitView, so the first visibility value comes from InitView itself,
            // not from the event.
            _model.Reload += InitUpdateLicenseVisible;
        }

        public void InitView()
        {
            // Without activation the screen shows the Match package with Capsure connection
            // enabled. With activation it shows the licensed level, and any level other than
            // Lookup, Search or Match appears as empty text.
            if (_model.IsSoftwareActivated())
            {
                switch (_model.GetInstalledPackageLevel())
                {
                    case EInstalledPackageLevel.Lookup:
                        InstalledPackageLevel = Strings.LookupPackageInstalled;
                        break;
                    case EInstalledPackageLevel.Search:
                        InstalledPackageLevel = Strings.SearchPackageInstalled;
                        break;
                    case EInstalledPackageLevel.Match:
                            InstalledPackageLevel = Strings.MatchPackageInstalled;
                        break;
                    default:
                        InstalledPackageLevel = "";
                        break;
                }
                CompetitiveInstrumentsEnabled = false;
                CapsureConnectionEnabled = _model.IsCapsureConnectionOptionsPurchased();
            }
            else
            {
                InstalledPackageLevel = Strings.MatchPackageInstalled;
                CompetitiveInstrumentsEnabled = false;
                CapsureConnectionEnabled = true;
            }

            InitUpdateLicenseVisible();

            OnPropertyChanged("InstalledPackageLevel");
            OnPropertyChanged("CompetitiveInstrumentsEnabled");
            OnPropertyChanged("CapsureConnectionEnabled");
        }

        private void InitUpdateLicenseVisible()
        {
            UpdateLicenseVisible = _model.IsUpdateLicenseVisible();
            OnPropertyChanged("UpdateLicenseVisible");
        }

        private void OnUpdateLicense()
        {
            try
            {
                _model.LaunchActivation();
            }
            catch (Exception ex)
            {
                // Any exception from launching, including one thrown by the activation notifier,
                // is shown as an error with its message instead of escaping the command.
                _shower.ShowError(Strings.ErrorLaunchingUpdateLicense, ex.Message);
            }
        }
    }
}
