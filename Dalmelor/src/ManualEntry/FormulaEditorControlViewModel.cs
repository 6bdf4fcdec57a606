/*
 * Backs the formula editor grid. It builds seven editable pigment rows from the model's editor
 * formula and keeps the model's edited flag current by comparing those rows with that formula. It
 * also applies, restores or scales the amounts. Before any apply or scaling,
 * UpdatePigmentListQuantitiesFromPigmentViewAmounts copies the text typed into each row into that
 * row's cloned PigmentQuantity. Entry 0 of every row's pigment list is the deselect choice, so
 * both 0 and -1 mean "no pigment", and filters use PigmentIndex > 0. A database change refreshes
 * the delimiters that drive column labels and visibility, then rebuilds the rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Dalmelor.Housekeeping.Dispenser;
using Dalmelor.Navigation;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Dalmelor.ManualEntry
{
    public class FormulaEditorControlViewModel : ViewModelBase
    {
        private readonly IMessageShower _messageBoxShower;
        private readonly FormulaComparer _formulaComparer;
        private readonly IFormulaEditorModel _model;
        /// <summary>
        /// Percentage used by the Lighter and Darker buttons; text that does not parse as an int is
        /// stored as 0.
        /// </summary>
        private int _percentageAmount;
        /// <summary>
        /// Signed slider value shared by SlideAmount (text) and PercentageValueSlider (int);
        /// positive means darker, negative lighter.
        /// </summary>
        private int _slideAmount;
        private RelayCommand _adjustShadeCommand;
        private ICommand _applyChangesCommand;
        private ICommand _restoreOriginalCommand;
        /// <summary>
        /// Null until the model raises SelectedDatabaseChanged, and the model may return null when
        /// no database is set; every label and visibility getter treats null as no columns and
        /// empty labels.
        /// </summary>
        private IDelimiters _delimiters;
        private readonly IColorantSets _colorantSets;
        /// <summary>
        /// True only while ReLoadPigmentValuesInView runs; it tells LoadPigmentValuesInView to keep
        /// the amounts typed into the rows instead of the formula's stored amounts.
        /// </summary>
        private bool _reloading;

        /// <summary>
        /// Raised with false after an apply and with true after a restore.
        /// </summary>
        public event FormulaModifiedHandler FormulaModifiedEvent;

        public FormulaEditorControlViewModel() { }

        public FormulaEditorControlViewModel(IFormulaEditorModel model, IMessageShower mbs, FormulaComparer formulaComparer , IColorantSets colorantSets)
        {
            _messageBoxShower = mbs;
            _formulaComparer = formulaComparer;
            _model = model;
            // Database changes reach this view model only through this subscription, which
            // refreshes the delimiters and rows.
            _model.SelectedDatabaseChanged += OnSelectedDatabaseChanged;
            _colorantSets = colorantSets;
            // The collection must exist before LoadPigmentValuesInView, which clears and refills
            // it.
            PigmentList = new ObservableCollection<AllPigmentValuesViewModel>();
            LoadPigmentValuesInView();
            // Sets the model's edited flag from the freshly built rows, so the apply and restore
            // buttons start in step with them.
            UpdateIsEdited();
        }

        public FormulaEditorControlViewModel(IFormulaEditorModel model, IMessageShower mbs, IColorantSets colorantSets)
            : this(model, mbs, new FormulaComparer(), colorantSets)
        {
        }

        private void OnSelectedDatabaseChanged()
        {
            // Delimiters are fetched before the rebuild, so the label and visibility notifications
            // at the end of LoadPigmentValuesInView report the new database's columns.
            _delimiters = _model.GetDelimiters();
            LoadPigmentValuesInView();
        }

        private static IEnumerable<DisplayPigment> CreateSmartObservableCollection(IEnumerable<DisplayPigment> pigments)
        {
            var collection = new SmartObservableCollection<DisplayPigment>();
            collection.AddRange(pigments);
            return collection;
        }

        /// <summary>
        /// Pushes each row's four text parts into its PigmentQuantity and recomputes the total, so
        /// the model and the comparer see what is typed rather than what was loaded.
        /// </summary>
        private void UpdatePigmentListQuantitiesFromPigmentViewAmounts()
        {
            foreach (var pigment in PigmentList)
            {
                // Each part passes through ToIntDefaultZero; the total Amount is then recomputed
                // from all four parts so it always matches them.
                pigment.PigmentQuantity.MajorAmount = pigment.MajorAmount.ToIntDefaultZero();
                pigment.PigmentQuantity.MinorAmount = pigment.MinorAmount.ToIntDefaultZero();
                pigment.PigmentQuantity.SubMinorAmount = pigment.SubMinorAmount.ToIntDefaultZero();
                pigment.PigmentQuantity.SubSubMinorAmount = pigment.SubSubMinorAmount.ToIntDefaultZero();
                pigment.PigmentQuantity.Amount = pigment.PigmentQuantity.CalculateVolumeFromParts();
                pigment.PigmentQuantity.PigmentName = pigment.PigmentName;
                // The colour is taken while PigmentIndex still points at the chosen entry, before
                // the block below may reset the index to -1.
                pigment.PigmentQuantity.ARGB = GetPigmentARGB(pigment);

                // This is the fix for the defect of formula getting saved to database as General or formula with zero amount - start
                if (pigment.PigmentIndex == 0 || (pigment.PigmentQuantity.MajorAmount == 0 && pigment.PigmentQuantity.MinorAmount == 0 && pigment.PigmentQuantity.SubMinorAmount == 0 && pigment.PigmentQuantity.SubSubMinorAmount == 0) )
                {
                    // A row on the deselect entry, or one whose four parts are all 0 (for example
                    // pigment A with 0,0,0,0), ends with an empty name and index -1, the same
                    // state as an unused row.
                    pigment.PigmentQuantity.PigmentName = "";
                    pigment.PigmentIndex = -1;
                }
                // This is the fix for the defect of formula getting saved to database as General or formula with zero amount - end

                if (pigment.PigmentIndex > -1)
                    pigment.PigmentQuantity.IsColorSquareVisible = true;
            }
        }

        /// <summary>
        /// Falls back to the row's own ARGB when no pigment is chosen or the index is past the
        /// list; with three entries (0..2), index 3 returns pigment.ARGB.
        /// </summary>
        private static string GetPigmentARGB(AllPigmentValuesViewModel pigment)
        {
            if (pigment.PigmentIndex == -1 || pigment.PigmentIndex > pigment.AvailablePigments.Count - 1)
            {
                return pigment.ARGB;
            }
            return pigment.AvailablePigments[pigment.PigmentIndex].ARGB;
        }

        /// <summary>
        /// Order matters: the text is synced into quantities first, then the model applies the
        /// rows, then the rows are rebuilt from the model's formula and the edited flag is
        /// recomputed against them.
        /// </summary>
        public void OnApplyChanges()
        {
            UpdatePigmentListQuantitiesFromPigmentViewAmounts();
            _model.ApplyFormulaChanges(PigmentList);
            LoadPigmentValuesInView();
            UpdateIsEdited();
            if (FormulaModifiedEvent != null)
            {
                // False tells listeners this change was an apply, not a restore.
                FormulaModifiedEvent(false);
            }
        }

        /// <summary>
        /// Hooked to each row's ColorantSetChangedEvent; it rebuilds the rows while keeping the
        /// amounts the user has typed.
        /// </summary>
        private void ReLoadPigmentValuesInView()
        {
            _reloading = true;
            LoadPigmentValuesInView();
            _reloading = false;
        }

        /// <summary>
        /// Counts the entries before the first one whose name equals pigmentName (case-sensitive).
        /// For [Deselect, A, B], "B" gives 2, and a missing "C" gives 3, the list length, not -1.
        /// </summary>
        private int GetPigmentIndex(IEnumerable<DisplayPigment> availablePigments, string pigmentName)
        {
            return availablePigments.TakeWhile(pig => !pig.PigmentName.Equals(pigmentName)).Count();
        }

        /// <summary>
        /// Rebuilds every row from the model's editor formula: one row per formula pigment, then
        /// empty rows up to seven. Any exception is swallowed, so PigmentList may be left partly
        /// filled.
        /// </summary>
        public void LoadPigmentValuesInView()
        {
            try
            {
                List<AllPigmentValuesViewModel> savedPigmentList = null;
                if (_reloading)
                {
                    // Snapshots the current rows before Clear, so their typed amounts can be
                    // copied into the rebuilt rows by position.
                    savedPigmentList = PigmentList.ToList();
                }

                PigmentList.Clear();
                int pigmentRow = 0;
                // The deselect entry sits at index 0, so the model's pigment k lands at index k+1
                // in every row's list.
                var availablePigments = new SmartObservableCollection<DisplayPigment>
                {
                    new DisplayPigment(Properties.Strings.PigmentDeselect, default(Color),"#000000",false)
                };
                availablePigments.AddRange(CreateSmartObservableCollection(_model.AvailablePigments));

                if (FormulaHasPigments())
                {
                    // if reloading, append unassigned pigmentqtys to end of available pigments list
                    if (_reloading)
                    {
                        // On reload, formula pigments for which the model's GetPigmentIndex
                        // returns -1 are appended with the flag true, so their rows still find a
                        // matching entry.
                        foreach (var pigmentQty in _model.EditorFormulaColorItem.PigmentQuantityList
                            .Select(pq => new { pq, pigIndex = _model.GetPigmentIndex(pq.PigmentName) })
                                .Where(a => a.pigIndex == -1)
                                .Select(a => a.pq))
                        {
                            availablePigments.Add(new DisplayPigment(pigmentQty.PigmentName, default(Color), pigmentQty.ARGB, true));
                        }
                    }

                    foreach (var item in _model.EditorFormulaColorItem.PigmentQuantityList)
                    {
                        // build view rows displaying current formula pigment variables
                        int pigIndex = GetPigmentIndex(availablePigments, item.PigmentName);
                        // Each row works on a clone of the formula's quantity, so edits stay off
                        // the model's item until ApplyFormulaChanges. The combo box shows only
                        // when the list holds more than the deselect entry.
                        var pigmentInformation = new AllPigmentValuesViewModel(_messageBoxShower,_model)
                        {
                            AvailablePigments = availablePigments,
                            PigmentRow = pigmentRow,
                            PigmentIndex = pigIndex == -1 ? -1 : pigIndex,
                            PigmentQuantity = (IPigmentQuantity)item.Clone(),
                            ARGB = item.ARGB,
                            PigmentName = item.PigmentName,
                            IsPigmentComboVisible = availablePigments.Count > 1,
                            ColorantSets = _colorantSets
                        };
                        // A fresh load shows the stored parts as invariant-culture text. A reload
                        // instead copies the text from the saved row at the same position, and
                        // empty text becomes "0".
                        if (savedPigmentList == null)
                        {
                            pigmentInformation.SetMajorAmount(item.MajorAmount.ToString(CultureInfo.InvariantCulture));
                            pigmentInformation.SetMinorAmount(item.MinorAmount.ToString(CultureInfo.InvariantCulture));
                            pigmentInformation.SetSubMinorAmount(item.SubMinorAmount.ToString(CultureInfo.InvariantCulture));
                            pigmentInformation.SetSubSubMinorAmount(item.SubSubMinorAmount.ToString(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            var savedPigment = savedPigmentList[pigmentRow];
                            pigmentInformation.SetMajorAmount(string.IsNullOrEmpty(savedPigment.MajorAmount) ? "0" : savedPigment.MajorAmount);
                            pigmentInformation.SetMinorAmount(string.IsNullOrEmpty(savedPigment.MinorAmount) ? "0" : savedPigment.MinorAmount);
                            pigmentInformation.SetSubMinorAmount(string.IsNullOrEmpty(savedPigment.SubMinorAmount) ? "0" : savedPigment.SubMinorAmount);
                            pigmentInformation.SetSubSubMinorAmount(string.IsNullOrEmpty(savedPigment.SubSubMinorAmount) ? "0" : savedPigment.SubSubMinorAmount);
                        }
                        pigmentInformation.ValueChangedEvent += OnValueChangedEvent;
                        pigmentInformation.IsPigmentAvailable += IsPigmentAvailable;
                        pigmentInformation.ColorantSetChangedEvent += ReLoadPigmentValuesInView;
                        PigmentList.Add(pigmentInformation);
                        pigmentRow++;
                    }
                }
                // Pads with empty rows (index -1, quantity carrying the current delimiters) so the
                // grid always has at least seven rows; a formula with 3 pigments gets 4 empty
                // rows.
                while (pigmentRow < 7)
                {
                    // create empty view rows
                    var pigmentQuantity = new PigmentQuantity { Delimiters = _delimiters };
                    var pigmentInformation = new AllPigmentValuesViewModel(_messageBoxShower,_model)
                    {
                        AvailablePigments = availablePigments,
                        PigmentRow = pigmentRow,
                        PigmentIndex = -1,
                        PigmentQuantity = pigmentQuantity,
                        IsPigmentComboVisible = availablePigments.Count > 1,
                        ColorantSets = _colorantSets
                    };

                    // Subscribe to get notified when a text box gets a value typed in it
                    pigmentInformation.ValueChangedEvent += OnValueChangedEvent;
                    pigmentInformation.IsPigmentAvailable += IsPigmentAvailable;
                    pigmentInformation.ColorantSetChangedEvent += ReLoadPigmentValuesInView;
                    PigmentList.Add(pigmentInformation);
                    pigmentRow++;
                }

                if (_reloading)
                {
                    // After all rows exist, the first rows get their pigment indexes again from
                    // the extended list, in the formula's order.
                    int i = 0;
                    foreach (var item in _model.EditorFormulaColorItem.PigmentQuantityList)
                    {
                        var pigIndex = GetPigmentIndex(availablePigments, item.PigmentName);
                        PigmentList[i].PigmentIndex = pigIndex;
                        i++;
                    }
                }
            }
            catch (Exception)
            {
            }
            // These notifications are raised even when the body threw, because the catch swallows
            // the exception.
            OnPropertyChanged("MajorLabel");
            OnPropertyChanged("MinorLabel");
            OnPropertyChanged("SubMinorLabel");
            OnPropertyChanged("SubSubMinorLabel");
            OnPropertyChanged("IsSubMinorVisible");
            OnPropertyChanged("IsSubSubMinorVisible");
        }

        /// <summary>
        /// The bound rows, rebuilt in place by LoadPigmentValuesInView; FormulaComparer reads them
        /// to decide whether the formula is edited.
        /// </summary>
        public ObservableCollection<AllPigmentValuesViewModel> PigmentList { get; private set; }

        /// <summary>
        /// Text view of the Lighter/Darker percentage; "abc" stores 0, which disables both buttons.
        /// </summary>
        public string PercentageAmount
        {
            get { return _percentageAmount.ToString(); }
            set
            {
                int tempVal;
                _percentageAmount = int.TryParse(value, out tempVal) ? tempVal : 0;
                OnPropertyChanged("PercentageValueSlider");
                OnPropertyChanged("AdjustLighterEnabled");
                OnPropertyChanged("AdjustDarkerEnabled");
            }
        }

        /// <summary>
        /// Empty at 0. Otherwise the sign picks the darker or lighter text, formatted with the
        /// magnitude, so -15 gives SlideLighter with 15.
        /// </summary>
        public string AdjustShadeDescription
        {
            get
            {
                if (_slideAmount == 0)
                    return "";
                return string.Format(_slideAmount > 0 ? Properties.Strings.SlideDarker : Properties.Strings.SlideLighter, Math.Abs(_slideAmount));
            }
        }

        /// <summary>
        /// Requires a non-zero slider and at least one chosen pigment row with some text.
        /// </summary>
        public bool AdjustShadeEnabled
        {
            get { return _slideAmount != 0 && !IsPigmentViewEmpty(); }
        }
        /// <summary>
        /// Lighter and Darker share one condition, since both use the same percentage.
        /// </summary>
        public bool AdjustLighterEnabled
        {
            get { return _percentageAmount != 0 && !IsPigmentViewEmpty(); }
        }
        public bool AdjustDarkerEnabled
        {
            get { return _percentageAmount != 0 && !IsPigmentViewEmpty(); }
        }

        /// <summary>
        /// Text view of _slideAmount; it notifies the int view PercentageValueSlider, which
        /// notifies back, so both bindings stay in step.
        /// </summary>
        public string SlideAmount
        {
            get { return _slideAmount.ToString(); }
            set
            {
                int tempVal;
                _slideAmount = int.TryParse(value, out tempVal) ? tempVal : 0;
                OnPropertyChanged("PercentageValueSlider");
                OnPropertyChanged("AdjustShadeDescription");
                OnPropertyChanged("AdjustShadeEnabled");
            }
        }

        /// <summary>
        /// Int view of _slideAmount for the slider control; setting it bypasses parsing.
        /// </summary>
        public int PercentageValueSlider
        {
            get { return _slideAmount; }
            set
            {
                _slideAmount = value;
                OnPropertyChanged("SlideAmount");
                OnPropertyChanged("AdjustShadeDescription");
                OnPropertyChanged("AdjustShadeEnabled");
            }
        }

        // this notification comes from the AllPigmentViewValues when something is being edited. Goal: ensure there are no duplicate pigments viz. within a row and within other rows
        private bool IsPigmentAvailable(int pigmentRowIndex, int pigmentIndex)
        {
            // Rows on the deselect or no-pigment entry (index 0 or -1) are skipped, so several
            // empty rows never clash. The row asking is skipped too, so it may keep its own
            // pigment. If row 2 holds index 4, row 5 asking for 4 gets false.
            foreach (var pigmentRow in PigmentList.Where(pigmentRow => pigmentRow.PigmentIndex > 0))
            {
                // Ensure that duplicate pigments in the same row are not identified
                if (pigmentRowIndex != pigmentRow.PigmentRow)
                {
                    if (pigmentRow.PigmentIndex == pigmentIndex)
                        return false;
                }
            }
            // When a row that already has amounts switches to an allowed pigment, the edited flag
            // and buttons are refreshed as though a value had changed.
            if (PigmentHasAmount(pigmentRowIndex))
                OnValueChangedEvent();
            return true;
        }

        /// <summary>
        /// True when no row with a chosen pigment has any non-empty text; "0" counts as text, so
        /// loaded formula rows make this false.
        /// </summary>
        private bool IsPigmentViewEmpty()
        {
            foreach (
                AllPigmentValuesViewModel pigmentRow in
                    PigmentList.Where(pigmentRow => pigmentRow.PigmentIndex > 0))
            {
                if (!string.IsNullOrEmpty(pigmentRow.MajorAmount) || !string.IsNullOrEmpty(pigmentRow.MinorAmount)
                    || !string.IsNullOrEmpty(pigmentRow.SubMinorAmount) ||
                    !string.IsNullOrEmpty(pigmentRow.SubSubMinorAmount))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Looks up the row by position in PigmentList; it has an amount when any of its four text
        /// parts is non-empty.
        /// </summary>
        private bool PigmentHasAmount(int pigmentRowIndex)
        {
            if (PigmentList.Count < pigmentRowIndex)
                return false;
            return
                !string.IsNullOrEmpty(PigmentList[pigmentRowIndex].MajorAmount) ||
                !string.IsNullOrEmpty(PigmentList[pigmentRowIndex].MinorAmount) ||
                !string.IsNullOrEmpty(PigmentList[pigmentRowIndex].SubMinorAmount) ||
                !string.IsNullOrEmpty(PigmentList[pigmentRowIndex].SubSubMinorAmount);
        }

        // This is a notification from the View that the pigment quantities have changed
        public void OnValueChangedEvent()
        {
            // The edited flag is recomputed first, then the shade buttons are refreshed, since
            // they depend on the row text.
            UpdateIsEdited();
            OnPropertyChanged("AdjustShadeEnabled");
            OnPropertyChanged("AdjustDarkerEnabled");
            OnPropertyChanged("AdjustLighterEnabled");
        }

        /// <summary>
        /// Reads the flag that UpdateIsEdited writes into the model.
        /// </summary>
        public bool ApplyButtonVisible
        {
            get { return _model.IsEdited; }
        }

        /// <summary>
        /// Asks the model whether its formula differs from the original, independent of the rows'
        /// edit state.
        /// </summary>
        public bool RestoreButtonVisible
        {
            get
            {
                return _model.HasFormulaBeenModified();
            }
        }

        public ICommand ApplyChangesCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command.
                return _applyChangesCommand ?? (_applyChangesCommand = new RelayCommand(
                                                                      param => OnApplyChanges())
                    );
            }
        }

        public ICommand RestoreOriginalCommand
        {
            get
            {
                return _restoreOriginalCommand ?? (_restoreOriginalCommand = new RelayCommand(param => OnRestoreOriginal())
                    );
            }
        }

        private void OnRestoreOriginal()
        {
            // The model reverts first; the rows are then rebuilt from the reverted formula and the
            // edited flag is recomputed against it.
            _model.RestoreFormulaToOriginal();
            LoadPigmentValuesInView();
            UpdateIsEdited();
            if (FormulaModifiedEvent != null)
            {
                // True tells listeners the formula was restored to its original.
                FormulaModifiedEvent(true);
            }
        }

        private void UpdateIsEdited()
        {
            // Compares the model's editor formula with the current rows and stores the result
            // where ApplyButtonVisible reads it.
            _model.IsEdited = _formulaComparer.AreFormulasDifferent(_model.EditorFormulaColorItem, PigmentList);
            OnPropertyChanged("RestoreButtonVisible");
            OnPropertyChanged("ApplyButtonVisible");
        }

        public ICommand AdjustShade
        {
            // The command parameter is passed through to OnAdjustShade as "Lighter", "Darker" or
            // "Slide".
            get { return _adjustShadeCommand ?? (_adjustShadeCommand = new RelayCommand(OnAdjustShade)); }
        }

        /// <summary>
        /// Scales every chosen pigment by a percentage. "Lighter" and "Darker" use
        /// PercentageAmount; "Slide" uses the slider, and its sign sets the direction. Any other
        /// parameter darkens by PercentageAmount.
        /// </summary>
        private void OnAdjustShade(Object lighterDarker)
        {
            var scaleAmount = PercentageAmount.ToInt();
            var direction = ScaleDirection.Darker;
            if (lighterDarker.Equals("Lighter"))
                direction = ScaleDirection.Lighter;
            else if (lighterDarker.Equals("Darker"))
                direction = ScaleDirection.Darker;
            else if (lighterDarker.Equals("Slide"))
            {
                // Slider -20 becomes ScaleBy(20, Lighter); +20 stays Darker.
                scaleAmount = SlideAmount.ToInt();
                if (scaleAmount < 0)
                    direction = ScaleDirection.Lighter;
            }

            // A zero amount leaves rows and the edited flag untouched.
            if (scaleAmount == 0)
                return;
            // Syncs typed text into the quantities first, so scaling starts from what is on
            // screen.
            UpdatePigmentListQuantitiesFromPigmentViewAmounts();
            foreach (var viewModel in PigmentList.Where(pigment => pigment.PigmentIndex > 0))
            {
                // Each part is capped at 9999 and truncated after scaling; the text is then
                // rewritten from the capped parts.
                viewModel.PigmentQuantity.ScaleBy(Math.Abs(scaleAmount), direction);
                viewModel.PigmentQuantity.MajorAmount = ValidateAmount(viewModel.PigmentQuantity.MajorAmount);
                viewModel.PigmentQuantity.MinorAmount = ValidateAmount(viewModel.PigmentQuantity.MinorAmount);
                viewModel.PigmentQuantity.SubMinorAmount = ValidateAmount(viewModel.PigmentQuantity.SubMinorAmount);
                viewModel.PigmentQuantity.SubSubMinorAmount = ValidateAmount(viewModel.PigmentQuantity.SubSubMinorAmount);
                viewModel.SetMajorAmount(viewModel.PigmentQuantity.MajorAmount.ToString());
                viewModel.SetMinorAmount(viewModel.PigmentQuantity.MinorAmount.ToString());
                viewModel.SetSubMinorAmount(viewModel.PigmentQuantity.SubMinorAmount.ToString());
                viewModel.SetSubSubMinorAmount(viewModel.PigmentQuantity.SubSubMinorAmount.ToString());

            }
            // Scaled rows now differ from the formula, so the edited flag and the apply and
            // restore buttons are refreshed.
            UpdateIsEdited();
        }

        // This is to limit the maximum value of the pigment in each box to the number of digits which the box can take
        private static int ValidateAmount(float val)
        {
            if (val > 9999)
                return 9999;
            return (int)(val);
        }

        private bool FormulaHasPigments()
        {
            // Both the editor item and its quantity list must exist before rows are built from it.
            return _model.EditorFormulaColorItem != null && _model.EditorFormulaColorItem.PigmentQuantityList != null;
        }

        //Methods needed to hide or show the  sub minor when exposed to XAML binding

        public bool IsSubMinorVisible { get { return _delimiters != null && _delimiters.IsSubMinorDefined; } }
        /// <summary>
        /// Columns beyond minor show only when the current database's delimiters define them; with
        /// no delimiters they are hidden.
        /// </summary>
        public bool IsSubSubMinorVisible { get { return _delimiters != null && _delimiters.IsSubSubMinorDefined; } }
        /// <summary>
        /// Titles pass through StringIfStartsWith with "none" and an empty string, and are empty
        /// while no delimiters are loaded.
        /// </summary>
        public string MajorLabel { get { return _delimiters != null ? _delimiters.MajorTitle.StringIfStartsWith("none", "") : ""; } }
        public string MinorLabel { get { return _delimiters != null ? _delimiters.MinorTitle.StringIfStartsWith("none", "") : ""; } }
        public string SubMinorLabel { get { return _delimiters != null ? _delimiters.SubMinorTitle.StringIfStartsWith("none", "") : ""; } }
        public string SubSubMinorLabel { get { return _delimiters != null ? _delimiters.SubSubMinorTitle.StringIfStartsWith("none", "") : ""; } }

        public string FormulaEditorTitle
        {
            // False (manual entry) uses the manual-entry strings; true (the editor window) uses
            // the edit strings.
            get { return !WindowMode ? Properties.Strings.ManualEntryFormulaEntryTitle : Properties.Strings.FormulaEditTitle; }
        }

        public string FormulaEditorInstructions
        {
            get { return !WindowMode ? Properties.Strings.ManualEntryFormulaEntryInstructions : Properties.Strings.FormulaEditInstructions; }
        }

        public string ForegroundColor
        {
            // Black in manual entry, white in the editor window.
            get { return WindowMode == false ? "Black" : "White"; }
        }

        /// <summary>
        /// FormulaEditorLauncher sets this to true while its dialog is open and back to false
        /// afterwards.
        /// </summary>
        public bool WindowMode { get; set; }

        /// <summary>
        /// Only navigating to Manual Entry clears both sliders and refreshes every dependent binding.
        /// </summary>
        public void ResetSliders(ENavigationMode navigationMode)
        {
            if (navigationMode == ENavigationMode.ManualEntry)
            {
                // The fields are set directly, bypassing the setters, so every dependent binding
                // is notified by hand below; other navigation modes keep their values.
                _slideAmount = 0;
                _percentageAmount = 0;
                OnPropertyChanged("SlideAmount");
                OnPropertyChanged("PercentageAmount");
                OnPropertyChanged("PercentageValueSlider");
                OnPropertyChanged("AdjustShadeDescription");
                OnPropertyChanged("AdjustShadeEnabled");
                OnPropertyChanged("AdjustDarkerEnabled");
                OnPropertyChanged("AdjustLighterEnabled");
            }
        }
    }
}
