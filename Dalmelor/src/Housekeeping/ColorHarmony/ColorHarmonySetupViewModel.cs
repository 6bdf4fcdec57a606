/*
 * View model for the color harmony housekeeping screen. ColorHarmonySources lists the enabled
 * harmony names offered as the default source, and AvailableHarmonies holds one HarmonyValue
 * checkbox per harmony. Init refreshes the sources, then the selected default, then the checkbox
 * list, and it runs again whenever the model reports changed collections. A toggled checkbox calls
 * back into UpdateHarmonyEnableState. That method refuses to clear the last checked harmony,
 * persists the change, warns when the current default was disabled and refreshes the sources and
 * default.
 */
using System.Linq;
using SoldaTix;
using SoldaTix.MVVM;
using GalsaRio.MelbeZa;

namespace Dalmelor.Housekeeping.ColorHarmony
{
    public class ColorHarmonySetupViewModel : ViewModelBase
    {
        private readonly IColorHarmonySetupModel _model;
        private readonly IMessageShower _shower;
        private readonly SmartObservableCollection<HarmonyValue> _availableHarmonies;

        private bool _updatingList;

        public ColorHarmonySetupViewModel(IColorHarmonySetupModel model, IMessageShower shower, ISettingsWrapper settingsWrapper) 
        {
            _model = model;
            _shower = shower;
            
            ColorHarmonySources = new SmartObservableCollection<string>();
            _availableHarmonies = new SmartObservableCollection<HarmonyValue>();
            _model.AvailableColorCollectionsChanged += OnAvailableColorCollectionChanged;
            Init();
        }

        public SmartObservableCollection<string> ColorHarmonySources { get; private set; }

        string _selectedColorHarmonySource;
        public string SelectedColorHarmonySource
        {
            get { return _selectedColorHarmonySource; }
            set
            {
                // Writes arriving while UpdateColorHarmonySources rebuilds the list are dropped,
                // so clearing the list cannot push a value into the model's stored default.
                if(_updatingList)
                    return;

                try
                {
                    _selectedColorHarmonySource = value;
                    // The model maps the name to a part number and stores "" for a name it does
                    // not know. PropertyChanged is raised even when the model call threw.
                    _model.SelectedColorHarmonySource = _selectedColorHarmonySource;
                }
                catch (System.Exception e)
                {
                    _shower.ShowError(Dalmelor.Properties.Strings.ErrorSettingColorHarmonySource, e.Message);
                }
                OnPropertyChanged("SelectedColorHarmonySource");
            }
        }

        private void OnAvailableColorCollectionChanged()
        {
            Init();
        }

        private void Init() 
        { 
            // This must run first: it calls GetAvailableColorHarmonySources, which fills the model
            // cache that the SelectedColorHarmonySource getter reads.
            UpdateColorHarmonySources();
            UpdateSelectedColorHarmonySource();
            UpdateAvailbleHarmonyList();
        }

        private void UpdateSelectedColorHarmonySource()
        {
            string newDef = _model.SelectedColorHarmonySource;
            // When the stored default is not among the enabled sources, the first source becomes
            // the default through the setter, which persists it. Example: sources ["A","B"] with
            // stored "C" saves "A". With no sources at all, the stored default is cleared to ""
            // and the local value to null.
            if (ColorHarmonySources.Contains(newDef))
            {
                _selectedColorHarmonySource = newDef;
                OnPropertyChanged("SelectedColorHarmonySource");
            } 
            else 
            {
                if(ColorHarmonySources.Count > 0)
                {
                    SelectedColorHarmonySource = ColorHarmonySources[0];
                }
                else
                {
                    _model.SelectedColorHarmonySource = "";
                    _selectedColorHarmonySource = null;
                }
            }
        }

        private void UpdateColorHarmonySources()
        {
            var disabledList = _model.DisabledColorHarmonies;

            _updatingList = true;
            ColorHarmonySources.Clear();
            // Names found in the DAO's disabled list are left out of the selectable sources.
            foreach (string colorHarmonyName in _model.GetAvailableColorHarmonySources().Where(harmName => !disabledList.Contains(harmName)))
            {
                ColorHarmonySources.Add(colorHarmonyName);
            }
            _updatingList = false;
        }

        void UpdateAvailbleHarmonyList()
        {
            var disabledList = _model.DisabledColorHarmonies;
            _availableHarmonies.Clear();
            foreach (string colorHarmonyName in _model.GetAvailableColorHarmonySources())
            {
                // isOn is true when the name is disabled, so IsSelected is its negation. IsInit is
                // assigned before IsSelected in the initializer, so the setter does not call back.
                // It is then cleared so that later user toggles do call back.
                bool isOn = disabledList.Contains(colorHarmonyName);
                HarmonyValue hv = new HarmonyValue(this) { IsInit = true, HarmonyName = colorHarmonyName, IsSelected = !isOn };
                hv.IsInit = false;
                _availableHarmonies.Add(hv);
            }
        }

        public SmartObservableCollection<HarmonyValue> AvailableHarmonies { get { return _availableHarmonies; } }

        public bool UpdateHarmonyEnableState(string harmonyName, bool value)
        {
            // HarmonyValue stores the new state before calling here, so on a deselect the count
            // already excludes this harmony. Example: one checked harmony unchecked gives a count
            // of 0, so a warning is shown and false is returned, and the checkbox is re-checked.
            if (!value && IsLastAvailableHarmonyDeselected())
            {
                _shower.ShowWarning(Properties.Strings.LastAvaialableHarmonyDeselected);
                return false;
            }
            _model.UpdateHarmonyEnableState(harmonyName, value);
            // The comparison uses the default from before the refresh.
            // UpdateSelectedColorHarmonySource then moves the default to the first remaining
            // source.
            if (!value && harmonyName.Equals(_selectedColorHarmonySource))
            {
                _shower.ShowWarning(Properties.Strings.DefaultHarmonyDeselected);
            }
            // AvailableHarmonies is not rebuilt here, so the checkboxes keep the states the user
            // set.
            UpdateColorHarmonySources();
            UpdateSelectedColorHarmonySource();
            return true;
        }

        private bool IsLastAvailableHarmonyDeselected()
        {
            return AvailableHarmonies.Count(chk => chk.IsSelected) < 1 ;
        }
    }
}
