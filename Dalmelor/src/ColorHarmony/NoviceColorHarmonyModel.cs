/*
 * Tracks the novice harmony wizard's state: the chosen color source, the current step, and whether
 * a source color exists yet. A completed measurement and a color-collection selection both mark a
 * color as selected and move to the Harmony step. Each then raises ColorSelected and passes an
 * item with its LCh to the harmony loader. GetAvailableCategories builds the wizard's category
 * list from this state. ResetModel runs at construction and on each InitializeNavigationMode; it
 * clears the state and rebuilds the source list from the selected instrument.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Drawing;
using InstrumentDrivers.Measurement;
using Dalmelor.Measurement;
using Dalmelor.Navigation;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.Utility;
using ColorLibWrapper;

#endregion Using

namespace Dalmelor.ColorHarmony
{
    /// <summary>
    /// Acts as the service layer for Novice Color Harmony.
    /// Coordinates the following activities:
    ///      - Getting a source color from a color source (color lookup or measurement).
    ///      - Passing the color to the Harmony screen
    /// </summary>
    public class NoviceColorHarmonyModel : INoviceColorHarmonyModel, INavigationModeInitializer
    {
        #region Public Members

        /// <summary>
        /// Raised after InitializeNavigationMode has reset the model, so view models can rebuild
        /// their lists.
        /// </summary>
        public event Action Reload;
        public event Action ColorSelected;
        public ENoviceHarmonyStep NoviceHarmonyStep { get; set; }

        #endregion Public Members

        #region Constructors

        public NoviceColorHarmonyModel(IMeasurementPerformedModel measurementPerformedModel, ISearchColorHarmonyColor searchColorModel,
                                       IColorHarmonyLoader colorHarmonyLoader, ISettingsWrapper settingsWrapper, ColorLib colorLib)
        {
            _searchColorModel = searchColorModel;
            _colorHarmonyLoader = colorHarmonyLoader;
            _settingsWrapper = settingsWrapper;
            _colorLib = colorLib;
            _availableColorSources = new List<string>();

            _customColorString = Strings.CustomColor;

            measurementPerformedModel.MeasurementCompleted += OnMeasurementCompleted;
            _searchColorModel.ColorCollectionItemSelected += OnColorCollectionItemSelected;

            ResetModel();
        }

        #endregion Constructors

        #region INoviceColorHarmonyModel implementation

        public void InitializeNavigationMode()
        {
            _searchColorModel.InitializeNavigationMode();

            ResetModel();

            ActionHelper.FireAction(Reload);
        }

        public string ColorSourceChoice
        {
            get { return _selectedColorSource; }
            // Only the Measure and ColorCollection strings move the step; any other value is
            // stored but leaves the current step unchanged.
            set
            {
                _selectedColorSource = value;

                if (IsColorSourceMeasurement())
                {
                    NoviceHarmonyStep = ENoviceHarmonyStep.MeasureColor;
                }
                if (IsColorSourceColorCollection())
                {
                    NoviceHarmonyStep = ENoviceHarmonyStep.LookupColor;
                }
            }
        }

        public bool IsColorSourceMeasurement()
        {
            // Relies on _selectedColorSource being non-null; ResetModel sets it to an empty
            // string, which matches neither source.
            return _selectedColorSource.Equals(Strings.Measure);
        }

        public bool IsColorSourceColorCollection()
        {
            return _selectedColorSource.Equals(Strings.ColorCollection);
        }

        #endregion INoviceColorHarmonyModel implementation

        #region IOptionsModel Implementation

        public IEnumerable<string> GetAvailableCategories()
        {
            // For example, with the Measure source and a selected color the result is
            // [ColorSource, Measure, Harmony]. With no source chosen it is just [ColorSource],
            // even if a color was selected earlier.
            var availableCategories = new List<string> { Strings.ColorSource };

            if (!StringUtils.IsEmpty(ColorSourceChoice))
            {
                if (IsColorSourceMeasurement())
                {
                    availableCategories.Add(Strings.Measure);
                }
                else if (IsColorSourceColorCollection())
                {
                    availableCategories.Add(Strings.Color);
                }

                if (_colorSelected)
                {
                    availableCategories.Add(Strings.Harmony);
                }
            }

            return availableCategories;
        }

        public IEnumerable<string> GetAvailableColorSources()
        {
            // Returns the live list, which ResetModel clears and refills.
            return _availableColorSources;
        }
        #endregion

        #region Private Methods

        private void ResetModel()
        {
            // A reset forgets any selected color, so the Harmony category disappears until a new
            // color arrives.
            _colorSelected = false;
            _selectedColorSource = "";
            NoviceHarmonyStep = ENoviceHarmonyStep.ColorSource;

            UpdateAvailableColorSources();
        }

        private void UpdateAvailableColorSources()
        {
            _availableColorSources.Clear();

            // With no instrument there is no Measure option; collection lookup is always
            // offered.
            if (_settingsWrapper.CurrentlySelectedInstrument != InstrumentDrivers.InstrumentType.None)
            {
                _availableColorSources.Add(Strings.Measure);
            }

            _availableColorSources.Add(Strings.ColorCollection);
        }

        private void OnMeasurementCompleted(IMeasurement measurement)
        {
            // The selected flag and the Harmony step are set, and ColorSelected raised, before the
            // harmony data is loaded.
            _colorSelected = true;
            NoviceHarmonyStep = ENoviceHarmonyStep.Harmony;
            ActionHelper.FireAction(ColorSelected);

            // Converts the measured XYZ to CIE LCh for D65 illuminant and 10-degree observer; this
            // LCh is passed both inside the item and alongside it.
            var measuredLCh = _colorLib.XYZtoCIELCh(measurement.Xyz, ColorLibWrapper.ColorSpace.EIllumObs.D65_10);
            _colorHarmonyLoader.LoadSourceHarmonyColor(CreateColorCollectionItemFromMeasurement(measurement, measuredLCh), measuredLCh);
        }

        private void OnColorCollectionItemSelected(IColorCollectionItem item)
        {
            _colorSelected = true;
            NoviceHarmonyStep = ENoviceHarmonyStep.Harmony;
            ActionHelper.FireAction(ColorSelected);

            _colorHarmonyLoader.LoadSourceHarmonyColor(item, item.LCh);
        }

        private IColorCollectionItem CreateColorCollectionItemFromMeasurement(IMeasurement measurement, ColorLibWrapper.ColorSpace.LCh measuredLCh)
        {
            // Builds a placeholder item whose Name and Number are both the custom-color text.
            // Collection, database and product fields are blank.
            Color color = measurement.Color;

            return new ColorCollectionItem
                   {
                           Name = _customColorString,
                           Number = _customColorString,
                           Color = color,
                           LCh = measuredLCh,
                           HexColor = color == Color.Empty ? ColorTranslator.ToHtml(Color.White) : ColorTranslator.ToHtml(color),
                           ColorSwatchVisible = ColorCollectionItem.GetColorSwatchVisibility(color),
                           ColorCollection = "",
                           ColorCollectionPartNumber = "",
                           ColorCollectionDatabaseType = EDatabaseType.NotApplicable,
                           PaintDatabase = "",
                           PaintDatabasePartNumber = "",
                           CanSize = string.Empty,
                           CanVolume = 0,
                           Product = string.Empty
                   };
        }
        #endregion

        #region Private Members

        private readonly ISearchColorHarmonyColor _searchColorModel;
        private readonly IColorHarmonyLoader _colorHarmonyLoader;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly ColorLib _colorLib;

        private bool _colorSelected;

        private readonly List<string> _availableColorSources;
        private string _selectedColorSource;
        private readonly string _customColorString;

        #endregion Private Members
    }
}
