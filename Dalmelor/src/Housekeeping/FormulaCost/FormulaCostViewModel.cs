/*
 * Drives the formula-cost housekeeping screen: it lists colorant sets, shows one FormulaCostValue
 * row per pigment of the selected set, keeps a can volume unit and currency code per set, and
 * edits twelve price bands. Picking a set rebuilds the pigment rows, loads that set's settings
 * from the MelbeZa dao and writes them straight back with defaults filled in. Price band edits
 * only show the Apply button; nothing is stored until the apply command validates the bands and
 * then writes all of them. The last chosen set name and the price band unit live in the settings
 * wrapper rather than the dao.
 */
namespace Dalmelor.Housekeeping.FormulaCost
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Dispenser;
    using Navigation;
    using Properties;
    using SoldaTix;
    using SoldaTix.MVVM;
    using GalsaRio.MelbeZa;
    using System.Linq;
    using SoldaTix.Utility;

    public class FormulaCostViewModel : ViewModelBase
    {
        #region private members
        private readonly IMessageShower _msgBoxShower;
        private readonly ISettingsWrapper _settings;
        private readonly SmartObservableCollection<FormulaCostValue> _availablePigments;
        private ColorantSet _selectedColorantSetItem;
        private readonly IMelbeZaDao _melbeZaDao;
        /// <summary>
        /// Settings of the selected set; null until a set is selected, and the unit and currency
        /// getters return defaults while it is null.
        /// </summary>
        private ColorantSetSettings _currentColorantSetSettings;
        /// <summary>
        /// Filled with twelve bands by InitPriceBands; index 0 is the band with no maximum price.
        /// </summary>
        private readonly SmartObservableCollection<PriceBandValue> _priceBands;
        private RelayCommand _applyPriceBandChangesCommand;
        private bool _applyButtonVisible;
        private readonly ColorantSets _colorantSets;
        private int _selectedTab5;

        #endregion

        /// <summary>
        /// used for current colorant set
        /// </summary>
        /// <param name="dispenserSetupModel"></param>
        /// <param name="melbeZaDao"></param>
        /// <param name="msgboxShower"></param>
        /// <param name="settings"></param>
        public FormulaCostViewModel(IDispenserSetupModel dispenserSetupModel, IMelbeZaDao melbeZaDao, IMessageShower msgboxShower, ISettingsWrapper settings)
        {
            _settings = settings;
            _melbeZaDao = melbeZaDao;
            _msgBoxShower = msgboxShower;

            // This one ColorantSets object is handed to every FormulaCostValue row, which sends
            // availability changes through it.
            _colorantSets = new ColorantSets(dispenserSetupModel, settings);
            AvailableColorantSets = new SmartObservableCollection<ColorantSet>();
            ReloadAvailableColorantSets();

            _availablePigments = new SmartObservableCollection<FormulaCostValue>();
            _priceBands = new SmartObservableCollection<PriceBandValue>();
            
            if (AvailableColorantSets.Count > 0)
            {
                // The saved name must be read before the next line, because assigning
                // SelectedColorantSetItem overwrites that same setting.
                var colorantSetName = _settings.SelectedFormulaCostColorantSetName;
                // The first set is chosen first so that a saved name matching no set (compared
                // case-sensitively) still leaves a selection; each assignment runs the full
                // setter, including its dao writes.
                SelectedColorantSetItem = AvailableColorantSets[0];
                if (!string.IsNullOrEmpty(colorantSetName))
                {
                    var results = AvailableColorantSets.Where(colorantSet => colorantSet.Name.Equals(colorantSetName));
                    if (results.Any())
                    {
                        SelectedColorantSetItem = results.First();
                    }
                }
            }

            // The list is rebuilt when the paint line list changes, but SelectedColorantSetItem is
            // not reassigned, so the selection keeps the object it had before the reload.
            settings.PaintLineListChanged += delegate {
                ActionHelper.FireAction(ReloadAvailableColorantSets);
            };

            // price band
            InitPriceBands();
        }

        /// <summary>
        /// Replaces the whole list with a fresh load: cleared first, then every loaded set added.
        /// </summary>
        private void ReloadAvailableColorantSets()
        {
            AvailableColorantSets.Clear();
            AvailableColorantSets.AddRange(_colorantSets.LoadColorantSets());
        }

        /// <summary>
        /// Get all used price bands from MelbeZa, otherwise create 12 new empty ones
        /// </summary>
        private void InitPriceBands()
        {
            ApplyButtonVisible = false;
            // Bands come from the dao only when exactly twelve are returned; any other count,
            // including zero, builds twelve empty bands numbered 0 to 11, each saved at once
            // through UpdatePriceBand. Each band's DataChanged event is wired to show the Apply
            // button.
            var priceBandList = _melbeZaDao.GetPriceBands();
            try
            {
                if (priceBandList.Count == 12)
                {
                    foreach (var priceBand in priceBandList.Select(pb => new PriceBandValue {PriceBandVal = pb, MaxPriceVisible = true, InfinitePriceVisible = false}))
                    {
                        priceBand.DataChanged += OnDataChanged;
                        _priceBands.Add(priceBand);
                    }
                }
                else
                {
                    for (var i = 0; i < 12; i++)
                    {
                        var val = new PriceBand(i, "", 0);
                        var pbVal = new PriceBandValue { PriceBandVal = val, MaxPriceVisible = true, InfinitePriceVisible = false };
                        pbVal.DataChanged += OnDataChanged;
                        _priceBands.Add(pbVal);
                        _melbeZaDao.UpdatePriceBand(val);
                    }
                }

                // band#1 has no MaximumPrice box, but instead it's Infinity
                _priceBands[0].MaxPriceVisible = false;
                _priceBands[0].InfinitePriceVisible = true;
            }
            catch (Exception)
            {
                // ignored
            }
        }
        
        /// <summary>
        /// Any edit raised by a band makes its pending change visible through the Apply button.
        /// </summary>
        private void OnDataChanged()
        {
            ApplyButtonVisible = true;
        }

        /// <summary>
        /// Save dirty records
        /// </summary>
        public ICommand ApplyPriceBandChanges
        {
            get
            {
                // The command is created on the first get and reused on every later one.
                return _applyPriceBandChangesCommand ?? (_applyPriceBandChangesCommand = new RelayCommand(param => OnApplyPriceBandChanges()));
            }
        }

        /// <summary>
        /// Default button click - will save all dirty records
        /// </summary>
        private void OnApplyPriceBandChanges()
        {
            // Set when any of bands 2 to 12 has a maximum price, which makes band 1's ID required.
            var eval = false;
            // Hidden before validation and stays hidden even if validation fails, until another
            // band edit shows it again.
            ApplyButtonVisible = false;
            try
            {
                // check for BandID duplicates
                var duplicateFound = false;
                // Compares every band with every band, so twelve bands give 144 pairs; a pair
                // counts as a duplicate when the band numbers differ, the second ID is non-empty
                // and the IDs match ignoring case, so several empty IDs are allowed.
                foreach (var _ in
                        from band1 in _priceBands
                        from band2 in _priceBands
                        where (band1.BandNum != band2.BandNum && !string.IsNullOrEmpty(band2.BandId))
                        where band1.BandId.EqualsIgnoreCase(band2.BandId)
                        select band2
                    )
                {
                    duplicateFound = true;
                }

                // A duplicate stops the save before any other check runs, and nothing is written.
                if (duplicateFound)
                {
                    _msgBoxShower.ShowWarning("Error: duplicate Band ID.\n\nEach Band ID must be unique.");
                    SaveWarningVisible = true;
                    OnPropertyChanged("SaveWarningVisible");
                    return;
                }

                // prevPrice holds the last non-empty maximum before the current band; it is only
                // refreshed when the previous band has a value, so a gap compares against an
                // earlier band. Example: band 2 max 10, band 3 empty, band 4 max 12 gives 12 > 10
                // and fails.
                double prevPrice = 0;
                var pass = true;
                for (var i = 1; i < 12; i++)// start with band#2, since band#1 takes max
                {
                    var priceBand = _priceBands[i];
                    if (!string.IsNullOrEmpty(priceBand.MaximumPrice))
                    {
                        eval = true;
                    }
                    double currentPrice;
                    // An empty or unparsable maximum leaves currentPrice at 0, which skips the
                    // ordering check for this band.
                    double.TryParse(priceBand.MaximumPrice, out currentPrice);
                    if (i > 1)
                    {
                        var prevPriceBand = _priceBands[i - 1];
                        if (!string.IsNullOrEmpty(prevPriceBand.MaximumPrice))
                        {
                            double.TryParse(prevPriceBand.MaximumPrice, out prevPrice);
                        }
                    }

                    // Each of bands 2 to 12 must have both an ID and a maximum price, or neither.
                    if (
                        (!string.IsNullOrEmpty(_priceBands[i].BandId) &&
                         string.IsNullOrEmpty(_priceBands[i].MaximumPrice)) ||
                        (string.IsNullOrEmpty(_priceBands[i].BandId) &&
                         !string.IsNullOrEmpty(_priceBands[i].MaximumPrice))
                        )
                    {
                        _msgBoxShower.ShowWarning(Strings.PriceBandsMissingInfo);
                        pass = false;
                        break;
                    }
                    // Maximum prices must not rise from one band to the next, and equal prices
                    // pass. Example: 20 then 15 passes, 15 then 20 fails.
                    if (currentPrice != 0 && prevPrice != 0)
                    {
                        if (currentPrice > prevPrice)
                        {
                            _msgBoxShower.ShowWarning(Strings.PriceBandsSequence);
                            pass = false;
                            break;
                        }
                    }
                }

                // if one is valued, then band#1 must be valued, since itz the last
                if (eval && string.IsNullOrEmpty(_priceBands[0].BandId))
                {
                    // This check also runs after the loop breaks, so a second warning can follow
                    // the first.
                    _msgBoxShower.ShowWarning(Strings.PriceBandsLastMissing);
                    pass = false;
                }

                if (pass)
                {
                    // All twelve bands are written, whether they changed or not.
                    foreach (var priceBand in _priceBands)
                    {
                        _melbeZaDao.UpdatePriceBand(priceBand.PriceBandVal);
                    }
                }
                // SaveWarningVisible is a plain auto-property, so its change is raised by hand
                // here and in the duplicate branch.
                SaveWarningVisible = (pass ? false : true);
                OnPropertyChanged("SaveWarningVisible");
            }
            catch (Exception)
            {
                // Any exception during validation or saving shows this one error, and
                // SaveWarningVisible keeps its previous value.
                _msgBoxShower.ShowError(Strings.PriceBandsSaveError);
            }
        }

        public bool SaveWarningVisible { get; set; }

        /// <summary>
        /// PriceBands
        /// </summary>
        public SmartObservableCollection<PriceBandValue> PriceBands
        {
            get { return _priceBands; }
        }

        public SmartObservableCollection<FormulaCostValue> AvailablePigments
        {
            get
            {
                return _availablePigments;
            }
        }

        /// <summary>
        /// Update the colorants list based on selected colorant set
        /// </summary>
        /// <param name="colorantSet"></param>
        private void UpdateColorants(ColorantSet colorantSet)
        {
            // Rows are rebuilt from scratch, so the previous FormulaCostValue objects are dropped.
            _availablePigments.Clear();
            var pigmentList = colorantSet.ColorantList;

            //Remove the Deselect position, since card read does not collapse the bloats
            if (pigmentList.Count > 0)
            {
                // Removing index 0 changes the selected ColorantSet's own ColorantList, so the
                // entry stays gone when the same set is selected again.
                if (pigmentList[0].PigmentName.Equals(Strings.PigmentDeselect))
                {
                    pigmentList.RemoveAt(0);
                }
            }

            // The dao gets the list before any rows are built, so each row wraps the pigment
            // objects as the dao leaves them.
            _melbeZaDao.GetColorantCosts(pigmentList);

            // The filter also skips a deselect entry at any other position; each pigment is tagged
            // with the set's name before its row is made.
            foreach (var pigment in pigmentList.Where(pigment => !pigment.PigmentName.Equals(Strings.PigmentDeselect)))
            {
                pigment.ColorantSetName = colorantSet.Name;
                _availablePigments.Add(new FormulaCostValue(_melbeZaDao, pigment, _colorantSets));
            }
        }

        public ColorantSet SelectedColorantSetItem
        {
            get
            {
                return _selectedColorantSetItem; 
            }
            set
            {
                // A null assignment is ignored, leaving the previous set and its rows in place.
                if (value != null)
                {
                    _selectedColorantSetItem = value;
                    _settings.SelectedFormulaCostColorantSetName = value.Name;
                    UpdateColorants(value);
                    // Settings must be loaded before the next write, because SelectedCanVolumeUnit
                    // and SelectedCurrencyCode read them; missing values are written back as their
                    // defaults, Quart and the first currency code or "$".
                    _currentColorantSetSettings = _melbeZaDao.GetColorantSetSettings(_selectedColorantSetItem.Name);
                    _melbeZaDao.UpdateColorantSetSetting(new ColorantSetSettings { ColorantSetName = SelectedColorantSetItem.Name, CanVolumeUnit = SelectedCanVolumeUnit, CurrencyCode = SelectedCurrencyCode });
                    OnPropertyChanged("SelectedColorantSetItem");
                    OnPropertyChanged("SelectedCanVolumeUnit");
                    OnPropertyChanged("SelectedCurrencyCode");
                }
            }
        }

        public SmartObservableCollection<ColorantSet> AvailableColorantSets { get; set; }

        #region CanVolumeUnit

        /// <summary>
        /// A new collection is built on every get, holding the two supported units.
        /// </summary>
        public SmartObservableCollection<string> CanVolumeUnits
        {
            get
            {
                var canVolumeUnits = new SmartObservableCollection<string>();
                canVolumeUnits.Add(Strings.Quart);
                canVolumeUnits.Add(Strings.Liter);
                return canVolumeUnits;
            }
        }
        
        public string SelectedCanVolumeUnit
        {
            get
            {
                if(_currentColorantSetSettings != null)
                {
                    // A stored unit other than Quart or Liter falls back to Quart, as does a
                    // missing settings object.
                    if (!_currentColorantSetSettings.CanVolumeUnit.In(Strings.Quart, Strings.Liter))
                    {
                        return Strings.Quart;
                    }
                    return !String.IsNullOrEmpty(_currentColorantSetSettings.CanVolumeUnit) ? _currentColorantSetSettings.CanVolumeUnit : Strings.Quart;
                }
                return Strings.Quart;
            }
            set
            { 
                // Assumes a set is selected, since it writes into the loaded settings and uses the
                // selection's name; CostPerLabel is raised too because its text contains the unit.
                _currentColorantSetSettings.CanVolumeUnit = value;
                _melbeZaDao.UpdateColorantSetSetting(new ColorantSetSettings { ColorantSetName = SelectedColorantSetItem.Name, CanVolumeUnit = value, CurrencyCode = SelectedCurrencyCode });
                OnPropertyChanged("SelectedCanVolumeUnit");
                OnPropertyChanged("CostPerLabel");
            }
        }

        public string SelectedPriceBandUnit
        {
            get
            {
                // Kept in the settings wrapper, so unlike the can volume unit it is one value for
                // all colorant sets; it defaults to Quart.
                return !String.IsNullOrEmpty(_settings.SelectedPriceBandUnit) ? _settings.SelectedPriceBandUnit : Strings.Quart;
            }
            set
            {
                _settings.SelectedPriceBandUnit = value;
                OnPropertyChanged("SelectedPriceBandUnit");
            }
        }

        #endregion

        #region currency

        public SmartObservableCollection<string> CurrencyCodes
        {
            get
            {
                // Built afresh from the settings on every get; SelectedCurrencyCode reads it twice
                // per call.
                var currencyCodeCollection = new SmartObservableCollection<string>();
                currencyCodeCollection.AddRange(_settings.CurrencyCodes);
                return currencyCodeCollection;
            }
        }

        public string SelectedCurrencyCode
        {
            get
            {
                // Fallback order: the set's stored code, then the first configured code, then "$"
                // when no codes are configured.
                var selectedCurrencyCode = "$";
                if (CurrencyCodes.Count > 0)
                {
                    selectedCurrencyCode = CurrencyCodes[0];
                }
                if (_currentColorantSetSettings != null)
                {
                    if (!String.IsNullOrEmpty(_currentColorantSetSettings.CurrencyCode))
                    {
                        return _currentColorantSetSettings.CurrencyCode;
                    }
                    return selectedCurrencyCode;
                }
                return selectedCurrencyCode;
            }
            set
            {
                // Like the unit setter, this needs a selected set; the current can volume unit is
                // saved alongside the new code.
                _currentColorantSetSettings.CurrencyCode = value;
                _melbeZaDao.UpdateColorantSetSetting(new ColorantSetSettings { ColorantSetName = SelectedColorantSetItem.Name, CanVolumeUnit = SelectedCanVolumeUnit, CurrencyCode = value });
                OnPropertyChanged("SelectedCurrencyCode"); 
            }
        }

        #endregion

        public bool ApplyButtonVisible
        {
            get { return _applyButtonVisible; }
            set
            {
                _applyButtonVisible = value;
                OnPropertyChanged("ApplyButtonVisible");
            }
        }

        public string CostPerLabel
        {
            // Formats the cost label with the current can volume unit; the unit setter raises this
            // property so bound labels refresh.
            get { return string.Format(Strings.CostPerVolume, SelectedCanVolumeUnit); }
        }

        public void OnCurrentModeChanged(ENavigationMode eNavigationMode)
        {
            // Entering Housekeeping mode returns the screen to its first tab; other modes leave
            // the tab unchanged.
            if (eNavigationMode == ENavigationMode.Housekeeping)
            {
                SelectedTab5 = 0;
            }
        }

        public int SelectedTab5
        {
            get { return _selectedTab5; }
            set
            {
                _selectedTab5 = value;
                OnPropertyChanged("SelectedTab5");
            }
        }
    }
}
