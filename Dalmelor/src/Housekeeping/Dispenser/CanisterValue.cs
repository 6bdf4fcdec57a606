/*
 * Holds the editable settings of one canister for a data-bound view. Text typed into the view
 * becomes numbers on a single CanisterSettingsItem, created for the dispenser that the setup model
 * reports as current. Each setter parses its text, writes the value into that item and raises a
 * change notification so the binding re-reads the formatted value. The three level setters check
 * each adjacent pair in EmptyLevel ≤ WarningLevel ≤ CanVolume. A value that breaks the order is
 * clamped to its neighbour and the user is told through the message shower, so the order in which
 * the view sets them decides which value gets clamped. Choosing a pigment copies its identifying
 * fields into the item.
 */
using System;
using Dalmelor.Dispensers;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Dalmelor.Housekeeping.Dispenser
{
    public class CanisterValue : ViewModelBase
    {
        private SmartObservableCollection<DisplayPigment> _availablePigments;
        private readonly IDispenserSetupModel _dispenserSetupModel;
        /// <summary>
        /// The one settings record this view model edits. It is created in the constructor and
        /// never replaced, so every setter writes to the same instance.
        /// </summary>
        private readonly CanisterSettingsItem _canisterSettingsItem;
        private readonly IMessageShower _msgBoxShower;
        private DisplayPigment _pigmentItem;
        private bool _isCanisterVisible;

        public CanisterValue(IDispenserSetupModel dispenserSetupModel, IMessageShower msgboxShower)
        {
            _dispenserSetupModel = dispenserSetupModel;
            _msgBoxShower = msgboxShower;
            // The dispenser index is read once here and narrowed to short. Later changes to the
            // setup model's current dispenser do not move this canister.
            _canisterSettingsItem = new CanisterSettingsItem {DispenserNum=(short)_dispenserSetupModel.CurrentDispenserIndex};
            _availablePigments = new SmartObservableCollection<DisplayPigment>();
        }

        public bool IsCanisterVisible
        {
            get
            {
                return _isCanisterVisible;
            }
            set
            {
                _isCanisterVisible = value;
                OnPropertyChanged("IsCanisterVisible");
            }
        }   

        public string CanisterNumber
        {
            get
            {
                return string.Format("{0}",_canisterSettingsItem.CanisterNum);
            }
            set
            {
                short aCanisterNumber;
                // A failed parse leaves 0, so blank text, letters or a value outside the short
                // range such as 40000 all set canister number 0.
                short.TryParse(value, out aCanisterNumber);
                _canisterSettingsItem.CanisterNum = aCanisterNumber;
                OnPropertyChanged("CanisterNumber");
            }
        }

        public bool IsColorantSelected
        {
            get 
            {
                // A null pigment ID and the localized deselect entry both count as no colorant
                // chosen.
                if (_canisterSettingsItem.PigmentID == null)
                {
                    return false;
                }
                return !(_canisterSettingsItem.PigmentID.Equals(Dalmelor.Properties.Strings.PigmentDeselect));
            }
        }


        public DisplayPigment PigmentItem
        {
            get
            {
                return _pigmentItem;
            }
            set
            {
                _pigmentItem = value;
                // Setting null leaves the item's pigment fields as they were, but both
                // notifications still fire.
                if (_pigmentItem != null)
                {
                    _canisterSettingsItem.PigmentID = _pigmentItem.PigmentName;
                    _canisterSettingsItem.ARGB = _pigmentItem.ARGB;
                    _canisterSettingsItem.ColorantSetName = _pigmentItem.ColorantSetName;
                    _canisterSettingsItem.DatabasePartNumber = _pigmentItem.DatabasePart;
                    _canisterSettingsItem.DatabaseVersionNumber = _pigmentItem.DatabaseVersion;
                }
                
                OnPropertyChanged("PigmentItem");
                // IsColorantSelected is derived from PigmentID, so it is announced again whenever
                // the pigment changes.
                OnPropertyChanged("IsColorantSelected");
            }
        }

        public String Drop
        {
            get
            {
                return string.Format("{0}", _canisterSettingsItem.DropSize);
            }
            set
            {
                short aDrop;
                // As with CanisterNumber, unparsable or out-of-range text stores 0.
                short.TryParse(value, out aDrop);
                if (_canisterSettingsItem != null)
                {
                    _canisterSettingsItem.DropSize = aDrop;
                }
                OnPropertyChanged("Drop");
            }
        }

        public String Ounce
        {
            get
            {
                return string.Format("{0}", _canisterSettingsItem.Ounce);
            }
            set
            {
                short ounce;
                short.TryParse(value, out ounce);
                if (_canisterSettingsItem != null)
                {
                    _canisterSettingsItem.Ounce = ounce;
                }
                OnPropertyChanged("Ounce");
            }
        }

        public String CanisterVol
        {
            get
            {
                // Shown with two decimals, so 5 reads back as "5.00".
                return string.Format("{0:0.00}",_canisterSettingsItem.CanVolume);
            }
            set
            {
                var aCanVol = StringUtils.ToFloat(value);
                // Only a changed value is validated, so re-entering the stored volume shows no
                // message. The notification below is raised either way, so the view swaps the
                // typed text for the formatted value.
                if (_canisterSettingsItem.CanVolume != aCanVol)
                {
                    // The volume may not fall below the warning level. With WarningLevel 2.00,
                    // entering 1.5 stores 2.00 and shows the message.
                    if (aCanVol < _canisterSettingsItem.WarningLevel)
                    {
                        aCanVol = _canisterSettingsItem.WarningLevel;
                        _msgBoxShower.ShowMessage(Dalmelor.Properties.Strings.CanisterVolumeGreaterThanWarning);
                    }
                    _canisterSettingsItem.CanVolume = aCanVol;
                }
                OnPropertyChanged("CanisterVol");
            }
        }

        public String WarningLevel
        {
            get
            {
                return String.Format("{0:0.00}", _canisterSettingsItem.WarningLevel);
            }
            set
            {
                var aWarningLevel = StringUtils.ToFloat(value);
                if (_canisterSettingsItem.WarningLevel != aWarningLevel)
                {
                    // Checked against both neighbours. With all levels at 0, a warning of 2
                    // entered before the volume is raised is clamped back to 0, so the volume has
                    // to be set first.
                    if (aWarningLevel > _canisterSettingsItem.CanVolume)
                    {
                        aWarningLevel = _canisterSettingsItem.CanVolume;
                        _msgBoxShower.ShowMessage(Dalmelor.Properties.Strings.WarningLessThanCanisterVolume);
                    }
                    else if(aWarningLevel < _canisterSettingsItem.EmptyLevel)
                    {
                        {
                            aWarningLevel = _canisterSettingsItem.EmptyLevel;
                            _msgBoxShower.ShowMessage(Dalmelor.Properties.Strings.WarningGreaterThanEmpty);
                        }
                    }
                    _canisterSettingsItem.WarningLevel = aWarningLevel;
                }
                OnPropertyChanged("WarningLevel");
            }
        }

        public String EmptyLevel
        {
            get
            {
                return String.Format("{0:0.00}", _canisterSettingsItem.EmptyLevel);
            }
            set
            {
                var aEmptyLevel = StringUtils.ToFloat(value);
                if (_canisterSettingsItem.EmptyLevel != aEmptyLevel)
                {
                    // The empty level may not exceed the warning level. With a warning of 1.00,
                    // entering 3 stores 1.00.
                    if (aEmptyLevel > _canisterSettingsItem.WarningLevel)
                    {
                        aEmptyLevel = _canisterSettingsItem.WarningLevel;
                        _msgBoxShower.ShowMessage(Dalmelor.Properties.Strings.EmptyLessThanWarning);
                    }
                    _canisterSettingsItem.EmptyLevel = aEmptyLevel;
                }
                OnPropertyChanged("EmptyLevel");
            }
        }

        /// <summary>
        /// Unlike the wrapped properties, CurrentVolume and IsLoading raise no change notification,
        /// so a bound view sees only the value present when it reads.
        /// </summary>
        public float CurrentVolume { get; set; }

        public SmartObservableCollection<DisplayPigment> AvailablePigments
        {
            get
            {
                return _availablePigments;
            }
            set
            {
                _availablePigments = value;
                OnPropertyChanged("AvailablePigments");
            }
        }

        public bool IsLoading { get; set; }
    }

}
