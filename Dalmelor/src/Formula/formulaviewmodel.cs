/*
 * Presents one formula from IFormulaModel to a WPF view: color identity, can size, pigment list,
 * labels and the state of the print, save and view-toggle buttons. Nearly every property reads the
 * model on each get, so changes surface only when the matching property-change notification is
 * raised. Model events, listened to from construction on, drive OnSelectedColorChanged, which
 * resets SelectedColorItem, refreshes the pigments and renotifies dependent properties. Can size
 * changes go through the SelectedCanSize setter, which either rescales the formula in the model or
 * opens a modal custom chooser. The chooser reports back through OnApplyCustomCanSize, which
 * registers the size and reselects it later via the dispatcher. LastSelectedItem is also read and
 * written by the view's code-behind to restore the combo selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dalmelor.FormulaResults;
using Dalmelor.LabelPrinter;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.Formulation;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using log4net;
using StringUtils = SoldaTix.Utility.StringUtils;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Utility = SoldaTix.Utility.Utility;

namespace Dalmelor.Formula
{
    public class FormulaViewModel : ViewModelBase
    {
        //## MEMBERS ###########################################################

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Fallback returned by HexColor when the selected item has no color.
        /// </summary>
        private static readonly String DefaultHtmlColor = ColorTranslator.ToHtml(Color.White);
        private readonly IMessageShower _messageShower;
        private readonly LabelPrinterLauncher _labelPrinterLauncher;
        private readonly IFormulaModel _model;
        /// <summary>
        /// Created once and only cleared and refilled by UpdatePigments, so the instance bound by
        /// PigmentQuantityList stays the same for the view model's lifetime.
        /// </summary>
        private readonly ObservableCollection<IPigmentQuantity> _pigmentQuantityList;
        private readonly IFormulaResultsVisiblityHolder _formulaResultsVisiblity;
        private RelayCommand _changeViewCommand;
        /// <summary>
        /// True only while the custom can size dialog is open; the SelectedCanSize setter ignores
        /// every value during that time, so combo selection changes raised while the dialog is up
        /// do not rescale the formula.
        /// </summary>
        private bool _choosingCustom;
        /// <summary>
        /// Kept so that OnApplyCustomCanSize, called back from the chooser's view model, can close
        /// the window it belongs to.
        /// </summary>
        private CustomCanSizeChooser _customCanSizeChooser;
        private RelayCommand _printCommand;
        private RelayCommand _saveCommand;
        /// <summary>
        /// May be null; the SelectedColorItem getter substitutes a placeholder in that case.
        /// </summary>
        private IColorCollectionItem _selectedColorItem;

        //## CONSTRUCTORS ######################################################

        public FormulaViewModel(IFormulaModel model, IMessageShower messageShower, 
            LabelPrinterLauncher labelPrinterLauncher, IFormulaResultsVisiblityHolder formulaResultsVisiblity)
        {
            _model = model;
            _messageShower = messageShower;
            _labelPrinterLauncher = labelPrinterLauncher;
            _formulaResultsVisiblity = formulaResultsVisiblity;
            _pigmentQuantityList = new ObservableCollection<IPigmentQuantity>();
            // This runs before AvailableCanSizes is created. It uses the setter, which reads and
            // may rescale the model's can size and then refills the pigment list, so _model and
            // _pigmentQuantityList must already be assigned.
            SelectedColorItem = new ColorCollectionItem();
            // Starts empty; IsCanSizeComboVisible replaces it with the model's list each time that
            // getter runs.
            AvailableCanSizes = new SmartObservableCollection<string>();
            // Listeners are attached first, then InitView copies whatever the model is already
            // displaying, so both the current state and later changes reach the view.
            AttachListeners();
            InitView();
        }

        //## ICommands #########################################################

        public ICommand PrintCommand
        {
            get
            {
                // Created on first read and cached, so every binding gets the same command
                // instance; the command parameter is ignored.
                return _printCommand ?? (_printCommand = new RelayCommand(param => OnPrint()));
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new RelayCommand(param => OnSave()));
            }
        }

        public ICommand ChangeViewCommand
        {
            get
            {
                return _changeViewCommand ?? (_changeViewCommand = new RelayCommand(param => OnChangeCommand()));
            }
        }

        //## BUTTON PROPERTIES #####################################################

        public bool PrinterVisible
        {
            // Visible only when the model reports a printer and the formula is final.
            get { return _model.IsPrinterAvailable() && _model.IsFinalFormula; }
        }

        public bool PrinterEnabled
        {
            get { return _model.IsPrinterAvailable() && _model.IsFinalFormula; }
        }

        public String ShotSize
        {
            // Empty until the formula is final, so no shot size shows for an unfinished formula.
            get { return _model.IsFinalFormula ? _model.ShotSize : ""; }
        }

        public String FormulaCost
        {
            get { return _model.IsFinalFormula ? _model.FormulaCost : ""; }
        }

        public bool EditEnabled
        {
            get { return _model.IsFinalFormula; }
        }

        public bool PrimerEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// Each of the three checks must pass: customer files enabled, can size changeable by the
        /// formula, and a final formula.
        /// </summary>
        public bool SaveEnabled
        {
            get
            {
                if(!_model.IsCustomerFilesEnabled)
                {
                    return false;
                }
                if (!IsCanSizeEnabled)
                {
                    return false;
                }
                if (!_model.IsFinalFormula)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Same three checks as SaveEnabled plus HasBaseName, so whenever the button is visible it
        /// is also enabled.
        /// </summary>
        public bool SaveVisible
        {
            get
            {
                if (!_model.IsCustomerFilesEnabled)
                {
                    return false;
                }

                if (!IsCanSizeEnabled)
                {
                    return false;
                }

                if (!_model.IsFinalFormula)
                {
                    return false;
                }

                return _model.HasBaseName;
            }
        }


        //## "COLOR" PROPERTIES ########################################################

        private IColorCollectionItem SelectedColorItem
        {
            // Never returns null; with no item set, a new placeholder is built on each get, so
            // values written through ColorName, ColorNumber or ColorCollection at that time land
            // on that temporary object and are not kept.
            get { return _selectedColorItem ?? new ColorCollectionItem {Name = "None Selected"}; }
            set
            {
                _selectedColorItem = value;
                // When the formula may change can size, the model's displayed can size is
                // reapplied through the SelectedCanSize setter, which rescales the formula and
                // refreshes the pigments unless the value is null, the custom entry, or the
                // chooser is open.
                if (_model.IsFormulaAllowedToChangeCanSize)
                {
                    SelectedCanSize = _model.DisplayedCanSize;
                }

                // Renotifies every property derived from the selected item or from model state so
                // bound controls re-read them.
                OnPropertyChanged("ColorName");
                OnPropertyChanged("ColorNameNumber");
                OnPropertyChanged("HexColor");
                OnPropertyChanged("ColorSwatchVisibility");
                OnPropertyChanged("ColorCollection");
                OnPropertyChanged("PaintLine");
                OnPropertyChanged("SelectedCanSize");
                OnPropertyChanged("FormattedCanSize");
                OnPropertyChanged("PaintBase");
                OnPropertyChanged("PrinterEnabled");
                OnPropertyChanged("PrinterVisible");
                OnPropertyChanged("SaveEnabled");
                OnPropertyChanged("SaveVisible");
                OnPropertyChanged("EditEnabled");
                OnPropertyChanged("MajorDefined");
                OnPropertyChanged("MinorDefined");
                OnPropertyChanged("SubMinorDefined");
                OnPropertyChanged("SubSubMinorDefined");
                OnPropertyChanged("HasPigments");
                OnPropertyChanged("ShotSize");
                OnPropertyChanged("FormulaCost");
                OnPropertyChanged("IsCanSizeVisible");
                OnPropertyChanged("IsCanSizeEnabled");
                OnPropertyChanged("IsCanSizeComboVisible");
                OnPropertyChanged("BarcodeVisible");
                OnPropertyChanged("BarcodeNumber");
                OnPropertyChanged("Lighting");
            }
        }

        public ObservableCollection<IPigmentQuantity> PigmentQuantityList
        {
            get { return _pigmentQuantityList; }
        }

        public Visibility RgbVisible
        {
            get
            {
                // Color.Empty marks an item with no color; only then is the RGB display hidden.
                if (SelectedColorItem.Color != Color.Empty)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        public bool HasPigments
        {
            get { return _model.HasPigments; }
        }

        public bool ColumnViewMode
        {
            get { return _model.IsColumnViewMode; }
            set
            {
                // The view mode lives on the model, and StringViewMode is derived from it, so both
                // names are raised.
                _model.IsColumnViewMode = value;
                OnPropertyChanged("ColumnViewMode");
                OnPropertyChanged("StringViewMode");
            }
        }

        public bool StringViewMode
        {
            get { return !ColumnViewMode; }
            set
            {
                // Delegates to ColumnViewMode with the inverted value; the model holds the single
                // flag.
                ColumnViewMode = !value;
                OnPropertyChanged("ColumnViewMode");
                OnPropertyChanged("StringViewMode");
            }
        }

        public String ColorName
        {
            get { return SelectedColorItem.Name; }
            set
            {
                SelectedColorItem.Name = value;
                OnPropertyChanged("ColorName");
                OnPropertyChanged("ColorNameNumber");
            }
        }

        public String ColorNumber
        {
            get { return SelectedColorItem.Number; }
            set
            {
                SelectedColorItem.Number = value;
                OnPropertyChanged("ColorNumber");
                OnPropertyChanged("ColorNameNumber");
            }
        }

        public string ColorNameNumber
        {
            // Joined with one space; for example, Name "Sky" and Number "12" give "Sky 12", and a
            // null Number gives "Sky ".
            get { return SelectedColorItem.Name + " " + SelectedColorItem.Number; }
        }

        public String ColorCollection
        {
            get { return SelectedColorItem.ColorCollection; }
            set
            {
                SelectedColorItem.ColorCollection = value; 
                OnPropertyChanged("ColorCollection");
            }
        }

        public String HexColor
        {
            get
            {
                if (SelectedColorItem.Color != Color.Empty)
                {
                    // Converts the drawing color into an HTML color string for the view.
                    return ColorTranslator.ToHtml(SelectedColorItem.Color);
                }
                return DefaultHtmlColor;
            }
        }

        public String ColorSwatchVisibility
        {
            get
            {
                // Text form of the same Visible/Hidden choice that RgbVisible makes, based on
                // whether the item has a color.
                if (SelectedColorItem.Color != Color.Empty)
                {
                    return "Visible";
                }
                return "Hidden";
            }
        }

        /// <summary>
        /// Shows the paint database only where it differs from the color collection; for example,
        /// collection "A" with database "A" gives "", database "B" gives "B", and a missing formula
        /// or collection item gives "".
        /// </summary>
        public string PaintLine
        {
            get
            {
                IFormulaColorItem formulaColorItem = _model.SelectedFormulaColorItem;
                if (formulaColorItem == null)
                {
                    return "";
                }

                IColorCollectionItem colorCollectionItem = formulaColorItem.ColorCollectionItem;
                if (colorCollectionItem == null)
                {
                    return "";
                }

                string paintDatabase = colorCollectionItem.PaintDatabase;
                if (colorCollectionItem.ColorCollection == paintDatabase)
                {
                    return "";
                }

                return paintDatabase;
            }
        }
        /// <summary>
        /// Read straight from the model's displayed can size; the setter is the entry point for
        /// combo selections and for the deferred reselection done by OnApplyCustomCanSize.
        /// </summary>
        public String SelectedCanSize
        {
            get { return _model.DisplayedCanSize; }
            set
            {
                // Null arrives from the combo while its items are being replaced; during the modal
                // chooser every value is dropped.
                if (_choosingCustom || value == null)
                {
                    return;
                }

                if (!value.Equals(_model.CustomCanSizeString))
                {
                    // Scaling runs before DisplayedCanSize is stored and before UpdatePigments, so
                    // the refreshed pigment list holds the quantities for the new size.
                    _model.ScaleFormulaValuesForCansize(value);
                    _model.DisplayedCanSize = value;
                    UpdatePigments();
                    OnPropertyChanged("SelectedCanSize");
                }
                else
                {
                    // The custom entry leaves DisplayedCanSize unchanged here; any new size
                    // arrives later through OnApplyCustomCanSize.
                    HandleCustomCanSize(value);
                }
                // Raised in both branches because barcode, cost and base can depend on the can
                // size.
                OnPropertyChanged("BarcodeVisible");
                OnPropertyChanged("BarcodeNumber");
                OnPropertyChanged("FormulaCost");
                OnPropertyChanged("PaintBase");
            }
        }

        public string CustomCanSizeString
        {
            get { return _model.CustomCanSizeString; }
        }

        public bool IsCanSizeVisible
        {
            get
            {
                // The plain can size label and the combo are never shown together; the label
                // yields whenever the combo is visible.
                if(IsCanSizeComboVisible)
                {
                    return false;
                }
                // With the combo hidden, the label shows when results are hidden, the formula is
                // not final, or it is a correction; for example, visible results on a final
                // non-correction formula give false.
                return !_formulaResultsVisiblity.AreFormulaResultsVisible() || !_model.IsFinalFormula || _model.IsCorrection;
            }
        }

        public bool IsCanSizeEnabled
        {
            get { return _model.IsFormulaAllowedToChangeCanSize; }
        }

        public bool BarcodeVisible
        {
            get { return _model.IsFinalFormula && _model.FormulaHasBarcode; }
        }

        public String BarcodeNumber
        {
            get { return _model.BaseBarcode; }
        }

        public string FormattedCanSize
        {
            get { return CreateTitleValueLabel(Strings.Size, _model.DisplayedCanSize); }
            set
            {
                _model.DisplayedFormulaColorItem.CanSize = value;
                OnPropertyChanged("FormattedCanSize");
            }
        }

        public string CanSizeComboLabel
        {
            get { return Strings.Size + ": "; }
        }

        /// <summary>
        /// Besides computing visibility, this getter reloads AvailableCanSizes from the model and
        /// points LastSelectedItem at the displayed size, so each read resynchronizes the combo's
        /// data.
        /// </summary>
        public bool IsCanSizeComboVisible
        {
            get
            {
                if (_model.IsFinalFormula || _model.IsFormulaAllowedToChangeCanSize)
                {
                    // Assigns a new list from the model; the auto-property raises no notification
                    // itself, so bindings pick it up when "AvailableCanSizes" is raised by
                    // OnSelectedColorChanged or the visibility listener.
                    AvailableCanSizes = _model.GetAvailableCanSizes(true);
                    if (AvailableCanSizes != null)
                    {
                        // Index of the displayed size, or 0 when it is not in the list; for
                        // example, sizes ["1 L", "4 L"] with "4 L" displayed give 1.
                        LastSelectedItem = AvailableCanSizes.Contains(_model.DisplayedCanSize)
                            ? AvailableCanSizes.IndexOf(_model.DisplayedCanSize)
                            : 0;
                    }
                }

                // A final formula that may change can size always shows the combo; otherwise the
                // combo needs visible results on a final formula that is not a correction.
                if (_model.IsFinalFormula && _model.IsFormulaAllowedToChangeCanSize)
                {
                    return true;
                }

                return _formulaResultsVisiblity.AreFormulaResultsVisible() &&
                       (_model.IsFinalFormula && !_model.IsCorrection ); 
            }
        }

        /// <summary>
        /// Plain auto-property; replacing it raises no change notification.
        /// </summary>
        public SmartObservableCollection<string> AvailableCanSizes { get; set; }



        public string PaintBase
        {
            get { return CreateTitleValueLabel(Strings.Base, _model.DisplayedFormulaColorItem.BaseDisplayName); }
        }

        public string Lighting
        {
            get { return CreateLightingTitleValueLabel(_model.DisplayedFormulaColorItem); }
        }

        private bool HasPaintProduct()
        {
            // PaintProductVisible and PaintOptionsVisible are built on this test, so exactly one
            // of them is true.
            return !StringUtils.IsEmpty(_model.DisplayedFormulaColorItem.PaintProduct);
        }

        public bool PaintProductVisible
        {
            get { return HasPaintProduct(); }
        }

        public bool PaintOptionsVisible
        {
            get { return !HasPaintProduct(); }
        }

        public String PaintProduct
        {
            get { return CreateTitleValueLabel(Strings.PaintProduct, _model.DisplayedFormulaColorItem.PaintProduct); }
        }

        public String Option1
        {
            get { return CreateTitleValueLabel(_model.DisplayedFormulaColorItem.Option1Title, _model.DisplayedFormulaColorItem.Option1Value); }
        }

        public String Option2
        {
            get { return CreateTitleValueLabel(_model.DisplayedFormulaColorItem.Option2Title, _model.DisplayedFormulaColorItem.Option2Value); }
        }

        public String Option3
        {
            get { return CreateTitleValueLabel(_model.DisplayedFormulaColorItem.Option3Title, _model.DisplayedFormulaColorItem.Option3Value); }
        }

        public String Option4
        {
            get { return CreateTitleValueLabel(_model.DisplayedFormulaColorItem.Option4Title, _model.DisplayedFormulaColorItem.Option4Value); }
        }

        public bool HasHeaders
        {
            get
            {
                if (_model.DisplayedFormulaColorItem == null)
                {
                    return false;
                }
                if (_model.DisplayedFormulaColorItem.Delimiters == null)
                {
                    return false;
                }

                // Headers exist when at least one of the four delimiter titles is non-empty; a
                // missing item or delimiter set also counts as no headers.
                if (StringUtils.IsEmpty(_model.DisplayedFormulaColorItem.Delimiters.MajorTitle) &&
                    StringUtils.IsEmpty(_model.DisplayedFormulaColorItem.Delimiters.MinorTitle) &&
                    StringUtils.IsEmpty(_model.DisplayedFormulaColorItem.Delimiters.SubMinorTitle) &&
                    StringUtils.IsEmpty(_model.DisplayedFormulaColorItem.Delimiters.SubSubMinorTitle))
                {
                    return false;
                }

                return true;
            }
        }

        public String MajorTitle
        {
            // Titles are blank until the formula is final.
            get { return _model.IsFinalFormula ? _model.MajorTitle : ""; }
        }

        public String MinorTitle
        {
            get { return _model.IsFinalFormula ? _model.MinorTitle : ""; }
        }

        public String SubMinorTitle
        {
            get { return _model.IsFinalFormula ? _model.SubMinorTitle : ""; }
        }

        public String SubSubMinorTitle
        {
            get { return _model.IsFinalFormula ? _model.SubSubMinorTitle : ""; }
        }

        public bool MajorDefined
        {
            get { return _model.MajorDefined; }
        }

        public bool MinorDefined
        {
            get { return _model.MinorDefined; }
        }

        public bool SubMinorDefined
        {
            get { return _model.SubMinorDefined; }
        }

        public bool SubSubMinorDefined
        {
            get { return _model.SubSubMinorDefined; }
        }

        /// <summary>
        /// Index into AvailableCanSizes of the last real (non-custom) selection; the code-behind
        /// writes it on normal picks and restores it when the custom entry or nothing is selected.
        /// </summary>
        public int LastSelectedItem { get; set; }
        /// <summary>
        /// Raised by OnSave; with no handler attached, saving does nothing.
        /// </summary>
        public event GenericEventHandler SaveFormula;

        private void OnChangeCommand()
        {
            // Goes through the ColumnViewMode setter so the model is updated and both view mode
            // names are raised.
            ColumnViewMode = !ColumnViewMode;
        }

        private void HandleCustomCanSize(string value)
        {
            // ShowDialog blocks until the chooser closes, and its CloseWindow event runs
            // OnApplyCustomCanSize while this call is still on the stack; _choosingCustom is set
            // around that span and cleared once the dialog returns.
            if (value.Equals(_model.CustomCanSizeString))
            {
                _choosingCustom = true;
                _customCanSizeChooser = new CustomCanSizeChooser();
                CustomCansizeChooserViewModel ccmodel = new CustomCansizeChooserViewModel(_model);
                _customCanSizeChooser.DataContext = ccmodel;
                // The handler is attached to the chooser's new view model created on this call.
                ccmodel.CloseWindow += new GenericEventWithArgumentHandler<string>(OnApplyCustomCanSize);
                _customCanSizeChooser.ShowDialog();
                _choosingCustom = false;
            }
        }

        //The window notifies us when to close and the selected CanSize.
        public void OnApplyCustomCanSize(string canSize)
        {
            // The window is closed first; a volume above zero is registered with the model's unit
            // and the combo list is reloaded whether or not the model accepted it.
            _customCanSizeChooser.Close();
            double volume = ParseCustomCanSizeVolume(canSize);
            if (volume > 0)
            {
                // The volume's string form is what is later selected, so it has to match an entry
                // in the reloaded list.
                CustomCanSizeVolume customCanSizeVolume = new CustomCanSizeVolume(volume, _model.CustomCanSizeUnit);
                bool success = _model.AddCustomCanSize(customCanSizeVolume);
                AvailableCanSizes.Clear();
                AvailableCanSizes.AddRange(_model.GetAvailableCanSizes(true));
                if (success)
                {
                    // Deferred via BeginInvoke on the current thread's dispatcher because
                    // _choosingCustom is still true here; by the time the queued action runs the
                    // dialog has returned and the setter no longer drops the value.
                    Dispatcher.CurrentDispatcher.BeginInvoke((ThreadStart)(() =>
                                                                               {
                                                                                   SelectedCanSize = customCanSizeVolume.ToString();
                                                                               }), new object[] { });
                }
                else
                {
                    // The model refused the size, so the selection is left for the code-behind to
                    // restore and the user is told the formula will not scale.
                    Log.Error(string.Format("Error applying custom can size because the formula won't scale: CanSize[{0}]", canSize));
                    _messageShower.ShowError(Strings.FormulaWontScale, Strings.FormulaWontScaleMore);
                }
            }
            else
            {
                // Invalid or non-positive input reselects the current displayed size, again
                // deferred until the dialog has returned, so the combo leaves the custom entry.
                Dispatcher.CurrentDispatcher.BeginInvoke((ThreadStart)(() =>
                {
                    SelectedCanSize = _model.DisplayedCanSize;
                }), new object[] { });
            }
        }

        /// <summary>
        /// Returns -1 for null, empty or unparsable text; "0.5" gives 0.5, "abc" gives -1, and "-2"
        /// gives -2, which the caller rejects because it is not above zero. Parsing uses the
        /// current culture.
        /// </summary>
        private double ParseCustomCanSizeVolume(string canSize)
        {
            if(String.IsNullOrEmpty(canSize))
            {
                return -1;
            }

            double volume;
            if (double.TryParse(canSize, out volume))
            {
                return volume;
            }
            return -1;
        }

        private void InitView()
        {
            // Pulls the model's current displayed item once so the view starts filled.
            OnSelectedColorChanged();
        }

        private void AttachListeners()
        {
            // Color changes are routed through RunOnDispatcherThread before the view model state
            // and the collections bound to the view are touched.
            _model.SelectedColorChanged += delegate {
                                               RunOnDispatcherThread(OnSelectedColorChanged);
                                           };

            _model.FormulaViewFormatChanged += delegate
                {
                    OnPropertyChanged("ColumnViewMode");
                    OnPropertyChanged("StringViewMode");
                };

            // Results visibility affects can size display, so every can size related property is
            // renotified.
            _formulaResultsVisiblity.VisibilityChanged += delegate
            {
                OnPropertyChanged("IsCanSizeVisible");
                OnPropertyChanged("IsCanSizeEnabled");
                OnPropertyChanged("IsCanSizeComboVisible");
                OnPropertyChanged("FormattedCanSize");
                OnPropertyChanged("AvailableCanSizes");
                OnPropertyChanged("SelectedCanSize");
            };

        }

        private void OnSelectedColorChanged()
        {
            if (_model == null)
            {
                return;
            }
            IFormulaColorItem selectedFormulaColorItem = _model.DisplayedFormulaColorItem;
            // Without a displayed item nothing is updated, and the previous values stay on screen.
            if (selectedFormulaColorItem == null)
            {
                return;
            }
            // Set before UpdatePigments; the setter may rescale the formula to the displayed can
            // size, so the pigments are read after scaling.
            SelectedColorItem = selectedFormulaColorItem.ColorCollectionItem;
            UpdatePigments();

            OnPropertyChanged("PaintProduct");
            OnPropertyChanged("Option1");
            OnPropertyChanged("Option2");
            OnPropertyChanged("Option3");
            OnPropertyChanged("Option4");
            OnPropertyChanged("PaintOptionsVisible");
            OnPropertyChanged("PaintProductVisible");
            OnPropertyChanged("MajorTitle");
            OnPropertyChanged("MinorTitle");
            OnPropertyChanged("SubMinorTitle");
            OnPropertyChanged("SubSubMinorTitle");
            OnPropertyChanged("HasHeaders");
            OnPropertyChanged("AvailableCanSizes");
        }

        private void OnPrint()
        {
            // The model checks its auto formula code before the label dialog receives the
            // displayed item.
            _model.VerifyAutoFormulaCode();
            _labelPrinterLauncher.LaunchLabelPrinterDialog(_model.DisplayedFormulaColorItem);
        }

        //Formula tint
        public void UpdatePigments()
        {
            // put pigments names in column
            if (_model.DisplayedFormulaColorItem != null && _model.DisplayedFormulaColorItem.PigmentQuantityList != null)
            {
                _pigmentQuantityList.Clear();
                foreach (var pigmentQuantity in _model.DisplayedFormulaColorItem.PigmentQuantityList.Where(pigmentQuantity => !string.IsNullOrEmpty(pigmentQuantity.PigmentName)))
                {
                    _pigmentQuantityList.Add(pigmentQuantity);
                }
            }
            else
            {
                _pigmentQuantityList.Clear();
            }
        }

        private void OnSave()
        {
            if (SaveFormula != null)
            {
                SaveFormula();
            }
        }

        private static string CreateTitleValueLabel(string title, string value)
        {
            if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(value))
            {
                // Both parts must be non-empty; for example, a title with an empty value yields an
                // empty string, so blank options disappear instead of showing a bare title.
                return string.Format(Strings.TitleItemFormatting, title, value);
            }
            return string.Empty;
        }

        private static string CreateLightingTitleValueLabel(IFormulaColorItem formulaItem)
        {
            string value = "";
            // Empty unless formulation info exists, its colorant file is not the empty string, and
            // the illuminant is A, F11 or D65; any other illuminant leaves the label empty.
            if (formulaItem.FormulaFormulationInfo != null)
            {
                if (formulaItem.FormulaFormulationInfo.ColorantFile != "")
                {
                    switch (formulaItem.FormulaFormulationInfo.Illuminant)
                    {
                        case EMelbezaIlluminant.A:
                            value = CreateTitleValueLabel(Strings.Lighting, Strings.Incandescent);
                            break;
                        case EMelbezaIlluminant.F11:
                            value = CreateTitleValueLabel(Strings.Lighting, Strings.Fluorescent);
                            break;
                        case EMelbezaIlluminant.D65:
                            value = CreateTitleValueLabel(Strings.Lighting, Strings.Daylight);
                            break;
                    }
                }
            }
            return value;
        }
    }
}
