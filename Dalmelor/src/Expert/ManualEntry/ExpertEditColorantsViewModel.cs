/*
 * Drives the manual colorant entry screen: seven pigment rows built from the model's available
 * pigments and delimiters, and rebuilt whenever the model reports a new colorant set. Each row
 * edit runs OnValueChangedEvent, which converts the rows' text amounts into quantities in the
 * model's PigmentQuantityList and refreshes whether the shade buttons are enabled. The AdjustShade
 * command scales each row that has a pigment chosen lighter or darker, using either the typed
 * percentage or the slider. It caps each unit at 9999, writes the results back into the rows and
 * pushes them to the model again. Before a row takes a pigment it calls IsPigmentAvailable, which
 * refuses a pigment already chosen in another row.
 */
using System;
using System.Linq;
using System.Windows.Input;

using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;

using Dalmelor.Housekeeping.Dispenser;
using Dalmelor.ManualEntry;
using Dalmelor.Properties;

namespace Dalmelor.Expert.ManualEntry
{
    public class ExpertEditColorantsViewModel : ViewModelBase
    {
        private readonly IExpertEditColorantsModel _model;
        private readonly PigmentValuesViewModelFactory _pigmentValuesFactory;
        private readonly FormulaComparer _formulaComparer;
        /// <summary>
        /// Typed percentage for the Lighter and Darker buttons.
        /// </summary>
        private Int32 _percentageAmount;
        /// <summary>
        /// Signed slider value: positive means darker and negative means lighter.
        /// </summary>
        private Int32 _slideAmount;
        private RelayCommand _adjustShadeCommand;
        private readonly IColorantSets _colorantSets;

        public ExpertEditColorantsViewModel( IExpertEditColorantsModel model,
                                             PigmentValuesViewModelFactory pigmentValuesFactory,
                                             FormulaComparer formulaComparer,
                                             IColorantSets colorantSets )
        {
            _model = model;
            _pigmentValuesFactory = pigmentValuesFactory;
            _formulaComparer = formulaComparer;
            _colorantSets = colorantSets;
            PigmentList = new SmartObservableCollection<AllPigmentValuesViewModel>();
            // Rows are built before the model event is subscribed, and building reads
            // AvailablePigments, so the model needs a colorant set selected by this point.
            InitializePigmentValues();

            // A new colorant set rebuilds all rows, which discards any amounts already entered.
            _model.SelectedColorantSetChanged += OnColorSetChanged;
        }

        public SmartObservableCollection<AllPigmentValuesViewModel> PigmentList { get; private set; }

        public ICommand AdjustShade 
        { 
            // Created once on first read. The command parameter is expected to be "Lighter",
            // "Darker" or "Slide".
            get { return _adjustShadeCommand ?? (_adjustShadeCommand = new RelayCommand( OnAdjustShade )); }
        }

        public String ForegroundColor
        {
            get { return "White"; }
        }

        public String MajorLabel
        {
            get { return _model.MajorTitle.StringIfStartsWith("none", ""); }
        }

        public String MinorLabel
        {
            get { return _model.MinorTitle.StringIfStartsWith("none", ""); }
        }

        public String SubMinorLabel
        {
            get { return _model.SubMinorTitle.StringIfStartsWith("none", ""); }
        }

        public String SubSubMinorLabel
        {
            get { return _model.SubSubMinorTitle.StringIfStartsWith("none", ""); }
        }

        public Boolean IsSubMinorVisible
        {
            get { return _model.IsSubMinorDefined; }
        }

        public Boolean IsSubSubMinorVisible
        {
            get { return _model.IsSubSubMinorDefined; }
        }

        //
        // percentage and slider logic
        //
        public Int32 PercentageValueSlider
        {
            get { return _slideAmount; }
            set 
            {
                // PercentageValueSlider and SlideAmount share _slideAmount, and each setter
                // notifies the other's name so the slider and the text box stay in step.
                _slideAmount = value;
                OnPropertyChanged( "SlideAmount" );
                OnPropertyChanged( "AdjustShadeDescription" );
                OnPropertyChanged( "AdjustShadeEnabled" );
            }
        }

        public String AdjustShadeDescription
        {
            // For example, -15 formats Strings.SlideLighter with 15, 20 formats
            // Strings.SlideDarker with 20, and 0 shows nothing.
            get { return _slideAmount == 0 ? "" : String.Format( _slideAmount > 0 ? Strings.SlideDarker : Strings.SlideLighter, Math.Abs( _slideAmount ) ); }
        }

        public String SlideAmount
        {
            get { return _slideAmount.ToString(); }
            set 
            {
                int parsedInt;
                // Text that is not a whole number becomes 0, which disables AdjustShade.
                _slideAmount = Int32.TryParse( value, out parsedInt ) ? parsedInt : 0;
                OnPropertyChanged( "PercentageValueSlider" );
                OnPropertyChanged( "AdjustShadeDescription" );
                OnPropertyChanged( "AdjustShadeEnabled" );
            }
        }
        
        public Boolean AdjustShadeEnabled
        {
            // Needs a nonzero slide and at least one row with a pigment chosen and text in some
            // unit.
            get { return 0 != _slideAmount && !IsPigmentViewEmpty(); }
        }

        public Boolean AdjustLighterEnabled
        {
            get { return 0 != _percentageAmount && !IsPigmentViewEmpty(); }
        }

        public Boolean AdjustDarkerEnabled
        {
            get { return 0 != _percentageAmount && !IsPigmentViewEmpty(); }
        }

        public String PercentageAmount
        {
            get { return _percentageAmount.ToString(); }
            set
            {
                int parsedInt;
                // As with the slider, unparsable input becomes 0 and disables the Lighter and
                // Darker buttons.
                _percentageAmount = Int32.TryParse( value, out parsedInt ) ? parsedInt : 0;
                OnPropertyChanged( "PercentageValueSlider" );
                OnPropertyChanged( "AdjustLighterEnabled" );
                OnPropertyChanged( "AdjustDarkerEnabled" );
            }
        }

        private void InitializePigmentValues()
        {
            PigmentList.Clear();

            var availablePigments = _model.AvailablePigments;
            var delimiters = _model.Delimiters;

            // The row count is fixed at seven. Each row gets its index i, and -1 as its pigment
            // index, meaning no pigment chosen yet.
            for( int i = 0; i < 7; ++i )
            {
                var pigmentRow = _pigmentValuesFactory.CreateEmptyPigmentValues( availablePigments, i, -1, delimiters, _colorantSets );
                // Every row reports edits and asks before taking a pigment, so the handlers below
                // see changes from any row.
                pigmentRow.ValueChangedEvent += OnValueChangedEvent;
                pigmentRow.IsPigmentAvailable += IsPigmentAvailable;
                PigmentList.Add( pigmentRow );
            }

            // The new colorant set may bring different delimiters, so the column labels and the
            // visibility of unit columns are refreshed.
            RefreshPigmentColumnLabels();
        }

        private void OnValueChangedEvent()
        {
            // Rows are converted with the current delimiters, so the model's list always matches
            // what the rows show.
            _model.UpdatePigmentQuantityList( AllPigmentValuesUtility.CreatePigmentListQuantitiesFromPigmentViewAmounts( PigmentList, _model.Delimiters ) );

            // percentage ui stuff
            OnPropertyChanged( "AdjustShadeEnabled" );
            OnPropertyChanged( "AdjustDarkerEnabled" );
            OnPropertyChanged( "AdjustLighterEnabled" );
        }

        private Boolean IsPigmentAvailable( int pigmentRowIndex, int pigmentIndex )
        {
            // if pigment already exists in another pigment row return false
            if( PigmentList.Where( pigmentRow => pigmentRow.PigmentIndex > 0 )
                             .Any( pigmentRow => pigmentRowIndex != pigmentRow.PigmentRow && pigmentRow.PigmentIndex == pigmentIndex ) )
            {
                return false;
            }

            // if this pigment row already has an amount, trigger percentage update
            if( PigmentHasAmount( pigmentRowIndex ) )
            {
                OnValueChangedEvent();
            }

            return true;
        }

        private Boolean PigmentHasAmount( int pigmentRowIndex )
        {
            // An index past the end of the rows returns false instead of throwing.
            if( PigmentList.Count <= pigmentRowIndex )
            {
                return false;
            }

            return !String.IsNullOrEmpty( PigmentList[pigmentRowIndex].MajorAmount ) ||
                   !String.IsNullOrEmpty( PigmentList[pigmentRowIndex].MinorAmount ) ||
                   !String.IsNullOrEmpty( PigmentList[pigmentRowIndex].SubMinorAmount ) ||
                   !String.IsNullOrEmpty( PigmentList[pigmentRowIndex].SubSubMinorAmount );
        }

        private void OnAdjustShade( Object lighterDarker )
        {
            // The default is a darker shade by the typed percentage. "Lighter" flips the
            // direction, and "Slide" uses the slider value with its sign as the direction. For
            // example, a slide of -20 scales lighter by 20.
            int amount = PercentageAmount.ToInt();
            ScaleDirection scaleDirection = ScaleDirection.Darker;
            if( lighterDarker.Equals( "Lighter" ) )
            {
                scaleDirection = ScaleDirection.Lighter;
            }
            else if( lighterDarker.Equals( "Darker" ) )
            {
                scaleDirection = ScaleDirection.Darker;
            }
            else if( lighterDarker.Equals( "Slide" ) )
            {
                amount = SlideAmount.ToInt();
                if( amount < 0 )
                {
                    scaleDirection = ScaleDirection.Lighter;
                }
            }

            // A zero amount would not change anything, so nothing is touched.
            if( amount == 0 )
            {
                return;
            }

            // Quantities are first synced from the row text, so scaling works on what the user
            // actually typed.
            UpdatePigmentListQuantitiesFromPigmentViewAmounts();

            // Rows cleared by the sync step now hold -1 as their pigment index, so they are
            // skipped here.
            foreach( var pigment in PigmentList.Where( pigment => pigment.PigmentIndex > 0 ) )
            {
                pigment.PigmentQuantity.ScaleBy( Math.Abs( amount ), scaleDirection );

                // I don't want the value in the edit boxes to exceed 4 digits.  See TT5856
                pigment.PigmentQuantity.MajorAmount = ValidateAmount(pigment.PigmentQuantity.MajorAmount);
                pigment.PigmentQuantity.MinorAmount = ValidateAmount(pigment.PigmentQuantity.MinorAmount);
                pigment.PigmentQuantity.SubMinorAmount = ValidateAmount(pigment.PigmentQuantity.SubMinorAmount);
                pigment.PigmentQuantity.SubSubMinorAmount = ValidateAmount(pigment.PigmentQuantity.SubSubMinorAmount);

                // Results go back into the row text through the Set methods so the edit boxes show
                // the scaled values.
                pigment.SetMajorAmount( pigment.PigmentQuantity.MajorAmount.ToString() );
                pigment.SetMinorAmount( pigment.PigmentQuantity.MinorAmount.ToString() );
                pigment.SetSubMinorAmount( pigment.PigmentQuantity.SubMinorAmount.ToString() );
                pigment.SetSubSubMinorAmount( pigment.PigmentQuantity.SubSubMinorAmount.ToString() );
            }

            // and percentages
            OnValueChangedEvent();
        }

        /// <summary>
        /// Caps the amount at four digits and truncates fractions, so 12345.7 becomes 9999 and
        /// 9999.9 stays 9999.
        /// </summary>
        private static int ValidateAmount(float val)
        {
            // The cast truncates toward zero, so a negative value such as -3.7 becomes -3 and is
            // not clamped.
            if (val > 9999)
                return 9999;
            return (int) val;
        }

        private void UpdatePigmentListQuantitiesFromPigmentViewAmounts()
        {
            foreach( var pigmentRow in PigmentList )
            {
                // Each unit's text is turned into a whole number, and Amount is then recomputed
                // from the four parts.
                pigmentRow.PigmentQuantity.MajorAmount = pigmentRow.MajorAmount.ToIntDefaultZero();
                pigmentRow.PigmentQuantity.MinorAmount = pigmentRow.MinorAmount.ToIntDefaultZero();
                pigmentRow.PigmentQuantity.SubMinorAmount = pigmentRow.SubMinorAmount.ToIntDefaultZero();
                pigmentRow.PigmentQuantity.SubSubMinorAmount = pigmentRow.SubSubMinorAmount.ToIntDefaultZero();
                pigmentRow.PigmentQuantity.Amount = pigmentRow.PigmentQuantity.CalculateVolumeFromParts();

                pigmentRow.PigmentQuantity.PigmentName = pigmentRow.PigmentName;
                pigmentRow.PigmentQuantity.ARGB = pigmentRow.ARGB;
                pigmentRow.PigmentQuantity.IsColorSquareVisible = pigmentRow.IsColorSwatchVisible;

                // A row with no pigment (0 or -1), or with all four units at zero, is reset to -1
                // with a blank name, so scaling and later checks skip it.
                if( 0 == pigmentRow.PigmentIndex || -1 == pigmentRow.PigmentIndex ||
                   pigmentRow.PigmentQuantity.MajorAmount == 0f && pigmentRow.PigmentQuantity.MinorAmount == 0f &&
                   pigmentRow.PigmentQuantity.SubMinorAmount == 0f && pigmentRow.PigmentQuantity.SubSubMinorAmount == 0f )
                {
                    pigmentRow.PigmentQuantity.PigmentName = "";
                    pigmentRow.PigmentIndex = -1;
                }
            }
        }

        private void OnColorSetChanged()
        {
            // After the rows are rebuilt, the model's list is refreshed so it no longer holds
            // quantities from the previous set.
            InitializePigmentValues();
            OnValueChangedEvent();
        }

        private Boolean IsPigmentViewEmpty()
        {
            // If no row has a pigment chosen, All over the empty sequence is true, so the view
            // counts as empty and the shade buttons stay disabled.
            return PigmentList.Where( pigmentRow => pigmentRow.PigmentIndex > 0 )
                              .All( pigmentRow => String.IsNullOrEmpty( pigmentRow.MajorAmount ) &&
                                                  String.IsNullOrEmpty( pigmentRow.MinorAmount ) &&
                                                  String.IsNullOrEmpty( pigmentRow.SubMinorAmount ) &&
                                                  String.IsNullOrEmpty( pigmentRow.SubSubMinorAmount ) );
        }

        private void RefreshPigmentColumnLabels()
        {
            // These names must match the property names above, or the labels will not refresh.
            OnPropertyChanged( "MajorLabel" );
            OnPropertyChanged( "MinorLabel" );
            OnPropertyChanged( "SubMinorLabel" );
            OnPropertyChanged( "SubSubMinorLabel" );
            OnPropertyChanged( "IsSubMinorVisible" );
            OnPropertyChanged( "IsSubSubMinorVisible" );
        }
    }
}
