using System;
using System.Drawing;
using System.Linq;
using Dalmelor.Measurement;
using Dalmelor.Properties;
using InstrumentDrivers;
using SoldaTix;
using SoldaTix.MVVM;

namespace Dalmelor.Expert.Correction
{
    /// <summary>
    /// Expert Correction dialog handling
    /// </summary>
    public class ExpertCorrectionViewModel : ViewModelBase
    {
        #region Fields

        private readonly IExpertCorrectionModel _model;
        private readonly MeasurementViewModel _measurementViewModel;
        private readonly IMessageShower _shower;
        private RelayCommand _cancelCommand;
        private bool _measureMistintSelected;
        private bool _measureTargetSelected;

        // Selection properties backing fields (MUST be int - can't use enums with XAML!)
        private int _selectedPaintLineIndex;
        private int _selectedProductIndex;
        private int _selectedCanSizeIndex;
        private int _selectedBaseIndex;

        // flag to indicate that list items are being updated to avoid model updates (use PropertyChanged events instead!)
        private bool _isUpdatingList;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="model"></param>
        /// <param name="measurementViewModel"></param>
        /// <param name="shower"></param>
        public ExpertCorrectionViewModel(IExpertCorrectionModel model, MeasurementViewModel measurementViewModel, IMessageShower shower)
        {
            _model = model;
            _measurementViewModel = measurementViewModel;
            _shower = shower;

            PaintLineList = new SmartObservableCollection<string>();
            ProductList = new SmartObservableCollection<string>();
            CanSizeList = new SmartObservableCollection<string>();
            BaseList = new SmartObservableCollection<string>();

            AttachListeners();

            InitView();
        }

        /// <summary>
        /// Clean up Event Handlers when deleted
        /// </summary>
        public void DetachModelListeners()
        {
            _model.MistintMeasurementTaken -= OnMeasurementTaken;
            _model.TargetMeasurementTaken -= OnMeasurementTaken;
            _model.MistintMeasurementCompleted -= OnMistintMeasurementCompleted;
            _model.TargetMeasurementCompleted -= OnTargetMeasurementCompleted;
            _model.MeasurementFailed -= OnMeasurementFailed;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the Cancel command.
        /// </summary>
        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(param => OnCancel()));
            }
        }

        /// <summary>
        /// Get measured mistint color
        /// </summary>
        public Color MeasuredMistintColor
        {
            get
            {
                return _model.MistintColor;
            }
        }

        /// <summary>
        /// Get measured target color
        /// </summary>
        public Color MeasuredTargetColor
        {
            get
            {
                return _model.TargetColor;
            }
        }

        /// <summary>
        /// Get the list of available paint lines
        /// </summary>
        public SmartObservableCollection<string> PaintLineList { get; private set; }

        /// <summary>
        /// Get the list of available products
        /// </summary>
        public SmartObservableCollection<string> ProductList { get; private set; }

        /// <summary>
        /// Get the list of available can sizes
        /// </summary>
        public SmartObservableCollection<string> CanSizeList { get; private set; }

        /// <summary>
        /// Get the list of available bases
        /// </summary>
        public SmartObservableCollection<string> BaseList { get; private set; }

        /// <summary>
        /// Get/set the selected paint line
        /// </summary>
        public int SelectedPaintLineIndex
        {
            get
            {
                return _selectedPaintLineIndex;
            }

            set
            {
                _selectedPaintLineIndex = value;
                // While a list is being refilled, the combo box may push a new index back through
                // this setter; only the backing field is stored so the model selection is not
                // overwritten by a transient value.
                if (_isUpdatingList) return;
                _model.SelectedPaintLineIndex = value;
                OnPropertyChanged("SelectedPaintLineIndex");
                // Changing the paint line refreshes products, which in turn refreshes can sizes
                // and bases, so the whole chain below this selection is rebuilt from the model.
                UpdateProductsForPaintLineChange();
                UpdateCorrectButtonEnabled();
            }
        }

        /// <summary>
        /// Get/set the selected product
        /// </summary>
        public int SelectedProductIndex
        {
            get
            {
                return _selectedProductIndex;
            }

            set
            {
                _selectedProductIndex = value;
                // Same guard as the paint line setter: index changes caused by refilling
                // ProductList are kept local and never reach the model.
                if (_isUpdatingList) return;
                _model.SelectedProductIndex = value;
                OnPropertyChanged("SelectedProductIndex");
                // Refreshes can sizes and then bases; the product list itself is left alone
                // because it depends only on the paint line.
                UpdateCanSizesForProductChange();
                UpdateCorrectButtonEnabled();
            }
        }

        /// <summary>
        /// Get/set the selected can size
        /// </summary>
        public int SelectedCanSizeIndex
        {
            get
            {
                return _selectedCanSizeIndex;
            }

            set
            {
                _selectedCanSizeIndex = value;
                // Writes made while CanSizeList is being refilled stay in the backing field and
                // are not forwarded to the model.
                if (_isUpdatingList) return;
                _model.SelectedCanSizeIndex = value;
                OnPropertyChanged("SelectedCanSizeIndex");
                UpdateBasesForCanSizeChange();
                UpdateCorrectButtonEnabled();
            }
        }

        /// <summary>
        /// Get/set the selected base
        /// </summary>
        public int SelectedBaseIndex
        {
            get
            {
                return _selectedBaseIndex;
            }

            set
            {
                _selectedBaseIndex = value;
                // Base is the last level of the chain, so after the guard only the model and the
                // Correct button state need updating.
                if (_isUpdatingList) return;
                _model.SelectedBaseIndex = value;
                OnPropertyChanged("SelectedBaseIndex");
                UpdateCorrectButtonEnabled();
            }
        }

        /// <summary>
        /// Get/Set Measure Mistint Button on / off
        /// </summary>
        public bool MeasureMistintSelected
        {
            get { return _measureMistintSelected; }
            set
            {
                // Returning early on an unchanged value stops the measurement average from being
                // cleared when the binding writes back the current state.
                if (_measureMistintSelected == value) return;
                _measureMistintSelected = value;
                // The notification names the other colour, so the swatch for the measurement being
                // left is refreshed.
                OnPropertyChanged("MeasuredTargetColor");
                if (value)
                {
                    // mistint is now selected
                    _model.ClearMeasurementAverage();
                    UpdateMeasuredSamples();
                    OnActivateMistintMeasurement();
                }
            }
        }

        /// <summary>
        /// Get/Set Measure Target Button on / off
        /// </summary>
        public bool MeasureTargetSelected 
        {
            get { return _measureTargetSelected; }
            set
            {
                if (_measureTargetSelected == value) return;
                _measureTargetSelected = value;
                // Mirror of MeasureMistintSelected: the other colour's swatch is refreshed on any
                // change.
                OnPropertyChanged("MeasuredMistintColor");
                if (value)
                {
                    // target is now selected
                    _model.ClearMeasurementAverage();
                    UpdateMeasuredSamples();
                    OnActivateTargetMeasurement();
                }
            }
        }

        /// <summary>
        /// Get the Correct button state
        /// </summary>
        public bool CorrectEnabled
        {
            get
            {
                // Correct stays disabled until both the mistint and the target have been measured,
                // in either order.
                return _model.IsMistintMeasured() && _model.IsTargetMeasured();
            }
        }

        #endregion

        #region Private Methods

        private void InitView()
        {
            // Each time the dialog opens, it starts with no measurements from an earlier session.
            _model.ClearAllMeasurementData();
            InitializeSelections();
            // The starting mode is taken from the model, so the toggle buttons match whichever
            // measurement the model expects next.
            UpdateVisibleMeasurement(_model.IsMistintMeasurementMode);
        }

        ///<summary>Initialize the dialog selection list boxes.</summary>
        private void InitializeSelections()
        {
            // get the data for the list boxes from the model
            UpdatePaintLineList(_model.GetAvailablePaintLines());
            UpdateProductList(_model.GetAvailableProducts());
            UpdateCanSizeList(_model.GetAvailableCanSizes());
            UpdateBaseList(_model.GetAvailableBases());

            // store off the current selections
            _selectedPaintLineIndex = _model.SelectedPaintLineIndex;
            _selectedProductIndex = _model.SelectedProductIndex;
            _selectedCanSizeIndex = _model.SelectedCanSizeIndex;
            _selectedBaseIndex = _model.SelectedBaseIndex;
        }

        // Updates the paint line list and its corresponding backing field __without__ updating the model.
        private void UpdatePaintLineList(System.Collections.Generic.IEnumerable<string> paintLines)
        {
            // The flag has to be cleared after the refill; if it stayed set, later user selections
            // would never reach the model. An exception from the refill would leave it set.
            _isUpdatingList = true;
            UpdateSmartObservableCollection(PaintLineList, paintLines);
            _isUpdatingList = false;
        }

        // Updates the product list and its corresponding backing field __without__ updating the model.
        private void UpdateProductList(System.Collections.Generic.IEnumerable<string> products)
        {
            _isUpdatingList = true;
            UpdateSmartObservableCollection(ProductList, products);
            _isUpdatingList = false;
        }

        // Updates the can size list and its corresponding backing field __without__ updating the model.
        private void UpdateCanSizeList(System.Collections.Generic.IEnumerable<string> canSizes)
        {
            _isUpdatingList = true;
            UpdateSmartObservableCollection(CanSizeList, canSizes);
            _isUpdatingList = false;
        }

        // Updates the base list and its corresponding backing field __without__ updating the model.
        private void UpdateBaseList(System.Collections.Generic.IEnumerable<string> bases)
        {
            _isUpdatingList = true;
            UpdateSmartObservableCollection(BaseList, bases);
            _isUpdatingList = false;
        }

        // Handles the UI end of activating a Target measurement.
        private void OnActivateTargetMeasurement()
        {
            try
            {
                UpdateVisibleMeasurement(false);
            }
            catch (Exception ex)
            {
                _shower.ShowError(ex.Message);
            }
        }

        // Handles the UI end of activating a mistint/standard measurement.
        private void OnActivateMistintMeasurement()
        {
            try
            {
                UpdateVisibleMeasurement(true);
            }
            catch (Exception ex)
            {
                _shower.ShowError(ex.Message);
            }
        }

        // Handles the UI end of the Cancel action.
        private void OnCancel()
        {
            try
            {
                _model.ClearAllMeasurementData();
            }
            catch (Exception ex)
            {
                _shower.ShowError(ex.Message);
            }
        }

        // Handles the view end of the target finished measurement
        private void OnTargetMeasurementCompleted()
        {
            try
            {
                UpdateMeasuredSamples();
                UpdateCorrectButtonEnabled();
                // After the target finishes, the dialog switches back to mistint mode, so the two
                // measurements alternate without a manual toggle.
                OnActivateMistintMeasurement();
                // The shared measurement view is reset only after the mode has switched, so its
                // next sample goes to the newly active measurement.
                _measurementViewModel.InitializeMeasurement();
            }
            catch (Exception ex)
            {
                _shower.ShowError(ex.Message);
            }
        }

        // Handles the view end of measurement failure.
        private void OnMeasurementFailed(string errorMessage)
        {
            // Show message box specifying what happened with measurement
            _shower.ShowError(Strings.MeasurementFailed, InstrumentDriverManager.GetErrorMessageForInstrumentError(errorMessage));
        }

        // Handle the sample measured event
        private void OnMeasurementTaken()
        {
            UpdateMeasuredSamples();
        }

        // Handles the view end of the mistint finished measurement
        private void OnMistintMeasurementCompleted()
        {
            try
            {
                UpdateMeasuredSamples();
                UpdateCorrectButtonEnabled();
                // After the mistint finishes, the dialog moves to target mode, the reverse of
                // OnTargetMeasurementCompleted.
                OnActivateTargetMeasurement();
                _measurementViewModel.InitializeMeasurement();
            }
            catch (Exception ex)
            {
                _shower.ShowError(ex.Message);
            }
        }

        // Handles the UI end of updating the measured colors
        private void UpdateMeasuredSamples()
        {
            OnPropertyChanged("MeasuredMistintColor");
            OnPropertyChanged("MeasuredTargetColor");
        }

        // Tell listeners that the CorrectEnabled property got updated.
        private void UpdateCorrectButtonEnabled()
        {
            OnPropertyChanged("CorrectEnabled");
        }

        // Handles the UI end of managing a visible measurement (mistint or target).
        private void UpdateVisibleMeasurement(bool mistintVisible)
        {
            // Both backing fields are set directly and notified by hand, which skips the property
            // setters; those would clear the average that the completion handlers have just
            // recorded.
            _model.IsMistintMeasurementMode = mistintVisible;
            _measureMistintSelected = mistintVisible;
            // The two toggles are kept mutually exclusive, and exactly one of them is always on.
            _measureTargetSelected = !mistintVisible;
            OnPropertyChanged("MeasureMistintSelected");
            OnPropertyChanged("MeasureTargetSelected");
        }

        // Handles the UI end of updating the product list based on a new paint line selection.
        private void UpdateProductsForPaintLineChange()
        {
            // update the product list from the new paint line...
            UpdateProductList(_model.GetAvailableProducts());
            // The model decides the valid index in the new product list; the view model only
            // mirrors it and raises the change itself.
            _selectedProductIndex = _model.SelectedProductIndex;
            OnPropertyChanged("SelectedProductIndex");

            // ...and then fix up those selections
            UpdateCanSizesForProductChange();
        }

        // Handles the UI end of updating the can size list based on a new product selection.
        private void UpdateCanSizesForProductChange()
        {
            UpdateCanSizeList(_model.GetAvailableCanSizes());
            _selectedCanSizeIndex = _model.SelectedCanSizeIndex;
            OnPropertyChanged("SelectedCanSizeIndex");

            // ...and then fix up those selections
            UpdateBasesForCanSizeChange();
        }

        // Handles the UI end of updating the base list based on a new can size selection.
        private void UpdateBasesForCanSizeChange()
        {
            UpdateBaseList(_model.GetAvailableBases());
            _selectedBaseIndex = _model.SelectedBaseIndex;
            OnPropertyChanged("SelectedBaseIndex");
        }

        // Attach the model listeners
        private void AttachListeners()
        {
            _model.MistintMeasurementTaken += OnMeasurementTaken;
            _model.TargetMeasurementTaken += OnMeasurementTaken;
            _model.MistintMeasurementCompleted += OnMistintMeasurementCompleted;
            _model.TargetMeasurementCompleted += OnTargetMeasurementCompleted;
            _model.MeasurementFailed += OnMeasurementFailed;
        }

        #endregion
    }
}
