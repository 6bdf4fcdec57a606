/*
 * View model for the setup-options screen, mirroring each option held by ISetupOptionsModel in a
 * backing field. Construction runs Initialize. Initialize first applies the purchased package
 * level and the Capsure licensing, which may force some options off through their setters. Only
 * then does it load every field from the model, so the forced values are what the screen shows.
 * Each option setter stores the new value in the model, which saves it at once.
 */
using Activation;
using SoldaTix.MVVM;

namespace Dalmelor.Housekeeping.SetupOptions
{
    public class SetupOptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// These visibility flags are set only in InitPurchaseableOptions and default to false. A
        /// package level outside the three handled cases therefore leaves all four hidden. Their
        /// private setters raise no notification, so the change events are raised explicitly
        /// afterwards.
        /// </summary>
        public bool ColorHarmonyVisible { get; private set; }

        public bool ColorMatchVisible { get; private set;  }
        
        public bool CorrectionVisible { get; private set; }
        
        public bool ToolsTipsVisible { get; private set; }

        /// <summary>
        /// The plain option setters update the field and persist through the model but raise no
        /// change notification. Code that sets them outside a binding must raise OnPropertyChanged
        /// itself, as InitPurchaseableOptions does.
        /// </summary>
        public bool ColorHarmony
        {
            get { return (_colorHarmony); }
            set
            {
                _colorHarmony = value;
                _model.StoreColorHarmony(value);
            }
        }

        public bool CustomerFiles
        {
            get { return (_customerFiles); }
            set
            {
                _customerFiles = value;
                _model.StoreCustomerFiles(value);
            }
        }


        public bool MeasureColor
        {
            get { return (_measureColor); }
            set
            {
                _measureColor = value;
                _model.StoreMeasureColor(value);
            }
        }

        public bool FormulaCorrection
        {
            get { return (_formulaCorrection); }
            set
            {
                _formulaCorrection = value;
                _model.StoreFormulaCorrection(value);
            }
        }


        public bool ManualEntryEditing
        {
            get { return (_manualEntryEditing); }
            set
            {
                _manualEntryEditing = value;
                _model.StoreManualEntryEditing(value);
            }
        }

        public bool PaletteSearch
        {
            get { return (_paletteSearch); }
            set
            {
                _paletteSearch = value;
                _model.StorePaletteSearch(value);
            }
        }

        public bool ToolsTips
        {
            get { return (_toolsTips); }
            set
            {
                _toolsTips = value;
                _model.StoreToolsTips(value);
            }
        }

        public bool ColorLookup
        {
            get { return (_colorLookup); }
            set
            {
                _colorLookup = value;
                _model.StoreColorLookup(value);
            }
        }

        public bool LanguageSelection
        {
            get { return (_languageSelection); }
            set
            {
                _languageSelection = value;
                _model.StoreLanguageSelection(value);
            }
        }

        public bool KioskMode
        {
            get { return (_kioskMode); }
            set
            {
                _kioskMode = value;
                _model.StoreKioskMode(value);
            }
        }

        /// <summary>
        /// Unlike the plain option setters, this one also notifies, so a clear made in code by
        /// InitializeCapsureLicensedOptions reaches the view.
        /// </summary>
        public bool CapsureSyncChecked
        {
            get { return (_isCapsureSyncChecked); }
            set
            {
                _isCapsureSyncChecked = value;
                _model.StoreCapsureSync(_isCapsureSyncChecked);
                OnPropertyChanged("CapsureSyncChecked");
            }
        }

        /// <summary>
        /// True only when the model reports Capsure support as purchased; when it is false, the
        /// sync option is also forced off.
        /// </summary>
        public bool RetrieveMeasurementsVisible { get; private set; }

        #region CustomTitle

        /// <summary>
        /// No backing field: reads go straight to the model, and writes store and save there before
        /// notifying.
        /// </summary>
        public string CustomTitleText
        {
            get { return _model.CustomTitleText; }
            set
            {
                _model.CustomTitleText = value;
                OnPropertyChanged("CustomTitleText");
            }
        }

        #endregion

        /// <summary>
        /// The path and name setters store, save and notify on each assignment. The view's browse
        /// handler sets the path first and then the name derived from it.
        /// </summary>
        public string CustomButton1Path
        {
            get { return _customerButton1Path; }
            set
            {
                _customerButton1Path = value;
                _model.StoreCustomButton1Path(_customerButton1Path);
                OnPropertyChanged("CustomButton1Path");
            }
        }

        public string CustomButton2Path
        {
            get { return _customerButton2Path; }
            set
            {
                _customerButton2Path = value;
                _model.StoreCustomButton2Path(_customerButton2Path);
                OnPropertyChanged("CustomButton2Path");
            }
        }

        public string CustomButton3Path
        {
            get { return _customerButton3Path; }
            set
            {
                _customerButton3Path = value;
                _model.StoreCustomButton3Path(_customerButton3Path);
                OnPropertyChanged("CustomButton3Path");
            }
        }

        public string CustomButton1Name
        {
            get { return _customButton1Name; }
            set
            {
                _customButton1Name = value;
                _model.StoreCustomButton1Name(_customButton1Name);
                OnPropertyChanged("CustomButton1Name");
            }
        }

        public string CustomButton2Name
        {
            get { return _customButton2Name; }
            set
            {
                _customButton2Name = value;
                _model.StoreCustomButton2Name(_customButton2Name);
                OnPropertyChanged("CustomButton2Name");
            }
        }

        public string CustomButton3Name
        {
            get { return _customButton3Name; }
            set
            {
                _customButton3Name = value;
                _model.StoreCustomButton3Name(_customButton3Name);
                OnPropertyChanged("CustomButton3Name");
            }
        }

        /// <summary>
        /// The external-button flags follow the same store, save and notify pattern.
        /// </summary>
        public bool ExternalButton1Checked
        {
            get { return _externalButton1Checked; }
            set
            {
                _externalButton1Checked = value;
                _model.StoreExternalButton1Checked(_externalButton1Checked);
                OnPropertyChanged("ExternalButton1Checked");
            }
        }

        public bool ExternalButton2Checked
        {
            get { return _externalButton2Checked; }
            set
            {
                _externalButton2Checked = value;
                _model.StoreExternalButton2Checked(_externalButton2Checked);
                OnPropertyChanged("ExternalButton2Checked");
            }
        }

        public bool ExternalButton3Checked
        {
            get { return _externalButton3Checked; }
            set
            {
                _externalButton3Checked = value;
                _model.StoreExternalButton3Checked(_externalButton3Checked);
                OnPropertyChanged("ExternalButton3Checked");
            }
        }

        #region Summary
        /// <summary>
        /// The model must be non-null. Initialize runs from here, so construction already reads
        /// settings and may write them.
        /// </summary>
        public SetupOptionsViewModel(ISetupOptionsModel model)
        {
            _model = model;
            Initialize();
        }


        /// <summary>
        /// Can be called again to reload from the stored settings. InitPurchaseableOptions must run
        /// before the fields are loaded: its forced false values go through the setters into the
        /// model, and reading them back afterwards keeps fields and settings in step.
        /// </summary>
        public void Initialize()
        {
            InitPurchaseableOptions();

            _kioskMode = _model.IsKioskMode();
            _colorHarmony = _model.IsColorHarmony();
            _customerFiles = _model.IsCustomerFiles();
            _measureColor = _model.IsMeasureColor();
            _formulaCorrection = _model.IsFormulaCorrection();
            _manualEntryEditing = _model.IsManualEntryEditing();
            _toolsTips = _model.IsToolTips();
            _paletteSearch = _model.IsPaletteSearch();
            _colorLookup = _model.IsColorLookup();
            _languageSelection = _model.IsLanguageSelection();
            _isCapsureSyncChecked = _model.IsCapsureSyncEnabled();
            
            // The path, name and external-button fields are loaded without raising change events
            // here.
            _customerButton1Path = _model.GetCustomButton1Path();
            _customerButton2Path = _model.GetCustomButton2Path();
            _customerButton3Path = _model.GetCustomButton3Path();
            _customButton1Name = _model.GetCustomButton1Name();
            _customButton2Name = _model.GetCustomButton2Name();
            _customButton3Name = _model.GetCustomButton3Name();

            _externalButton1Checked = _model.IsExternalButton1Checked();
            _externalButton2Checked = _model.IsExternalButton2Checked();
            _externalButton3Checked = _model.IsExternalButton3Checked();

            // Raised for the plain option properties, whose setters do not notify.
            // CapsureSyncChecked is included because loading assigned its field directly.
            OnPropertyChanged("KioskMode");
            OnPropertyChanged("ColorHarmony");
            OnPropertyChanged("CustomerFiles");
            OnPropertyChanged("MeasureColor");
            OnPropertyChanged("FormulaCorrection");
            OnPropertyChanged("ManualEntryEditing");
            OnPropertyChanged("ToolsTips");
            OnPropertyChanged("PaletteSearch");
            OnPropertyChanged("ColorLookup");
            OnPropertyChanged("LanguageSelection");
            OnPropertyChanged("CapsureSyncChecked");
        }

        private void InitPurchaseableOptions()
        {
            // Lite hides the four package options and forces them off. ColorDesigner hides and
            // clears only formula correction. Advanced shows all four and changes no stored value.
            // Example: under ColorDesigner, ColorHarmony keeps its stored value and its checkbox
            // is shown.
            switch (_model.GetPurchasedPackageLevel())
            {
                case EInstalledPackageLevel.PackageLite:
                    {
                        ColorHarmonyVisible = false;
                        // Assigning through the property rather than the field persists the false
                        // value through the model before Initialize reads it back.
                        ColorHarmony = false;
                        ColorMatchVisible = false;
                        MeasureColor = false;
                        CorrectionVisible = false;
                        FormulaCorrection = false;
                        ToolsTipsVisible = false;
                        ToolsTips = false;
                    }
                    break;
                case EInstalledPackageLevel.PackageColorDesigner:
                    {
                        ColorHarmonyVisible = true;
                        ColorMatchVisible = true;
                        CorrectionVisible = false;
                        FormulaCorrection = false;
                        ToolsTipsVisible = true;
                    }
                    break;
                case EInstalledPackageLevel.PackageAdvanced:
                    {
                        ColorHarmonyVisible = true;
                        ColorMatchVisible = true;
                        CorrectionVisible = true;
                        ToolsTipsVisible = true;
                    }
                    break;
            }

            // Capsure licensing is applied independently of the package level.
            InitializeCapsureLicensedOptions();

            //bring back up to init the proper controls
            OnPropertyChanged("ColorHarmonyVisible");
            OnPropertyChanged("ColorHarmony");

            OnPropertyChanged("ColorMatchVisible");
            OnPropertyChanged("MeasureColor");

            OnPropertyChanged("CorrectionVisible");
            OnPropertyChanged("FormulaCorrection");

            OnPropertyChanged("ToolsTipsVisible");
            OnPropertyChanged("ToolsTips");
        }

        /// <summary>
        /// When support is not purchased, sync is both hidden and stored as off, so a previously
        /// saved true does not survive.
        /// </summary>
        private void InitializeCapsureLicensedOptions()
        {
            RetrieveMeasurementsVisible = _model.IsCapsureSupportPurchased();
            if (!RetrieveMeasurementsVisible) CapsureSyncChecked = false;

            OnPropertyChanged("RetrieveMeasurementsVisible");
        }
        #endregion

        #region private
        /// <summary>
        /// Initialize fills these backing fields, and after that they change only through their
        /// property setters.
        /// </summary>
        private readonly ISetupOptionsModel _model;
        
        private bool _kioskMode;
        private bool _colorHarmony;
        private bool _customerFiles;
        private bool _formulaCorrection;
        private bool _manualEntryEditing;
        private bool _toolsTips;
        private bool _paletteSearch;
        private bool _colorLookup;
        private bool _languageSelection;
        private bool _measureColor;
        private bool _isCapsureSyncChecked;

        private string _customerButton1Path;
        private string _customerButton2Path;
        private string _customerButton3Path;

        private string _customButton1Name;
        private string _customButton2Name;
        private string _customButton3Name;

        private bool _externalButton1Checked;
        private bool _externalButton2Checked;
        private bool _externalButton3Checked;

        #endregion
    }
}
