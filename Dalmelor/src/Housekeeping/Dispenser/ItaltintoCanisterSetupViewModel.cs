/*
 * Drives the Italtinto canister setup window. Sixteen canister rows are created and the colorant
 * sets are loaded; selecting a set fills every row's pigment list and then reapplies the saved
 * canister settings for the current dispenser. After construction, changing the set first writes
 * the rows back through ValidateCanisters, and the Done command writes them back again after
 * asking the window to close. The model's current dispenser index selects the canister unit and
 * canister count settings, and the count also decides which rows are visible.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using log4net;
using Dalmelor.Dispensers;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using GalsaRio;

namespace Dalmelor.Housekeeping.Dispenser
{
    internal class ItaltintoCanisterSetupViewModel : ViewModelBase, IItaltintoCanisterSetupViewModel
    {
        #region Constants

        /// <summary>
        /// Rows are numbered 1 to 16, and saved settings whose CanisterNum falls outside that range
        /// are ignored.
        /// </summary>
        private const int _maxCanisters = 16;

        #endregion
        #region Fields

        private readonly ISettingsWrapper _settings;
        private readonly IDispenserSetupModel _dispenserSetupModel;
        private readonly IMessageShower _msgBoxShower;

        private ICommand _doneCommand;

        private readonly SmartObservableCollection<CanisterValue> _canisterList;

        private ColorantSet _selectedColorantSetItem;
        /// <summary>
        /// True only while the constructor runs, so the first set selection does not write rows
        /// back through ValidateCanisters before the saved values are loaded.
        /// </summary>
        private readonly bool _isLoading;
        private readonly ColorantSets _colorantSets;

        #endregion
        #region Events

        public event GenericEventHandler CloseWindow;

        #endregion
        #region Constructors

        public ItaltintoCanisterSetupViewModel(IDispenserSetupModel dispenserSetupModel, IMessageShower msgboxShower, ISettingsWrapper settings)
        {
            _isLoading = true;
            _settings = settings;
            _dispenserSetupModel = dispenserSetupModel;
            _msgBoxShower = msgboxShower;

            _canisterList = new SmartObservableCollection<CanisterValue>();
            for (int i = 1; i <= _maxCanisters; ++i)
            {
                _canisterList.Add(new CanisterValue(dispenserSetupModel, msgboxShower){CanisterNumber = i.ToString()});
            }
            
            // load colorant sets. if no colorant sets returned, then nothing will be displayed in the ComboBox.
            _colorantSets = new ColorantSets(_dispenserSetupModel, settings);
            ColorantSetsList = _colorantSets.LoadColorantSets();
            // When a set is selected here, its setter already runs LoadExistingCanisterValues, so
            // the call below applies the saved values a second time; with no sets, that call is
            // the only one.
            if (ColorantSetsList.Count > 0)
                SelectedColorantSetItem = ColorantSetsList[0];

            // fill up the canisters with data previously written
            LoadExistingCanisterValues();

            _isLoading = false;
        }

        /// <summary>
        /// Puts each saved setting into the row at CanisterNum - 1, so CanisterNum 3 fills row
        /// index 2, with the row's IsLoading flag raised while values are assigned. A row is
        /// visible when its index is below NumCanistersForDispenser, and rows without a saved
        /// setting keep their current visibility.
        /// </summary>
        private void LoadExistingCanisterValues()
        {
            var canisterSettings = _dispenserSetupModel.GetCurrentCanisterSettings();
            var numberOfCanistersIndex = NumCanistersForDispenser;

            foreach (CanisterSettingsItem setting in canisterSettings)
            {
                var i = setting.CanisterNum-1;
                if (i < 0 || i >= _maxCanisters)
                    continue;
                _canisterList[i].IsLoading = true;
                // This can append a pigment to the row's AvailablePigments when none of the listed
                // pigments matches the saved one.
                var pigmentIndex = GetPigmentIndex(setting, _canisterList[i].PigmentItem, _canisterList[i].AvailablePigments);
                if (_canisterList[i].AvailablePigments != null)
                    _canisterList[i].PigmentItem = _canisterList[i].AvailablePigments[pigmentIndex];
                _canisterList[i].CanisterVol = setting.CanVolume.ToString();
                _canisterList[i].Drop = setting.DropSize.ToString();
                _canisterList[i].Ounce = setting.Ounce.ToString();
                _canisterList[i].WarningLevel = setting.WarningLevel.ToString();
                _canisterList[i].EmptyLevel = setting.EmptyLevel.ToString();
                _canisterList[i].CurrentVolume = setting.CurrentVolume;
                _canisterList[i].IsCanisterVisible = i < numberOfCanistersIndex;
                _canisterList[i].IsLoading = false;
            }
        }

        protected List<ColorantSet> ColorantSetsList { get; set; }

        /// <summary>
        /// Looks for the saved pigment by ID, colorant set name, database part and version, and
        /// returns its position. If none matches, the row's current pigment is appended, or one
        /// built from the saved setting if the row has none, and its new position is returned: with
        /// 10 non-matching entries the result is 10. A Deselect pigment is not appended and gives
        /// 0, and so does a null list or setting.
        /// </summary>
        private static int GetPigmentIndex(CanisterSettingsItem savedCanisterSetting, DisplayPigment currentlySelectedCanisterItem, ICollection<DisplayPigment> availablePigments)
        {
            if (availablePigments != null && savedCanisterSetting != null)
            {
                int index = 0;
                foreach (DisplayPigment pigment in availablePigments)
                {
                    if (pigment != null && pigment.Equals(savedCanisterSetting.PigmentID, savedCanisterSetting.ColorantSetName,
                        savedCanisterSetting.DatabasePartNumber, savedCanisterSetting.DatabaseVersionNumber))
                        return index;
                    index++;
                }

                if (currentlySelectedCanisterItem == null)
                {
                    currentlySelectedCanisterItem = new DisplayPigment(savedCanisterSetting.PigmentID, default(System.Drawing.Color), savedCanisterSetting.ARGB, true)
                                                        {
                                                            DatabasePart = savedCanisterSetting.DatabasePartNumber,
                                                            DatabaseVersion = savedCanisterSetting.DatabaseVersionNumber,
                                                            ColorantSetName = savedCanisterSetting.ColorantSetName
                                                        };
                }

                if (currentlySelectedCanisterItem.PigmentName.Equals(Strings.PigmentDeselect))
                {
                    return 0;   // there won't be a 'Deselect' pigment in the combobox, so returning deselect's index will cause it to show the first pigment
                }

                availablePigments.Add(currentlySelectedCanisterItem);
                return index;
            }
            return 0;
        }

        #endregion
        #region Command Implementations

        public ICommand DoneCommand
        {
            get { return _doneCommand ?? (_doneCommand = new RelayCommand(param => OnDone())); }
        }

        /// <summary>
        /// CloseWindow is raised first, so the rows are written back after the window has been
        /// asked to close.
        /// </summary>
        private void OnDone()
        {
            if (CloseWindow != null)
                CloseWindow();
            _dispenserSetupModel.ValidateCanisters(_canisterList);
        }

        #endregion

        #region Properties

        public SmartObservableCollection<CanisterValue> CanisterList
        {
            get { return _canisterList; }
        }

        public SmartObservableCollection<ColorantSet> AvailableColorantSets
        {
            get
            {
                // A new copy of ColorantSetsList is made on every read.
                var list = new SmartObservableCollection<ColorantSet>();
                list.AddRange(ColorantSetsList);
                return list;
            }
        }

        public ColorantSet SelectedColorantSetItem
        {
            get { return _selectedColorantSetItem; }
            set
            {
                // Saves the rows under the previous set before their pigment lists are replaced,
                // except during construction.
                if (!_isLoading)
                    _dispenserSetupModel.ValidateCanisters(_canisterList);
                
                _selectedColorantSetItem = value;
                UpdateCanisterPigments(value);

                OnPropertyChanged("SelectedColorantSetItem");
            }
        }

        /// <summary>
        /// Replaces each row's list with the set's colorants, then reapplies the saved values.
        /// </summary>
        private void UpdateCanisterPigments(ColorantSet colorantSet)
        {
            foreach (var canister in _canisterList)
            {
                canister.AvailablePigments.Clear();
                canister.AvailablePigments.AddRange(colorantSet.ColorantList);
            }
            LoadExistingCanisterValues();
        }

        public SmartObservableCollection<string> CanisterUnitItems
        {
            get
            {
                // A new list is made on each read, with Liter first.
                var retval = new SmartObservableCollection<string>();
                retval.Add(Strings.Liter);
                retval.Add(Strings.Quart);
                return retval;
            }
        }

        public string SelectedCanisterUnit
        {
            get
            {
                // Stored per dispenser index as the unit text itself; an empty entry reads as
                // Liter.
                string result = _settings.IsCanisterUnitLiters[_dispenserSetupModel.CurrentDispenserIndex];
                if (string.IsNullOrEmpty(result))
                    result = Strings.Liter;
                return result;
            }
            set
            {
                _settings.IsCanisterUnitLiters[_dispenserSetupModel.CurrentDispenserIndex] = value;
                OnPropertyChanged("SelectedCanisterUnit");
            }
        }

        /// <summary>
        /// The stored value is a zero-based index, so 1 is added. Unset gives the default 15 and so
        /// 16 canisters, a stored 5 gives 6, and unparsable text makes TryParse return 0, giving 1.
        /// </summary>
        private int NumCanistersForDispenser
        {
            get
            {
                int numCans = 15;
                string settingItem = _settings.NumberOfCanistersForDispenser[_dispenserSetupModel.CurrentDispenserIndex];
                if (!string.IsNullOrEmpty(settingItem))
                    int.TryParse(settingItem, out numCans);
                return numCans + 1;
            }
        }

        /// <summary>
        /// Number of canisters will never return 0, so user must pick a minimum of 1 canister.
        /// </summary>
        public int NumberOfCanistersIndex
        {
            get
            {
                return NumCanistersForDispenser-1;
            }
            set
            {
                // Stores the index as text and at once shows rows 0 to value: value 3 shows
                // canisters 1 to 4 and hides the rest.
                _settings.SetNumberOfCanistersForDispenser(value.ToString(), _dispenserSetupModel.CurrentDispenserIndex);
                for (int i = 0; i < _maxCanisters; ++i)
                {
                    _canisterList[i].IsCanisterVisible = i <= value;
                }
            }
        }



        #endregion
    }
}
