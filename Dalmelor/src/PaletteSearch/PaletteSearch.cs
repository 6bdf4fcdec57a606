/*
 * Finds the stored colours closest to a measured Lab value. Each public search sends every chosen
 * collection through GetPaletteSearchResultsForColorCollectionItem, which picks one of two paths:
 * the paint line path compares each colour's own reflectances, and the formula book path compares
 * the linked fandeck colours and then maps the hits back to formula book entries. Both paths turn
 * reflectances into Lab under the illuminant/observer from IPaletteSearchHelper, score them with
 * the delta E function chosen in settings, drop anything above the acceptable threshold, and keep
 * the first few after sorting. Results are then merged, sorted and trimmed again, and finally
 * turned into display items or matched against formula designators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using ColorLibWrapper.ColorSpace;
using RaimaNet.Dao;
using SoldaTix;
using Dalmelor.Housekeeping.ColorMatch;
using SoldaTix.Fandeck;
using SoldaTix.Linking;
using SoldaTix.Utility;
using GalsaRio;

namespace Dalmelor.PaletteSearch
{
    class PaletteSearch : IPaletteSearch
    {
        /// <summary>
        /// Cap on the results kept per collection and on the merged list; the formula-restricted
        /// search applies it to matched results instead.
        /// </summary>
        const int MaxResults = 3;

        private readonly ColorLib _colorLib;
        private readonly IColorMath _colorLib16;
        private readonly IDaoFactory _daoFactory;
        private readonly ILinker _linker;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IPaletteSearchHelper _paletteSearchHelper;
        /// <summary>
        /// Format string filled by CreateFormattedDeltaE, with the quality label as argument 0 and
        /// the formatted DE as argument 1.
        /// </summary>
        private readonly string _matchQualityString;
        private readonly string _matchExcellentString;
        private readonly string _matchGoodString;
        private readonly string _matchAcceptableString;

        public PaletteSearch(IDaoFactory daoFactory, ILinker linker, ColorLib colorLib, IColorMath colorLib16, ISettingsWrapper settingsWrapper, IPaletteSearchHelper paletteSearchHelper)
        {
            _daoFactory = daoFactory;
            _linker = linker;
            _colorLib = colorLib;
            _colorLib16 = colorLib16;
            _settingsWrapper = settingsWrapper;
            _paletteSearchHelper = paletteSearchHelper;
            // The resource strings are read once at construction and reused for every result this
            // instance formats.
            _matchQualityString = Properties.Strings.MatchQualityDEDescription;
            _matchExcellentString = Properties.Strings.PaletteSearchQualityExcellent;
            _matchGoodString = Properties.Strings.PaletteSearchQualityGood;
            _matchAcceptableString = Properties.Strings.PaletteSearchQualtiyAcceptable;
        }

        /// <summary>
        /// Search the database for colors that match a measurment.
        /// </summary>
        public List<IColorCollectionItem> DoPaletteSearch(ColorCollectionListItem colorCollection, EPaletteSearchIllumiantSelection illuminantSelection,
            Lab measurement, EGeometry measurementGeometry)
        {
            Log.Info(String.Format("Performing Palette Search Measurement [{0}], Geometry [{2}] and Illuminant {1}", measurement, illuminantSelection, measurementGeometry));
            Log.Info(String.Format("Searching Database [{0}] and Color Collection [{1}]", colorCollection.Part, colorCollection.CollectionName));

            // Only one collection is searched here, so the list it returns is already sorted and
            // trimmed to MaxResults by the per-type search.
            var paletteSearchResults = GetPaletteSearchResultsForColorCollectionItem(colorCollection, illuminantSelection, measurement, measurementGeometry);

            LogPaletteSearchResults(paletteSearchResults);

             return paletteSearchResults.Select(CreateNewColorItemFromColorItemDEResult).ToList();
        }

        /// <summary>
        /// Search the databases for colors that match a measurment.
        /// </summary>
        public List<IColorCollectionItem> DoPaletteSearch(IList<ColorCollectionListItem> colorCollectionListItems, EPaletteSearchIllumiantSelection illuminantSelection,
            Lab measurement, EGeometry measurementGeometry)
        {
            Log.Info(String.Format("Performing Palette Search Measurement [{0}], Geometry [{2}] and Illuminant {1}", measurement, illuminantSelection, measurementGeometry));

            var results = new List<ColorItemDEResult>();
            foreach (var colorCollectionListItem in colorCollectionListItems)
            {
                Log.Info(String.Format("Searching Database [{0}] and Color Collection [{1}]", colorCollectionListItem.Part, colorCollectionListItem.CollectionName));
                results.AddRange(GetPaletteSearchResultsForColorCollectionItem(colorCollectionListItem, illuminantSelection, measurement, measurementGeometry));
            }
            // Each collection contributes up to MaxResults entries, so the merged list is sorted
            // again to bring the best across all collections to the front and is then cut back to
            // MaxResults. Example: three collections giving three results each yield nine, of
            // which the first three after sorting remain.
            results.Sort();
            if (results.Count > MaxResults)
            {
                results.RemoveRange(MaxResults, results.Count - MaxResults);
            }

            LogPaletteSearchResults(results);

            return results.Select(CreateNewColorItemFromColorItemDEResult).ToList();
        }

        /// <summary>
        /// Search the databases for colors that match a measurment.  This also restricts the matches to a set of available formulas.
        /// </summary>
        public IList<FormulaDesignator> DoPaletteSearch(IEnumerable<ColorCollectionListItem> colorCollectionItems, IList<FormulaDesignator> availableFormulas, EPaletteSearchIllumiantSelection illuminantSelection,
            Lab measurement, EGeometry measurementGeometry)
        {
            Log.Info(String.Format("Performing Palette Search Measurement [{0}] and Illuminant {1} and specific product selections", measurement, illuminantSelection));

            var results = new List<ColorItemDEResult>();
            foreach (var colorCollectionListItem in colorCollectionItems)
            {
                Log.Info(String.Format("Searching Database [{0}]", colorCollectionListItem.Database.Part));
                // int.MaxValue turns off per-collection trimming, because a close colour that is
                // absent from availableFormulas must not push out a farther one that is available.
                results.AddRange(GetPaletteSearchResultsForColorCollectionItem(colorCollectionListItem, illuminantSelection, measurement, measurementGeometry, int.MaxValue));
            }
            results.Sort();

            var retFormulas = new List<FormulaDesignator>();
            int count = 0;
            // Walks the sorted results until MaxResults of them have matched. A result counts once
            // even if several designators share its name and number, so retFormulas can hold more
            // than MaxResults entries. Results with no matching designator are skipped without
            // counting. Example: for results R1 to R4 where only R2 and R4 match, two designators
            // are returned.
            foreach (var result in results)
            {
                if (count >= MaxResults) break;
                bool ok = false;
                foreach (var formula in availableFormulas)
                {
                    if (result.ColorItem.Name == formula.Name && result.ColorItem.Number == formula.Number)
                    {
                        ok = true;
                        // The new designator takes its colour and DE from the search result and
                        // everything else from the available formula; ProductLine is passed in two
                        // argument positions.
                        retFormulas.Add(new FormulaDesignator(formula.Name, formula.Number, result.ColorItem.Color, formula.ColorCollection, formula.ProductLine, 
                            formula.CanSize, formula.ColorCollectionDatabaseType, formula.PaintLine, result.DE, formula.ProductLine, formula.AvailableBases, formula.ColorCollectionName));
                    }
                }
                if (ok)
                {
                    count++;
                }
            }

            LogPaletteSearchResults(retFormulas);

            return retFormulas;
        }

        /// <summary>
        /// Sends each collection to the search for its database type, which keeps its closest
        /// maxResults colours. Any type other than FormulaBook or PaintLine is logged and throws.
        /// </summary>
        IEnumerable<ColorItemDEResult> GetPaletteSearchResultsForColorCollectionItem(ColorCollectionListItem colorCollection, EPaletteSearchIllumiantSelection illuminantSelection,
            Lab measurement, EGeometry measurementGeometry, int maxResults = MaxResults)
        {
            var collectionType = colorCollection.Database.Type;

            switch (collectionType)
            {
                case EDatabaseType.FormulaBook:
                    return GetFormulaBookPaletteSearchResults(colorCollection.Database, illuminantSelection, measurement, measurementGeometry, maxResults);
                case EDatabaseType.PaintLine:
                    return GetPaintLinePaletteSearchResults(colorCollection, illuminantSelection, measurement, measurementGeometry, maxResults);
                default:
                    string err = String.Format("The database [{0}] is a database type[{1}] and does not directly support Palette Search (Color Match Search)", colorCollection.CollectionName, colorCollection.Database.Type);
                    Log.Error(err);
                    throw new ApplicationException(err);
            }
        }

        /// <summary>
        /// Logs designator results, including the displayed product line and the DE stored on each
        /// designator.
        /// </summary>
        static void LogPaletteSearchResults(ICollection<FormulaDesignator> results)
        {
            Log.Info(String.Format("Palette Search completed with {0} results", results.Count));
                foreach (var result in results)
                {
                    Log.Info(String.Format("Result: Name[{0}] Number[{1}] Part[{2}] Product[{3}] DE[{4}]", result.Name, result.Number, result.ColorCollection.Part, result.DisplayedProductLine, result.PaletteSearchDeltaE));
                }
            }
        /// <summary>
        /// Count() enumerates the sequence and the foreach enumerates it a second time; every
        /// caller here passes a List.
        /// </summary>
        static void LogPaletteSearchResults(IEnumerable<ColorItemDEResult> results)
        {
            Log.Info(String.Format("Palette Search completed with {0} results", results.Count()));
            foreach (var result in results)
            {
                Log.Info(String.Format("Result: Name[{0}] Number[{1}] Part[{2}] DE[{3}]", result.ColorItem.Name, result.ColorItem.Number, result.Database.Part, result.DE));
            }
        }

        IEnumerable<ColorItemDEResult> GetFormulaBookPaletteSearchResults(IDatabase formulaBook, EPaletteSearchIllumiantSelection illuminantSelection, Lab measurement, EGeometry measurementGeometry, int maxResults)
        {
            // Get all colorItems on the book - fandeck results will be filtered down to the matching items
            var colorItems = new List<IColorItem>(_daoFactory.CreateFormulaBookDao().GetColorsItemsForFormulaBook(formulaBook, ""));
            // Fandeck hits are sorted and trimmed before mapping, so maxResults limits fandeck
            // hits rather than formula book entries. One fandeck colour linked to several entries
            // in this book can therefore yield more than maxResults results.
            var fandeckResults = GetFandeckResultsForAFormulaBook(formulaBook, illuminantSelection, measurement, measurementGeometry);
            // Sort and take the top X items
            fandeckResults.Sort();
            if (fandeckResults.Count > maxResults)
            {
                fandeckResults.RemoveRange(maxResults, fandeckResults.Count - maxResults);
            }
            // Get the actual color items from the fandeck results.  Formula books need to contain the formula string.
            return FindMatchingFormulaBookEntriesForFandeckResults(formulaBook, fandeckResults, colorItems);
        }

        IEnumerable<ColorItemDEResult> GetPaintLinePaletteSearchResults(ColorCollectionListItem colorCollection, EPaletteSearchIllumiantSelection illuminantSelection, 
            Lab measurement, EGeometry measurementGeometry, int maxResults)
        {
            // Loads the colours of the named collection only; the threshold filter is applied in
            // ComparePaintLineColorsToMeasurement.
            var colorItems = _daoFactory.CreatePaintLineDao().GetColorItemsForColorCollection(colorCollection.Database, colorCollection.CollectionName);
            var result = ComparePaintLineColorsToMeasurement(colorItems, illuminantSelection, measurement, colorCollection.Database, measurementGeometry);
            // Remove all but the cloest 3
            result.Sort();
            if (result.Count > maxResults)
            {
                result.RemoveRange(maxResults, result.Count - maxResults);
            }
            return result;
        }

        private List<ColorItemDEResult> GetFandeckResultsForAFormulaBook(IDatabase formulaBook, EPaletteSearchIllumiantSelection illuminantSelection, Lab measurement, EGeometry measurementGeometry)
        {
            // Any database type other than FormulaBook or PaintLine throws before the linker is
            // queried.
            if (formulaBook.Type != EDatabaseType.FormulaBook && formulaBook.Type != EDatabaseType.PaintLine)
            {
                throw new ApplicationException(String.Format("The database [{0}] is not valid for Color Search because it is of type [{1}]", formulaBook.Part, formulaBook.Type));
            }

            // Get all fandecks platform linked to the formula book.  If not linked to the formula book, we ignore them.
            var fandecksValidForLink = _linker.GetFandecksLinkedToFormulaBook(_daoFactory.CreateRaimaDao().FandeckDatabaseList, formulaBook);

            // Compare each color item in the fandeck to the measurement.
            var result = CompareFandeckColorsToMeasurement(fandecksValidForLink, _daoFactory.CreateFandeckDao(), illuminantSelection, measurement, measurementGeometry);
            return result;
        }

        /// <summary>
        /// Maps a scored colour to a display item. Both part number fields come from the result's
        /// Database, which is the formula book for formula book hits and the paint line database
        /// for paint line hits. An empty Color is shown as white in HexColor, and can size, volume
        /// and product are left blank.
        /// </summary>
        IColorCollectionItem CreateNewColorItemFromColorItemDEResult(ColorItemDEResult colorItemDEResult)
        {
            return new ColorCollectionItem
            {
                Name = colorItemDEResult.ColorItem.Name,
                Number = colorItemDEResult.ColorItem.Number,
                Color = colorItemDEResult.ColorItem.Color,
                LCh = colorItemDEResult.ColorItem.LCh,
                HexColor = colorItemDEResult.ColorItem.Color == System.Drawing.Color.Empty ? System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.White) : System.Drawing.ColorTranslator.ToHtml(colorItemDEResult.ColorItem.Color),
                ColorSwatchVisible = ColorCollectionItem.GetColorSwatchVisibility(colorItemDEResult.ColorItem.Color),
                ColorCollection = colorItemDEResult.ColorItem.ColorCollection,
                ColorCollectionPartNumber = colorItemDEResult.Database.Part,
                ColorCollectionDatabaseType = colorItemDEResult.ColorItem.ColorCollectionDatabaseType,
                PaintDatabase = colorItemDEResult.Database.Name,
                PaintDatabasePartNumber = colorItemDEResult.Database.Part,
                CanSize = string.Empty,
                CanVolume = 0.0,
                DEVisible = System.Windows.Visibility.Visible,
                FormattedDE = CreateFormattedDeltaE(colorItemDEResult.DE, true),
                DE = colorItemDEResult.DE,
                MatchQuality = MatchQualityFromDE(colorItemDEResult.DE),
                Product = String.Empty
            };
        }

        /// <summary>
        /// Returns an empty string when DE is hidden. Otherwise the ".00" format rounds to two
        /// decimals and drops the leading zero below 1: DE 0.456 gives ".46" and 1.234 gives
        /// "1.23". That text goes into the resource format together with the quality label.
        /// </summary>
        public string CreateFormattedDeltaE(double deltaE, bool isDEVisible)
        {
            if (!isDEVisible) return "";
            return String.Format(_matchQualityString, MatchQualityFromDE(deltaE), deltaE.ToString(".00"));
        }

        public List<EGeometry> GetAvailableGeometriesForFandeck(IDatabase database)
        {
            return _daoFactory.CreateFandeckDao().GetAvailableGeometriesForFandeck(database);
        }

        /// <summary>
        /// Thresholds are checked from the tightest upward, each with a strict less-than. If
        /// settings held 1, 2 and 3, DE 0.9 gives excellent, 1.5 gives good, 2.99 gives acceptable
        /// and 3.0 gives an empty label. The searches keep results whose DE equals the acceptable
        /// threshold, so those results carry an empty label.
        /// </summary>
        private string MatchQualityFromDE(double de)
        {
            if (de < _settingsWrapper.PaletteSearchSearchQualityExcellent)
            {
                return _matchExcellentString;
            }
            if (de < _settingsWrapper.PaletteSearchSearchQualityGood)
            {
                return _matchGoodString;
            }
            if (de < _settingsWrapper.PaletteSearchSearchQualityAcceptable)
            {
                return _matchAcceptableString;
            }
            return "";
        }

        /// <summary>
        /// For each fandeck hit, asks the linker for the formula book colours linked to that
        /// fandeck colour and keeps only links whose ID equals this book's Part. For each such link
        /// it finds the book entry with the link's Name and LinkToNumber, and First throws if the
        /// book has none. The entry's Color is set to the fandeck colour, and the result keeps the
        /// fandeck DE with the formula book as its database.
        /// </summary>
        private IEnumerable<ColorItemDEResult> FindMatchingFormulaBookEntriesForFandeckResults(IDatabase formulaBook, IEnumerable<ColorItemDEResult> fandeckResults, IEnumerable<IColorItem> formulaBookColorItems)
        {
            var results = new List<ColorItemDEResult>();
            foreach (var fandeckResult in fandeckResults)
            {
                foreach (var linkedFormulaBookFormula in from linkedFormulaBookFormula in _linker.GetLinkedFormulaBookColorsFromFandeck(fandeckResult.Database, fandeckResult.ColorItem) where linkedFormulaBookFormula.ID.Equals(formulaBook.Part) select linkedFormulaBookFormula)
                {
                    var colorItem = (from f in formulaBookColorItems where (f.Name.Equals(linkedFormulaBookFormula.Name) && f.Number.Equals(linkedFormulaBookFormula.LinkToNumber)) select f).First();
                    colorItem.Color = fandeckResult.ColorItem.Color;
                    results.Add(new ColorItemDEResult(colorItem, fandeckResult.DE, formulaBook));
                }
            }
            return results;
        }

        private List<ColorItemDEResult> CompareFandeckColorsToMeasurement(IEnumerable<IDatabase> fandeckList, IFandeckDao fandeckDao, EPaletteSearchIllumiantSelection paletteSearchIlluminantSelection, Lab measurement, EGeometry measurementGeometry)
        {
            var result = new List<ColorItemDEResult>();
            // Every fandeck colour is converted under this single illuminant/observer, chosen from
            // the caller's selection.
            var illumObs = _paletteSearchHelper.GetPaletteSearchIllumObserver(paletteSearchIlluminantSelection);

            const double maxDE = 1000.0;
            // bestMatch tracks the lowest DE seen, kept or rejected, and is used only for the
            // warning below. It starts at maxDE, so the warning is skipped when nothing was
            // scored.
            double bestMatch = maxDE;
            foreach (var fandeck in fandeckList)
            {
                var colorItems = fandeckDao.GetColorItemsForFandeckBook(fandeck, fandeck.Name);
                var formulaInfo = fandeckDao.GetFandeckColorsForFandeck(fandeck);
                foreach (var fandeckItem in colorItems)
                {
                    // First pairs the listed item with its reflectance record by name and number,
                    // and throws if the fandeck has no such record. Items without reflectances for
                    // the measurement geometry are skipped.
                    var reflSet = formulaInfo.First(color => color.Name == fandeckItem.Name && color.Number == fandeckItem.Number).GetReflectanceSet();
                    if (reflSet.HasReflectances(measurementGeometry))
                    {
                        var refls = reflSet.GetReflectances(measurementGeometry);
                        // We need 32 bit reflectances to convert to a Lab value for CalcDELittleCMC32
                        if (refls.Length != 31)
                        {
                            // Any length other than 31 goes through the 16-to-32 interpolation
                            // here, whereas the paint line path interpolates only length 16.
                            refls = ReflectanceConversion.Interpolate16To32(refls);
                        }

                        var xyz = _colorLib.ReflToXYZ(refls, illumObs);
                        var lab = _colorLib.XYZtoCIELab(xyz, illumObs);

                        // The DE formula is the settings value cast to EDeltaEType. Rounding to
                        // four decimals means the threshold check and the later sort both see the
                        // rounded value.
                        var deVal = Math.Round(_colorLib.CalculateDE(lab, measurement, (EDeltaEType)_settingsWrapper.PaletteSearchDifferenceFunction), 4);
                        if (deVal < bestMatch)
                        {
                            bestMatch = deVal;
                        }
                        // The threshold is inclusive: a DE exactly equal to the acceptable setting
                        // is kept.
                        if (deVal <= _settingsWrapper.PaletteSearchSearchQualityAcceptable)
                        {
                            result.Add(new ColorItemDEResult(fandeckItem, deVal, fandeck));
                        }
                    }
                }
            }
            // Warns only when colours were scored but every one exceeded the threshold; bestMatch
            // then holds the lowest DE among them.
            if (result.Count < 1 && bestMatch < maxDE)
            {
                Log.Warn(String.Format("Palette Search failed to find any valid colors for this measurement.  The closest color had a delta E of '{0}'", bestMatch));
            }

            return result;
        }

        bool IsEnabledColorCollection(IDatabase fandeck, string collection)
        {
            // A settings entry is either a bare part number, matched against the fandeck's own
            // Part, or "part\ncollection". The second form matches when the collection name equals
            // the text after the newline and the part is among the fandeck's linked part numbers.
            // An entry starting with a newline has index 0 and is compared whole to Part. Example:
            // "P1\nReds" matches collection "Reds" on a fandeck linked to P1.
            return _settingsWrapper.EnabledColorCollectionColors.Cast<string>().ToList().Any(s =>
            {
                var i = s.IndexOf('\n');
                if (i > 0)
                {
                    var partNumber = s.Substring(0, i);
                    var thisCollection = s.Substring(i + 1);
                    if (collection == thisCollection && fandeck.LinkedDatabasePartNumbers.Contains(partNumber))
                    {
                        return true;
                    }
                }
                else if (fandeck.Part == s)
                {
                    return true;
                }
                return false;
            });
        }

        private List<ColorItemDEResult> ComparePaintLineColorsToMeasurement(IEnumerable<IColorItem> colorItems, EPaletteSearchIllumiantSelection paletteSearchIlluminantSelection, 
            Lab measurement, IDatabase paintLineDatabase, EGeometry measurementGeometry)
        {
            var result = new List<ColorItemDEResult>();
            var illumObs = _paletteSearchHelper.GetPaletteSearchIllumObserver(paletteSearchIlluminantSelection);

            const double maxDE = 1000.0;
            double bestMatch = maxDE;
            
            foreach (var colorItem in colorItems)
            {
                // Items with null reflectances, or none for the measurement geometry, are skipped
                // and do not affect bestMatch.
                if (colorItem.Reflectances != null && colorItem.Reflectances.HasReflectances(measurementGeometry))
                {
                    var refls = colorItem.Reflectances.GetReflectances(measurementGeometry);
                    Lab lab;
                    // 16-point data is interpolated to 31 points first. Every other length goes
                    // straight through ColorLib. Both paths produce Lab under the same illuminant
                    // and observer.
                    if (refls.Length == 16)
                    {
                        var xyz = _colorLib.ReflToXYZ(ReflectanceConversion.Interpolate16To32(refls), illumObs);
                        lab = _colorLib.XYZtoCIELab(xyz, illumObs);
                    }
                    else
                    {
                        lab = _colorLib.ReflToCIELab(refls, illumObs);
                    }

                    // Uses the same rounding, inclusive threshold and best-match tracking as the
                    // fandeck comparison, with every result tied to the paint line database.
                    var deVal = Math.Round(_colorLib.CalculateDE(lab, measurement, (EDeltaEType)_settingsWrapper.PaletteSearchDifferenceFunction), 4);
                    if (deVal < bestMatch)
                    {
                        bestMatch = deVal;
                    }
                    if (deVal <= _settingsWrapper.PaletteSearchSearchQualityAcceptable)
                    {
                        result.Add(new ColorItemDEResult(colorItem, deVal, paintLineDatabase));
                    }
                }
            }
            if (result.Count < 1 && bestMatch < maxDE)
            {
                Log.Warn(String.Format("Palette Search failed to find any valid colors for this measurement.  The closest color had a delta E of '{0}'", bestMatch));
            }
            return result;
        }

        /// <summary>
        /// One logger shared by the static and instance methods of this class.
        /// </summary>
        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(PaletteSearch));
    }
}
