/*
 * Cleans a parsed CxF3 paint line and its IFS files before conversion, removing records that
 * cannot be used and counting each removal. ValidatePaintLine runs the checks in a fixed order,
 * and several steps depend on earlier ones. Zero-amount colorants go before the duplicate-base
 * pass, which compares first colorants. Colors emptied earlier are dropped before the later
 * passes. IFS files without a product name go before the delimiter titles are checked. The
 * illuminant check and the blank-title checks throw instead of discarding. The discard counter is
 * read from the caller's ref argument, grows as records are removed, and is written back at the
 * end. The static DiscardDuplicateRecipes works separately on converter data items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvreRo.Cxf3;
using EvreRo.Crf;
using ColorLibWrapper.ColorSpace;
using SoldaTix;
using SoldaTix.Utility;

namespace EvreRo.iMatch
{
    public class PaintLineValidation
    {
        private readonly Cxf3PaintLine _paintLine;
        private readonly List<IIFSFile> _ifsFiles;
        private readonly EGeometry _geometry;
        private readonly IConversionLogger _conversionLogger;
        /// <summary>
        /// Running count of discarded records, seeded from the caller. Each discard pass adds to
        /// it, and ValidatePaintLine writes it back through its ref argument.
        /// </summary>
        private int _recordsDiscarded;
        private int _basesDiscarded;

        /// <summary>
        /// Sets only the IFS files and logger, leaving the paint line null and the geometry at its
        /// default, so methods that read the paint line need the four-argument constructor.
        /// </summary>
        public PaintLineValidation(List<IIFSFile> ifsFiles,
                                   IConversionLogger conversionLogger)
        {
            _ifsFiles = ifsFiles;
            _conversionLogger = conversionLogger;
        }

        public PaintLineValidation(Cxf3PaintLine paintLine,
                                   List<IIFSFile> ifsFiles,
                                   ColorLibWrapper.ColorSpace.EGeometry geometry,
                                   IConversionLogger conversionLogger)
        {
            if (paintLine == null)
            {
                throw new ArgumentNullException("paintLine");
            }

            if (conversionLogger == null)
            {
                throw new ArgumentNullException("conversionLogger");
            }

            _paintLine = paintLine;
            // The IFS list is kept by reference, so files removed by
            // DiscardIFSFilesWithEmptyProductNames disappear from the caller's list too.
            _ifsFiles = ifsFiles;
            _geometry = geometry;
            _conversionLogger = conversionLogger;
        }

        public bool ValidatePaintLine(ref int recordsDiscarded, ref int basesDiscarded)
        {
            // Starting from the caller's values lets the counts continue a total the caller is
            // already keeping.
            _recordsDiscarded = recordsDiscarded;
            _basesDiscarded = basesDiscarded;

            // Runs before any discard pass, so a bad illuminant table aborts before the paint line
            // is changed.
            CheckForValidIlluminantTable(_paintLine);

            // Must precede the duplicate-base pass, which compares first colorants and skips
            // recipes that have none left.
            DiscardZeroAmountColorants();
            DiscardMultipleRecipesWithSameProduct();
            DiscardRecipesWithDuplicateBases();
            // Runs after the recipe passes so colors they emptied are removed; the later geometry
            // and OL/OD passes remove whole colors themselves.
            DiscardColorsWithNoRecipes();
            DiscardIFSFilesWithEmptyProductNames();
            DiscardMismatchedGeometries();
            // Runs after the IFS discard, so files already dropped for an empty product name are
            // never checked for titles.
            CheckForBlankDelimiterNames();
            DiscardRecipesWithOverLightOverDarkRefls();

            // Reached only when no step throws; after an exception the caller's ref values keep
            // what they held on entry.
            recordsDiscarded = _recordsDiscarded;
            basesDiscarded = _basesDiscarded;

            // True when at least one color item survives every pass.
            if (_paintLine.Cxf3ColorItems.Count > 0)
            {
                return true;
            }
            return false;
        }

        private static void CheckForValidIlluminantTable(Cxf3PaintLine paintLine)
        {
            foreach (string id in paintLine.GetCxf3ColorSpecificationIds())
            {
                Cxf3ColorSpecification cxF3ColorSpecification = paintLine.GetCxf3ColorSpecification(id);

                // The comparison is exact and case-sensitive, and a single nonconforming color
                // specification rejects the whole paint line.
                if (cxF3ColorSpecification.IlluminantMethod != "E308_Table6")
                {
                    throw new ApplicationException($"Invalid illuminant table: {cxF3ColorSpecification.IlluminantMethod}. Only E308_Table6 is valid.");
                }
            }
        }

        //
        // This checks to see if any of the minor/majors are blank while the values are non zero
        // If this is the case, it throws an error since the minor/major titles are what's displayed on the color viewer
        //
        private void CheckForBlankDelimiterNames()
        {
            foreach (var ifsFile in _ifsFiles)
            {
                // Each IFS file's display settings are checked in turn, and the first blank title
                // found stops validation.
                FormulaDisplaySettings delims = ifsFile.GetDelimiters();

                // Check major val
                if (delims.MajorVal > 0 && String.Empty == delims.MajorTitle)
                {
                    _conversionLogger.LogError("Major units title is blank");
                    throw new ApplicationException("Major units title is blank");
                }
                // Check minor val
                if (delims.MinorVal > 1)
                {
                    // The minor and sub-minor thresholds are greater than one, while the major
                    // threshold is greater than zero. A MinorVal of 1 with a blank title therefore
                    // passes.
                    if (String.Empty == delims.MinorTitle)
                    {
                        _conversionLogger.LogError("Minor units title is blank");
                        throw new ApplicationException("Minor units title is blank");
                    }
                }
                else
                {
                    // A minor value that needs no title is reset to "0" on the settings object
                    // returned by GetDelimiters.
                    delims.MinorValue = "0";
                }

                // Check submin val
                if (delims.SubMinorVal > 1)
                {
                    if (String.Empty == delims.SubMinorTitle)
                    {
                        _conversionLogger.LogError("Subminor units title is blank");
                        throw new ApplicationException("SubMinor units title is blank");
                    }
                }
                else
                {
                    // Same rule as the minor unit: a sub-minor value of 1 or less is reset to "0"
                    // instead of being checked.
                    delims.SubMinorValue = "0";
                }
            }
        }

        public void DiscardZeroAmountColorants()
        {
            foreach (var colorItem in _paintLine.Cxf3ColorItems)
            {
                foreach (var recipe in colorItem.Cxf3Recipes)
                {
                    // Walks backwards so RemoveAt never shifts a colorant that is still to be
                    // checked. These removals are logged but not added to the discard count.
                    for (int idx = recipe.Colorants.Count - 1; idx >= 0; idx--)
                    {
                        if (recipe.Colorants[idx].PercentVolume == 0)
                        {
                            var msg = string.Format("Discarded colorant because of zero value - Name:{0}, ID:{1}", recipe.Colorants[idx].Name, recipe.Colorants[idx].Id);
                            _conversionLogger.LogWarning(msg);
                            recipe.Colorants.RemoveAt(idx);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two recipes are duplicates when the name, the first colorant's name and the first
        /// colorant's amount all match. Recipes left with no colorant after the zero-amount pass
        /// are never treated as duplicates.
        /// </summary>
        public void DiscardRecipesWithDuplicateBases()
        {
            foreach (var cxf3ColorItem in _paintLine.Cxf3ColorItems)
            {
                var cxf3Recipes = cxf3ColorItem.Cxf3Recipes;

                // The first recipe of each duplicate group is kept and later ones are removed.
                for (int mainIndex = 0; mainIndex < cxf3Recipes.Count; mainIndex++)
                {
                    // Counting down from the end means a removal only shifts entries that were
                    // already compared.
                    for (int compareIndex = cxf3ColorItem.Cxf3Recipes.Count - 1; compareIndex > mainIndex; compareIndex--)
                    {
                        // PercentVolume is compared with exact equality, so 10.0 and 10.0000001
                        // count as different bases.
                        if (    (cxf3Recipes[mainIndex].Colorants.Count > 0) && (cxf3Recipes[compareIndex].Colorants.Count > 0)
                            &&  (cxf3Recipes[mainIndex].Name == cxf3Recipes[compareIndex].Name)
                            &&  (cxf3Recipes[mainIndex].Colorants[0].Name == cxf3Recipes[compareIndex].Colorants[0].Name)
                            &&  (cxf3Recipes[mainIndex].Colorants[0].PercentVolume == cxf3Recipes[compareIndex].Colorants[0].PercentVolume))
                        {
                            var msg = string.Format("Discarded formula with duplicate base - Formula name:{0}, Base colorant name:{1}, Base colorant value:{2}",
                                    cxf3Recipes[compareIndex].Name ,cxf3Recipes[compareIndex].Colorants[0].Name, cxf3Recipes[compareIndex].Colorants[0].PercentVolume );
                            _conversionLogger.LogWarning(msg);
                            _recordsDiscarded++;
                            // Example: recipes A and B both named "X", each starting with colorant
                            // "W" at 10. B is removed and the count rises by one.
                            cxf3Recipes.RemoveAt(compareIndex);
                        }
                    }
                }
            }
        }

        // Keep one recipe per product, preferring an approved one
        public void DiscardMultipleRecipesWithSameProduct()
        {
            foreach (var cxf3ColorItem in _paintLine.Cxf3ColorItems)
            {
                List<Cxf3Recipe> recipesToKeep = new List<Cxf3Recipe>();

                // Where is evaluated lazily, so recipes that FindBestRecipeForColor flags during
                // this loop are skipped when the loop reaches them. A product is therefore
                // resolved once.
                foreach (Cxf3Recipe recipe in cxf3ColorItem.Cxf3Recipes.Where(recipe => (recipe.AlreadyUsedForProduct == false)))
                {
                    // A recipe whose product appears once is kept as is. Otherwise the product's
                    // recipes are resolved to one.
                    recipesToKeep.Add(IsProductUnique(recipe, cxf3ColorItem.Cxf3Recipes) ? recipe
                        : FindBestRecipeForColor(recipe, cxf3ColorItem.Cxf3Recipes, cxf3ColorItem));
                }

                // The list is replaced only after the enumeration ends, because clearing it inside
                // the loop would break the enumerator.
                cxf3ColorItem.Cxf3Recipes.Clear();
                cxf3ColorItem.Cxf3Recipes.AddRange(recipesToKeep);
            }
        }

        private Cxf3Recipe FindBestRecipeForColor(Cxf3Recipe recipe, IList<Cxf3Recipe> cxf3Recipes, Cxf3ColorItem colorItem)
        {
            // A color with a single recipe needs no choice, and that recipe is returned without
            // being flagged.
            if ( cxf3Recipes.Count() == 1 )
            {
                    return recipe;
            }

            Cxf3Recipe goodRecipe = recipe;
            // Whether an approved recipe exists is judged over all of the color's recipes, not
            // only those of this product.
            bool approved = cxf3Recipes.Any(r => { return r.Approved == "1"; });
            bool foundGoodRecipe = false;

            // Example: product P has r1 with Approved "0", r2 with "1" and r3 with "1". r1 is
            // logged as discarded, r2 is chosen, r3 is logged as discarded, and the count rises by
            // two.
            foreach (Cxf3Recipe currentRecipe in cxf3Recipes.Where(r => r.ProductName == recipe.ProductName))
            {
                if (approved && !foundGoodRecipe && (currentRecipe.Approved == "1"))
                {
                    goodRecipe = currentRecipe;
                    foundGoodRecipe = true;
                }
                    
                else if(!approved && !foundGoodRecipe)
                {
                    goodRecipe = currentRecipe;
                    foundGoodRecipe = true;
                }
                else
                {
                    string message = String.Format("Discarded redundant formula - Name:{0}, Standard Name:{1}, Id:{2}, Product:{3}, Approved:{4}",
                    currentRecipe.Name, colorItem.ColorName, colorItem.ObjectId, currentRecipe.ProductName, currentRecipe.Approved);
                    _conversionLogger.LogWarning(message);
                    _recordsDiscarded++;
                }
                    
                // Every recipe of the product is flagged, the chosen one included, so the outer
                // loop does not resolve the product again.
                currentRecipe.AlreadyUsedForProduct = true;
            }
            return goodRecipe;
        }

        private bool IsProductUnique(Cxf3Recipe recipe, IEnumerable<Cxf3Recipe> cxf3Recipes)
        {
            // Counts recipes of the same product, the given recipe included, so a unique product
            // counts exactly one.
            int count = cxf3Recipes.Count(r => { return r.ProductName == recipe.ProductName; });
            return count == 1;
        }

        public void DiscardMismatchedGeometries()
        {
            foreach (var colorSpecID in _paintLine.GetCxf3ColorSpecificationIds())
            {
                Cxf3ColorSpecification cxf3ColorSpec = _paintLine.GetCxf3ColorSpecification(colorSpecID);

                // Every color specification whose geometry differs from the selected geometry has
                // its recipes removed from all colors.
                if (cxf3ColorSpec.Geometry != _geometry)
                {
                    string message = String.Format("Geometry mismatch for color spec Id='{0}'! Selected geomety: {1}, CXF geometry: {2}. Discarding recipes for this color spec.",
                                        colorSpecID, _geometry, cxf3ColorSpec.Geometry);
                    _conversionLogger.LogWarning(message);

                    // Iterates over a copy because whole colors may be removed from the paint
                    // line's list inside the loop.
                    List<Cxf3ColorItem> colorItems = new List<Cxf3ColorItem>(_paintLine.Cxf3ColorItems);

                    foreach (Cxf3ColorItem cxf3ColorItem in colorItems)
                    {
                        // ToList fixes the set of mismatched recipes before any removal from
                        // Cxf3Recipes.
                        var recipesWithGeometryMismatch = cxf3ColorItem.Cxf3Recipes.Where(recipe => recipe.ColorSpecification == colorSpecID).ToList();

                        // When every recipe of a color uses this specification, the whole color is
                        // removed and counted once. A color with no recipes also matches here,
                        // since 0 equals 0.
                        if (recipesWithGeometryMismatch.Count == cxf3ColorItem.Cxf3Recipes.Count)
                        {
                            _conversionLogger.LogWarning (string.Format("Removing Color [{0}] because the spectral data geometry [{1}] does not match the selected geometry [{2}]"
                                                                            , cxf3ColorItem.ColorName, cxf3ColorSpec.Geometry, _geometry));
                            _paintLine.Cxf3ColorItems.Remove(cxf3ColorItem);
                            _recordsDiscarded++;
                        }
                        else
                        {
                            int recipeIndex = _paintLine.Cxf3ColorItems.IndexOf(cxf3ColorItem);
                            if (recipeIndex >= 0)
                            {
                                Cxf3ColorItem recipeWithResult = _paintLine.Cxf3ColorItems.ElementAt(recipeIndex);

                                // Otherwise only the mismatched recipes are removed, each logged
                                // and counted separately.
                                foreach (Cxf3Recipe recipe in recipesWithGeometryMismatch)
                                {
                                    _conversionLogger.LogWarning(string.Format("Removing formula for Color [{0}] because the formula geometry [{1}] does not match the selected geometry [{2}]"
                                                                        , cxf3ColorItem.ColorName, cxf3ColorSpec.Geometry, _geometry));
                                    recipeWithResult.Cxf3Recipes.Remove(recipe);
                                    _recordsDiscarded++;
                                }
                            }
                        }
                    }
                }
            }
        }

        public void DiscardColorsWithNoRecipes()
        {
            List<Cxf3ColorItem> colorItemsToDiscard = new List<Cxf3ColorItem>();

            foreach (Cxf3ColorItem colorItem in _paintLine.Cxf3ColorItems)
            {
                if (!colorItem.Cxf3Recipes.Any())
                {
                    colorItemsToDiscard.Add(colorItem);

                    // Every empty color is discarded, but only standards are logged, and none of
                    // these removals is counted.
                    if (colorItem.IsStandard)
                    {
                        var reason = String.Format("Discarded color {0} because it contains no formulas.", colorItem.ColorName);
                        _conversionLogger.LogWarning(reason);
                    }
                }
            }

            // Except returns distinct elements, so any color item that appears twice in the list
            // is kept only once.
            var colorItemsToKeep = new List<Cxf3ColorItem>(_paintLine.Cxf3ColorItems.Except(colorItemsToDiscard));

            _paintLine.Cxf3ColorItems.Clear();
            _paintLine.AddCxf3ColorItems(colorItemsToKeep);
        }

        public int DiscardIFSFilesWithEmptyProductNames()
        {
            // Files are collected first because removing from _ifsFiles inside its own foreach
            // would throw.
            var ifsFilesToDelete = new List<IIFSFile>();
            foreach (var ifsFile in _ifsFiles)
            {
                var isProductNameEmpty = StringUtils.IsEmpty(ifsFile.GetProductName());
                if (isProductNameEmpty)
                {
                    ifsFilesToDelete.Add(ifsFile);
                }
            }

            foreach (var ifsFile in ifsFilesToDelete)
            {
                if (_ifsFiles.Contains(ifsFile))
                {
                    _ifsFiles.Remove(ifsFile);
                    var msg = string.Format("Discarded IFS file [{0}] because the product name is empty.", ifsFile.IfsFilename);
                    _conversionLogger.LogWarning(msg);
                    _recordsDiscarded++;
                }
            }

            // Returns the running total, including the caller's seed and earlier passes, not just
            // the files removed here.
            return _recordsDiscarded;
        }

        /// <summary>
        /// Keeps the first data item for each color name and paint product pair and removes later
        /// ones. Items without a ColorCollectionItem are never compared.
        /// </summary>
        public static void DiscardDuplicateRecipes(List<SoldaTix.MelbezaDatabaseConverterDataItem> dataItems, IConversionLogger conversionLogger, ref int recordsDiscarded)
        {
            for (int mainIndex = 0; mainIndex < dataItems.Count; mainIndex++)
            {
                if (dataItems[mainIndex].FormulaColorItem.ColorCollectionItem != null)
                {
                    // Counts down so removals only shift items that were already compared with the
                    // current main item.
                    for (int compareIndex = dataItems.Count - 1; compareIndex > mainIndex; compareIndex--)
                    {
                        if (dataItems[compareIndex].FormulaColorItem.ColorCollectionItem != null
                            && (dataItems[mainIndex].FormulaColorItem.ColorCollectionItem.Name == dataItems[compareIndex].FormulaColorItem.ColorCollectionItem.Name)
                            && (dataItems[mainIndex].FormulaColorItem.PaintProduct == dataItems[compareIndex].FormulaColorItem.PaintProduct))
                        {
                            conversionLogger.LogWarning(string.Format("The Color [{0}] has a duplicate formula for Product [{1}] and will be discarded",
                                dataItems[mainIndex].FormulaColorItem.ColorCollectionItem.Name, dataItems[mainIndex].FormulaColorItem.PaintProduct));
                            recordsDiscarded = recordsDiscarded + 1;
                            dataItems.RemoveAt(compareIndex);
                        }
                    }
                }
            }
        }

        public void DiscardRecipesWithOverLightOverDarkRefls()
        {
            // Iterates over a copy because matching colors are removed from the paint line's list
            // during the loop.
            foreach (var cxfColorItem in new List<Cxf3ColorItem>(_paintLine.Cxf3ColorItems))
            {
                foreach (var reflectance in cxfColorItem.Cxf3Reflectances)
                {
                    if (reflectance.Name == "OL/OD")
                    {
                        _paintLine.Cxf3ColorItems.Remove(cxfColorItem);
                        _recordsDiscarded++;
                        _conversionLogger.LogWarning(
                        $"Discarded color {cxfColorItem.ColorName} because OL/OD reflectances are not supported.");
                        // Stops after the first "OL/OD" reflectance, so a color is removed and
                        // counted only once.
                        break;
                    }
                }
            }
        }
    }
}
