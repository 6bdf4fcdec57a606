/*
 * Drives the manual-entry formula screen: four cascading string selections (paint line, product,
 * can size, base) plus a colorant set, each mirrored into the model, whose getters supply the
 * option lists and current selections. Changing a selection pushes the value to the model and then
 * rebuilds every list below it in the chain, reading the model's resulting selection straight into
 * the backing field so the setter is not re-entered. While a list is repopulated, _isUpdatingList
 * is raised so that selection writes arriving during the refill are stored but not forwarded to
 * the model. Save checks selections and colorant-set validity before handing the formula to the
 * save model and showing the save view; Print opens the label printer dialog. Errors from the
 * model are shown through the message shower rather than propagated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SoldaTix;
using SoldaTix.MVVM;
using Dalmelor.Expert.ManualEntry.Save;
using Dalmelor.LabelPrinter;

namespace Dalmelor.Expert.ManualEntry
{
    public class ManualEntryExpertViewModel : ViewModelBase
    {
        readonly IManualEntryExpertModel _model;
        readonly IExpertEditColorantsModel _editColorantsModel;
        readonly ISaveFormulaToCustomerFileModel _saveFormulaModel;
        readonly LabelPrinterLauncher _labelPrinterLauncher;
        readonly IMessageShower _shower;

        private bool _saveFormulaViewVisible;
        private string _selectedPaintLineItem;
        private string _selectedProductItem;
        private string _selectedCanSizeItem;
        private string _selectedBaseItem;
        private Housekeeping.Dispenser.IColorantSet _selectedColorantSetItem;
        /// <summary>
        /// True only while one of the list helpers refills a collection; the selection setters
        /// check it and return right after storing the value, so those writes neither reach the
        /// model nor start another cascade.
        /// </summary>
        private bool _isUpdatingList;
        
        private RelayCommand _saveCommand;
        private RelayCommand _printCommand;

        public ManualEntryExpertViewModel(IManualEntryExpertModel model, IExpertEditColorantsModel editColorantsModel,
            ISaveFormulaToCustomerFileModel saveFormulaModel, LabelPrinterLauncher labelPrinterLauncher, IMessageShower shower)
        {
            _model = model;
            _editColorantsModel = editColorantsModel;
            _saveFormulaModel = saveFormulaModel;
            _labelPrinterLauncher = labelPrinterLauncher;
            _shower = shower;

            // The collections are created once and afterwards only refilled in place, so the
            // view's bindings keep pointing at the same instances; InitView must run after this
            // because it fills them.
            PaintLineList = new SmartObservableCollection<string>();
            ProductList = new SmartObservableCollection<string>();
            CanSizeList = new SmartObservableCollection<string>();
            BaseList = new SmartObservableCollection<string>();
            AvailableColorantSets = new SmartObservableCollection<Housekeeping.Dispenser.IColorantSet>();

            InitView();
        }

        public SmartObservableCollection<string> PaintLineList { get; private set; }
        public SmartObservableCollection<string> ProductList { get; set; }
        public SmartObservableCollection<string> CanSizeList { get; private set; }
        public SmartObservableCollection<string> BaseList { get; set; }

        public ICommand SaveCommand
        {
            get
            {
                // Created on first read and reused on every later read.
                return _saveCommand ?? (_saveCommand = new RelayCommand(param => OnSave()));
            }
        }

        public ICommand PrintCommand
        {
            get
            {
                return _printCommand ?? (_printCommand = new RelayCommand(param => OnPrint()));
            }
        }

        public SmartObservableCollection<Housekeeping.Dispenser.IColorantSet> AvailableColorantSets { get; private set; }

        public Housekeeping.Dispenser.IColorantSet SelectedColorantSetItem
        {
            get
            { return _selectedColorantSetItem; }
            set
            {
                // The field is stored even during a list refill; only the model update, the
                // compatibility check and the notification are skipped then.
                _selectedColorantSetItem = value;
                if (_isUpdatingList)
                   return;
                _editColorantsModel.SelectedColorantSet = value;
                // When a specific paint line is chosen and the new colorant set does not suit its
                // database, the paint-line selection falls back to the all-paint-lines entry
                // through its property, which runs that setter's full cascade.
                if (!_model.IsAllPaintLines() && !_model.IsColorantSetSelectionValidForDatabase())
                {
                    SelectedPaintLineItem = Properties.Strings.AllPaintLines;
                }
                OnPropertyChanged("SelectedColorantSetItem");
            }
        }

        public bool SaveFormulaViewVisible
        {
            get
            {
                return _saveFormulaViewVisible;
            }
            set
            {
                _saveFormulaViewVisible = value;
                OnPropertyChanged("SaveFormulaViewVisible");
            }
        }

        /// <summary>
        /// Read from the model on every access; nothing here raises a change notification for it,
        /// so the view sees the value when the binding is evaluated.
        /// </summary>
        public bool SaveVisible
        {
            get
            {
                return _model.IsCustomerFilesEnabled();
            }
        }

        public bool PrintVisible
        {
            get
            {
                return _model.IsPrinterAvailable();
            }
        }

        public string FormulaEditorTitle
        {
            get
            {
                return Properties.Strings.ManualEntry;
            }
        }

        public string ForegroundColor
        {
            get { return "White"; }
        }

        public string SelectedPaintLineItem
        {
            get
            {
                return _selectedPaintLineItem;
            }
            set
            {
                try
                {
                    // The field is written before the guard so a refill still records the
                    // control's value while the model keeps its own selection.
                    _selectedPaintLineItem = value;
                    if (_isUpdatingList)
                        return;
                    _model.SelectedPaintLineItem = value;

                    // The model resolves the chosen name to a paint-line database; when one is
                    // found, the colorant set matching it is picked from AvailableColorantSets and
                    // assigned through the property, so the edit-colorants model is updated as
                    // well.
                    SoldaTix.IDatabase database = _model.GetSelectedPaintLine();
                    _editColorantsModel.SelectedPaintLine = database;
                    if (database != null)
                    {
                        SelectedColorantSetItem = _editColorantsModel.GetSelectedColorantSetForDatabase(database, AvailableColorantSets);
                    }

                    OnPropertyChanged("SelectedPaintLineItem");
                    // Rebuilds products, then can sizes, then bases, each from the model's
                    // narrowed lists.
                    UpdateProductsForPaintLineChange();
                }
                catch (Exception ex)
                {
                    // Any exception from the model or the cascade is shown and swallowed;
                    // selections already pushed to the model before the failure stay in place.
                    _shower.ShowError(ex.Message);
                }
            }
        }

        public string SelectedProductItem
        {
            get
            {
                return _selectedProductItem;
            }
            set
            {
                try
                {
                    _selectedProductItem = value;
                    if (_isUpdatingList)
                        return;
                    _model.SelectedProductItem = value;
                    OnPropertyChanged("SelectedProductItem");
                    // Only the levels below the product are rebuilt: can sizes, then bases.
                    UpdateCanSizesForProductChange();
                }
                catch (Exception ex)
                {
                    _shower.ShowError(ex.Message);
                }
            }
        }

        public string SelectedCanSizeItem
        {
            get
            {
                return _selectedCanSizeItem;
            }
            set
            {
                try
                {
                    _selectedCanSizeItem = value;
                    if (_isUpdatingList)
                        return;
                    _model.SelectedCanSizeItem = value;
                    OnPropertyChanged("SelectedCanSizeItem");
                    // Only the base list depends on the can size, so the cascade stops after it.
                    UpdateBasesForCanSizeChange();
                }
                catch (Exception ex)
                {
                    _shower.ShowError(ex.Message);
                }
            }
        }

        public string SelectedBaseItem
        {
            get
            {
                return _selectedBaseItem;
            }
            set
            {
                try
                {
                    _selectedBaseItem = value;
                    if (_isUpdatingList)
                        return;
                    // Base is the last level, so no list is rebuilt.
                    _model.SelectedBaseItem = value;
                    OnPropertyChanged("SelectedBaseItem");
                }
                catch (Exception ex)
                {
                    _shower.ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// The model's selections are reset before the lists are loaded so the lists and default
        /// selections come from that cleared state.
        /// </summary>
        private void InitView()
        {
            UpdateSaveFormulaViewVisibible(false);
            _model.ResetAllSelections();
            InitializeSelections();
        }

        /// <summary>
        /// Used by InitView to hide the save view and by OnSave to show it.
        /// </summary>
        private void UpdateSaveFormulaViewVisibible(bool visible)
        {
            SaveFormulaViewVisible = visible;
            OnPropertyChanged("SaveFormulaViewVisible");
        }

        /// <summary>
        /// Fills all five lists, then copies the model's current selections straight into the
        /// backing fields, bypassing the setters so nothing cascades or is pushed back to the model
        /// during construction. No notifications are raised; the bindings read these values when
        /// first evaluated.
        /// </summary>
        private void InitializeSelections()
        {
            UpdatePaintLineList(_model.GetAvailablePaintLines());
            UpdateProductList(_model.GetAvailableProducts());
            UpdateCanSizeList(_model.GetAvailableCanSizes());
            UpdateBaseList(_model.GetAvailableBases());

            var allColorantSets = _editColorantsModel.LoadColorantSets();
            UpdateColorantSetList(allColorantSets);

            _selectedPaintLineItem = _model.SelectedPaintLineItem;
            _selectedProductItem = _model.SelectedProductItem;
            _selectedCanSizeItem = _model.SelectedCanSizeItem;
            _selectedBaseItem = _model.SelectedBaseItem;
            // With at least one colorant set loaded the first becomes the edit-colorants model's
            // selection; with none, whatever that model already held is kept and shown.
            if (allColorantSets.Any())
                _editColorantsModel.SelectedColorantSet = allColorantSets.First();
            _selectedColorantSetItem = _editColorantsModel.SelectedColorantSet;
        }

        /// <summary>
        /// The product selection is read back from the model and written to the field rather than
        /// the property, so the product setter's push to the model is not repeated; the cascade
        /// then continues to can sizes.
        /// </summary>
        private void UpdateProductsForPaintLineChange()
        {
            try
            {
                UpdateProductList(_model.GetAvailableProducts());
                _selectedProductItem = _model.SelectedProductItem;
                OnPropertyChanged("SelectedProductItem");
                UpdateCanSizesForProductChange();
            }
            catch (Exception ex)
            {
                _shower.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Same pattern one level down: refill can sizes, read back the model's choice, notify,
        /// then continue to bases.
        /// </summary>
        private void UpdateCanSizesForProductChange()
        {
            try
            {
                UpdateCanSizeList(_model.GetAvailableCanSizes());
                _selectedCanSizeItem = _model.SelectedCanSizeItem;
                OnPropertyChanged("SelectedCanSizeItem");
                UpdateBasesForCanSizeChange();
            }
            catch (Exception ex)
            {
                _shower.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// End of the cascade: only bases are refilled and the model's base selection read back.
        /// </summary>
        private void UpdateBasesForCanSizeChange()
        {
            try
            {
                UpdateBaseList(_model.GetAvailableBases());
                _selectedBaseItem = _model.SelectedBaseItem;
                OnPropertyChanged("SelectedBaseItem");
            }
            catch (Exception ex)
            {
                _shower.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Each list helper raises _isUpdatingList only for the duration of its refill.
        /// </summary>
        private void UpdatePaintLineList(IEnumerable<string> paintLines)
        {
            _isUpdatingList = true;
            UpdateSmartObservableCollection(PaintLineList, paintLines);
            _isUpdatingList = false;
        }

        private void UpdateProductList(IEnumerable<string> products)
        {
            _isUpdatingList = true;
            UpdateSmartObservableCollection(ProductList, products);
            _isUpdatingList = false;
        }

        private void UpdateCanSizeList(IEnumerable<string> canSizes)
        {
            _isUpdatingList = true;
            UpdateSmartObservableCollection(CanSizeList, canSizes);
            _isUpdatingList = false;
        }

        private void UpdateBaseList(IEnumerable<string> bases)
        {
            _isUpdatingList = true;
            UpdateSmartObservableCollection(BaseList, bases);
            _isUpdatingList = false;
        }

        private void UpdateColorantSetList(IEnumerable<Housekeeping.Dispenser.IColorantSet> colorantSets)
        {
            _isUpdatingList = true;
            UpdateSmartObservableCollection(AvailableColorantSets, colorantSets);
            _isUpdatingList = false;
        }

        /// <summary>
        /// Checks run in order: the selections as a whole, then the colorant set against the
        /// database; each failure shows its own message and the save view stays hidden. On success
        /// the formula and can sizes are handed to the save model before the view is shown, so it
        /// has data when it appears.
        /// </summary>
        void OnSave()
        {
            if (_model.AreSelectionsValidForSave())
            {
                if (_model.IsColorantSetSelectionValidForDatabase())
                {
                    _saveFormulaModel.SetFormula(_model.FormulaColorItem, _model.AvailableCanSizes);
                    UpdateSaveFormulaViewVisibible(true);
                }
                else
                {
                    _shower.ShowError(Dalmelor.Properties.Strings.InvalidColorantSetForDatabaseForSave);
                }
            }
            else
            {
                _shower.ShowError(Dalmelor.Properties.Strings.InvalidManualEntrySelectionsForSave);
            }
        }

        void OnPrint()
        {
            try
            {
                // The model's formula code is generated before the label dialog receives
                // FormulaColorItem; a failure in either step is shown with the label-printing
                // error text and the exception message.
                _model.AutoGeneratedFormulaCode();
                _labelPrinterLauncher.LaunchLabelPrinterDialog(_model.FormulaColorItem); 
            }
            catch (Exception e)
            {
                _shower.ShowError(Dalmelor.Properties.Strings.ErrorPrintingLabel, e.Message);
            }
        }

    }
}
