/*
 * Connects the palette search menu to the lookup model helper once a linked paint line product has
 * been chosen. GetValidLinkedProductResults finds the candidate linked products and keeps those
 * whose paint line database supports the measured geometry, has the product and offers a matching
 * can size. LoadFormulationHelper then preselects the paint line, the product selections and the
 * can size in the helper, and records how many more product selections the paint line has than the
 * formula book. After that, every category index from the caller is shifted by that count before
 * reaching the helper. ResetFormulationHelper clears the helper and this state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using Dalmelor.LookupColor;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Linking;
using Dalmelor.Properties;
using SoldaTix.ProductLinks;
using GalsaRio;
using GalsaRio.CustomerFiles;
using SoldaTix.ProductOptions;

namespace Dalmelor.PaletteSearch
{
    public class PaletteFormulationHelper : IPaletteFormulationHelper
    {
        private readonly ILookupColorModelHelper _formulationOptionsHelper;
        private readonly IGalsaRio _galsaRio;
        private readonly IPaintLineFactory _paintLineFactory;
        private readonly ILinker _linker;
        private readonly ISettingsWrapper _settingsWrapper;

        /// <summary>
        /// Becomes true in LoadFormulationHelper and false again in ResetFormulationHelper. It
        /// gates the category queries below.
        /// </summary>
        private bool _isFormulationAvailable;
        /// <summary>
        /// Offset added to each caller category index before it goes to the helper. For example, a
        /// paint line product with 3 selections against a formula book with 1 gives 2, so caller
        /// index 2 becomes helper index 4.
        /// </summary>
        private int _additionalProductLineOptions;
        /// <summary>
        /// Set in LoadFormulationHelper and cleared in ResetFormulationHelper. GetSelectedProduct
        /// reads it.
        /// </summary>
        private ILinkProductResult _selectedLinkProductResult;

        public PaletteFormulationHelper(ILookupColorModelHelper formulationOptionsHelper, IGalsaRio galsaRio, IPaintLineFactory paintLineFactory, ILinker linker, ISettingsWrapper settingsWrapper)
        {
            _formulationOptionsHelper = formulationOptionsHelper;
            _galsaRio = galsaRio;
            _paintLineFactory = paintLineFactory;
            _linker = linker;
            _settingsWrapper = settingsWrapper;
        }

        public bool IsFormulationAvailable()
        {
            return _isFormulationAvailable;
        }

        /// <summary>
        /// Determines whether a category follows the specified one.
        /// </summary>
        /// <param name="currentIndex">Index of the current.</param>
        /// <returns></returns>
        public bool HasNextCategory(int currentIndex)
        {
            // Returns false before any formulation is loaded, whatever the index.
            return _isFormulationAvailable && _formulationOptionsHelper.HasNextCategory(currentIndex + _additionalProductLineOptions);
        }

        public void ResetFormulationHelper()
        {
            _formulationOptionsHelper.ResetAvailableOptionList();
            _formulationOptionsHelper.ResetModel();
            _isFormulationAvailable = false;
            _selectedLinkProductResult = null;
            _additionalProductLineOptions = 0;
        }

        public bool IsLastCategory(int currentCategoryIndex)
        {
            // With no formulation loaded this returns true, the opposite default to
            // HasNextCategory, so the menu treats the current category as the end.
            return !_isFormulationAvailable || _formulationOptionsHelper.IsLastCategory(currentCategoryIndex + _additionalProductLineOptions);
        }

        public bool AutoIncrementForAutoBaseSelection(int currentIndex)
        {
            // Only when a formulation is loaded, the setting is on and the shifted index is the
            // base step, this writes the auto base choice and returns true so the caller can skip
            // ahead. Otherwise nothing changes and the result is false.
            if (_isFormulationAvailable
                && _settingsWrapper.UseAutoBaseSelection
                && _formulationOptionsHelper.IsBaseSelectionStep(currentIndex + _additionalProductLineOptions))
            {
                _formulationOptionsHelper.SetSelectedChoiceForOption(currentIndex + _additionalProductLineOptions, Strings.AutoBaseSelect);
                return true;
            }

            return false;
        }

        public bool AutoIncrementForAutoIlluminantSelection(int currentIndex)
        {
            // Same pattern as the base step, for the illuminant step and its auto choice.
            if (_isFormulationAvailable
                && _settingsWrapper.UseAutoIlluminantSelection
                && _formulationOptionsHelper.IsIlluminantSelectionStep(currentIndex + _additionalProductLineOptions))
            {
                _formulationOptionsHelper.SetSelectedChoiceForOption(currentIndex + _additionalProductLineOptions, Strings.AutoIlluminantSelect);
                return true;
            }

            return false;
        }

        public void ReloadAvailableOptionList()
        {
            _formulationOptionsHelper.ReloadAvailableOptionList();
        }

        public IEnumerable<string> GetAdditionalAvailableCategories()
        {
            var additionalCategories = new List<string>();
            var availableCategories = _formulationOptionsHelper.GetAvailableCategories();
            var canSizeIndex = _formulationOptionsHelper.GetCanSizeIndex();
            // Copies the categories from the can size index to the end of the list. For example,
            // [A, B, C, D] with index 2 gives [C, D]. An index of 0 or below gives an empty list.
            if (canSizeIndex > 0)
            {
                for (var i = canSizeIndex; i < availableCategories.Count; ++i)
                {
                    additionalCategories.Add(availableCategories[i]);
                }
            }
            return additionalCategories;
        }

        public IList<ILinkProductResult> GetValidLinkedProductResults(IDatabase selectedFormulaBook, IList<string> formulaBookProductLineSelections, IEnumerable<EGeometry> measuredGeometry, ICanSize selectedCanSize)
        {
            IEnumerable<ILinkProductResult> linkedDatabaseNames;
            // Formula books resolve their linked products through the linker. Paint lines turn
            // their own selections into results. Any other database type throws
            // ApplicationException.
            switch (selectedFormulaBook.Type)
            {
                case EDatabaseType.eFormulaBook:
                    linkedDatabaseNames = GetLinkedPaintLineProductNames(selectedFormulaBook, formulaBookProductLineSelections);
                    break;
                case EDatabaseType.PaintLine:
                    linkedDatabaseNames = GetLinkedProductNamesForPaintLine(selectedFormulaBook, formulaBookProductLineSelections);
                    break;
                default:
                    throw new System.ApplicationException("Database Type " + selectedFormulaBook.Type + " does not support product links");
            }


            return FilterPaintLinesForCorrectGeometry(linkedDatabaseNames, measuredGeometry, selectedCanSize);
        }

        public void LoadFormulationHelper(ILinkProductResult linkProductResult, IList<string> formulaBookProductLineSelections, GlossValue measuredGloss, IEnumerable<EGeometry> supportedGeometries, ICanSize formulaBookCanSize)
        {
            // The order matters here: the result and the offset are stored first, the measurement
            // is flagged, and then helper categories are filled in ascending order.
            _selectedLinkProductResult = linkProductResult;

            var paintLineDatabase = _paintLineFactory.FindDatabaseForID(linkProductResult.LinkedDatabasePartNumber);
            var paintLineProductSelections = _galsaRio.GetSelectionsForProductName(paintLineDatabase, linkProductResult.LinkedProductName);
            var paintLineCanSize = GetMatchingCanSize(paintLineDatabase, formulaBookCanSize);

            _isFormulationAvailable = true;
            // For example, 4 paint line selections against 3 formula book selections gives an
            // offset of 1. The value is negative if the formula book has more.
            _additionalProductLineOptions = paintLineProductSelections.Count - formulaBookProductLineSelections.Count;

            _formulationOptionsHelper.SetCustomMatchMeasurementTaken(true, measuredGloss, supportedGeometries);

            // Category 1 takes the paint line. Categories 2 to n+1 take the n product selections,
            // and n+2 takes the can size; for example, 2 selections fill 2 and 3, then the can
            // size goes in 4. These are helper indices, so no offset is added. The choices for
            // each category are fetched before its selection is set.
            _formulationOptionsHelper.GetChoicesForCategory(1);
            var paintLineSelection = _formulationOptionsHelper.GetPaintLineSelectionForDatabase(paintLineDatabase);
            _formulationOptionsHelper.SetSelectedChoiceForOption(1, paintLineSelection);

            for (var i = 0; i < paintLineProductSelections.Count; ++i)
            {
                _formulationOptionsHelper.GetChoicesForCategory(2 + i);
                _formulationOptionsHelper.SetSelectedChoiceForOption(2 + i, paintLineProductSelections[i]);
            }

            var lastIndex = paintLineProductSelections.Count + 2;
            _formulationOptionsHelper.GetChoicesForCategory(lastIndex);
            _formulationOptionsHelper.SetSelectedChoiceForOption(lastIndex, paintLineCanSize.Name);
        }

        /// <summary>
        /// Uses linkedPaintLineProductNames to verify a paint line database exists and has the correct values
        /// Also checks if the paint line database supports the measured geometry
        /// Returns a collection that contains only the correct linkedPaintLineProductNames
        /// </summary>
        /// <param name="linkedPaintLineProductNames"></param>
        /// <param name="measurementGeometry"></param>
        /// <returns></returns>
        private List<ILinkProductResult> FilterPaintLinesForCorrectGeometry(IEnumerable<ILinkProductResult> linkedPaintLineProductNames, IEnumerable<EGeometry> measurementGeometry, ICanSize formulaBookCanSize)
        {
            // Each link's paint line database is looked up by part number. Because &&
            // short-circuits, a database that is not found fails the geometry check and is never
            // passed to the product or can size checks.
            return linkedPaintLineProductNames.Select(linkProductResult => new
                               {
                                   linkProductResult,
                                   database = _paintLineFactory.FindDatabaseForID(linkProductResult.LinkedDatabasePartNumber)
                               }).Where(x => IsDatabaseGeometrySupported(x.database, measurementGeometry) && HasMatchingProductName(x.database, x.linkProductResult) && HasMatchingCanSize(x.database, formulaBookCanSize)).Select(x => x.linkProductResult).ToList();
        }

        private bool HasMatchingProductName(IDatabase database, ILinkProductResult linkProductResult)
        {
            // A product name matches when GalsaRio returns at least one selection for it in that
            // database.
            return _galsaRio.GetSelectionsForProductName(database, linkProductResult.LinkedProductName).Count > 0;
        }

        private bool HasMatchingCanSize(IDatabase database, ICanSize selectedCanSize)
        {
            return GetMatchingCanSize(database, selectedCanSize) != null;
        }

        private static bool IsDatabaseGeometrySupported(IDatabase database, IEnumerable<EGeometry> supportMeasurementGeometries)
        {
            // A missing database or a missing geometry list rejects the link.
            if (database == null || supportMeasurementGeometries == null) return false;

            // EGeometry.None in the list accepts any database. Otherwise the database must carry
            // the flag for a measured geometry; for example, a list holding only Geometry045
            // rejects a database that is only a sphere database.
            if (
                supportMeasurementGeometries.Contains(EGeometry.None) ||
                (
                    supportMeasurementGeometries.Contains(EGeometry.Geometry045) && database.IsAlraLio045Database) ||
                (
                    supportMeasurementGeometries.Contains(EGeometry.GeometrySphereIncluded) && database.IsAlraLioSphereDatabase) ||
                (
                    supportMeasurementGeometries.Contains(EGeometry.GeometrySphereColorgen) && database.IsColorgenSphereDatabase
                )
                )
            {
                return true;
            }

            return false;
        }

        private ICanSize GetMatchingCanSize(IDatabase paintDatabase, ICanSize formulaBookCanSize)
        {
            // Takes the first can size that CanSize.IsSameVolume judges equal in volume to the
            // formula book's, or null when none is.
            var canSize = from c in _galsaRio.GetCanSizesFor(paintDatabase)
                          where CanSize.IsSameVolume(c.Volume, formulaBookCanSize.Volume)
                          select c;

            if (canSize.Any())
                return canSize.First();

            return null;
        }

        private IEnumerable<ILinkProductResult> GetLinkedPaintLineProductNames(IDatabase selectedFormulaBook, IList<string> formulaBookProductLineSelections)
        {
            // When the formula book's path has no linked paint database part numbers, an empty
            // list is returned without resolving a product name.
            if (_linker.GetLinkedPaintDatabasePartNumbersForFormulaBook(selectedFormulaBook.Path).Count <= 0)
            {
                return new List<ILinkProductResult>();
            }

            // The formula book selections are turned into a product name, and the linker maps that
            // name to its linked products.
            var product = _galsaRio.GetProductNameForSelections(selectedFormulaBook, formulaBookProductLineSelections);
            return _linker.GetLinkedProductsFromFormulaBook(selectedFormulaBook, product);
        }

        private IEnumerable<ILinkProductResult> GetLinkedProductNamesForPaintLine(IDatabase selectedPaintLine, IEnumerable<string> paintLineProductLineSelections)
        {
            var productNames = new List<ILinkProductResult>();

            // A paint line that does not support formulation yields no results.
            if(!_galsaRio.PaintLineSupportsFormulation(selectedPaintLine))
            {
                return productNames;
            }

            foreach (var productLineSelection in paintLineProductLineSelections)
            {
                // Each selection becomes one result, carrying the paint line part number and that
                // selection string for both remaining arguments.
                productNames.Add(new LinkProductResult(selectedPaintLine.Part, productLineSelection, productLineSelection));
            }

            return productNames;
        }

        /// <summary>
        /// This method and the four below it add the offset to the caller's index before
        /// forwarding. With an offset of 2, caller index 3 reaches the helper as 5.
        /// </summary>
        public string GetTitleForCategory(int selectedCategoryIndex)
        {
            return _formulationOptionsHelper.GetTitleForSelectedCategory(selectedCategoryIndex + _additionalProductLineOptions);
        }

        public string GetInstructionsForCategory(int selectedCategoryIndex)
        {
            return _formulationOptionsHelper.GetInstructionsForCategory(selectedCategoryIndex + _additionalProductLineOptions);
        }

        public System.Collections.ObjectModel.ObservableCollection<string> GetChoicesForCategory(int selectedCategoryIndex)
        {
            return _formulationOptionsHelper.GetChoicesForCategory(selectedCategoryIndex + _additionalProductLineOptions);
        }

        public void SetSelectedChoiceForOption(int selectedCategoryIndex, string selectedChoice)
        {
            _formulationOptionsHelper.SetSelectedChoiceForOption(
                selectedCategoryIndex + _additionalProductLineOptions, selectedChoice);
        }

        public string GetSelectedChoiceForOption(int selectedCategoryIndex)
        {
            return _formulationOptionsHelper.GetSelectedChoiceForOption(
                selectedCategoryIndex + _additionalProductLineOptions);
        }

        /// <summary>
        /// Forwards directly, with no index shift.
        /// </summary>
        public void GenerateFormulas(ReflectanceSet measuredReflectanceSet, IColorCollectionItem selectedItem)
        {
            _formulationOptionsHelper.GenerateFormulas(measuredReflectanceSet, selectedItem);
        }

        public List<IFormulaColorItem> GetGeneratedFormulas(IColorCollectionItem selectedItem)
        {
            return _formulationOptionsHelper.GetGeneratedFormulas(selectedItem);
        }

        public IDatabase GetSelectedPaintLine()
        {
            return _formulationOptionsHelper.GetSelectedPaintDatabase();
        }

        public string GetSelectedProduct()
        {
            // Requires a prior LoadFormulationHelper. Before that, or after
            // ResetFormulationHelper, the stored result is null.
            return _selectedLinkProductResult.LinkedProductName;
        }
    }
}
