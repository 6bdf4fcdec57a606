/*
 * One harmony checkbox row. While IsInit is false, setting IsSelected asks the owning view model
 * to persist the change, and a refused change is reverted to checked.
 */
using SoldaTix.MVVM;

namespace Dalmelor.Housekeeping.ColorHarmony
{
    public class HarmonyValue : ViewModelBase
    {
        private readonly ColorHarmonySetupViewModel _vm;
        private bool _isSelected;
        
        public HarmonyValue(ColorHarmonySetupViewModel vm)
        {
            _vm = vm;
        }

        public string HarmonyName { get; set; }
        public bool IsSelected
        {
            get 
            { 
                return _isSelected; 
            }
            set 
            {
                _isSelected = value;
                if(!IsInit)
                {
                    if(!_vm.UpdateHarmonyEnableState(HarmonyName, value))
                    {
                        // UpdateHarmonyEnableState refuses only the deselection of the last
                        // checked harmony, so restoring true undoes that. PropertyChanged follows,
                        // so the UI shows the reverted value.
                        _isSelected = true;
                    }
                }
                OnPropertyChanged("IsSelected");
            }
        }
        public bool IsInit { get; set; }
    }
}
