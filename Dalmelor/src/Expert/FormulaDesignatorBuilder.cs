/*
 * Turns expert-search options into lists of FormulaDesignator results for three entry points: a
 * text lookup over colour collections, a correction toward a target colour, and a colour match of
 * a measurement. A lookup routes each colour collection by its database type to a formula-book,
 * multi-paint-line or fandeck search, and each of these runs either natively or against one or all
 * selected paint lines. A match follows the FormulaSearchOption setting. It can formulate a custom
 * colour, run a palette search over every colour the lookup path gathers, or do both, with
 * formulation either always added or used only when the palette search finds nothing. Long loops
 * poll the sender, when it is a BackgroundWorker, for cancellation and return whatever they have
 * gathered so far.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using RaimaNet.Dao;
using Dalmelor.Housekeeping.ColorMatch;
using Dalmelor.PaletteSearch;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.Linking;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.CustomerFiles;
using log4net;

namespace Dalmelor.Expert
{
    /// <summary>
    /// Every field is readonly and set in the constructor, so each public call builds fresh result
    /// lists only from its arguments and the injected services; nothing from one search carries
    /// into the next.
    /// </summary>
    public class FormulaDesignatorBuilder : IFormulaDesignatorBuilder
    {
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IPaletteSearch _paletteSearch;
        private readonly IGalsaRio _galsaRio;
        private readonly IPaintLineFactory _paintLineFactory;
        private readonly ILinker _linker;
        /// <summary>
        /// Serves two roles below: it narrows paint lines to the geometries a reflectance set
        /// supports, and it checks a linked paint database against the instrument currently
        /// selected in settings.
        /// </summary>
        private readonly IPaintLineGeometryFilter _paintLineGeometryFilter;
        /// <summary>
        /// Label passed with every custom-colour formulation request from a measurement;
        /// corrections pass _correctionString instead, and that is the only difference between the
        /// two request kinds.
        /// </summary>
        private readonly string _customColorString;
        private readonly string _correctionString;
        private static readonly log4net.ILog Log = LogManager.GetLogger(typeof(FormulaDesignatorBuilder));
        // No product line is disabled for expert searches: every product of a database is searched.
        private static readonly IList<string> NoDisabledProducts = new List<string>();

        /// <summary>
        /// Both labels are read from the resource strings once, here, so a later change to the
        /// resources does not affect an existing instance.
        /// </summary>
        public FormulaDesignatorBuilder(ISettingsWrapper settingsWrapper, IPaletteSearch paletteSearch, IGalsaRio galsaRio, IPaintLineFactory paintLineFactory, ILinker linker, IPaintLineGeometryFilter paintLineGeometryFilter)
        {
            _settingsWrapper = settingsWrapper;
            _paletteSearch = paletteSearch;
            _galsaRio = galsaRio;
            _paintLineFactory = paintLineFactory;
            _linker = linker;
            _paintLineGeometryFilter = paintLineGeometryFilter;
            _customColorString = Strings.CustomColor;
            _correctionString = Strings.Correction;
        }

        /// <summary>
        /// The list is filled eagerly through AddRange, so any deferred sequence from the search
        /// methods is run to completion before the caller gets the result.
        /// </summary>
        public IEnumerable<FormulaDesignator> BuildDesignatorsForLookup(string searchFilter, SelectedExpertOptions selectedOptions,
            object sender, IList<IDatabase> allFandecks)
        {
            var formulaDesignators = new List<FormulaDesignator>();
            // With AllColorCollections set, every available collection is searched and
            // SelectedColorCollection is ignored; otherwise only the selected collection is
            // searched, through SearchColorsForColorCollection, which skips the per-type enable
            // flags that the all-collections path checks.
            formulaDesignators.AddRange(selectedOptions.AllColorCollections ? SearchColorsForAllColorCollections(searchFilter, selectedOptions, sender, allFandecks) : SearchColorsForColorCollection(selectedOptions.SelectedColorCollection, searchFilter, selectedOptions, sender, allFandecks));
            return formulaDesignators;
        }

        /// <summary>
        /// The reflectance set matters only for an all-paint-lines correction, where it limits the
        /// paint lines to its supported geometries; a single selected paint line is searched
        /// without any geometry check.
        /// </summary>
        public IEnumerable<FormulaDesignator> BuildDesignatorsForCorrection(Color correctionTargetColor, SelectedExpertOptions selections, ReflectanceSet reflectanceSet, object sender)
        {
            Log.Info("Performing a Correction Search");
            var formulaDesignators = new List<FormulaDesignator>();
            formulaDesignators.AddRange(selections.AllPaintLines ? SearchCorrectionColorsForAllPaintLines(correctionTargetColor, selections, reflectanceSet, sender) : SearchCorrectionColorsForPaintLine(correctionTargetColor, selections, sender));
            return formulaDesignators;
        }

        /// <summary>
        /// Formulate-only needs the whole reflectance set for geometry filtering, while the three
        /// search modes need only its NativeGeometry, so measurementReflectanceSet is dereferenced
        /// in every mode. Any value the switch does not list gives an empty list rather than an
        /// error.
        /// </summary>
        public IEnumerable<FormulaDesignator> BuildDesignatorsForMatch(Color measuredColor, Lab measurementLab, ReflectanceSet measurementReflectanceSet, SelectedExpertOptions selectedOptions, object sender, IList<IDatabase> allFandecks)
        {
            switch (_settingsWrapper.FormulaSearchOption)
            {
                case EFormulaSearchOptions.FormulaOnly:
                    return BuildDesignatorForFormulateOnlyMeasurement(measuredColor, selectedOptions, measurementReflectanceSet, sender);
                case EFormulaSearchOptions.SearchOnly:
                    return BuildDesignatorsForSearchOnlyMeasurement(measurementLab, selectedOptions, measurementReflectanceSet.NativeGeometry, sender, allFandecks);
                case EFormulaSearchOptions.SearchAlwaysFormulate:
                    return BuildDesignatorsForSearchOnlyMeasurementAndFormulation(measuredColor, measurementLab, selectedOptions, measurementReflectanceSet.NativeGeometry, sender, allFandecks);
                case EFormulaSearchOptions.SearchUsingFormulaWhenFails:
                    return BuildDesignatorsForSearchOnlyMeasurementFormulateIfNecessary(measuredColor, measurementLab, selectedOptions, measurementReflectanceSet.NativeGeometry, sender, allFandecks);
                default:
                    return new List<FormulaDesignator>();
            }
        }

        /// <summary>
        /// Formulation only: the measured colour goes to custom-colour formulation in every
        /// available paint line, narrowed by the measurement's geometries, or in the selected paint
        /// line alone.
        /// </summary>
        private IEnumerable<FormulaDesignator> BuildDesignatorForFormulateOnlyMeasurement(Color measuredColor, SelectedExpertOptions selections, ReflectanceSet measuredReflectanceSet, object sender)
        {
            Log.Info("Performing a Formulate Only Color Match");
            var formulaDesignators = new List<FormulaDesignator>();
            formulaDesignators.AddRange(selections.AllPaintLines ? SearchCustomColorsForAllPaintLines(measuredColor, selections, measuredReflectanceSet, sender) : SearchCustomColorsForPaintLine(measuredColor, selections, sender));
            return formulaDesignators;
        }

        /// <summary>
        /// Unlike the two modes that also formulate, this one runs the palette search without first
        /// checking that any selected paint line is linked to a collection.
        /// </summary>
        private IEnumerable<FormulaDesignator> BuildDesignatorsForSearchOnlyMeasurement(Lab measurementLab, SelectedExpertOptions selectedOptions, EGeometry measurementGeometry, object sender, IList<IDatabase> allFandecks)
        {
            Log.Info( "Performing a Search Only Color Match");
            // Gathering every colour can be long and itself stops early on cancellation, so the
            // check after it prevents a palette search over a partial list.
            var allColorsForAvailableProducts =  GetAllColorsForAvailableProducts(selectedOptions, sender, allFandecks);
            // When sender is not a BackgroundWorker, a freshly made worker answers the check; it
            // reports no pending cancellation, so the search always goes on. The same pattern
            // recurs in every loop below.
            if ((sender as BackgroundWorker ?? new BackgroundWorker()).CancellationPending)
                return new List<FormulaDesignator>();
            return PerformPaletteSearch(selectedOptions.AvailableColorCollections, allColorsForAvailableProducts, selectedOptions.PaletteSearchIlluminant, measurementLab, measurementGeometry);
        }
        
        /// <summary>
        /// Palette results come first and custom formulations are appended after them, so both
        /// kinds reach the caller in one list in that order.
        /// </summary>
        private IEnumerable<FormulaDesignator> BuildDesignatorsForSearchOnlyMeasurementAndFormulation(Color measuredColor, Lab measurementLab, SelectedExpertOptions selectedOptions, EGeometry measurementGeometry, object sender, IList<IDatabase> allFandecks)
        {
            Log.Info("Performing a Search and Formulate Color Match");
            var searchResults = new List<FormulaDesignator>();
            // The palette search is skipped, rather than run, when no selected paint line is
            // linked to any searched collection; formulation still runs in that case.
            if (AreProductsAvailableInColorCollection(selectedOptions))
            {
                var allColorsForAvailableProducts = GetAllColorsForAvailableProducts(selectedOptions, sender, allFandecks);
                // Cancellation here returns the palette results gathered so far, which is none,
                // and skips formulation entirely.
                if ((sender as BackgroundWorker ?? new BackgroundWorker()).CancellationPending)
                    return searchResults;
                searchResults.AddRange(PerformPaletteSearch(selectedOptions.AvailableColorCollections, allColorsForAvailableProducts,
                    selectedOptions.PaletteSearchIlluminant, measurementLab, measurementGeometry));
            }
            searchResults.AddRange(BuildCustomDesignatorsForSearchAndFormulateMeasurement(measuredColor, selectedOptions, sender));
            return searchResults;
        }

        /// <summary>
        /// Formulation is the fallback: it runs only when the palette search returned nothing,
        /// whether because no collection was linked or because nothing matched.
        /// </summary>
        private IEnumerable<FormulaDesignator> BuildDesignatorsForSearchOnlyMeasurementFormulateIfNecessary(Color measuredColor, Lab measurementLab, SelectedExpertOptions selections, EGeometry measurementGeometry, object sender, IList<IDatabase> allFandecks)
        {
            Log.Info( "Performing a Search and Formulate if Necessary Color Match");
            var searchResults = new List<FormulaDesignator>();
            if (AreProductsAvailableInColorCollection(selections))
            {
                var allColorsForAvailableProducts = GetAllColorsForAvailableProducts(selections, sender, allFandecks);
                // A cancelled gathering returns an empty list at once and does not reach the
                // fallback formulation below.
                if ((sender as BackgroundWorker ?? new BackgroundWorker()).CancellationPending)
                    return searchResults;
                searchResults.AddRange(PerformPaletteSearch(selections.AvailableColorCollections, allColorsForAvailableProducts,
                selections.PaletteSearchIlluminant, measurementLab, measurementGeometry));
            }
            // Any single palette hit suppresses formulation entirely; the two kinds of result are
            // never mixed in this mode.
            if (!searchResults.Any())
            {
                Log.Info("Search failed, getting results for Formulation");
                searchResults.AddRange(BuildCustomDesignatorsForSearchAndFormulateMeasurement(measuredColor, selections,
                    sender));
            }
            return searchResults;
        }

        /// <summary>
        /// Decides whether the palette search can find anything, by pairing collections with paint
        /// lines and looking for one linked pair. With a single collection and a single paint line,
        /// only that pair is tested. With a single collection and all paint lines, that collection
        /// is tested against each available line. With all collections, every available collection
        /// is tested against the selected lines, and the test stops at the first linked pair.
        /// </summary>
        private static bool AreProductsAvailableInColorCollection(SelectedExpertOptions selectedOptions)
        {
            if (!selectedOptions.AllColorCollections && !selectedOptions.AllPaintLines)
            {
                return IsColorCollectionLinkedToPaintLine(selectedOptions.SelectedColorCollection.Database, selectedOptions.SelectedPaintLine);
            }
            if (!selectedOptions.AllColorCollections)
            {
                return GetSelectedPaintLines(selectedOptions).Any(paintLine => IsColorCollectionLinkedToPaintLine(selectedOptions.SelectedColorCollection.Database, paintLine));
            }
            // This branch also covers all collections with a single paint line, because
            // GetSelectedPaintLines then yields just SelectedPaintLine; for example, three
            // collections and one line mean three tests at most.
            return selectedOptions.AvailableColorCollections.Any(colorCollection => GetSelectedPaintLines(selectedOptions).Any(paintLine => IsColorCollectionLinkedToPaintLine(colorCollection.Database, paintLine)));
        }

        /// <summary>
        /// Always yields at least one entry when AllPaintLines is false, even if SelectedPaintLine
        /// is null, because the one-item list holds whatever that property returns.
        /// </summary>
        private static IEnumerable<IDatabase> GetSelectedPaintLines(SelectedExpertOptions expertOptions)
        {
            return expertOptions.AllPaintLines ? expertOptions.AvailablePaintLines : new List<IDatabase> {expertOptions.SelectedPaintLine};
        }

        /// <summary>
        /// A collection counts as linked when it is the paint line's own database, matched by Part,
        /// or when its Part is among the paint line's LinkedDatabasePartNumbers. For example, a
        /// collection with Part "B" is linked to a line whose linked parts are "A" and "B".
        /// </summary>
        private static bool IsColorCollectionLinkedToPaintLine(IDatabase selectedColorCollection, IDatabase selectedPaintLine)
        {
            if (selectedColorCollection.Part.Equals(selectedPaintLine.Part))
                return true;
            return selectedPaintLine.LinkedDatabasePartNumbers.Contains(selectedColorCollection.Part);
        }

        /// <summary>
        /// The all-paint-lines branch merges results across lines without duplicates; the
        /// single-line branch returns that line's results unchanged.
        /// </summary>
        private IEnumerable<FormulaDesignator> BuildCustomDesignatorsForSearchAndFormulateMeasurement(Color measuredColor, SelectedExpertOptions selections, object sender)
        {
            var searchResults = new List<FormulaDesignator>();
            searchResults.AddRange(selections.AllPaintLines ? BuildCustomColorDesignatorsForAllPaletteSearchPaintLines(measuredColor, selections, sender) : BuildCustomColorDesignatorsForSpecificPaletteSearchPaintLine(selections.SelectedPaintLine, measuredColor, selections, sender));
            return searchResults;
        }

        /// <summary>
        /// Only the selected paint line is searched, and no geometry filtering is applied here.
        /// </summary>
        private IEnumerable<FormulaDesignator> SearchCustomColorsForPaintLine(Color measuredColor, SelectedExpertOptions selections, object sender)
        {
            return _galsaRio.GetCustomColorFormulaDesignatorsFor(_customColorString, "", measuredColor, selections.SelectedPaintLine,
                selections.ProductLineSearchFilter, selections.CanSizeSearchFilter, selections.BaseSearchFilter, sender as BackgroundWorker, NoDisabledProducts);
        }

        private IEnumerable<FormulaDesignator> SearchCorrectionColorsForPaintLine(Color targetColor, SelectedExpertOptions selections, object sender)
        {
            return _galsaRio.GetCustomColorFormulaDesignatorsFor(_correctionString,
                "", targetColor, selections.SelectedPaintLine, selections.ProductLineSearchFilter, selections.CanSizeSearchFilter, selections.BaseSearchFilter, sender as BackgroundWorker, NoDisabledProducts);
        }

        /// <summary>
        /// Reuses the lookup routing of BuildDesignatorsForLookup, with "" passed as the search
        /// filter in place of user text, to build the candidate list that the palette search
        /// compares against the measurement.
        /// </summary>
        private List<FormulaDesignator> GetAllColorsForAvailableProducts(SelectedExpertOptions selectedOptions, object sender, IList<IDatabase> allFandecks)
        {
            var allColorsForAvailableProducts = new List<FormulaDesignator>();
            allColorsForAvailableProducts.AddRange(selectedOptions.AllColorCollections ? SearchColorsForAllColorCollections("", selectedOptions, sender, allFandecks)
                : SearchColorsForColorCollection(selectedOptions.SelectedColorCollection, "", selectedOptions, sender, allFandecks));
            return allColorsForAvailableProducts;
        }

        /// <summary>
        /// Both the collection list and the candidate formulas are handed on unchanged; the
        /// measured Lab, the chosen illuminant and the geometry drive the comparison inside the
        /// palette search.
        /// </summary>
        private IEnumerable<FormulaDesignator> PerformPaletteSearch(IEnumerable<ColorCollectionListItem> availableFormulaBooks, IList<FormulaDesignator> availableFormulas, EPaletteSearchIllumiantSelection illuminantSelection, Lab measurementLab, EGeometry measurementGeometry)
        {
            return _paletteSearch.DoPaletteSearch(availableFormulaBooks, availableFormulas, illuminantSelection, measurementLab, measurementGeometry);
        }

        /// <summary>
        /// A null reflectance set means no geometry restriction, and the paint lines are returned
        /// as given. Otherwise the set's supported geometries are listed once, and the filter keeps
        /// the lines that fit them.
        /// </summary>
        private IEnumerable<IDatabase> FilterAvailablePaintDatabasesForReflectanceSet(IEnumerable<IDatabase> sortedPaintLines, ReflectanceSet reflectanceSet)
        {
            if (reflectanceSet == null)
                return sortedPaintLines;
            var supportedGeometries = reflectanceSet.GetSupportedGeometries().ToList();
            return _paintLineGeometryFilter.FilterAvailablePaintDatabases(sortedPaintLines, supportedGeometries);
        }

        /// <summary>
        /// Each filtered paint line is queried in turn, and the results are concatenated in
        /// paint-line order with no duplicate removal.
        /// </summary>
        private IEnumerable<FormulaDesignator> SearchCorrectionColorsForAllPaintLines(Color targetColor, SelectedExpertOptions selections, ReflectanceSet reflectanceSet, object sender)
        {
            var searchResults = new List<FormulaDesignator>();
            var filteredPaintLines =
                FilterAvailablePaintDatabasesForReflectanceSet(selections.AvailablePaintLines, reflectanceSet);
            var backgroundWorker = sender as BackgroundWorker ?? new BackgroundWorker();
            foreach (var paintLine in filteredPaintLines)
            {
                // Polled before each paint line, so a cancelled search still returns the results
                // of the lines already queried.
                if (backgroundWorker.CancellationPending)
                    return searchResults;
                searchResults.AddRange(_galsaRio.GetCustomColorFormulaDesignatorsFor(_correctionString, "", targetColor, paintLine, selections.ProductLineSearchFilter, selections.CanSizeSearchFilter, selections.BaseSearchFilter, sender as BackgroundWorker, NoDisabledProducts));
            }
            return searchResults;
        }

        /// <summary>
        /// Mirrors the correction loop above and differs only in passing _customColorString as the
        /// label.
        /// </summary>
        private IEnumerable<FormulaDesignator> SearchCustomColorsForAllPaintLines(Color measuredColor, SelectedExpertOptions selections, ReflectanceSet measurement, object sender)
        {
            var searchResults = new List<FormulaDesignator>();
            var filteredPaintLines = FilterAvailablePaintDatabasesForReflectanceSet(selections.AvailablePaintLines, measurement);
            var backgroundWorker = sender as BackgroundWorker ?? new BackgroundWorker();
            foreach (var paintLine in filteredPaintLines)
            {
                if (backgroundWorker.CancellationPending)
                    return searchResults;
                searchResults.AddRange(_galsaRio.GetCustomColorFormulaDesignatorsFor(_customColorString, "", measuredColor,
                    paintLine, selections.ProductLineSearchFilter, selections.CanSizeSearchFilter, selections.BaseSearchFilter, sender as BackgroundWorker, NoDisabledProducts));
            }
            return searchResults;
        }

        /// <summary>
        /// Chooses how to formulate for one paint line by its database type. A PaintLine is
        /// formulated directly. A PaintLineMulti is formulated only if _galsaRio reports that it
        /// supports formulation, and otherwise yields an empty list. Any other type, such as a
        /// formula book, is formulated through each of its linked paint databases that can be found
        /// and that pass IsLinkedPaintDatabaseAvailable.
        /// </summary>
        private IEnumerable<FormulaDesignator> BuildCustomColorDesignatorsForSpecificPaletteSearchPaintLine(IDatabase paintLine, Color measuredColor, SelectedExpertOptions selections, object sender)
        {
            if (paintLine.Type == EDatabaseType.PaintLine)
            {
                return _galsaRio.GetCustomColorFormulaDesignatorsFor(_customColorString, "", measuredColor, paintLine, selections.ProductLineSearchFilter, selections.CanSizeSearchFilter, selections.BaseSearchFilter, sender as BackgroundWorker, NoDisabledProducts);
            }
            if (paintLine.Type == EDatabaseType.PaintLineMulti)
            {
                if (!_galsaRio.PaintLineSupportsFormulation(paintLine))
                    return new List<FormulaDesignator>();
                return _galsaRio.GetCustomColorFormulaDesignatorsFor(_customColorString, "", measuredColor, paintLine, selections.ProductLineSearchFilter, selections.CanSizeSearchFilter, selections.BaseSearchFilter, sender as BackgroundWorker, NoDisabledProducts);
            }
            var searchResults = new List<FormulaDesignator>();
            var backgroundWorker = sender as BackgroundWorker ?? new BackgroundWorker();
            // Each linked Part is resolved through the factory, and null results or databases
            // invalid for the selected instrument are dropped before the loop sees them. Because
            // the query is lazy, each lookup happens just before its own iteration.
            foreach (var linkedPaintDatabase in paintLine.LinkedDatabasePartNumbers.Select(linkedPaintDatabasePart => _paintLineFactory.FindDatabaseForID(linkedPaintDatabasePart)).Where(IsLinkedPaintDatabaseAvailable))
            {
                if (backgroundWorker.CancellationPending)
                    return searchResults;
                // With no product-line filter, the linked database is searched across all its
                // product lines, and the originating paint line is passed along. With a filter,
                // the filter must first be mapped into the linked database's own product-line
                // naming.
                searchResults.AddRange(StringUtils.IsEmpty(selections.ProductLineSearchFilter) ? _galsaRio.GetCustomColorFormulaDesignatorsFor(_customColorString, "", measuredColor, linkedPaintDatabase, "", selections.CanSizeSearchFilter, selections.BaseSearchFilter, paintLine, sender as BackgroundWorker, NoDisabledProducts) : BuildCustomColorDesignatorForLinkedProductLine(paintLine, linkedPaintDatabase, measuredColor, selections, sender));
            }
            return searchResults;
        }

        /// <summary>
        /// Maps the user's product-line filter through the linker from the formula book's naming to
        /// the linked database's naming. When no mapping is found, the raw filter is used on the
        /// linked database, and the formula book is not passed along. When a name is found, that
        /// name replaces the filter, and the formula book is passed with it.
        /// </summary>
        private IEnumerable<FormulaDesignator> BuildCustomColorDesignatorForLinkedProductLine(IDatabase formulaBookDatabase, IDatabase linkedPaintDatabase, Color measurementColor, SelectedExpertOptions selections, object sender)
        {
            var linkedProductLineName = _linker.GetLinkedProductLineName(formulaBookDatabase, linkedPaintDatabase, selections.ProductLineSearchFilter);
            if (StringUtils.IsEmpty(linkedProductLineName))
                return _galsaRio.GetCustomColorFormulaDesignatorsFor(_customColorString, "", measurementColor, linkedPaintDatabase, selections.ProductLineSearchFilter, selections.CanSizeSearchFilter, selections.BaseSearchFilter, sender as BackgroundWorker, NoDisabledProducts);
            
            return _galsaRio.GetCustomColorFormulaDesignatorsFor(_customColorString, "", measurementColor, linkedPaintDatabase, linkedProductLineName, selections.CanSizeSearchFilter, selections.BaseSearchFilter, formulaBookDatabase, sender as BackgroundWorker, NoDisabledProducts);
        }

        /// <summary>
        /// Collects formulations for every available paint line, with no geometry filtering. A
        /// designator equal to one already kept, ignoring its displayed product line, is skipped,
        /// so the first paint line to yield it wins. For example, if two formula books link to the
        /// same paint database, that database's formulas appear once.
        /// </summary>
        private IEnumerable<FormulaDesignator> BuildCustomColorDesignatorsForAllPaletteSearchPaintLines(Color measuredColor, SelectedExpertOptions selections, object sender)
        {
            var designators = new List<FormulaDesignator>();   
            var backgroundWorker = sender as BackgroundWorker ?? new BackgroundWorker();
            foreach (var paintLine in selections.AvailablePaintLines)
            {
                // The filter checks the list as it grows, so duplicates within one paint line's
                // results are removed as well as those across lines.
                foreach (var formulaDesignator in BuildCustomColorDesignatorsForSpecificPaletteSearchPaintLine(paintLine, measuredColor, selections, sender).Where(formulaDesignator => !AlreadyExists(designators, formulaDesignator)))
                    designators.Add(formulaDesignator);
                // Cancellation is checked after each paint line rather than before it, so the
                // first line is always searched in full.
                if (backgroundWorker.CancellationPending)
                    return designators;
            }
            return designators;
        }

        /// <summary>
        /// Each call scans the whole current list, so removing duplicates costs time that grows
        /// with the square of the result count.
        /// </summary>
        private static bool AlreadyExists(IEnumerable<FormulaDesignator> currentList, FormulaDesignator designator)
        {
            return currentList.Any(formulaDesignator => FormulaDesignator.EqualsIgnoreDisplayedProductLine(formulaDesignator, designator));
        }

        /// <summary>
        /// Walks every available collection and dispatches on its database type. Formula books and
        /// multi paint lines are searched when formula-book or paint-line searching is enabled and
        /// either cross-paint-line lookup is on or the database has the product line and matches
        /// the paint-line selection. Fandecks are searched when fandeck searching is enabled.
        /// </summary>
        private IEnumerable<FormulaDesignator> SearchColorsForAllColorCollections(string searchFilter, SelectedExpertOptions selections, object sender, IList<IDatabase> allFandecks)
        {
            var formulaDesignators = new List<FormulaDesignator>();
            // The three enable flags are read once, before the loop, so every collection is judged
            // against the same settings.
            var shouldSearchFormulaBooks = selections.SearchFormulaBooksEnabled();
            var shouldSearchFandeck = selections.SearchFandecksEnabled();
            var shouldSearchPaintLines = selections.SearchPaintLinesEnabled();
            var backgroundWorker = sender as BackgroundWorker ?? new BackgroundWorker();
            foreach (var ccItem in selections.AvailableColorCollections)
            {
                if (backgroundWorker.CancellationPending)
                    return formulaDesignators;
                var db = ccItem.Database;
                if (shouldSearchFormulaBooks || shouldSearchPaintLines)
                {
                    // With cross-paint-line lookup on, the product-line and paint-line checks are
                    // bypassed, and every formula book and multi paint line is searched.
                    if (_settingsWrapper.IsCrossPaintLinesLookup
                        || (DoesProductLineExistsInDatabase(db, selections.ProductLineSearchFilter) && AllOrSelectedPaintLine(db, selections)))
                    {
                        switch (db.Type)
                        {
                            case EDatabaseType.FormulaBook:
                                formulaDesignators.AddRange(SearchFormulaBook(db, searchFilter, selections, sender, allFandecks));
                                // Here continue moves straight on to the next collection and skips
                                // the fandeck test below. Only the default case's break, which
                                // leaves just the switch, reaches that test.
                                continue;
                            case EDatabaseType.PaintLineMulti:
                                formulaDesignators.AddRange(SearchPaintLine(ccItem, searchFilter, selections, sender));
                                continue;
                            default:
                                break;
                        }
                    }
                }
                // A fandeck never enters the switch unless cross-paint-line lookup is on, because
                // DoesProductLineExistsInDatabase rejects fandecks; even then, it falls to the
                // default case and ends up here.
                if (db.Type == EDatabaseType.Fandeck && shouldSearchFandeck)
                {
                    formulaDesignators.AddRange(SearchFandeck(ccItem, searchFilter, selections, sender));
                }
            }
            return formulaDesignators;
        }

        /// <summary>
        /// True for any database when all paint lines are selected. Otherwise the database must be
        /// the selected paint line itself, matched by Part, and a null selection never matches.
        /// </summary>
        private bool AllOrSelectedPaintLine(IDatabase db, SelectedExpertOptions selections)
        {
            if (selections.AllPaintLines) 
                return true;
            var selectedPaintLines = GetSelectedPaintLines(selections);
            var firstPaintLine = selectedPaintLines.FirstOrDefault();
            return firstPaintLine != null && db.Part.Equals(firstPaintLine.Part);
        }

        /// <summary>
        /// Only single-type PaintLine databases that hold the product-line filter are queried;
        /// multi paint lines are skipped. Each is looked up with the fandeck's collection name, and
        /// every stage of the filter, including the base filter, is applied.
        /// </summary>
        private IEnumerable<FormulaDesignator> SearchFandeckForAllPaintLines(ColorCollectionListItem colorCollectionItem, string searchFilter, SelectedExpertOptions selections, object sender)
        {
            var formulaDesignators = new List<FormulaDesignator>();
            var backgroundWorker = sender as BackgroundWorker ?? new BackgroundWorker();
            foreach (var paintLine in selections.AvailablePaintLines)
            {
                if (paintLine.Type == EDatabaseType.PaintLine && DoesProductLineExistsInDatabase(paintLine, selections.ProductLineSearchFilter))
                {
                    if (backgroundWorker.CancellationPending)
                        return formulaDesignators;
                    formulaDesignators.AddRange(_galsaRio.LookupFormulaDesignatorsFor(colorCollectionItem.Database, paintLine,
                        searchFilter, selections.ProductLineSearchFilter, selections.CanSizeSearchFilter,
                        selections.BaseSearchFilter, colorCollectionItem.CollectionName, sender, NoDisabledProducts));
                }
            }
            return formulaDesignators;
        }
        
        /// <summary>
        /// The collection's own database, found by reference among the available lines, is read
        /// natively. Every other single-type PaintLine that holds the product line is searched
        /// using the collection's colours.
        /// </summary>
        private IEnumerable<FormulaDesignator> SearchPaintLineForAllPaintLines(ColorCollectionListItem ccItem, string searchFilter, SelectedExpertOptions selections, object sender)
        {
            var formulaDesignators = new List<FormulaDesignator>();
            var backgroundWorker = sender as BackgroundWorker ?? new BackgroundWorker();
            foreach (var paintLine in selections.AvailablePaintLines)
            {
                // This native branch runs without first checking for cancellation, so only the
                // as-fandeck lookups can be cut short.
                if (paintLine == ccItem.Database)
                {
                    formulaDesignators.AddRange(_galsaRio.LookupFormulaDesignatorsForPaintLine(ccItem.Database, ccItem.CollectionName, paintLine, searchFilter, selections.ProductLineSearchFilter, selections.CanSizeSearchFilter, selections.BaseSearchFilter, sender, NoDisabledProducts));
                }
                else if (paintLine.Type == EDatabaseType.PaintLine && DoesProductLineExistsInDatabase(paintLine, selections.ProductLineSearchFilter))
                {
                    if (backgroundWorker.CancellationPending)
                        return formulaDesignators;
                    formulaDesignators.AddRange(_galsaRio.LookupFormulaDesignatorsForPaintLineAsFandeck(ccItem.Database, ccItem.CollectionName, paintLine, searchFilter, selections.ProductLineSearchFilter, selections.CanSizeSearchFilter, selections.BaseSearchFilter, sender, NoDisabledProducts));
                }
            }
            return formulaDesignators;
        }

        /// <summary>
        /// Like SearchPaintLineForAllPaintLines, but for a formula book. Its own entry is read
        /// natively, with a null base filter and the book's name as the collection name. Other
        /// single-type paint lines that hold the product line are searched with the book's colours,
        /// and the fandeck list is passed along.
        /// </summary>
        private IEnumerable<FormulaDesignator> SearchFormulaBookForAllPaintLines(IDatabase database, string searchFilter,
            SelectedExpertOptions selections, object sender, IList<IDatabase> allFandecks)
        {
            var formulaDesignators = new List<FormulaDesignator>();
            var backgroundWorker = sender as BackgroundWorker ?? new BackgroundWorker();
            foreach (var paintLine in selections.AvailablePaintLines)
            {
                if (paintLine == database)
                {
                    formulaDesignators.AddRange(_galsaRio.LookupFormulaDesignatorsFor(database, database, searchFilter,
                                                                                       selections.ProductLineSearchFilter,
                                                                                       selections.CanSizeSearchFilter,
                                                                                       null, database.Name, sender, NoDisabledProducts));
                }
                else if (paintLine.Type == EDatabaseType.PaintLine && DoesProductLineExistsInDatabase(paintLine, selections.ProductLineSearchFilter))
                {
                    if (backgroundWorker.CancellationPending)
                        return formulaDesignators;
                    formulaDesignators.AddRange(_galsaRio.LookupFormulaDesignatorsForFormulaBookAsFandeck(database, paintLine,
                                                                                                           searchFilter,
                                                                                                           selections.ProductLineSearchFilter,
                                                                                                           selections.CanSizeSearchFilter,
                                                                                                           selections.BaseSearchFilter,
                                                                                                           sender, allFandecks, NoDisabledProducts));
                }
            }
            return formulaDesignators;
        }

        /// <summary>
        /// Fandecks are never treated as holding a product line. For any other database, an empty
        /// filter accepts the database, and a non-empty filter requires _galsaRio to report that
        /// product line.
        /// </summary>
        private bool DoesProductLineExistsInDatabase(IDatabase db, string productLineSearchFilter)
        {
            if(db.Type == EDatabaseType.Fandeck)
                return false;
            return StringUtils.IsEmpty(productLineSearchFilter) || _galsaRio.HasProductLine(db, productLineSearchFilter);
        }

        private IEnumerable<FormulaDesignator> SearchFormulaBook(IDatabase db, string searchFilter, SelectedExpertOptions selections, object sender, IList<IDatabase> allFandecks)
        {
            // A formula book is read natively, with its own name and a null base filter, unless
            // cross-paint-line lookup is on and the book is not the selected paint line. Equals is
            // used here, so an equal object that is not the same reference still counts.
            if (!_settingsWrapper.IsCrossPaintLinesLookup || Equals(db, selections.SelectedPaintLine))
                return _galsaRio.LookupFormulaDesignatorsFor(db, db, searchFilter, selections.ProductLineSearchFilter,
                                                              selections.CanSizeSearchFilter, null, db.Name, sender, NoDisabledProducts);
            // With cross-paint-line lookup on, the book's colours are searched in the selected
            // paint line, or in every available line through SearchFormulaBookForAllPaintLines.
            return !selections.AllPaintLines ? _galsaRio.LookupFormulaDesignatorsForFormulaBookAsFandeck(db, selections.SelectedPaintLine, searchFilter,
                                                                                                         selections.ProductLineSearchFilter, selections.CanSizeSearchFilter,
                                                                                                         selections.BaseSearchFilter, sender, allFandecks, NoDisabledProducts) :
                                           SearchFormulaBookForAllPaintLines(db, searchFilter, selections, sender, allFandecks);
        }

        private IEnumerable<FormulaDesignator> SearchPaintLine(ColorCollectionListItem ccItem, string searchFilter, SelectedExpertOptions selections, object sender)
        {
            // A paint line that is enabled in settings is read natively, with no base filter. A
            // disabled one is only used as a colour source for other paint lines.
            if (_settingsWrapper.EnabledPaintLines.Cast<string>().Contains(ccItem.Part))
            {
                return _galsaRio.LookupFormulaDesignatorsForPaintLine(ccItem.Database, ccItem.CollectionName, ccItem.Database, searchFilter,
                                                                       selections.ProductLineSearchFilter, selections.CanSizeSearchFilter, null,
                                                                       sender, NoDisabledProducts);
            }
            // A disabled multi paint line with a single selected paint line has its colours
            // searched in that paint line, with the base filter applied.
            if (!selections.AllPaintLines)
            {
                var paintLineDesignators = _galsaRio.LookupFormulaDesignatorsForPaintLineAsFandeck(ccItem.Database, ccItem.CollectionName,
                                                                                                    selections.SelectedPaintLine, searchFilter,
                                                                                                    selections.ProductLineSearchFilter,
                                                                                                    selections.CanSizeSearchFilter,
                                                                                                    selections.BaseSearchFilter, sender, NoDisabledProducts);
                return paintLineDesignators;
            }
            // With all paint lines selected, the fan-out also reads the collection natively if it
            // is itself one of the available paint lines.
            return SearchPaintLineForAllPaintLines(ccItem, searchFilter, selections, sender);
        }

        /// <summary>
        /// A fandeck has no formulas of its own, so its colours are always resolved against paint
        /// lines: the selected one, or every qualifying one when all are selected.
        /// </summary>
        private IEnumerable<FormulaDesignator> SearchFandeck(ColorCollectionListItem colorCollectionItem, string searchFilter, SelectedExpertOptions selections, object sender)
        {
            if (!selections.AllPaintLines)
            {
                var fandeckDesignators = _galsaRio.LookupFormulaDesignatorsFor(colorCollectionItem.Database,
                                                                                 selections.SelectedPaintLine, searchFilter,
                                                                                 selections.ProductLineSearchFilter,
                                                                                 selections.CanSizeSearchFilter,
                                                                                 selections.BaseSearchFilter, colorCollectionItem.CollectionName,
                                                                                 sender, NoDisabledProducts);
                return fandeckDesignators;
            }
            return SearchFandeckForAllPaintLines(colorCollectionItem, searchFilter, selections, sender);
        }

        /// <summary>
        /// Routes one collection by its database type without checking the enable flags or
        /// cross-lookup gates used by the all-collections path. Every type other than FormulaBook
        /// and PaintLineMulti, including a single PaintLine, goes to SearchFandeck.
        /// </summary>
        private IEnumerable<FormulaDesignator> SearchColorsForColorCollection(ColorCollectionListItem colorCollectionItem, string searchFilter, SelectedExpertOptions selections, object sender, IList<IDatabase> allFandecks)
        {
            switch (colorCollectionItem.Database.Type)
            {
                case EDatabaseType.FormulaBook:
                    return SearchFormulaBook(colorCollectionItem.Database, searchFilter, selections, sender, allFandecks);
                case EDatabaseType.PaintLineMulti:
                    return SearchPaintLine(colorCollectionItem, searchFilter, selections, sender);
                default:
                    return SearchFandeck(colorCollectionItem, searchFilter, selections, sender);
            }
        }

        /// <summary>
        /// Rejects null entries from the factory first, so the geometry filter is only asked about
        /// a database that was actually found.
        /// </summary>
        private bool IsLinkedPaintDatabaseAvailable(IDatabase linkedPaintDatabase)
        {
            return linkedPaintDatabase != null && _paintLineGeometryFilter.IsPaintDatabaseValid(linkedPaintDatabase, _settingsWrapper.CurrentlySelectedInstrument);
        }
    }
}
