/*
 * Reads and writes the working-option settings through the settings wrapper and reports which
 * package level has been purchased. Most setters save the settings right after assigning, so each
 * checkbox change is stored on its own. The one rule linking settings is that turning MoreFormulas
 * off also turns MoreFormulasAutomatically off.
 */
using SoldaTix;
using Activation;

namespace Dalmelor.Housekeeping.WorkingOptions
{
    public class WorkingOptionsModel : IWorkingOptionsModel
    {
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IActivationStatus _activationStatus;

        public WorkingOptionsModel(ISettingsWrapper settingsWrapper, IActivationStatus activationStatus)
        {
            _settingsWrapper = settingsWrapper;
            _activationStatus = activationStatus;
        }

        public bool MoreFormulas
        {
            get { return _settingsWrapper.MenuShowMoreFormulas; }
            set
            {
                _settingsWrapper.MenuShowMoreFormulas = value;
                // Clearing MoreFormulas also clears the automatic option. That setter saves too,
                // so Save runs twice on this path.
                if (value == false && MoreFormulasAutomatically == true)
                {
                    MoreFormulasAutomatically = false;
                }
                _settingsWrapper.Save();
            }
        }

        public bool MoreFormulasAutomatically
        {
            get { return _settingsWrapper.MenuShowMoreFormulasAutomatically; }
            set
            {
                // Setting this to true does not turn MoreFormulas on; only the dependency in the
                // other direction is enforced.
                _settingsWrapper.MenuShowMoreFormulasAutomatically = value;
                _settingsWrapper.Save();
            }
        }

        public bool AllowEditFormulas
        {
            get {
                return _settingsWrapper.AllowEditFormulas; 
            }
            set
            {
                _settingsWrapper.AllowEditFormulas = value;
                _settingsWrapper.Save();
            }
        }

        public bool AllowCorrectFormulas
        {
            get { return _settingsWrapper.AllowCorrectFormulas; }
            set
            {
                _settingsWrapper.AllowCorrectFormulas = value;
                _settingsWrapper.Save();
            }
        }

        public bool AllowCustomCanSizes
        {
            get { return _settingsWrapper.AllowCustomCanSizes; }
            set
            {
                _settingsWrapper.AllowCustomCanSizes = value;
                _settingsWrapper.Save();
            }
        }

        /// <summary>
        /// The enum is stored as it is; the view model maps it to and from a selected index.
        /// </summary>
        public EFormulaViewFormat FormulaViewFormat
        {
            get { return _settingsWrapper.FormulaViewFormat; }
            set { _settingsWrapper.FormulaViewFormat = value; }
        }

        public EInstalledPackageLevel GetPurchasedPackageLevel()
        {
            // An unlicensed installation is reported as having the Match package.
            if (_activationStatus.IsWombatLicensed())
            {
                return _activationStatus.GetInstalledPackageLevel();
            }
            return EInstalledPackageLevel.Match;
        }

        public bool AllowFormulaRounding
        {
            get { return _settingsWrapper.FormulaRounding; }
            set
            {
                _settingsWrapper.FormulaRounding = value;
                _settingsWrapper.Save();
            }
        }

        public bool IsCrossPaintLinesLookup
        {
            get { return _settingsWrapper.IsCrossPaintLinesLookup; }
            set
            {
                _settingsWrapper.IsCrossPaintLinesLookup = value;
                _settingsWrapper.Save();
            }
        }
    }
}
