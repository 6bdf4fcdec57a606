/*
 * Exposes the working options to the view as bindable properties that write through to the model,
 * and opens the Windows screen-saver settings. Construction applies the purchased package level
 * once, which can force formula correction off and decides whether its checkbox is shown. Each
 * setter passes the value to the model first and then raises PropertyChanged, so the view reads
 * back the value the model actually stored.
 */
using System.Diagnostics;
using System.Windows.Input;
using SoldaTix;
using SoldaTix.MVVM;
using Activation;

namespace Dalmelor.Housekeeping.WorkingOptions
{
    public class WorkingOptionsViewModel : ViewModelBase
    {
        private readonly IWorkingOptionsModel _model;
        private readonly IMessageShower _shower;

        public WorkingOptionsViewModel(IWorkingOptionsModel model, IMessageShower shower)
        {
            _model = model;
            _shower = shower;
            Initialize();
        }

        private ICommand _screenSaverCommand;
        public ICommand ScreenSaverSetupCommand
        {
            get { return _screenSaverCommand ?? (_screenSaverCommand = new RelayCommand(param => OnScreenSaverSetup())); }
        }

        private static void OnScreenSaverSetup()
        {
            // Runs the Control Panel with the display applet's screen-saver page. The process is
            // started and not waited on.
            var info = new ProcessStartInfo
            {
                FileName = "control",
                Arguments = "desk.cpl,,@screensaver",
            };

            Process.Start(info);
        }

        public bool MoreFormulas
        {
            get { return _model.MoreFormulas; }
            set
            {
                _model.MoreFormulas = value;
                OnPropertyChanged("MoreFormulas");
                // Also raised because the model may have cleared MoreFormulasAutomatically when
                // MoreFormulas was turned off.
                OnPropertyChanged("MoreFormulasAutomatically");
            }
        }

        public bool MoreFormulasAutomatically
        {
            get { return _model.MoreFormulasAutomatically; }
            set
            {
                _model.MoreFormulasAutomatically = value;
                OnPropertyChanged("MoreFormulasAutomatically");
            }
        }

        public bool AllowEditFormulas
        {
            get { return _model.AllowEditFormulas; }
            set
            {
                _model.AllowEditFormulas = value;
                OnPropertyChanged("AllowEditFormulas");
            }
        }

        /// <summary>
        /// Set only in InitPurchaseableOptions, and stays false for any package level not handled
        /// there.
        /// </summary>
        public bool AllowFormulaCorrectionVisible { get; private set; }

        public bool AllowCorrectFormulas
        {
            get { return _model.AllowCorrectFormulas; }
            set
            {
                _model.AllowCorrectFormulas = value;
                OnPropertyChanged("AllowCorrectFormulas");
            }
        }

        public bool AllowCustomCanSizes
        {
            get { return _model.AllowCustomCanSizes; }
            set
            {
                _model.AllowCustomCanSizes = value;
                OnPropertyChanged("AllowCustomCanSizes");
            }
        }

        public bool FormulaRounding
        {
            get { return _model.AllowFormulaRounding; }
            set
            {
                _model.AllowFormulaRounding = value;
                OnPropertyChanged("FormulaRounding");
            }
        }

        public bool IsCrossPaintLinesLookup
        {
            get { return _model.IsCrossPaintLinesLookup; }
            set
            {
                _model.IsCrossPaintLinesLookup = value;
                OnPropertyChanged("IsCrossPaintLinesLookup");
            }
        }

        /// <summary>
        /// Converts between the enum and an integer index with a plain cast, so the view's item
        /// order must match the enum's numeric values. No change notification is raised.
        /// </summary>
        public int SelectedFormulaDisplayIndex
        {
            get
            {
                return (int)_model.FormulaViewFormat;
            }
            set
            {
                _model.FormulaViewFormat = (EFormulaViewFormat)value;
            }
        }

        public void Initialize()
        {
            InitPurchaseableOptions();
        }

        private void InitPurchaseableOptions()
        {
            // Lookup and Search turn AllowCorrectFormulas off through its property, which saves
            // the setting through the model, and hide the option. Match shows the option and keeps
            // the stored value.
            switch (_model.GetPurchasedPackageLevel())
            {
                case EInstalledPackageLevel.Lookup:
                    AllowCorrectFormulas = false;
                    AllowFormulaCorrectionVisible = false;
                    break;
                case EInstalledPackageLevel.Search:
                    AllowCorrectFormulas = false;
                    AllowFormulaCorrectionVisible = false;
                   break;
                case EInstalledPackageLevel.Match:
                    AllowFormulaCorrectionVisible = true;
                   break;
            }

            // Raised again after the switch so the view refreshes even on the Match path, where
            // nothing was assigned through a notifying setter.
            OnPropertyChanged("AllowCorrectFormulas");
            OnPropertyChanged("AllowFormulaCorrectionVisible");
        }
    }
}
