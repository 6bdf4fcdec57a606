/*
 * Backs a color-match setup screen by exposing model settings as bindable properties: palette
 * search quality thresholds, illuminant and observer choices, difference function, base selection
 * method and formula search type. Most properties pass reads and writes straight through to
 * IColorMatchSetupModel. The two auto-selection flags are cached here and saved through explicit
 * store calls. Setting FormulaSearchOption drives the enabled state of the search controls and
 * refreshes the base-selection bindings. InitFormulaSearchOptions fills the search-type list from
 * the purchased package level before selecting an entry. Bad input and failed saves are reported
 * through IMessageShower instead of reaching the view as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Activation;
using Dalmelor.PaletteSearch;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using EvreRo.Formulation;

namespace Dalmelor.Housekeeping.ColorMatch
{
    public class ColorMatchSetupViewModel : ViewModelBase
    {
        #region Implementation

        /// <summary>
        /// Holds the persisted settings; pass-through properties read it on every get, so their
        /// values reflect the model rather than a copy kept in this class.
        /// </summary>
        private readonly IColorMatchSetupModel _model;
        private readonly IMessageShower _messageShower;
        private bool _useAutoIlluminantSelection;
        private bool _useAutoBaseSelection;
        /// <summary>
        /// Mirrors the selected combo index. It is -1 when no search option is offered, and in that
        /// case nothing is written to the model.
        /// </summary>
        private int _formulaSearchOptionIndex;
        /// <summary>
        /// The combo box index doubles as the enum value, so the entries follow the enum's
        /// declaration order.
        /// </summary>
        private readonly ObservableCollection<string> _differenceFunctions = new ObservableCollection<string>(Enum.GetNames(typeof(EPaletteSearchDifferenceFunction)));

        public ColorMatchSetupViewModel(IColorMatchSetupModel model, IMessageShower messageShower)
        {
            _model = model;
            _messageShower = messageShower;
            // Both auto-selection flags are cached when the view model is built and afterwards
            // only change through these setters.
            _useAutoIlluminantSelection = _model.UseAutoIlluminantSelection;
            _useAutoBaseSelection = _model.UseAutoBaseSelection;
            // The collection must exist before InitFormulaSearchOptions clears and fills it. That
            // call also sets FormulaSearchOption, so the enabled flags are already computed when
            // construction ends.
            FormulaSearchOptions = new SmartObservableCollection<string>();
            InitFormulaSearchOptions();
        }

        #endregion

        #region Bindable Properties

        /// <summary>
        /// The index is cast directly to EFormulaSearchOptions, so the order of
        /// FormulaSearchOptions must match the enum. Any value of -1 or below disables every search
        /// option and does not store anything.
        /// </summary>
        public int FormulaSearchOption
        {
            get { return _formulaSearchOptionIndex; }
            set
            {
                _formulaSearchOptionIndex = value;
                // Whatever the index, the base-selection bindings are refreshed afterwards because
                // they depend on the search type.
                if (_formulaSearchOptionIndex > -1)
                {
                    // Example: index 1 in the Full list is cast to the enum member with value 1
                    // and stored. UpdateSearchOptionsEnabled then reads that type back from the
                    // model.
                    _model.FormulaSearchType = (EFormulaSearchOptions)value;
                    UpdateSearchOptionsEnabled();
                }
                else
                {
                    // With no search type, all four controls are turned off while the model's
                    // stored search type is left unchanged.
                    DisableAllSearchOptions();
                }
                UpdateBaseSelectionMethodOptions();

            }
        }

        /// <summary>
        /// These flags have private setters and are changed only by UpdateSearchOptionsEnabled and
        /// DisableAllSearchOptions, which raise their change notifications by hand.
        /// </summary>
        public bool SearchCriteriaEnabled { get; private set; }
        public bool SearchQualityEnabled { get; private set; }
        public bool DifferenceFunctionEnabled { get; private set; }
        public bool LightingSelectedEnabled { get; private set; }

        /// <summary>
        /// The three observer lists are read from PaletteSearchHelper on each get rather than
        /// stored in this class.
        /// </summary>
        public ObservableCollection<string> DaylightIlluminantObservers
        {
            get { return PaletteSearchHelper.DaylightIlluminantObserverList; }
        }
        public ObservableCollection<string> IncandescentIlluminantObservers
        {
            get { return PaletteSearchHelper.IncandescentIlluminantObserverList; }
        }
        public ObservableCollection<string> FlourescentIlluminantObservers
        {
            get { return PaletteSearchHelper.FlourescentIlluminantObserverList; }
        }

        public bool UseAutoIlluminantSelection
        {
            get { return _useAutoIlluminantSelection; }
            set
            {
                try
                {
                    // The cached value is set before saving, so if the save fails the checkbox
                    // keeps the new value while an error is shown.
                    _useAutoIlluminantSelection = value;
                    _model.StoreUseAutoIlluminantSelection(value);
                }
                catch (Exception ex)
                {
                    _messageShower.ShowError(ex.Message);
                }
            }
        }

        public bool UseAutoBaseSelection
        {
            get { return _useAutoBaseSelection; }
            set
            {
                try
                {
                    // Follows the same order as UseAutoIlluminantSelection: the value is cached
                    // first, then saved, and any failure is shown as an error.
                    _useAutoBaseSelection = value;
                    _model.StoreUseAutoBaseSelection(value);
                }
                catch (Exception ex)
                {
                    _messageShower.ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// The observer indices pass straight to the model with no range check here and raise no
        /// change notification of their own.
        /// </summary>
        public int DayLightIlluminatObserver
        {
            get { return _model.PaletteSearchDaylightIlluminantObserver; }
            set { _model.PaletteSearchDaylightIlluminantObserver = value; }
        }

        public int IncandecentIlluminantObserver
        {
            get { return _model.PaletteSearchIncandecentIlluminantObserver; }
            set { _model.PaletteSearchIncandecentIlluminantObserver = value; }
        }

        public int FlorescentIlluminantObserver
        {
            get { return _model.PaletteSearchFlorescentIlluminantObserver; }
            set { _model.PaletteSearchFlorescentIlluminantObserver = value; }
        }

        public bool SearchDaylight
        {
            // Each radio getter compares the model's single illuminant value, so at most one of
            // the three reads true at a time.
            get { return (_model.SearchIlluminant == EPaletteSearchIllumiantSelection.Daylight); }
            set
            {
                // These radio-button setters ignore false. Only the button being checked writes
                // the shared illuminant setting, so unchecking another button cannot overwrite it.
                if (value) _model.SearchIlluminant = EPaletteSearchIllumiantSelection.Daylight;
            }
        }

        public bool SearchIncandescent
        {
            get { return (_model.SearchIlluminant == EPaletteSearchIllumiantSelection.Incadescent); }
            set
            {
                if (value) _model.SearchIlluminant = EPaletteSearchIllumiantSelection.Incadescent;
            }
        }

        public bool SearchFlorescent
        {
            get { return (_model.SearchIlluminant == EPaletteSearchIllumiantSelection.Florescent); }
            set
            {
                if (value) _model.SearchIlluminant = EPaletteSearchIllumiantSelection.Florescent;
            }
        }

        public bool BaseSelectionEnabled
        {
            // Base selection is offered for every search type except SearchOnly.
            // UpdateBaseSelectionMethodOptions re-raises this whenever the search option changes.
            get { return (_model.FormulaSearchType != EFormulaSearchOptions.SearchOnly); }
        }
        
        public bool BaseSelectTraditional
        {
            get { return (_model.BaseSelectionMethod == EBaseSelectionMethod.Traditional); }
            set
            {
                // As with the illuminant buttons, false is ignored, so only the button being
                // checked writes BaseSelectionMethod.
                if (value) _model.BaseSelectionMethod = EBaseSelectionMethod.Traditional;
            }
        }
        
        public bool BaseSelectFull
        {
            get { return (_model.BaseSelectionMethod == EBaseSelectionMethod.Full); }
            set
            {
                if (value) _model.BaseSelectionMethod = EBaseSelectionMethod.Full;
            }
        }


        public string PaletteSearchSearchQualityExcellent
        {
            // The "#.##" format rounds to two decimals and drops leading zeros, so 0.5 displays as
            // ".5" and 0 displays as an empty string.
            get { return _model.PaletteSearchSearchQualityExcellent.ToString("#.##"); }
            set
            {
                // Non-numeric text is rejected before conversion, so ToFloat is reached only for
                // strings that IsFloat accepts.
                if (!StringUtils.IsFloat(value))
                {
                    _messageShower.ShowError(Strings.SearchQualityNotAValidNumber);
                    // Raising the change again makes the text box show the stored value instead of
                    // the rejected input.
                    OnPropertyChanged("PaletteSearchSearchQualityExcellent");
                    return;
                }
                try
                {
                    // The model signals a refused value with ColorMatchQualityOutOfOrderException.
                    // Any other exception thrown here is not caught and leaves the setter.
                    _model.PaletteSearchSearchQualityExcellent = StringUtils.ToFloat(value); 
                }
                catch(ColorMatchQualityOutOfOrderException)
                {
                    _messageShower.ShowError(Strings.PS_QUALITY_BAD);
                    OnPropertyChanged("PaletteSearchSearchQualityExcellent");
                }
            }
        }

        public string PaletteSearchSearchQualityGood
        {
            get { return _model.PaletteSearchSearchQualityGood.ToString("#.##"); }
            set
            {
                if (!StringUtils.IsFloat(value))
                {
                    _messageShower.ShowError(Strings.SearchQualityNotAValidNumber);
                    OnPropertyChanged("PaletteSearchSearchQualityGood");
                    return;
                }
                try
                {
                    // Handled the same way as the Excellent threshold: an invalid number or a
                    // refused value shows an error and re-raises the change to restore the stored
                    // text.
                    _model.PaletteSearchSearchQualityGood = StringUtils.ToFloat(value); 
                }
                catch (ColorMatchQualityOutOfOrderException)
                {
                    _messageShower.ShowError(Strings.PS_QUALITY_BAD);
                    OnPropertyChanged("PaletteSearchSearchQualityGood");
                }
            }
        }

        public string PaletteSearchSearchQualityAcceptable
        {
            get
            {
                return _model.PaletteSearchSearchQualityAcceptable.ToString("#.##");
            }
            set
            {
                if (!StringUtils.IsFloat(value))
                {
                    _messageShower.ShowError(Strings.SearchQualityNotAValidNumber);
                    OnPropertyChanged("PaletteSearchSearchQualityAcceptable");
                    return;
                }
                try
                {
                    // This catches every exception, not just the out-of-order one, and shows the
                    // same quality message.
                    _model.PaletteSearchSearchQualityAcceptable = StringUtils.ToFloat(value);
                }
                catch (Exception)
                {
                    _messageShower.ShowError(Strings.PS_QUALITY_BAD);
                    OnPropertyChanged("PaletteSearchSearchQualityAcceptable");
                }
            }
        }

        public SmartObservableCollection<string> FormulaSearchOptions { get; private set; }
        public ObservableCollection<string> DifferenceFunctions
        {
            get { return _differenceFunctions; }
        }

        public int DifferenceFunction
        {
            // Stored as an int that indexes DifferenceFunctions, whose entries follow the enum's
            // declaration order.
            get { return _model.PaletteSearchDifferenceFunction; }
            set { _model.PaletteSearchDifferenceFunction = value; }
        }

        public bool ShowLightingSelections
        {
            get { return _model.PaletteSearchShowLightingSelection; }
            set { _model.PaletteSearchShowLightingSelection = value; }
        }

        #endregion

        #region Enable/Disable Color Search Options

        private void UpdateSearchOptionsEnabled()
        {
            // Read back from the model rather than from the index, so the flags reflect the type
            // that was actually stored.
            var formulaSearchOption = _model.FormulaSearchType;
            // Only FormulaOnly disables the search controls; every other search type enables them.
            SearchCriteriaEnabled = !(formulaSearchOption == EFormulaSearchOptions.FormulaOnly);
            SearchQualityEnabled = !(formulaSearchOption == EFormulaSearchOptions.FormulaOnly);
            DifferenceFunctionEnabled = !(formulaSearchOption == EFormulaSearchOptions.FormulaOnly);
            LightingSelectedEnabled = !(formulaSearchOption == EFormulaSearchOptions.FormulaOnly);
            OnPropertyChanged("SearchCriteriaEnabled");
            OnPropertyChanged("SearchQualityEnabled");
            OnPropertyChanged("DifferenceFunctionEnabled");
            OnPropertyChanged("LightingSelectedEnabled");
        }

        private void DisableAllSearchOptions()
        {
            // The chained assignment clears all four flags at once; each still needs its own
            // notification below.
            SearchCriteriaEnabled = SearchQualityEnabled = DifferenceFunctionEnabled = LightingSelectedEnabled = false;
            OnPropertyChanged("SearchCriteriaEnabled");
            OnPropertyChanged("SearchQualityEnabled");
            OnPropertyChanged("DifferenceFunctionEnabled");
            OnPropertyChanged("LightingSelectedEnabled");
        }

        private void UpdateBaseSelectionMethodOptions()
        {
            // Refreshes the enabled flag and both radio buttons so the view re-reads them after a
            // search-type change.
            OnPropertyChanged("BaseSelectionEnabled");
            OnPropertyChanged("BaseSelectTraditional");
            OnPropertyChanged("BaseSelectFull");
        }

        #endregion

        #region Init Combo Box Options
        
        /// <summary>
        /// Bronze offers SearchOnly alone at index 0. Full offers all four options and restores the
        /// stored type. Any other level leaves the list empty and uses index -1, which disables the
        /// search options.
        /// </summary>
        public void InitFormulaSearchOptions()
        {
            // Cleared first so that calling this again does not add duplicate entries.
            FormulaSearchOptions.Clear();
            var purchasedPackageLevel = _model.GetPurchasedPackageLevel();
            switch (purchasedPackageLevel)
            {
                case EInstalledPackageLevel.ePackageLevel_Bronze:
                    FormulaSearchOptions.Add(Strings.SearchOnly);//search
                    // Index 0 is cast and stored as the model's search type, replacing whatever
                    // type was saved before.
                    FormulaSearchOption = 0;
                    break;
                case EInstalledPackageLevel.ePackageLevel_Full:
                    FormulaSearchOptions.AddRange(new List<string> { Strings.SearchOnly, Strings.FormulaOnly, Strings.SearchUsingFormulaWhenFails, Strings.SearchAlwaysFormulate });
                    // Restores the saved type by using its numeric value as the selected index,
                    // which works only while the list order matches the enum.
                    FormulaSearchOption = (int)_model.FormulaSearchType;
                    break;
                default:
                    // Example: an unlisted package level leaves the list empty, and -1 disables
                    // every search control while the stored search type is kept.
                    FormulaSearchOption = -1;
                    break;    
            }
            // Raised explicitly because the FormulaSearchOption setter does not notify the binding
            // itself.
            OnPropertyChanged("FormulaSearchOption");
        }

        #endregion
    }
}
