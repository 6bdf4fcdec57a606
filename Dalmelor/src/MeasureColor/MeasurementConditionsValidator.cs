/*
 * Checks that the color match setup suits a given instrument. The search option in settings picks
 * the checks. In FormulaOnly mode there must be paint lines whose database geometry fits the
 * instrument. In every other mode there must be at least one palette color collection, and one
 * collection for the instrument's geometry. VerifyValidColorMatchConfiguration throws a
 * ColorMatchConfigurationException carrying the first failing check's message pair, while
 * IsColorMatchConfigurationValid runs the same checks in the same order and returns false instead,
 * so the two must change together.
 */
using InstrumentDrivers;
using Dalmelor.Housekeeping.ColorMatch;
using Dalmelor.PaletteSearch;
using Dalmelor.Properties;
using SoldaTix;
using GalsaRio.CustomerFiles;

namespace Dalmelor.MeasureColor
{
    public class MeasurementConditionsValidator : IMeasurementConditionsValidator
    {
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IDatabases _paletteSearchDatabases;
        private readonly PaintLineFactory _paintLineFactory;
        private readonly IPaintLineGeometryFilter _paintLineGeometryFilter;
        private readonly ColorCollectionFactory _colorCollectionFactory;

        public MeasurementConditionsValidator(ISettingsWrapper settingsWrapper, IDatabases paletteSearchDatabases, PaintLineFactory paintLineFactory, IPaintLineGeometryFilter paintLineGeometryFilter, ColorCollectionFactory colorCollectionFactory)
        {
            _settingsWrapper = settingsWrapper;
            _paletteSearchDatabases = paletteSearchDatabases;
            _paintLineFactory = paintLineFactory;
            _paintLineGeometryFilter = paintLineGeometryFilter;
            _colorCollectionFactory = colorCollectionFactory;
        }

        public void VerifyValidColorMatchConfiguration(InstrumentType instrumentType)
        {
            // The palette count check comes first, so an empty palette search database is reported
            // as such before the geometry check can fail as well.
            if (_settingsWrapper.FormulaSearchOption != EFormulaSearchOptions.FormulaOnly && _paletteSearchDatabases.ColorCollections.Count < 1)
            {
                throw new ColorMatchConfigurationException(Strings.PaletteSearchDatabaseError, Strings.NoPalettesPaletteSearch);
            }
            if (_settingsWrapper.FormulaSearchOption == EFormulaSearchOptions.FormulaOnly && !HasValidDatabaseGeometryForInstrument(instrumentType))
            {
                throw new ColorMatchConfigurationException(Strings.ColorMatchDatabaseErrorBadGeometry, Strings.NoMatchingDatabaseGeometryDetails);
            }
            if (_settingsWrapper.FormulaSearchOption != EFormulaSearchOptions.FormulaOnly && !HasValidColorCollectionGeometryForInstrument(instrumentType))
            {
                throw new ColorMatchConfigurationException(Strings.ColorMatchDatabaseErrorBadGeometry, Strings.NoMatchingDatabaseGeometryDetails);
            }
        }

        public bool IsColorMatchConfigurationValid(InstrumentType instrumentType)
        {
            if (_settingsWrapper.FormulaSearchOption != EFormulaSearchOptions.FormulaOnly && _paletteSearchDatabases.ColorCollections.Count < 1)
            {
                return false;
            }
            if (_settingsWrapper.FormulaSearchOption == EFormulaSearchOptions.FormulaOnly && !HasValidDatabaseGeometryForInstrument(instrumentType))
            {
                return false;
            }
            if (_settingsWrapper.FormulaSearchOption != EFormulaSearchOptions.FormulaOnly && !HasValidColorCollectionGeometryForInstrument(instrumentType))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks the geometry filter whether the sorted paint lines include a database usable with
        /// this instrument type.
        /// </summary>
        private bool HasValidDatabaseGeometryForInstrument(InstrumentType instrumentType)
        {
            return _paintLineGeometryFilter.ArePaintDatabasesAvailable(_paintLineFactory.GetSortedPaintLines(), instrumentType);
        }

        /// <summary>
        /// True when at least one color collection matches the instrument's geometry.
        /// </summary>
        private bool HasValidColorCollectionGeometryForInstrument(InstrumentType instrumentType)
        {
            return _colorCollectionFactory.GetColorCollectionsForInstrumentGeometry(instrumentType).Count > 0;
        }
    }
}
