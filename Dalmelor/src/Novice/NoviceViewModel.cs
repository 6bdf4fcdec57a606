/*
 * Turns navigation mode changes from the model into five visibility flags, one per sub-view, that
 * the view binds to. The constructor subscribes to the model's CurrentNavigationModeChanged event.
 * Each time the event fires, the handler reads the model's current mode, sets the matching flag
 * true and the other four false, and then raises property-changed for all five flags.
 */
using SoldaTix.MVVM;

namespace Dalmelor.Novice
{
    class NoviceViewModel : ViewModelBase
    {
        public NoviceViewModel(INoviceModel model)
        {
            _model = model;
            _model.CurrentNavigationModeChanged += OnCurrentNavigationMode;
        }

        private void OnCurrentNavigationMode()
        {
            // A mode that has no case here leaves all five flags as they were, though the
            // notifications below are still raised.
            switch (_model.CurrentNavigationMode)
            {
                case Navigation.ENavigationMode.MeasureColor:
                    MeasureColorViewVisible = true;
                    LookupColorViewVisible = false;
                    CorrectionViewVisible = false;
                    ManualEntryViewVisible = false;
                    PaletteViewVisible = false;
                    break;
                case Navigation.ENavigationMode.LookupColor:
                    LookupColorViewVisible = true;
                    MeasureColorViewVisible = false;
                    CorrectionViewVisible = false;
                    ManualEntryViewVisible = false;
                    PaletteViewVisible = false;
                    break;
                case Navigation.ENavigationMode.FormulaCorrection:
                    LookupColorViewVisible = false;
                    MeasureColorViewVisible = false;
                    CorrectionViewVisible = true;
                    ManualEntryViewVisible = false;
                    PaletteViewVisible = false;
                    break;
                case Navigation.ENavigationMode.ManualEntry:
                    LookupColorViewVisible = false;
                    MeasureColorViewVisible = false;
                    CorrectionViewVisible = false;
                    ManualEntryViewVisible = true;
                    PaletteViewVisible = false;
                    break;
                case Navigation.ENavigationMode.PaletteSearch:
                    LookupColorViewVisible = false;
                    MeasureColorViewVisible = false;
                    CorrectionViewVisible = false;
                    ManualEntryViewVisible = false;
                    PaletteViewVisible = true;
                    break;            
            }
            // The flags have private auto-setters that do not notify, so change notifications are
            // raised here by hand. They go out for all five flags whether or not a value changed;
            // for example, switching from MeasureColor to LookupColor changes two flags and still
            // sends five notifications.
            OnPropertyChanged("MeasureColorViewVisible");
            OnPropertyChanged("LookupColorViewVisible");
            OnPropertyChanged("CorrectionViewVisible");
            OnPropertyChanged("ManualEntryViewVisible");
            OnPropertyChanged("PaletteViewVisible");
        }

        public bool MeasureColorViewVisible { get; private set; }
        public bool LookupColorViewVisible { get; private set; }
        public bool CorrectionViewVisible { get; private set; }
        public bool ManualEntryViewVisible { get; private set; }
        public bool PaletteViewVisible { get; private set; }
        
        // private data
        private readonly INoviceModel _model;
    }

}
